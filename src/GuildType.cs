/// <summary>
/// Who may join a guild: anyone (Open), only on request (InviteOnly), or nobody (Closed).
/// </summary>
public enum GuildType
{
	Open,
	InviteOnly,
	Closed,
}
