/// <summary>
/// What this player is doing now, for the concurrent-user count: "MAINMENU", "INMATCH" or
/// "TUTORIAL". The screens and the match set it as they are entered.
/// </summary>
public static class CCUStatus
{
	public static string Status { get; private set; }

	public static void SetCCUStatus(string status)
	{
		Status = status;
	}
}
