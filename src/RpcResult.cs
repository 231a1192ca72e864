/*
 * Carries the outcome of an RPC call: a success flag, a ServerErrorCode and a description, plus
 * the returned value in the generic form. Static ProtoDataRef fields name localized error strings.
 * A static dictionary maps error codes to them, so TryGetErrorCodeMessage can pick the text to
 * show for errorCode. RpcResult<T> adds implicit conversions so a method can return a plain T as a
 * success and callers can read a result as T. Fail builds a failed result from a format string.
 */
using System.Collections.Generic;


/// <summary>
/// use for RpcCalls so we don't have to wrap every object being returned in a {result, error} combo
/// </summary>
public class RpcResult
{
	/// <summary>
	/// False on a new instance; among the members shown, only the implicit conversion from T sets
	/// it to true.
	/// </summary>
	public bool success;
	/// <summary>
	/// Key into ServerErrorCodeMessages. It stays at the enum's default value unless the error-code
	/// overload of Fail or the caller sets it.
	/// </summary>
	public ServerErrorCode errorCode;
	/// <summary>
	/// Starts empty rather than null, so readers can use it without a null check as long as nothing
	/// assigns null later.
	/// </summary>
	public string errorDescription = string.Empty;

	/// <summary>
	/// Public parameterless constructor, so instances can be built with object initializers, as the
	/// Fail and conversion methods do, and by serializers that need one.
	/// </summary>
	public RpcResult()
	{ }

    #region Error messages
    #region ErrorMsg_NameEnterTooLong
    /// <summary>
    /// Each ref names a localized-string entry by its key, and the attribute tags the expected
    /// proto type as ProtoLocalizedString.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef nameEnterTooLongFormat = new ProtoDataRef("ErrorMsg_NameEnterTooLong");
    #endregion
    #region ErrorMsg_NameEnterInvalidCharacter
    /// <summary>
    /// NameEnterTooLong maps to the ref above and NameEnterInvalidCharacter to this one in
    /// ServerErrorCodeMessages.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef nameEnterInvalidCharacterFormat = new ProtoDataRef("ErrorMsg_NameEnterInvalidCharacter");
    #endregion

    #region ErrorMsg_GuildCouldntUpdateGuild
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildCouldntUpdateGuildFormat = new ProtoDataRef("ErrorMsg_GuildCouldntUpdateGuild");
    #endregion
    #region Guild error messages
    /// <summary>
    /// Guild error strings, one for each guild ServerErrorCode listed in ServerErrorCodeMessages
    /// below.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildCouldntSendChatMessage = new ProtoDataRef("ErrorMsg_GuildCouldntSendChatMessage");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestWrongType = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestWrongType");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestFullRoster = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestFullRoster");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestAlreadyRequested = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestAlreadyRequested");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestFullRequests = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestFullRequests");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestBanned = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestBanned");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestAlreadyMember = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestAlreadyMember");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildNewJoinRequestNotEnoughTrophies = new ProtoDataRef("ErrorMsg_GuildNewJoinRequestNotEnoughTrophies");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildJoinBanned = new ProtoDataRef("ErrorMsg_GuildJoinBanned");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildJoinFullAlready = new ProtoDataRef("ErrorMsg_GuildJoinFullAlready");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildJoinNotEnoughTrophies = new ProtoDataRef("ErrorMsg_GuildJoinNotEnoughTrophies");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildUpdateJoinRequestInvalidRequester = new ProtoDataRef("ErrorMsg_GuildUpdateJoinRequestInvalidRequester");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildUpdateJoinRequestInvalidDecider = new ProtoDataRef("ErrorMsg_GuildUpdateJoinRequestInvalidDecider");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildUpdateJoinRequestInvalidPrivilages = new ProtoDataRef("ErrorMsg_GuildUpdateJoinRequestInvalidPrivilages");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildUpdateJoinRequestFullRoster = new ProtoDataRef("ErrorMsg_GuildUpdateJoinRequestFullRoster");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildUpdateJoinRequestAlreadyMemberOther = new ProtoDataRef("ErrorMsg_GuildUpdateJoinRequestAlreadyMemberOther");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildCreateNameTaken = new ProtoDataRef("ErrorMsg_GuildCreateNameTaken");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildCreateNotEnufCurrency = new ProtoDataRef("ErrorMsg_GuildCreateNotEnufCurrency");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateInvalidRecipient = new ProtoDataRef("ErrorMsg_GuildGiftingDonateInvalidRecipient");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateAlreadyCompleted = new ProtoDataRef("ErrorMsg_GuildGiftingDonateAlreadyCompleted");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateExpired = new ProtoDataRef("ErrorMsg_GuildGiftingDonateExpired");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateInvalidDonor = new ProtoDataRef("ErrorMsg_GuildGiftingDonateInvalidDonor");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateDontHaveCard = new ProtoDataRef("ErrorMsg_GuildGiftingDonateDontHaveCard");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateMaxPerRequest = new ProtoDataRef("ErrorMsg_GuildGiftingDonateMaxPerRequest");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingDonateMaxDaily = new ProtoDataRef("ErrorMsg_GuildGiftingDonateMaxDaily");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingRequestHasActiveRequest = new ProtoDataRef("ErrorMsg_GuildGiftingRequestHasActiveRequest");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef guildGiftingRequestTooSoon = new ProtoDataRef("ErrorMsg_GuildGiftingRequestTooSoon");
    #endregion

