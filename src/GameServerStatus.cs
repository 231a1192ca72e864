/// <summary>
/// The match server's answer to the master's heartbeat, sent back as JSON.
/// </summary>
public struct GameServerStatus
{
	public bool Running;
	public int NumHumanPlayers;
}
