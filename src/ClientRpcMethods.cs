/*
 * Builds the request objects the client sends the master; nothing is sent here. Each factory pairs
 * the method name the master dispatches on with its arguments, which Call turns into a JSON array.
 * Sub-managers hand the result to QueueRpc, whose SendRpc passes call.method and call.args to
 * MasterClient.InvokeRemoteAsync. Login and BindPlayerAccount are sent straight from the manager's
 * coroutines instead. A factory's argument order is the order the master reads, so reordering
 * parameters here changes what it receives.
 */
using Newtonsoft.Json.Linq;

/// <summary>
/// Every call the client makes to the master. Each method names the call and its positional
/// arguments; the sub-managers hand the result to QueueRpc, which sends it once the client is
/// online and gives back the answer's value.
/// </summary>
public static class ClientRpcMethods
{
	/// <summary>
	/// QueueRpc's closure keeps one RpcCall, so a call that timed out and is retried goes again
	/// with the same method and the same argument array.
	/// </summary>
	public class RpcCall
	{
		/// <summary>
		/// Given as is to InvokeRemoteAsync as the remote method name, and printed by SendRpc when
		/// the call fails.
		/// </summary>
		public readonly string method;
		public readonly JArray args;

		public RpcCall( string method, JArray args )
		{
			this.method = method;
			this.args = args;
		}
	}

	/// <summary>
	/// Arguments are positional: the master reads them in the order given.
	/// </summary>
	public static RpcCall Call( string method, params object[] args )
	{
		// With no arguments, as for GetPlayerMatchStatus or LeaveParty, the loop adds nothing and
		// the master gets an empty array.
		JArray jaParams = new JArray();
		foreach( object arg in args )
		{
			// A null argument becomes a JSON null token rather than being skipped, so later
			// arguments keep their positions. Any other value goes through Json.NET's default
			// serialization; for example ChestMethod.Free becomes the number 3.
			jaParams.Add( arg != null ? JToken.FromObject( arg ) : JValue.CreateNull() );
		}
		return new RpcCall( method, jaParams );
	}

	/** SESSION **/

	/// <summary>
	/// Empty ids ask for a new account; the answer is an RpcLoginResult.
	/// </summary>
	public static RpcCall Login( string playerId, string privateId, string clientVersion )
	{
		// PlayerPrefs hands in empty strings on a first start, and these go as empty JSON strings,
		// not nulls.
		return Call( "Login", playerId, privateId, clientVersion );
	}

	public static RpcCall BindPlayerAccount( string id, AccountBindType bindType )
	{
		return Call( "BindPlayerAccount", id, bindType );
	}

	/** ACCOUNT **/

	public static RpcCall GetPlayerAccountData( string playerId )
	{
		return Call( "GetPlayerAccountData", playerId );
	}

	public static RpcCall SetPlayerName( string playerName )
	{
		return Call( "SetPlayerName", playerName );
	}

	public static RpcCall SetPlayerIcon( string playerProfileIcon )
	{
		return Call( "SetPlayerIcon", playerProfileIcon );
	}

	public static RpcCall UpdateTutorialState( TutorialState tutorialState )
	{
		return Call( "UpdateTutorialState", tutorialState );
	}

	public static RpcCall AwardTutorialChest( string sequenceId, string grantKey )
	{
		return Call( "AwardTutorialChest", sequenceId, grantKey );
	}

	public static RpcCall UpdateSelectedHeroId( string heroId, string eventId )
	{
		return Call( "UpdateSelectedHeroId", heroId, eventId );
	}

	public static RpcCall UpgradeHero( string heroId, PlayerAccountHero.UpgradeCategory category )
	{
		return Call( "UpgradeHero", heroId, category );
	}

	public static RpcCall MarkNotifsSeen( System.Collections.Generic.List<string> notifIds )
	{
		// A List<string> is not an object[], so params wraps it as one element: the master gets a
		// single argument holding a JSON array of ids, not one argument per id.
		return Call( "MarkNotifsSeen", notifIds );
	}

	/** CHESTS **/

	public static RpcCall OpenChest( int slot, ChestManager.ChestMethod method, string chestId )
	{
		// The enum is sent as its number (Instant 0 … Inventory 4), so reordering ChestMethod
		// changes what the master reads. The client has already paid locally through PayForChest
		// before this is queued.
		return Call( "OpenChest", slot, method, chestId );
	}

	public static RpcCall StartUnlockingChest( int slot )
	{
		// ChestManager sets the slot's local timestamp before queuing this, and it passes no
		// success callback, so only a failure is acted on.
		return Call( "StartUnlockingChest", slot );
	}

	/** MATCH **/

	public static RpcCall GetPlayerMatchStatus()
	{
		return Call( "GetPlayerMatchStatus" );
	}