    #region ErrorMsg_PartyCantJoinPartyDestroyed
    /// <summary>
    /// The party refs are keyed in the map by their Party error codes, for example partyCantSendMsg
    /// under ServerErrorCode.PartyCantSendMessage.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantJoinPartyDestroyed = new ProtoDataRef("ErrorMsg_PartyCantJoinPartyDestroyed");
    #endregion

    #region ErrorMsg_PartyCantJoinPartyIsFull
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantJoinPartyIsFull = new ProtoDataRef("ErrorMsg_PartyCantJoinPartyIsFull");
    #endregion

    #region ErrorMsg_PartyCantJoinInAnotherParty
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantJoinInAnotherParty = new ProtoDataRef("ErrorMsg_PartyCantJoinInAnotherParty");
    #endregion

    #region ErrorMsg_PartyCantLeaveWhileReady
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantLeaveWhileReady = new ProtoDataRef("ErrorMsg_PartyCantLeaveWhileReady");
    #endregion

    #region ErrorMsg_PartyCantSendMsg
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantSendMsg = new ProtoDataRef("ErrorMsg_PartyCantSendMsg");
    #endregion

    #region ErrorMsg_PartyCantAdvertise
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyCantAdvertise = new ProtoDataRef("ErrorMsg_PartyCantAdvertise");
    #endregion

    /// <summary>
    /// Static field initializers run in text order, so this map must stay below the refs it lists;
    /// moved above them, it would store their default values instead. Adding a code twice makes the
    /// collection initializer's Add throw, which fails the type's static initialization. A code
    /// with no entry makes TryGetErrorCodeMessage return false.
    /// </summary>
    private static readonly Dictionary<ServerErrorCode, ProtoDataRef> ServerErrorCodeMessages = new Dictionary<ServerErrorCode, ProtoDataRef>()
	{
		{ServerErrorCode.NameEnterTooLong,                      nameEnterTooLongFormat},
		{ServerErrorCode.NameEnterInvalidCharacter,             nameEnterInvalidCharacterFormat},
		{ServerErrorCode.GuildCouldntUpdateGuild,               guildCouldntUpdateGuildFormat},
		{ServerErrorCode.GuildCouldntSendChatMessage,           guildCouldntSendChatMessage},
        {ServerErrorCode.GuildNewJoinRequestWrongType,          guildNewJoinRequestWrongType},
        {ServerErrorCode.GuildNewJoinRequestFullRoster,         guildNewJoinRequestFullRoster},
        {ServerErrorCode.GuildNewJoinRequestAlreadyRequested,   guildNewJoinRequestAlreadyRequested},
        {ServerErrorCode.GuildNewJoinRequestFullRequests,       guildNewJoinRequestFullRequests},
        {ServerErrorCode.GuildNewJoinRequestBanned,             guildNewJoinRequestBanned},
        {ServerErrorCode.GuildNewJoinRequestAlreadyMember,      guildNewJoinRequestAlreadyMember},
        {ServerErrorCode.GuildNewJoinRequestNotEnoughTrophies,  guildNewJoinRequestNotEnoughTrophies},
        {ServerErrorCode.GuildJoinBanned,                       guildJoinBanned},
        {ServerErrorCode.GuildJoinFullAlready,                  guildJoinFullAlready},
        {ServerErrorCode.GuildJoinNotEnoughTrophies,            guildJoinNotEnoughTrophies},
        {ServerErrorCode.GuildUpdateJoinRequestInvalidRequester,guildUpdateJoinRequestInvalidRequester},
        {ServerErrorCode.GuildUpdateJoinRequestInvalidDecider,  guildUpdateJoinRequestInvalidDecider},
        {ServerErrorCode.GuildUpdateJoinRequestInvalidPrivilages,   guildUpdateJoinRequestInvalidPrivilages},
        {ServerErrorCode.GuildUpdateJoinRequestFullRoster,      guildUpdateJoinRequestFullRoster},
        {ServerErrorCode.GuildUpdateJoinRequestAlreadyMemberOther,  guildUpdateJoinRequestAlreadyMemberOther},
        {ServerErrorCode.GuildCreateNameTaken,                  guildCreateNameTaken},
        {ServerErrorCode.GuildCreateNotEnufCurrency,            guildCreateNotEnufCurrency},
        {ServerErrorCode.GuildGiftingDonateInvalidRecipient,    guildGiftingDonateInvalidRecipient},
        {ServerErrorCode.GuildGiftingDonateAlreadyCompleted,    guildGiftingDonateAlreadyCompleted},
        {ServerErrorCode.GuildGiftingDonateExpired,             guildGiftingDonateExpired},
        {ServerErrorCode.GuildGiftingDonateInvalidDonor,        guildGiftingDonateInvalidDonor},
        {ServerErrorCode.GuildGiftingDonateDontHaveCard,        guildGiftingDonateDontHaveCard},
        {ServerErrorCode.GuildGiftingDonateMaxPerRequest,       guildGiftingDonateMaxPerRequest},
        {ServerErrorCode.GuildGiftingDonateMaxDaily,            guildGiftingDonateMaxDaily},
        {ServerErrorCode.GuildGiftingRequestHasActiveRequest,   guildGiftingRequestHasActiveRequest},
        {ServerErrorCode.GuildGiftingRequestTooSoon,            guildGiftingRequestTooSoon},
        {ServerErrorCode.PartyCantJoinPartyDestroyed,           partyCantJoinPartyDestroyed},
        {ServerErrorCode.PartyCantJoinPartyIsFull,              partyCantJoinPartyIsFull},
        {ServerErrorCode.PartyCantJoinInAnotherParty,           partyCantJoinInAnotherParty},
        {ServerErrorCode.PartyCantLeaveWhileReady,              partyCantLeaveWhileReady},
		{ServerErrorCode.PartyCantSendMessage,                  partyCantSendMsg},
		{ServerErrorCode.PartyCantAdvertise,				    partyCantAdvertise}
	};

