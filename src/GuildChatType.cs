/// <summary>
/// What a guild chat line is: a player's message (Normal) or a notification of a guild change.
/// </summary>
public enum GuildChatType
{
	Normal,
	Created,
	Joined,
	Left,
	Kicked,
	Promotion,
	Demotion,
	JoinAccept,
	JoinReject,
}
