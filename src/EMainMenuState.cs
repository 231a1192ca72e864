/// <summary>
/// What the main menu shows: its tabs, a chest being opened, or the wait for a match.
/// </summary>
public enum EMainMenuState
{
	Main,
	ChestOpen,
	ConnectingToGame
}