	/// <summary>
	/// Looks up errorCode in the static map. It returns true and sets messageRef to the
	/// localized-string ref when the code is found.
	/// </summary>
	public bool TryGetErrorCodeMessage(out ProtoDataRef messageRef)
	{
		ProtoDataRef formatProtoRef;
		// TryGetValue lets an unmapped code return false instead of throwing KeyNotFoundException,
		// as the indexer would.
		bool success = ServerErrorCodeMessages.TryGetValue(errorCode, out formatProtoRef);

		// On a miss TryGetValue leaves formatProtoRef at its default, so messageRef comes back as
		// default(ProtoDataRef) alongside false.
		messageRef = formatProtoRef;

		return success;
    }
    #endregion
}


/// <summary>
/// used exclusively for RpcCalls stuff
/// </summary>
/// <typeparam name="T"></typeparam>
public class RpcResult<T> : RpcResult
{
	#region implicit
	/// <summary>
	/// Payload of a successful call; Fail leaves it at default(T).
	/// </summary>
	public T value;

	/// <summary>
	/// Reading a result as T ignores success. A null result gives default(T), and a failed one
	/// gives whatever value holds, which is default(T) when built by Fail.
	/// </summary>
	public static implicit operator T(RpcResult<T> result)
	{
		if (result == null)
			return default(T);
		return result.value;
	}

	/// <summary>
	/// Lets a method return a plain T, which is wrapped as a success. errorCode stays at its
	/// default, and a null t still counts as success.
	/// </summary>
	public static implicit operator RpcResult<T>(T t)
	{
		return new RpcResult<T>()
		{
			value = t,
			success = true,
			errorDescription = string.Empty
		};
	}

	/// <summary>
	/// Builds a failed result whose description is string.Format(errorDescrip, args). errorCode
	/// stays at its default, so TryGetErrorCodeMessage finds a message only if that default code is
	/// in the map. Literal braces must be doubled, and a placeholder with no matching arg throws
	/// FormatException. Example: Fail("no hero {0}", id) gives errorDescription "no hero " followed
	/// by id.
	/// </summary>
	public static RpcResult<T> Fail(string errorDescrip, params object[] args)
	{
		return new RpcResult<T>()
		{
			success = false,
			errorDescription = string.Format(errorDescrip, args)
		};
	}

	/// <summary>
	/// Same as the other Fail but also sets errorCode. TryGetErrorCodeMessage can then find a
	/// localized message, while errorDescription keeps the formatted detail.
	/// </summary>
	public static RpcResult<T> Fail(ServerErrorCode errorCode, string errorDescrip, params object[] args)
	{
		return new RpcResult<T>()
		{
			success = false,
			errorCode = errorCode,
			errorDescription = string.Format(errorDescrip, args)
		};
	}
    #endregion
}
