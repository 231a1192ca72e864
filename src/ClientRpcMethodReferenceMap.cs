/*
 * Routes incoming JSON-RPC calls by method name to handlers that unpack a positional JArray of
 * parameters and forward them to the client metagame network manager or to one of its sub-managers
 * for active match, guild, matchmaking and party. The constructor builds the name-to-handler
 * dictionary once, and InvokeRpcMethod looks the name up and runs the matching handler. All
 * handlers but three return null; MasterServerHeartbeat, PropagateMsgcNodeInfo and ValidateVersion
 * hand the manager's result back as the call's result. Parameters are read by index, so the sender
 * must put arguments in the order each handler reads them.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

//It is a mapping from Json Rpc to invoke to a C# call on the Metagame Network Manager
public class ClientRpcMethodReferenceMap : RpcReferenceMap
{
			/// <summary>
			/// Filled once in the constructor and only read afterwards. Keys are the exact wire
			/// names from RpcMethod, and the default string comparer makes lookup case-sensitive,
			/// so "connecttogame" would not match ConnectToGame.
			/// </summary>
			private readonly Dictionary<string, RpcMethodWrapper> clientMethods;

			/// <summary>
			/// Common shape of every handler: it takes the raw positional parameter array and
			/// returns the reply value, with null meaning no reply.
			/// </summary>
			private delegate object RpcMethodWrapper(JArray jaParams);

			/// <summary>
			/// Wire names of the accepted RPCs; each value is spelled the same as its constant, and
			/// these strings are the dictionary keys. Changing a value changes which incoming name
			/// is accepted, not which handler runs.
			/// </summary>
			private static class RpcMethod
			{
						public const string ConnectToGame = "ConnectToGame";
						public const string NotifyMatchFinished = "NotifyMatchFinished";
						public const string NotifyMatchTerminated = "NotifyMatchTerminated";
						public const string NotifyStartMatchFailed = "NotifyStartMatchFailed";
						public const string NotifyPlayerDiedInMatch = "NotifyPlayerDiedInMatch";
						public const string MasterServerHeartbeat = "MasterServerHeartbeat";
						public const string PropagateMsgcNodeInfo = "PropagateMsgcNodeInfo";
						public const string ClientEcho = "ClientEcho";
						public const string ValidateVersion = "ValidateVersion";
						public const string NotifyVersionValidated = "NotifyVersionValidated";
						public const string NotifyVersionMismatch = "NotifyVersionMismatch";
						public const string SetClientOffline = "SetClientOffline";
						public const string NotifyPlayerGuildInfo = "NotifyPlayerGuildInfo";
						public const string NotifyGuildChat = "NotifyGuildChat";
						public const string NotifyGuildUpdated = "NotifyGuildUpdated";
						public const string NotifyPlayerGuildMemberOnline = "NotifyPlayerGuildMemberOnline";
						public const string NotifyPlayerGuildMemberOffline = "NotifyPlayerGuildMemberOffline";
						public const string NotifyPlayerNewGuildMemberJoined = "NotifyPlayerNewGuildMemberJoined";
						public const string NotifyPlayerGuildMemberRemoved = "NotifyPlayerGuildMemberRemoved";
						public const string NotifyPlayerRemovedFromGuild = "NotifyPlayerRemovedFromGuild";
						public const string NotifyGuildMembersNewJoinRequest = "NotifyGuildMembersNewJoinRequest";
						public const string NotifyGuildMembersRemoveJoinRequest = "NotifyGuildMembersRemoveJoinRequest";
						public const string NotifyGuildMembersNewPartyAd = "NotifyGuildMembersNewPartyAd";
						public const string NotifyGuildMembersRemovePartyAd = "NotifyGuildMembersRemovePartyAd";
						public const string NotifyGuildMembersNewCardRequest = "NotifyGuildMembersNewCardRequest";
						public const string NotifyGuildMembersUpdateCardRequest = "NotifyGuildMembersUpdateCardRequest";
						public const string NotifyGuildMembersRemoveCardRequest = "NotifyGuildMembersRemoveCardRequest";
						public const string NotifyEnteredMatchMaking = "NotifyEnteredMatchMaking";
						public const string NotifyLeftMatchMaking = "NotifyLeftMatchMaking";
						public const string NotifyPlayerPartyInvitation = "NotifyPlayerPartyInvitation";
						public const string NotifyPartyMemberNewMemberJoined = "NotifyPartyMemberNewMemberJoined";
						public const string NotifyPlayerJoinParty = "NotifyPlayerJoinParty";
						public const string NotifyPartyMemberUpdateHeroId = "NotifyPartyMemberUpdateHeroId";
						public const string NotifyPartyMemberStatus = "NotifyPartyMemberStatus";
						public const string NotifyPartyMemberMsg = "NotifyPartyMemberMsg";
						public const string NotifyPartyMemberLeft = "NotifyPartyMemberLeft";
						public const string NotifyGuildAdUpdates = "NotifyGuildAdUpdates";
			}

			public ClientRpcMethodReferenceMap()
			{
						// The collection initializer calls Add for each pair, so listing the same
						// name twice would throw ArgumentException when the map is constructed. A
						// new RPC needs a constant, a handler and an entry here; without the entry
						// InvokeRpcMethod logs it as unregistered.
						clientMethods = new Dictionary<string, RpcMethodWrapper>
						{
									{ RpcMethod.ConnectToGame, ConnectToGame },
									{ RpcMethod.NotifyMatchFinished, NotifyMatchFinished },
									{ RpcMethod.NotifyMatchTerminated, NotifyMatchTerminated },
									{ RpcMethod.NotifyStartMatchFailed, NotifyStartMatchFailed },
									{ RpcMethod.NotifyPlayerDiedInMatch, NotifyPlayerDiedInMatch },
									{ RpcMethod.MasterServerHeartbeat, MasterServerHeartbeat },
									{ RpcMethod.PropagateMsgcNodeInfo, PropagateMsgcNodeInfo },
									{ RpcMethod.ClientEcho, ClientEcho },
									{ RpcMethod.ValidateVersion, ValidateVersion },
									{ RpcMethod.NotifyVersionValidated, NotifyVersionValidated },
									{ RpcMethod.NotifyVersionMismatch, NotifyVersionMismatch },
									{ RpcMethod.SetClientOffline, SetClientOffline },
									{ RpcMethod.NotifyPlayerGuildInfo, NotifyPlayerGuildInfo },
									{ RpcMethod.NotifyGuildChat, NotifyGuildChat },
									{ RpcMethod.NotifyGuildUpdated, NotifyGuildUpdated },
									{ RpcMethod.NotifyPlayerGuildMemberOnline, NotifyPlayerGuildMemberOnline },
									{ RpcMethod.NotifyPlayerGuildMemberOffline, NotifyPlayerGuildMemberOffline },
									{ RpcMethod.NotifyPlayerNewGuildMemberJoined, NotifyPlayerNewGuildMemberJoined },
									{ RpcMethod.NotifyPlayerGuildMemberRemoved, NotifyPlayerGuildMemberRemoved },
									{ RpcMethod.NotifyPlayerRemovedFromGuild, NotifyPlayerRemovedFromGuild },
									{ RpcMethod.NotifyGuildMembersNewJoinRequest, NotifyGuildMembersNewJoinRequest },
									{ RpcMethod.NotifyGuildMembersRemoveJoinRequest, NotifyGuildMembersRemoveJoinRequest },
									{ RpcMethod.NotifyGuildMembersNewPartyAd, NotifyGuildMembersNewPartyAd },
									{ RpcMethod.NotifyGuildMembersRemovePartyAd, NotifyGuildMembersRemovePartyAd },
									{ RpcMethod.NotifyGuildMembersNewCardRequest, NotifyGuildMembersNewCardRequest },
									{ RpcMethod.NotifyGuildMembersUpdateCardRequest, NotifyGuildMembersUpdateCardRequest },
									{ RpcMethod.NotifyGuildMembersRemoveCardRequest, NotifyGuildMembersRemoveCardRequest },
									{ RpcMethod.NotifyEnteredMatchMaking, NotifyEnteredMatchMaking },
									{ RpcMethod.NotifyLeftMatchMaking, NotifyLeftMatchMaking },
									{ RpcMethod.NotifyPlayerPartyInvitation, NotifyPlayerPartyInvitation },
									{ RpcMethod.NotifyPartyMemberNewMemberJoined, NotifyPartyMemberNewMemberJoined },
									{ RpcMethod.NotifyPlayerJoinParty, NotifyPlayerJoinParty },
									{ RpcMethod.NotifyPartyMemberUpdateHeroId, NotifyPartyMemberUpdateHeroId },
									{ RpcMethod.NotifyPartyMemberStatus, NotifyPartyMemberStatus },
									{ RpcMethod.NotifyPartyMemberMsg, NotifyPartyMemberMsg },
									{ RpcMethod.NotifyPartyMemberLeft, NotifyPartyMemberLeft },
									{ RpcMethod.NotifyGuildAdUpdates, NotifyGuildAdUpdates }
						};
			}

			/// <summary>
			/// A null name makes Dictionary.ContainsKey throw ArgumentNullException. An unknown
			/// name returns null, which the caller cannot tell apart from the null that most
			/// handlers return on success.
			/// </summary>
			public override object InvokeRpcMethod(string rpcMethod, JArray jaParams)
			{
						if (clientMethods.ContainsKey(rpcMethod))
						{
									// Nothing here catches exceptions, so a handler that fails
									// (too few parameters, or a value that cannot convert to the
									// expected type) passes the exception straight to the caller.
									return clientMethods[rpcMethod].Invoke(jaParams);
						}

						// Logs the rejected name through Unity's error log so unregistered calls
						// show up without stopping the caller.
						Debug.LogErrorFormat("Trying to invoke method not registered for use | Method : {0}", rpcMethod);

						return null;
			}

			#region Client Methods

			private static object ConnectToGame(JArray jaParams)
			{
						var matchId = jaParams[0].ToObject<string>();
						var playerToken = jaParams[1].ToObject<string>();
						var address = jaParams[2].ToObject<string>();
						var port = jaParams[3].ToObject<int>();
						var mapId = jaParams[4].ToObject<string>();
						var gameMode = jaParams[5].ToObject<GameModeWithOptions>();
						var gameModifiers = jaParams[6].ToObject<GameModifier[]>();

						// SubManager<T>.inst reaches the sub-manager of type T through a static
						// generic accessor, so handlers need no reference to a manager object.
						ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.ConnectToGame(matchId, playerToken, address, port, mapId, gameMode, gameModifiers);

						return null;
			}

			/// <summary>
			/// The stats arrive and are forwarded as one string; this handler does not parse them.
			/// </summary>
			private static object NotifyMatchFinished(JArray jaParams)
			{
						var matchStats = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.NotifyMatchFinished(matchStats);

						return null;
			}

			/// <summary>
			/// Same single-string payload as NotifyMatchFinished, sent to a different method of the
			/// same sub-manager.
			/// </summary>
			private static object NotifyMatchTerminated(JArray jaParams)
			{
						var matchStats = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.NotifyMatchTerminated(matchStats);

						return null;
			}

			/// <summary>
			/// The parameter array is ignored; the call itself is the signal.
			/// </summary>
			private static object NotifyStartMatchFailed(JArray jaParams)
			{
						ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.NotifyStartMatchFailed();

						return null;
			}

			/// <summary>
			/// Expects exactly one player id string at index 0.
			/// </summary>
			private static object NotifyPlayerDiedInMatch(JArray jaParams)
			{
						var playfabId = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.NotifyPlayerDiedInMatch(playfabId);

						return null;
			}

			/// <summary>
			/// Ignores any parameters and returns whatever the active match sub-manager reports, so
			/// this reply goes back to the sender instead of null.
			/// </summary>
			private static object MasterServerHeartbeat(JArray jaParams)
			{
						var apiResult = ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.MasterServerHeartbeat();

						return apiResult;
			}

			/// <summary>
			/// Expects an address string and an integer port, and returns the top-level manager's
			/// result as the reply.
			/// </summary>
			private static object PropagateMsgcNodeInfo(JArray jaParams)
			{
						var msgcAddress = jaParams[0].ToObject<string>();
						var msgcPort = jaParams[1].ToObject<int>();

						var apiResult = ClientMetagameNetworkManager.inst.PropagateMsgcNodeInfo(msgcAddress, msgcPort);

						return apiResult;
			}

			/// <summary>
			/// Three strings in order: player id, target, message. The call goes to the top-level
			/// manager, not a sub-manager.
			/// </summary>
			private static object ClientEcho(JArray jaParams)
			{
						var playfabId = jaParams[0].ToObject<string>();
						var target = jaParams[1].ToObject<string>();
						var msg = jaParams[2].ToObject<string>();


						ClientMetagameNetworkManager.inst.ClientEcho(playfabId, target, msg);

						return null;
			}

			/// <summary>
			/// Takes no parameters; the reply is the top-level manager's validation result.
			/// </summary>
			private static object ValidateVersion(JArray jaParams)
			{
						var apiResult = ClientMetagameNetworkManager.inst.ValidateVersion();

						return apiResult;
			}

			/// <summary>
			/// Takes no parameters and returns nothing; it only forwards the notice.
			/// </summary>
			private static object NotifyVersionValidated(JArray jaParams)
			{
						ClientMetagameNetworkManager.inst.NotifyVersionValidated();

						return null;
			}

			/// <summary>
			/// Order matters: server version, server sha, then client version, all strings.
			/// </summary>
			private static object NotifyVersionMismatch(JArray jaParams)
			{
						var serverVersion = jaParams[0].ToObject<string>();
						var serverSha = jaParams[1].ToObject<string>();
						var clientVersion = jaParams[2].ToObject<string>();
						
						ClientMetagameNetworkManager.inst.NotifyVersionMismatch(serverVersion, serverSha, clientVersion);

						return null;
			}

			/// <summary>
			/// Takes no parameters and forwards to the top-level manager.
			/// </summary>
			private static object SetClientOffline(JArray jaParams)
			{
						ClientMetagameNetworkManager.inst.SetClientOffline();

						return null;
			}

			/// <summary>
			/// Index 0 is the full guild record and index 1 the applicant ids; reading them into a
			/// HashSet collapses duplicate ids, so ["a","a","b"] arrives as two applicants.
			/// </summary>
			private static object NotifyPlayerGuildInfo(JArray jaParams)
			{
						var guildInfo = jaParams[0].ToObject<GuildInfoFull>();
						var applicants = jaParams[1].ToObject<HashSet<string>>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerGuildInfo(guildInfo, applicants);

						return null;
			}

			/// <summary>
			/// The whole chat message is one object at index 0, deserialized into GuildChatMessage.
			/// </summary>
			private static object NotifyGuildChat(JArray jaParams)
			{
						var messageData = jaParams[0].ToObject<GuildChatMessage>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildChat(messageData);

						return null;
			}

			/// <summary>
			/// Reads a GuildCreationData object at index 0 and hands it to the guild sub-manager
			/// unchanged.
			/// </summary>
			private static object NotifyGuildUpdated(JArray jaParams)
			{
						var creationData = jaParams[0].ToObject<GuildCreationData>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildUpdated(creationData);

						return null;
			}

			/// <summary>
			/// Player id comes first and guild id second, the same order as the offline notice.
			/// </summary>
			private static object NotifyPlayerGuildMemberOnline(JArray jaParams)
			{
						var playFabId = jaParams[0].ToObject<string>();
						var guildId = jaParams[1].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerGuildMemberOnline(playFabId, guildId);

						return null;
			}

			/// <summary>
			/// Same two-string layout as the online notice: player id, then guild id.
			/// </summary>
			private static object NotifyPlayerGuildMemberOffline(JArray jaParams)
			{
						var playFabId = jaParams[0].ToObject<string>();
						var guildId = jaParams[1].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerGuildMemberOffline(playFabId, guildId);

						return null;
			}

			/// <summary>
			/// Unlike the online and offline notices, guild id comes first here, followed by a
			/// GuildPlayerInfo object.
			/// </summary>
			private static object NotifyPlayerNewGuildMemberJoined(JArray jaParams)
			{
						var guildId = jaParams[0].ToObject<string>();
						var player = jaParams[1].ToObject<GuildPlayerInfo>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerNewGuildMemberJoined(guildId, player);

						return null;
			}

			/// <summary>
			/// Player id, guild id and a kicked flag; the flag must be a JSON value that converts
			/// to bool.
			/// </summary>
			private static object NotifyPlayerGuildMemberRemoved(JArray jaParams)
			{
						var playFabId = jaParams[0].ToObject<string>();
						var guildId = jaParams[1].ToObject<string>();
						var wasKicked = jaParams[2].ToObject<bool>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerGuildMemberRemoved(playFabId, guildId, wasKicked);

						return null;
			}

			/// <summary>
			/// Same three-parameter layout as NotifyPlayerGuildMemberRemoved but forwarded to a
			/// separate guild sub-manager method.
			/// </summary>
			private static object NotifyPlayerRemovedFromGuild(JArray jaParams)
			{
						var playFabId = jaParams[0].ToObject<string>();
						var guildId = jaParams[1].ToObject<string>();
						var wasKicked = jaParams[2].ToObject<bool>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyPlayerRemovedFromGuild(playFabId, guildId, wasKicked);

						return null;
			}

			/// <summary>
			/// Reads one GuildJoinRequest object from index 0.
			/// </summary>
			private static object NotifyGuildMembersNewJoinRequest(JArray jaParams)
			{
						var request = jaParams[0].ToObject<GuildJoinRequest>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersNewJoinRequest(request);

						return null;
			}

			/// <summary>
			/// Only the applicant id string is sent; the guild sub-manager finds the request from
			/// it.
			/// </summary>
			private static object NotifyGuildMembersRemoveJoinRequest(JArray jaParams)
			{
						var applicant = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersRemoveJoinRequest(applicant);

						return null;
			}

			/// <summary>
			/// Reads one PartyAdvertisement object from index 0.
			/// </summary>
			private static object NotifyGuildMembersNewPartyAd(JArray jaParams)
			{
						var ad = jaParams[0].ToObject<PartyAdvertisement>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersNewPartyAd(ad);

						return null;
			}

			/// <summary>
			/// The ad is named only by the player id string at index 0.
			/// </summary>
			private static object NotifyGuildMembersRemovePartyAd(JArray jaParams)
			{
						var playFabId = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersRemovePartyAd(playFabId);

						return null;
			}

			/// <summary>
			/// Reads one GuildCardRequest object from index 0.
			/// </summary>
			private static object NotifyGuildMembersNewCardRequest(JArray jaParams)
			{
						var request = jaParams[0].ToObject<GuildCardRequest>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersNewCardRequest(request);

						return null;
			}

			/// <summary>
			/// Index 0 is the updated request and index 1 a string passed on as removeFrom.
			/// </summary>
			private static object NotifyGuildMembersUpdateCardRequest(JArray jaParams)
			{
						var request = jaParams[0].ToObject<GuildCardRequest>();
						var removeFrom = jaParams[1].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersUpdateCardRequest(request, removeFrom);

						return null;
			}

			/// <summary>
			/// The request is named only by the requester id string at index 0.
			/// </summary>
			private static object NotifyGuildMembersRemoveCardRequest(JArray jaParams)
			{
						var requester = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<GuildManager>.inst.NotifyGuildMembersRemoveCardRequest(requester);

						return null;
			}

			/// <summary>
			/// Takes no parameters and notifies the matchmaking sub-manager.
			/// </summary>
			private static object NotifyEnteredMatchMaking(JArray jaParams)
			{
						ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.NotifyEnteredMatchMaking();

						return null;
			}

			/// <summary>
			/// Takes no parameters; the counterpart of NotifyEnteredMatchMaking.
			/// </summary>
			private static object NotifyLeftMatchMaking(JArray jaParams)
			{
						ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.NotifyLeftMatchMaking();

						return null;
			}

			/// <summary>
			/// Only the inviter id string is sent.
			/// </summary>
			private static object NotifyPlayerPartyInvitation(JArray jaParams)
			{
						var inviter = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPlayerPartyInvitation(inviter);

						return null;
			}

			/// <summary>
			/// Reads one PartyMember object describing the new member.
			/// </summary>
			private static object NotifyPartyMemberNewMemberJoined(JArray jaParams)
			{
						var newMember = jaParams[0].ToObject<PartyMember>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPartyMemberNewMemberJoined(newMember);

						return null;
			}

			/// <summary>
			/// Reads the party's data as one PartyData object from index 0.
			/// </summary>
			private static object NotifyPlayerJoinParty(JArray jaParams)
			{
						var partyData = jaParams[0].ToObject<PartyData>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPlayerJoinParty(partyData);

						return null;
			}

			/// <summary>
			/// The whole PartyMember record is sent, and the party sub-manager reads the hero id
			/// from it.
			/// </summary>
			private static object NotifyPartyMemberUpdateHeroId(JArray jaParams)
			{
						var partyMember = jaParams[0].ToObject<PartyMember>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPartyMemberUpdateHeroId(partyMember);

						return null;
			}

			/// <summary>
			/// Same single PartyMember payload as the hero-id update, sent to the status method.
			/// </summary>
			private static object NotifyPartyMemberStatus(JArray jaParams)
			{
						var partyMember = jaParams[0].ToObject<PartyMember>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPartyMemberStatus(partyMember);

						return null;
			}

			/// <summary>
			/// Two strings in order: sender player id, then message text.
			/// </summary>
			private static object NotifyPartyMemberMsg(JArray jaParams)
			{
						var playfabId = jaParams[0].ToObject<string>();
						var msg = jaParams[1].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPartyMemberMsg(playfabId, msg);

						return null;
			}

			/// <summary>
			/// The departing member is named only by the player id string at index 0.
			/// </summary>
			private static object NotifyPartyMemberLeft(JArray jaParams)
			{
						var playfabId = jaParams[0].ToObject<string>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyPartyMemberLeft(playfabId);

						return null;
			}

			/// <summary>
			/// Despite the guild in its name, this is sent to the party sub-manager; index 0 is
			/// read as a list of member id strings.
			/// </summary>
			private static object NotifyGuildAdUpdates(JArray jaParams)
			{
						var memberIds = jaParams[0].ToObject<List<string>>();

						ClientMetagameNetworkManager.SubManager<PartyManager>.inst.NotifyGuildAdUpdates(memberIds);

						return null;
			}

			#endregion
}
