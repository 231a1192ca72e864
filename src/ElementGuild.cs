/*
 * Shows a guild panel with its header (icon, name, trophies, online member count) and a single
 * scrolling feed that merges chat messages, card requests, join requests and party ads. It
 * subscribes to GuildManager events while spawned and unsubscribes when despawned. Most of those
 * events rebuild _chatElements through BuildChatElements, which sorts every entry by timestamp and
 * reloads the EnhancedScroller. The scroller then calls back into GetNumberOfCells,
 * GetCellViewSize and GetCellView to size and fill each row. OnTick polls the mobile keyboard and
 * refreshes the card request button and its cooldown timer every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementGuild : PoolObject, IEnhancedScrollerDelegate
{
    [SerializeField] private Image imageGuild = null;
    [SerializeField] private Label textGuildName = null;
    [SerializeField] private Label textMemberCount = null;
    [SerializeField] private Label textTrophies = null;

    [SerializeField] private ButtonKillteam buttonInfo = null;
    [SerializeField] private ButtonKillteam buttonChat = null;
    [SerializeField] private ButtonKillteam buttonRequestCardsActive = null;
    [SerializeField] private ButtonKillteam buttonRequestCardsDisabled = null;
    [SerializeField] private Label textRequestCardsTimer = null;
    [SerializeField] private ButtonKillteam buttonScrollToCardRequestTop = null;
    [SerializeField] private ButtonKillteam buttonScrollToCardRequestBottom = null;
    [SerializeField] private Label textCardRequestsCountTop = null;
    [SerializeField] private Label textCardRequestsCountBottom = null;

    /// <summary>
    /// Cell prefabs for the feed. Only the four non-chat prefabs are read here, and only to cache
    /// their LayoutElement heights for GetCellViewSize.
    /// </summary>
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_ChatMessageMine = null;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_ChatMessageTheirs = null;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_NotifAny = null;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_JoinRequest = null;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_PartyAd = null;
    [SerializeField] private EnhancedScrollerCellView _scrollCellPrefab_CardRequest = null;

    [SerializeField] private EnhancedScroller _scroller = null;

    /// <summary>
    /// Holds an offscreen chat row that GetCellViewSize uses to measure how tall each normal chat
    /// message needs to be.
    /// </summary>
    [SerializeField] private Preview _sampleMessageContainer = null;

    /// <summary>
    /// Open on-screen keyboard on iOS or Android, or null when the player is not typing. OnTick
    /// polls it until it reports done.
    /// </summary>
    TouchScreenKeyboard keyboard;

    /// <summary>
    /// Id of the guild whose name the header last showed. It is cleared on spawn so the first
    /// OnDataUpdated always writes the name.
    /// </summary>
    private string guildId = string.Empty;

    /// <summary>
    /// One feed row. It pairs the time that orders the row with the underlying object: a
    /// GuildChatMessage, GuildCardRequest, GuildJoinRequest or PartyAdvertisement.
    /// </summary>
    class ChatElement
    {
        /// <summary>
        /// Sort key. For party ads this is timestampCreated; for the other kinds it is their own
        /// timestamp.
        /// </summary>
        public DateTime timestamp;
        /// <summary>
        /// Held by reference. GetChatElementIndex finds rows by identity with the guild's own
        /// objects.
        /// </summary>
        public object elementData;

        public ChatElement(DateTime timestamp, object elementData)
        {
            this.timestamp = timestamp;
            this.elementData = elementData;
        }
    }

    /// <summary>
    /// Passed on to DialogGuildInfo when the info button is clicked. It stays null until
    /// SetInfoClickedCallback is called.
    /// </summary>
    private System.Action onClickSettingsCallback = null;

    private ChatElementComparer _chatComparer = new ChatElementComparer();
    /// <summary>
    /// Feed contents in display order. The index in this list is the scroller's data index, so it
    /// must match what was passed to ReloadData.
    /// </summary>
    List<ChatElement> _chatElements = new List<ChatElement>();
    /// <summary>
    /// Preferred heights cached from the prefabs in OnCreate, so sizing a row needs no instance of
    /// that row.
    /// </summary>
    private LayoutElement _cellLayout_ChatNotif;
    private LayoutElement _cellLayout_JoinRequest;
    private LayoutElement _cellLayout_PartyAd;
    private LayoutElement _cellLayout_CardRequest;

    /// <summary>
    /// Measuring instance created in OnSpawnStart. GetCellViewSize needs it, so the scroller must
    /// not reload before spawn.
    /// </summary>
    ElementPartyChat sampleChatMessage = null;

    /// <summary>
    /// Attaches the lifecycle handlers and button listeners, and caches the prefab layouts. Guild
    /// manager events are attached per spawn instead, in OnSpawnStart.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        Tick += OnTick;
        SpawnStart += OnSpawnStart;
        SpawnDone += OnSpawnDone;
        DespawnStart += OnDespawnStart;
        DespawnDone += OnDespawnDone;

        buttonInfo.onClick.AddListener(OnClickInfo);
        buttonChat.onClick.AddListener(OnClickChat);
        buttonRequestCardsActive.onClick.AddListener(OnClickRequestCards);
        buttonScrollToCardRequestTop.onClick.AddListener(OnClickScrollToRequestUp);
        buttonScrollToCardRequestBottom.onClick.AddListener(OnClickScrollToRequestDown);

        _cellLayout_ChatNotif = _scrollCellPrefab_NotifAny.GetComponent<LayoutElement>();
        _cellLayout_JoinRequest = _scrollCellPrefab_JoinRequest.GetComponent<LayoutElement>();
        _cellLayout_PartyAd = _scrollCellPrefab_PartyAd.GetComponent<LayoutElement>();
        _cellLayout_CardRequest = _scrollCellPrefab_CardRequest.GetComponent<LayoutElement>();

        // The scroller pulls row count, sizes and views from this object through
        // IEnhancedScrollerDelegate. Scroll events keep the jump-to-request buttons current.
        _scroller.Delegate = this;
        _scroller.scrollerScrolled += OnScrollerScrolled;
    }

    /// <summary>
    /// Subscribes to guild events and builds the measuring row. It then fills the feed and starts
    /// at the newest entry.
    /// </summary>
    void OnSpawnStart()
    {
        // Resets per-spawn state, because the pooled object can be reused for another guild.
        guildId = string.Empty;
        keyboard = null;

        // Each += here has a matching -= in OnDespawnDone. Without that pairing, a reused object
        // would receive each event several times.
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated += OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildDescriptionUpdated += OnUpdateDescription;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.OnlineMembersUpdated += UpdateOnlineMembers;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.ChatUpdated += OnReceiveMessage;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.PartyAdsUpdated += UpdatePartyAds;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.JoinRequestsUpdated += UpdateJoinRequests;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated += UpdateCardRequests;

        // Clears any sample row left from an earlier spawn before making a new one, so only one
        // measuring row exists.
        UnspawnChildrenOfParent(_sampleMessageContainer.transform);
        sampleChatMessage = SpawnChild<ElementPartyChat>(_sampleMessageContainer,
                             ElementPartyChat.PartyChatYou,
                                    (p) =>
                                    {
                                        ElementPartyChat.Init(p, "Robin", SharedMath.Now, "message text", GuildRole.Member, true);

                                    }).gameObject.GetComponent<ElementPartyChat>();
        // Moves the measuring row out of view. It is kept alive only for its layout calculations.
        _sampleMessageContainer.transform.localPosition = new Vector3(0, 1000.0f);

        // Must run after sampleChatMessage exists, because the reload inside it asks
        // GetCellViewSize for row heights.
        OnDataUpdated();

        // Scrolls to the last row. It is skipped when the feed is empty, because Count - 1 would
        // then be -1.
        if (_chatElements.Count > 0)
            _scroller.JumpToDataIndex(_chatElements.Count - 1, 0, 0);
    }

    /// <summary>
    /// Zero offsets make the rect match its anchors exactly, so the panel fills the area its
    /// anchors define.
    /// </summary>
    void OnSpawnDone()
    {
        RectTransform rectTransform = gameObject.transform as RectTransform;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
    }

    void OnDespawnStart()
    {
        UnspawnChildren();
    }

    /// <summary>
    /// Detaches every handler that OnSpawnStart attached, so a pooled instance gets no updates
    /// while inactive.
    /// </summary>
    void OnDespawnDone()
    {
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.EntireGuildUpdated -= OnDataUpdated;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildDescriptionUpdated -= OnUpdateDescription;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.OnlineMembersUpdated -= UpdateOnlineMembers;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.ChatUpdated -= OnReceiveMessage;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.PartyAdsUpdated -= UpdatePartyAds;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.JoinRequestsUpdated -= UpdateJoinRequests;
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CardRequestsUpdated -= UpdateCardRequests;
    }

    /// <summary>
    /// Runs every frame. It polls the mobile keyboard, then refreshes the request button state, the
    /// friends tab flag and the cooldown countdown.
    /// </summary>
    void OnTick(float deltaTime)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer
         || Application.platform == RuntimePlatform.Android)
        {
            if (keyboard != null)
            {
                if (keyboard.done)
                {
                    string text = keyboard.text;
                    // Text is capped at maxCharactersChatMessage both while typing and on submit.
                    // For example, with a limit of 100 and 120 typed characters, only the first
                    // 100 are kept and sent.
                    if (text.Length > InputFieldConstraints.maxCharactersChatMessage)
                        text = text.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
                    // The keyboard is dropped before sending, so a done keyboard sends at most
                    // once. Text left empty after trimming is not sent.
                    keyboard = null;

                    if (!string.IsNullOrEmpty(text))
                    OnSendMessage(text);
                }
                else
                {
                    if (keyboard.text.Length > InputFieldConstraints.maxCharactersChatMessage)
                        keyboard.text = keyboard.text.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
                }
            }
        }

        // The active and disabled buttons are shown in turn: exactly one is visible, depending on
        // CanRequestCards.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanRequestCards())
        {
            buttonRequestCardsActive.gameObject.SetActive(true);
            buttonRequestCardsActive.interactable = true;
            buttonRequestCardsActive.disabled = false;
            buttonRequestCardsDisabled.gameObject.SetActive(false);
            TabFriends.SetCardRequestAvailable(true);
        }
        else
        {
            buttonRequestCardsActive.gameObject.SetActive(false);
            buttonRequestCardsDisabled.gameObject.SetActive(true);
            buttonRequestCardsDisabled.interactable = false;
            buttonRequestCardsDisabled.disabled = true;

            TabFriends.SetCardRequestAvailable(false);
        }

        // The countdown is only shown while requests are blocked. If timeLastCardRequest does not
        // parse, the timer keeps its previous value.
        if (buttonRequestCardsDisabled.gameObject.activeSelf)
        {
            DateTime cardRequestTime = SharedMath.Now;

            if (DateTime.TryParse(ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.timeLastCardRequest, out cardRequestTime))
            {
                // Unlock time is the last request time plus the tuned cooldown. For example, a
                // request 45 minutes ago with a 60 minute cooldown gives 15 minutes on the timer.
                // The result is negative once the unlock time has passed.
                DateTime dateCanSend = cardRequestTime.AddMinutes(ProtoSingleton<ProtoMetagameTuning>.inst.guildCardRequestCooldownMinutes);
                TimeSpan timeUntilCanRequest = dateCanSend - SharedMath.Now;
                textRequestCardsTimer.SetTime(timeUntilCanRequest);
            }
        }
    }

    /// <summary>
    /// Loads the icon sprite for the guild's iconIndex. The index must be a valid position in the
    /// guildIcons list.
    /// </summary>
    void OnUpdateDescription()
    {
        imageGuild.sprite = AssetManager.Load<Sprite>(ProtoSingleton<ProtoGuildIconList>.inst.guildIcons[ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.iconIndex]);
    }

    /// <summary>
    /// Full refresh after the whole guild changes. It does nothing when there is no guild;
    /// otherwise it updates the header, member count and feed.
    /// </summary>
    void OnDataUpdated()
    {
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild == null)
            return;

        // Sets the same button state as OnTick, so the panel is right before the first tick.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanRequestCards())
        {
            buttonRequestCardsActive.gameObject.SetActive(true);
            buttonRequestCardsActive.interactable = true;
            buttonRequestCardsActive.disabled = false;
            buttonRequestCardsDisabled.gameObject.SetActive(false);
        }
        else
        {
            buttonRequestCardsActive.gameObject.SetActive(false);
            buttonRequestCardsDisabled.gameObject.SetActive(true);
            buttonRequestCardsDisabled.interactable = false;
            buttonRequestCardsDisabled.disabled = true;
        }

        OnUpdateDescription();

        // The name is only written when the guild id changes. Trophies are rewritten on every
        // update.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId != guildId)
        {
            guildId = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId;
            textGuildName.SetExact(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildName);
        }
        textTrophies.SetNum(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.trophies);

        UpdateOnlineMembers();
        BuildChatElements();
    }

    /// <summary>
    /// Shows online members against the fixed maximum guild size, for example 12 of
    /// GuildBaseInfo.MAX_NUM_MEMBERS.
    /// </summary>
    void UpdateOnlineMembers()
    {
        int numOnlineMembers = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GetNumOnlineMembers();
        textMemberCount.SetXOfY(numOnlineMembers, GuildBaseInfo.MAX_NUM_MEMBERS);
    }

    void OnClickInfo()
    {
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
            DialogGuildInfo.Spawn(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId, onClickSettingsCallback);
    }

    /// <summary>
    /// On mobile this only opens the keyboard. The message is sent later from OnTick once the
    /// keyboard reports done.
    /// </summary>
    void OnClickChat()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer
         || Application.platform == RuntimePlatform.Android)
        {
            keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
        }
        else
        {
            string message = string.Empty;
            int randString = UnityEngine.Random.Range(1, 80);
            for (int i = 0; i < randString; ++i)
            {
                message += "test ";
            }
            OnSendMessage(message);
        }
    }

    /// <summary>
    /// Does nothing without a guild or while the cooldown is running, which covers clicks that
    /// arrive before the button state updates.
    /// </summary>
    void OnClickRequestCards()
    {
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild == null
         || !ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanRequestCards())
            return;

        // The dialog calls back with the chosen character. Its id is sent as the donation request,
        // the button is disabled at once, and the feed jumps to the bottom where the new request
        // will show.
        DialogRequestCards.Spawn((ProtoCharacter p) =>
        {
            ClientMetagameNetworkManager.SubManager<GuildManager>.inst.RequestCardDonation(p.id);
            buttonRequestCardsActive.interactable = false;

            _scroller.JumpToScrollPct(1.0f);
        });
    }

    /// <summary>
    /// Sends the text to the guild. The message appears when ChatUpdated comes back and
    /// OnReceiveMessage rebuilds the feed.
    /// </summary>
    void OnSendMessage(string message)
    {
        ClientMetagameNetworkManager.SubManager<GuildManager>.inst.GuildChat(message);
    }


    /// <summary>
    /// Rebuilds the feed first, then jumps to the bottom only when the new message is a normal chat
    /// from the local player. This way the sender sees their own message even when scrolled up.
    /// Other players' messages leave the scroll position alone, unless BuildChatElements was
    /// already at the bottom.
    /// </summary>
    void OnReceiveMessage(GuildChatMessage guildChatMessage)
    {
        BuildChatElements();

        // Normal messages carry their sender and text in a JSON customObject. A message that fails
        // to convert is logged, and the rebuild has already happened by then.
        if (guildChatMessage.chatType == GuildChatType.Normal)
        {
            JObject customjObject = guildChatMessage.customObject as JObject;

            if (customjObject == null)
            {
                Debug.LogError("failed to parse custom object");
                return;
            }

            GuildChatMessageNormal guildChatMessageNormal = customjObject.ToObject<GuildChatMessageNormal>();

            if (guildChatMessageNormal == null)
            {
                Debug.LogError("guildChatMessageNormal == null");
                return;
            }

            if (guildChatMessageNormal.playerId == ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId)
            {
                _scroller.JumpToScrollPct(1.0f);
            }
        }
    }

    /// <summary>
    /// Keeps the friends tab's message markers in step with party ads. This has to happen before
    /// the rebuild, because _chatElements still holds the previous set of ads and is the only
    /// record of what was shown.
    /// </summary>
    void UpdatePartyAds()
    {
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
        {
            // Created only when an ad has gone, so the common case allocates nothing.
            List<PartyAdvertisement> removedAds = null;
            foreach (ChatElement chatElement in _chatElements)
            {
                PartyAdvertisement partyAd = chatElement.elementData as PartyAdvertisement;
                if (partyAd != null)
                {
                    // An ad shown before but missing from the guild's partyAds is gone. Its marker
                    // is removed under its timestampCreated.
                    if (!ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.partyAds.ContainsKey(partyAd.partyId))
                    {
                        if (removedAds == null)
                            removedAds = new List<PartyAdvertisement>();

                        removedAds.Add(partyAd);
                    }
                }
            }

            // Removals are done after the loop, so TabFriends is changed only once the scan of
            // _chatElements is complete.
            if (removedAds != null)
            {
                foreach (PartyAdvertisement partyAd in removedAds)
                {
                    TabFriends.RemoveMessage(partyAd.timestampCreated);
                }
            }

            // New ads are those whose instance is not yet a row. A marker is added only when the
            // local player is in no party and the ad is not their own.
            foreach (PartyAdvertisement partyAd in ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.partyAds.Values)
            {
                if (GetChatElementIndex(partyAd) == -1)
                {
                    // does not have this element yet
                    if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party == null && partyAd.playerId != ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId)
                    {
                        TabFriends.AddMessage(partyAd.timestampCreated);
                    }
                }
            }
        }

        // Rebuilt last, so the next call to this method compares against the ads now shown.
        BuildChatElements();
    }

    void UpdateJoinRequests()
    {
        BuildChatElements();
    }

    /// <summary>
    /// Checks card request rows against the guild's current requests. The rebuild is skipped when
    /// any visible row has expired or disappeared.
    /// </summary>
    void UpdateCardRequests()
    {
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
        {
            List<ChatElement> removalList = null;

            // Rows outside StartCellViewIndex to EndCellViewIndex are skipped. Only requests
            // currently on screen are checked.
            for (int i = 0; i < _chatElements.Count; i++)
            {
                ChatElement chatElement = _chatElements[i];
                GuildCardRequest guildCardRequest = chatElement.elementData as GuildCardRequest;
                if (guildCardRequest != null)
                {
                    // Looks the request up again by player id. A missing entry becomes null and is
                    // treated the same as an inactive one.
                    if (!ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.cardRequests.TryGetValue(guildCardRequest.playerId, out guildCardRequest))
                        guildCardRequest = null;

                    // if this is currently on-screen, don't remove it and let the animation control it.
                    if (i < _scroller.StartCellViewIndex || i > _scroller.EndCellViewIndex)
                        continue;

                    if (guildCardRequest == null || !guildCardRequest.IsActive())
                    {
                        if (removalList == null)
                            removalList = new List<ChatElement>();

                        removalList.Add(chatElement);
                    }
                }
            }

            // With no visible expired request, the feed is rebuilt at once. Otherwise the rebuild
            // comes from OnDespawnedExpiredCardRequest, which GetCellView hands to every card
            // request cell.
            if (removalList == null)
            {
                BuildChatElements();
            }
        }
    }

    /// <summary>
    /// Stores the action passed on to the guild info dialog on later clicks. Calling it again
    /// replaces the earlier action.
    /// </summary>
    public void SetInfoClickedCallback(System.Action onClickSettingsCallback)
    {
        this.onClickSettingsCallback = onClickSettingsCallback;
    }

    /// <summary>
    /// Linear search by reference. It returns -1 when absent, so an equal object that is a
    /// different instance does not count as present.
    /// </summary>
    int GetChatElementIndex(object element)
    {
        for (int i = 0; i < _chatElements.Count; ++i)
        {
            ChatElement existing = _chatElements[i];
            if (existing.elementData == element)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Orders rows by timestamp, and breaks ties by an id assigned to each row the first time the
    /// comparer sees it. That keeps comparisons consistent for equal timestamps, which List.Sort
    /// needs because it is not stable.
    /// </summary>
    class ChatElementComparer : IComparer<ChatElement>
    {
        /// <summary>
        /// ObjectIDGenerator hands out increasing ids on first sight and keeps references to every
        /// object it has seen. The generator lives as long as this comparer, so ids persist across
        /// sorts.
        /// </summary>
        private readonly System.Runtime.Serialization.ObjectIDGenerator idGenerator
            = new System.Runtime.Serialization.ObjectIDGenerator();

        public int Compare(ChatElement x, ChatElement y)
        {
            // Timestamps decide whenever they differ. For example, a row at 10:01 sorts after one
            // at 10:00 whatever its id.
            if (x.timestamp != y.timestamp)
                return x.timestamp.CompareTo(y.timestamp);

            // firstTime is not needed; only the ids are compared. The row seen first gets the
            // smaller id and sorts earlier among equals.
            bool firstTime;
            long xid = idGenerator.GetId(x, out firstTime);
            long yid = idGenerator.GetId(y, out firstTime);
            return xid.CompareTo(yid);
        }
    }

    /// <summary>
    /// Rebuilds the whole feed from the guild's current data, sorts it and reloads the scroller. It
    /// then restores the bottom position if the view was at the bottom, and refreshes the request
    /// indicators.
    /// </summary>
    void BuildChatElements()
    {
        // Read before Clear, while Count still describes the old list. For example, with 10 rows
        // and row 9 visible last, the view was at the bottom and will be returned there.
        bool scrollToBottom = (_scroller.EndCellViewIndex == _chatElements.Count - 1);

        int numCardRequestsDonatable = 0;

        // Without a guild the list stays empty and the scroller reloads with no rows.
        _chatElements.Clear();
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
        {
            foreach (GuildChatMessage chatMessage in ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.chatMessages)
            {
                ChatElement chatElement = new ChatElement(chatMessage.timestamp, chatMessage);
                _chatElements.Add(chatElement);
            }

            // Only active card requests become rows. Of those, the ones the local player can
            // donate to are counted for the friends tab.
            foreach (GuildCardRequest cardRequest in ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.cardRequests.Values)
            {
                if (cardRequest.IsActive())
                {
                    ChatElement chatElement = new ChatElement(cardRequest.timestamp, cardRequest);
                    _chatElements.Add(chatElement);

                    if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanDonateCardToMember(cardRequest))
                        numCardRequestsDonatable++;
                }
            }

            foreach (GuildJoinRequest joinRequest in ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.joinRequests.Values)
            {
                ChatElement chatElement = new ChatElement(joinRequest.timestamp, joinRequest);
                _chatElements.Add(chatElement);
            }

            // Inactive party ads are left out. Join requests are all shown.
            foreach (PartyAdvertisement partyAd in ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.partyAds.Values)
            {
                if (partyAd.IsActive())
                {
                    ChatElement chatElement = new ChatElement(partyAd.timestampCreated, partyAd);
                    _chatElements.Add(chatElement);
                }
            }
        }

        // Rows are gathered by kind, so sorting is what interleaves them in time order, oldest
        // first.
        _chatElements.Sort(_chatComparer);

        // The scroller asks for counts, sizes and views again from the new list, so every index it
        // held before is stale after this call.
        _scroller.ReloadData();

        if (scrollToBottom)
        {
            _scroller.JumpToScrollPct(1.0f);
        }

        // Visible indices may have changed after the reload, so the above and below counts are
        // recomputed.
        UpdateCardRequestScrollButtons();

        TabFriends.SetCardRequestDonatable(numCardRequestsDonatable);
    }

    /// <summary>
    /// The scroller's row count. It always equals _chatElements.Count, so data indices map directly
    /// into the list.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _chatElements.Count;
    }

    /// <summary>
    /// Normal chat rows are measured from their text with the offscreen sample row. Every other
    /// kind uses its prefab's cached preferred height. A row that cannot be read returns 0 and
    /// takes no space.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        ChatElement chatElement = _chatElements[dataIndex];

        float size = 0.0f;
        // Every chat type except Normal shares the notification height, whatever notification it
        // is.
        if (chatElement.elementData is GuildChatMessage)
        {
            GuildChatMessage guildChatMessage = chatElement.elementData as GuildChatMessage;

            if (guildChatMessage.chatType == GuildChatType.Normal)
            {
                JObject customjObject = guildChatMessage.customObject as JObject;

                if (customjObject == null)
                {
                    Debug.LogError("failed to parse custom object");
                    return 0.0f;
                }

                GuildChatMessageNormal guildChatMessageNormal = customjObject.ToObject<GuildChatMessageNormal>();

                if (guildChatMessageNormal == null)
                {
                    Debug.LogError("guildChatMessageNormal == null");
                    return 0.0f;
                }

                size = sampleChatMessage.GetPreferredHeightForMessage(guildChatMessageNormal.message);
            }
            else
            {
                size = _cellLayout_ChatNotif.preferredHeight;
            }
        }
        else if (chatElement.elementData is GuildCardRequest)
        {
            size = _cellLayout_CardRequest.preferredHeight;
        }
        else if (chatElement.elementData is GuildJoinRequest)
        {
            size = _cellLayout_JoinRequest.preferredHeight;
        }
        else if (chatElement.elementData is PartyAdvertisement)
        {
            size = _cellLayout_PartyAd.preferredHeight;
        }
        else
        {
            Debug.LogError("unknown element type! _wtf_");
        }

        return size;
    }


    /// <summary>
    /// Picks and fills a pooled cell by row kind. Normal chat uses the mine or theirs layout by
    /// sender, and notifications use a layout per chat type. It returns null after logging when the
    /// data cannot be read or the kind is unknown.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        ChatElement chatElement = _chatElements[dataIndex];

        if (chatElement.elementData is GuildChatMessage)
        {
            GuildChatMessage guildChatMessage = chatElement.elementData as GuildChatMessage;

            if (guildChatMessage.chatType == GuildChatType.Normal)
            {
                JObject customjObject = guildChatMessage.customObject as JObject;

                if (customjObject == null)
                {
                    Debug.LogError("failed to parse custom object");
                    return null;
                }

                GuildChatMessageNormal guildChatMessageNormal = customjObject.ToObject<GuildChatMessageNormal>();

                if (guildChatMessageNormal == null)
                {
                    Debug.LogError("guildChatMessageNormal == null");
                    return null;
                }

                // The sender's id is compared with the local player's id to choose the mine
                // layout. Both layouts get the same data.
                if (guildChatMessageNormal.playerId == ClientMetagameNetworkManager.inst.playerId)
                {
                    return scroller.GetCellView<ElementPartyChat>(ElementPartyChat.PartyChatYou, (p) =>
                    {
                        ElementPartyChat.Init(p, guildChatMessageNormal.playerName, guildChatMessage.timestamp, guildChatMessageNormal.message, guildChatMessageNormal.playerRole, true);
                    });
                }
                else
                {
                    return scroller.GetCellView<ElementPartyChat>(ElementPartyChat.PartyChatThem, (p) =>
                    {
                        ElementPartyChat.Init(p, guildChatMessageNormal.playerName, guildChatMessage.timestamp, guildChatMessageNormal.message, guildChatMessageNormal.playerRole, true);
                    });
                }
            }
            else
            {
                // Notification messages carry both the subordinate and superior players in their
                // JSON customObject. Every notification layout is filled from those four fields.
                JObject customjObject = guildChatMessage.customObject as JObject;

                if (customjObject == null)
                {
                    Debug.LogError("failed to parse custom object");
                    return null;
                }

                GuildChatMessageNotification guildChatMessageNotification = customjObject.ToObject<GuildChatMessageNotification>();

                if (guildChatMessageNotification == null)
                {
                    Debug.LogError("guildChatMessageNotification == null");
                    return null;
                }

                // Each listed type has its own cell layout. A type not listed here falls through
                // to the error log and returns null.
                switch (guildChatMessage.chatType)
                {
                    case GuildChatType.Demotion:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifDemotion, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.Joined:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifJoined, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.Kicked:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifKicked, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.Promotion:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifPromotion, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.Left:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifLeft, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.JoinAccept:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifJoinAccept, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.JoinReject:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifJoinReject, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                    case GuildChatType.Created:
                        return scroller.GetCellView<ElementGuildChatNotif>(ElementGuildChatNotif.GuildChatNotifCreated, (p) =>
                        {
                            ElementGuildChatNotif.Init(p, guildChatMessage.chatType, guildChatMessageNotification.playerIdSubordinate, guildChatMessageNotification.playerNameSubordinate, 
                                guildChatMessageNotification.playerIdSuperior, guildChatMessageNotification.playerNameSuperior);
                        }) as ElementGuildChatNotif;
                }

                Debug.LogError("unknown notif type!");
                return null;
            }
        }
        else if (chatElement.elementData is GuildCardRequest)
        {
            // The cell gets OnDespawnedExpiredCardRequest, which rebuilds the feed when the cell
            // invokes it.
            GuildCardRequest cardRequest = chatElement.elementData as GuildCardRequest;
            return scroller.GetCellView<ElementGuildChatCardRequest>((p) =>
            {
                ElementGuildChatCardRequest.Init(p, cardRequest, OnDespawnedExpiredCardRequest);
            }) as ElementGuildChatCardRequest;
        }
        else if (chatElement.elementData is GuildJoinRequest)
        {
            // Join request cells get plain values copied out of the request rather than the
            // request object.
            GuildJoinRequest joinRequest = chatElement.elementData as GuildJoinRequest;
            return scroller.GetCellView<ElementGuildChatJoinRequest>((p) =>
            {
                ElementGuildChatJoinRequest.Init(p, joinRequest.playerId, joinRequest.playerName, joinRequest.message);
            }) as ElementGuildChatJoinRequest;
        }
        else if (chatElement.elementData is PartyAdvertisement)
        {
            PartyAdvertisement partyAd = chatElement.elementData as PartyAdvertisement;
            return scroller.GetCellView<ElementGuildChatPartyInvite>((p) =>
            {
                p.Init(partyAd);
            }) as ElementGuildChatPartyInvite;
        }
        else
        {
            Debug.LogError("unknown element type! _wtf_");
            return null;
        }
    }

    /// <summary>
    /// Runs on every scroll, because the rows counted as above or below the view change with the
    /// scroll position.
    /// </summary>
    void OnScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
    {
        UpdateCardRequestScrollButtons();
    }

    /// <summary>
    /// Counts requests the local player can donate to that lie wholly above or below the visible
    /// rows. It shows a jump button with the count on each side that has any. For example, with
    /// rows 5 to 9 visible and donatable requests at rows 2 and 12, each side shows 1.
    /// </summary>
    void UpdateCardRequestScrollButtons()
    {
        int numCardRequestsAbove = 0;
        int numCardRequestsBelow = 0;

        for (int i = 0; i < _chatElements.Count; ++i)
        {
            ChatElement chatElement = _chatElements[i];
            GuildCardRequest cardRequest = chatElement.elementData as GuildCardRequest;
            if (cardRequest != null)
            {
                bool isDonationCandidate = ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanDonateCardToMember(cardRequest);

                if (isDonationCandidate)
                {
                    // Rows between StartCellViewIndex and EndCellViewIndex are on screen and count
                    // for neither side.
                    if (i < _scroller.StartCellViewIndex)
                    {
                        ++numCardRequestsAbove;
                    }
                    else if (i > _scroller.EndCellViewIndex)
                    {
                        ++numCardRequestsBelow;
                    }
                }
            }
        }

        textCardRequestsCountTop.SetNum(numCardRequestsAbove);
        textCardRequestsCountBottom.SetNum(numCardRequestsBelow);

        buttonScrollToCardRequestTop.gameObject.SetActive(numCardRequestsAbove > 0);
        buttonScrollToCardRequestBottom.gameObject.SetActive(numCardRequestsBelow > 0);
    }

    /// <summary>
    /// Cell callback for an expired request. It rebuilds so the row disappears, which covers
    /// rebuilds that UpdateCardRequests skipped.
    /// </summary>
    void OnDespawnedExpiredCardRequest()
    {
        BuildChatElements();
    }

    /// <summary>
    /// Searches backwards from the first visible row, that row included, for the nearest donatable
    /// request. It then eases to it over half a second.
    /// </summary>
    void OnClickScrollToRequestUp()
    {
        int dataIndexToScrollTo = -1;
        // The start index is inclusive, so a donatable request in the first visible row is picked
        // before any row above it.
        for (int i = _scroller.StartCellViewIndex; i >= 0; --i)
        {
            GuildCardRequest cardRequest = _chatElements[i].elementData as GuildCardRequest;
            if (cardRequest != null)
            {
                if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanDonateCardToMember(cardRequest))
                {
                    dataIndexToScrollTo = i;
                    break;
                }
            }
        }

        if (dataIndexToScrollTo == -1)
            Debug.LogError("How did I not find a request to scroll to? This should be disabled if so");
        else
            _scroller.JumpToDataIndex(dataIndexToScrollTo, 0, 0, true, EnhancedScroller.TweenType.easeInOutQuad, 0.5f);
    }

    /// <summary>
    /// Searches forwards from the last visible row, that row included, for the nearest donatable
    /// request. It eases there the same way as the upward search.
    /// </summary>
    void OnClickScrollToRequestDown()
    {
        int dataIndexToScrollTo = -1;
        // For example, with rows 5 to 9 visible and donatable requests at rows 9 and 12, row 9 is
        // chosen, because the search starts inside the view.
        for (int i = _scroller.EndCellViewIndex; i < _chatElements.Count; ++i)
        {
            GuildCardRequest cardRequest = _chatElements[i].elementData as GuildCardRequest;
            if (cardRequest != null)
            {
                if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.CanDonateCardToMember(cardRequest))
                {
                    dataIndexToScrollTo = i;
                    break;
                }
            }
        }

        if (dataIndexToScrollTo == -1)
            Debug.LogError("How did I not find a request to scroll to? This should be disabled if so");
        else
            _scroller.JumpToDataIndex(dataIndexToScrollTo, 0, 0, true, EnhancedScroller.TweenType.easeInOutQuad, 0.5f);
    }
}