	public static RpcCall RejoinMatch()
	{
		return Call( "RejoinMatch" );
	}

	/** SHOP **/

	public static RpcCall CollectFreeGift()
	{
		return Call( "CollectFreeGift" );
	}

	public static RpcCall CollectBountyCrate()
	{
		return Call( "CollectBountyCrate" );
	}

	public static RpcCall ApplyShopTransaction( string transactionId )
	{
		return Call( "ApplyShopTransaction", transactionId );
	}

	public static RpcCall AndroidIAP( string productId, string signature, string originalJson )
	{
		return Call( "AndroidIAP", productId, signature, originalJson );
	}

	public static RpcCall IOSIAP( string base64Receipt, string amount, string currencyCode )
	{
		return Call( "IOSIAP", base64Receipt, amount, currencyCode );
	}

	/** MATCH STATS, EVENTS, MATCHMAKING **/

	public static RpcCall GetMatchStats( string matchId )
	{
		return Call( "GetMatchStats", matchId );
	}

	public static RpcCall GetMetaEvents()
	{
		return Call( "GetMetaEvents" );
	}

	public static RpcCall EnterMatchmaking( string eventId, string heroId )
	{
		return Call( "EnterMatchmaking", eventId, heroId );
	}

	public static RpcCall LeaveMatchmaking()
	{
		return Call( "LeaveMatchmaking" );
	}

	/** GUILDS **/

	public static RpcCall CreateGuild( GuildCreationData creationData )
	{
		return Call( "CreateGuild", creationData );
	}

	public static RpcCall UpdateGuild( GuildCreationData creationData )
	{
		return Call( "UpdateGuild", creationData );
	}

	public static RpcCall JoinGuild( string guildId )
	{
		return Call( "JoinGuild", guildId );
	}

	public static RpcCall SendGuildJoinRequest( string guildId, string message )
	{
		return Call( "SendGuildJoinRequest", guildId, message );
	}

	public static RpcCall LeaveGuild()
	{
		return Call( "LeaveGuild" );
	}

	public static RpcCall AcceptGuildJoinRequest( string applicantId )
	{
		return Call( "AcceptGuildJoinRequest", applicantId );
	}

	public static RpcCall DeclineGuildJoinRequest( string applicantId )
	{
		return Call( "DeclineGuildJoinRequest", applicantId );
	}

	public static RpcCall GuildSearch( string searchText )
	{
		return Call( "GuildSearch", searchText );
	}

	public static RpcCall RecommendedGuildsSearch()
	{
		return Call( "RecommendedGuildsSearch" );
	}

	public static RpcCall GetGuild( string guildId )
	{
		return Call( "GetGuild", guildId );
	}

	public static RpcCall GuildChat( string message )
	{
		return Call( "GuildChat", message );
	}

	public static RpcCall RequestCardDonation( string heroId )
	{
		return Call( "RequestCardDonation", heroId );
	}

	public static RpcCall DonateCard( string requesterId )
	{
		return Call( "DonateCard", requesterId );
	}

	public static RpcCall UpdateGuildTrophies( int trophies )
	{
		// Sent as a plain JSON integer in the single position.
		return Call( "UpdateGuildTrophies", trophies );
	}

	public static RpcCall FetchPlayerLeaderboard( string countryCode, int count )
	{
		return Call( "FetchPlayerLeaderboard", countryCode, count );
	}

	public static RpcCall FetchGuildLeaderboard( string countryCode, int count )
	{
		return Call( "FetchGuildLeaderboard", countryCode, count );
	}

	/** PARTIES **/

	public static RpcCall CreateParty( string eventId, PlayerAccountMatchHero hero )
	{
		// The hero object is serialized whole by Json.NET's default rules into the second
		// position.
		return Call( "CreateParty", eventId, hero );
	}

	public static RpcCall JoinParty( string partyId, string eventId, PlayerAccountMatchHero hero )
	{
		return Call( "JoinParty", partyId, eventId, hero );
	}

	public static RpcCall LeaveParty()
	{
		return Call( "LeaveParty" );
	}

	public static RpcCall SetPartyMemberStatus( PartyStatus status )
	{
		return Call( "SetPartyMemberStatus", status );
	}

	public static RpcCall UpdatePartyHeroId( string heroId )
	{
		return Call( "UpdatePartyHeroId", heroId );
	}

	public static RpcCall SendPartyMsg( string message )
	{
		return Call( "SendPartyMsg", message );
	}

	public static RpcCall SetAdvertisePartyInGuild( string partyId, bool advertise )
	{
		// The flag goes as a JSON true or false after the party id.
		return Call( "SetAdvertisePartyInGuild", partyId, advertise );
	}
}
