/// <summary>
/// Singleton holding start settings for a game. OnValidate clamps NumPlayers to 3–4 and, since the
/// lower bound and kNumTeamsMax are both 2, forces NumTeams to 2; IsStandalone is a static flag
/// backed by a private field.
/// </summary>
public class GameStartContext : KTSingleton<GameStartContext>
{
	public int NumPlayers = 3;
	public int NumTeams = 2;
	public bool IsReplay = false;

	public const int kNumTeamsMax = 2;
	public static bool IsStandalone { 
        get { return _IsStandalone; } 
        set { _IsStandalone = value; } 
    }

	public void OnValidate()
	{
		if (NumPlayers < 3) {
			NumPlayers = 3;
		}
		if (NumPlayers > 4) {
			NumPlayers = 4;
		}
		if (NumTeams < 2) {
			NumTeams = 2;
		}
		if (NumTeams > kNumTeamsMax) {
			NumTeams = kNumTeamsMax;
		}
	}

	public override void Awake()
	{
		base.Awake();
	}

	//perf science variables
	public bool IsPerfScientistActivated = false;
	public int WhichPerfScientistTest = 0;

	private static bool _IsStandalone = false;
}
