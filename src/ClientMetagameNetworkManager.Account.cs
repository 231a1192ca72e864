/// <summary>
/// The local player's account as every sub-manager sees it (PlayerAccountManager keeps it). A
/// part of ClientMetagameNetworkManager.cs kept apart, so that the manager builds before the
/// account's screens and helpers do.
/// </summary>
public partial class ClientMetagameNetworkManager
{
	public abstract partial class SubManager
	{
		/// <summary>
		/// Null until the local player's account is loaded.
		/// </summary>
		public PlayerAccount playerAccount
		{
			get { return PlayerAccountManager.inst != null ? PlayerAccountManager.inst.Account : null; }
		}
	}
}
