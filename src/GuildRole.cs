/// <summary>
/// A member's rank in a guild; Leader and CoLeader manage the guild, Elder and above handle join
/// requests.
/// </summary>
public enum GuildRole
{
	Member,
	Elder,
	CoLeader,
	Leader,
}
