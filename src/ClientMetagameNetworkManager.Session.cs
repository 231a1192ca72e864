using UnityEngine;

/// <summary>
/// The parts of ClientMetagameNetworkManager that need the session's screens and sub-managers:
/// the map of the master's calls, what a login hands on, and the version mismatch dialog. Kept
/// apart from ClientMetagameNetworkManager.cs so that the manager builds before they do.
/// </summary>
public partial class ClientMetagameNetworkManager
{
	[HardcodedProtoDataReference( typeof( ProtoLocalizedString ) )]
	private static readonly ProtoDataRef errorTitle = new ProtoDataRef( "UI_Global_Error" );
	[HardcodedProtoDataReference( typeof( ProtoLocalizedString ) )]
	private static readonly ProtoDataRef versionMismatchInfo = new ProtoDataRef( "UI_VersionMismatch" );

	partial void CreateRpcMessageHandler( ref RpcReferenceMap map )
	{
		map = new ClientRpcMethodReferenceMap();
	}

	/// <summary>
	/// Hands the login's party, guild and place to their managers. The first login takes the game
	/// out of Boot: Prepare loads the account behind the load screen, then the main menu opens;
	/// so does the login of a Reload, which starts the session over. A later login (a reconnect)
	/// refreshes the account.
	/// </summary>
	partial void OnLoggedIn( RpcLoginResult result )
	{
		SubManager<MatchmakingManager>.inst.SetLocation( result.location );
		SubManager<GuildManager>.inst.SetLoginGuild( result.guildInfo, result.onlineGuildMembers, result.guildsDisabled );
		SubManager<PartyManager>.inst.SetLoginParty( result.partyData );

		MetagameManager metagame = MetagameManager.inst;
		if( metagame.MetagameState == MetagameManager.State.Boot || reloading )
		{
			reloading = false;
			metagame.StateEntered[ MetagameManager.State.Prepare ] += Prepare;
			metagame.TransitionToPrepare();
		}
		else
		{
			SubManager<PlayerAccountManager>.inst.RefreshPlayerAccount();
		}
	}

	private void Prepare()
	{
		MetagameManager.inst.StateEntered[ MetagameManager.State.Prepare ] -= Prepare;
		SubManager<PlayerAccountManager>.inst.RefreshPlayerAccount( ( PlayerAccount account ) => MetagameManager.inst.TransitionToMainMenu() );
	}

	private bool reloading;

	partial void OnReload()
	{
		reloading = true;
		SubManager<MetaEventManager>.inst.RefreshEvents();
	}

	partial void ShowVersionMismatch( string serverVersion, string clientVersion )
	{
		LoadScreen.FadeOut();
		DialogButtonOne.Spawn( errorTitle, versionMismatchInfo );
	}
}
