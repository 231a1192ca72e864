/// <summary>
/// The platform accounts a player account can be bound to (ClientMetagameNetworkManager.BindPlayerAccount).
/// </summary>
public enum AccountBindType
{
	GooglePlay
}
