/*
 * Runs the party screen: three roster slots, party chat, leave and ready buttons, and a toggle for
 * advertising the party in the player's guild. OnSpawnStart spawns the slots and hooks page
 * changes, chat and data updates. It then replays stored messages and refreshes, and OnDespawnDone
 * removes the same hooks. OnTick keeps the panel stretched over its parent and turns finished
 * mobile keyboard input into chat sends. It also hides the leave button while ready and leaves the
 * party once when it becomes invalid. Button presses call PartyManager, whose data updates come
 * back through Refresh.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

[HardcodedScriptIsPrefabName]
public class ElementPartyMode : PoolObject
{
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef partyExpiredString = new ProtoDataRef("UI_Party_ExpiredAndLeaving");

    [HardcodedProtoDataReference(typeof(ProtoCurve))]
    private static ProtoDataRef scrollCurveRef = new ProtoDataRef("CURVE_CircleIn");

    [SerializeField]
    private Preview characterPreviews   = null;

    [SerializeField]
    private Preview previewChat                 = null;
    [SerializeField]
    private ButtonKillteam buttonChat           = null;
    [SerializeField]
    private ButtonKillteam buttonLeaveParty     = null;
    [SerializeField]
    private ButtonKillteam buttonReady          = null;
    [SerializeField]
    private ScrollRect scrollRect               = null;
    [SerializeField]
    private ButtonKillteam toggleAdvertiseButton          = null;
    [SerializeField]
    private GameObject toggleAdvertiseCheckRoot           = null;
    [SerializeField]
    private Label labelGameModeTitle            = null;

    /// <summary>
    /// Non-null only while an on-screen keyboard opened by OnClickChat is waiting to be read.
    /// </summary>
    private TouchScreenKeyboard keyboard = null;
    /// <summary>
    /// Makes sure the expired-party tip and leave request happen only once per spawn.
    /// </summary>
    private bool isLeavingParty = false;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonChat.onClick.AddListener(OnClickChat);
        buttonLeaveParty.onClick.AddListener(OnClickLeaveParty);
        buttonReady.onClick.AddListener(OnClickReady);

        toggleAdvertiseButton.onClick.AddListener(OnGuildAdClick);
        // Initial visibility from guild membership at creation; Refresh may change it later.
        if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
        {
            toggleAdvertiseButton.gameObject.SetActive(true);
        }
        else
        {
            toggleAdvertiseButton.gameObject.SetActive(false);
        }

        Tick            += OnTick;
        SpawnStart      += OnSpawnStart;
        DespawnDone     += OnDespawnDone;
    }
    
    private void OnSpawnStart()
    {
        // Reset on each spawn because the screen is a pooled object.
        keyboard = null;
        isLeavingParty = false;

        // Create the 3 characters, their visuals will update from party updates
        for(int i = 0; i < 3; ++i)
        {
            SpawnChild<ElementParty>(characterPreviews, (p) =>
            {
                // Slot i shows party member i; ElementParty.Init draws it immediately.
                ElementParty.Init(p, i);
            });
        }

        PanelMaster.Instance.scrollSnapRect.PageChanged += OnTabChanged;

        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.PartyChatUpdated += OnReceiveMessage;
        ClientMetagameNetworkManager.inst.DataUpdated += Refresh;

        // Reads party.eventId with no null check, so the screen expects a party to exist when it
        // is spawned.
        MetaEvent metaEvent = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.eventId);
        ProtoGameMode mode  = ProtoGameMode.GetDataForMode(metaEvent.mode);
        labelGameModeTitle.Set(mode.name);

        // Replays the stored chat history so reopening the screen shows earlier messages.
        foreach(PartyManager.PartyMessage message in ClientMetagameNetworkManager.SubManager<PartyManager>.inst.partyMessages)
        {
            SpawnChatMessage(message);
        }
        // A vertical normalized position of 0 is the bottom of the scroll view, where the newest
        // messages sit.
        SetScrollPosition(0);
        
        Refresh();
    }
    
    private void OnDespawnDone()
    {
        PanelMaster.Instance.scrollSnapRect.PageChanged -= OnTabChanged;
        
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.PartyChatUpdated -= OnReceiveMessage;
        ClientMetagameNetworkManager.inst.DataUpdated -= Refresh;
    }
    
    private void OnTick(float deltaTime)
    {
        // resize layout
        RectTransform selfRect = gameObject.transform as RectTransform;
        // Anchors are rewritten only when they are not already full-stretch, and offsets are
        // zeroed so the panel fills its parent.
        if (selfRect.anchorMin.x != 0
            || selfRect.anchorMin.y != 0
            || selfRect.anchorMax.x != 1
            || selfRect.anchorMax.y != 1)
        {
            selfRect.anchorMin = Vector2.zero;
            selfRect.anchorMax = Vector2.one;
            selfRect.offsetMax = Vector2.zero;
            selfRect.offsetMin = Vector2.zero;
        }

        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            if(keyboard != null)
            {
                if(keyboard.done)
                {
                    // Once the keyboard is done, its text is cut to the chat length limit and sent
                    // only if non-empty.
                    string enteredText = keyboard.text;

                    if(enteredText.Length > InputFieldConstraints.maxCharactersChatMessage)
                    {
                        enteredText = enteredText.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
                    }

                    // Cleared before sending so the same keyboard is not read again on the next
                    // tick.
                    keyboard = null;

                    if(!string.IsNullOrEmpty(enteredText))
                    {
                        OnSendMessage(enteredText);
                    }
                }
                else if(keyboard.text.Length > InputFieldConstraints.maxCharactersChatMessage)
                {
                    // While typing, the text is cut back to the limit as it goes.
                    keyboard.text = keyboard.text.Substring(0, InputFieldConstraints.maxCharactersChatMessage);
                }
            }
        }

        if(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null)
        {
            PartyMember me = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.GetMe();
            // A ready member cannot leave; the leave button returns once they are no longer ready.
            if(me.status == PartyStatus.Ready)
            {
                buttonLeaveParty.gameObject.SetActive(false);
            }
            else
            {
                buttonLeaveParty.gameObject.SetActive(true);
            }

            // The flag stops this firing every tick while the party is still set and the leave is
            // in progress.
            if(!ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.IsValid && !isLeavingParty)
            {
                isLeavingParty = true;
                TipText.Spawn(partyExpiredString);
                ClientMetagameNetworkManager.SubManager<PartyManager>.inst.LeaveParty();
            }
        }
    }
    
    private void OnClickChat()
    {
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
        {
            keyboard = TouchScreenKeyboard.Open(string.Empty);
        }
        else
        {
            string message = string.Empty;

            // On non-mobile platforms a message of "test " repeated 1 to 79 times is sent, because
            // the integer Random.Range leaves out its upper bound.
            int numChars = UnityEngine.Random.Range(1, 80);
            for(int i = 0; i < numChars; ++i)
            {
                message += "test ";
            }

            OnSendMessage(message);
        }
    }

    private void OnClickLeaveParty()
    {
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.LeaveParty();
    }

    private void OnClickReady()
    {
        // ToggleReady returns the local member after toggling; that member's new status is then
        // sent on.
        PartyMember me = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.ToggleReady();
        if(me == null)
        {
            Debug.LogError("failed to get party member for ready");
            return;
        }

        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(me.status);
    }

    public void OnGuildAdClick()
    {
        if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null)
        {
            // Asks for the opposite of what the check mark shows, then locks the button until the
            // next Refresh, so repeated clicks cannot send conflicting requests.
            ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetAdvertisePartyInGuild(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.partyId, !toggleAdvertiseCheckRoot.activeSelf);
            toggleAdvertiseButton.interactable = false;
        }
    }
    
    public void SetScrollPosition(float scrollPosition)
    {
        StartCoroutine(SetScrollPositionCoroutine(scrollPosition));
    }
    
    /// <summary>
    /// Waits two frames for layout, gives up if the user is scrolling, then eases to the target
    /// over 0.333 seconds along the curve.
    /// </summary>
    private IEnumerator SetScrollPositionCoroutine(float scrollPosition)
    {
        // wait a couple frames workaround issue with vertical layout group + scrollview issue where the size is not correct
        yield return null;
        yield return null;
        
        // Do lerp to scroll position
        ProtoCurve ScrollCurve          = scrollCurveRef.Data<ProtoCurve>();
        const float ScrollAnimationTime = 0.333f;
        
        if(scrollRect.velocity != Vector2.zero)
        {
            // no one likes to have the scroll pulled when scrolling
            yield break;
        }
        
        float startScrollPosition   = scrollRect.verticalNormalizedPosition;
        float currentScrollPosition = startScrollPosition;
        float t                     = 0;
        
        // Mathf.Lerp clamps its factor to 0..1, so once the curve value reaches 1 the position
        // equals the target and the loop stops; if it already starts at the target, nothing runs.
        while(currentScrollPosition != scrollPosition)
        {
            t += Time.deltaTime;
            
            // Example: 0.1667 seconds in, the factor is the curve at 0.5.
            currentScrollPosition = Mathf.Lerp(startScrollPosition, scrollPosition, ScrollCurve.Evaluate(t / ScrollAnimationTime));
            scrollRect.verticalNormalizedPosition = currentScrollPosition;
            yield return null;
        }
    }

    private void OnSendMessage(string message)
    {
        ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SendPartyMsg(message);
    }

    private void OnReceiveMessage(PartyManager.PartyMessage newMessage)
    {
        // New messages are appended and the view eases to the bottom, unless the user is
        // scrolling.
        SpawnChatMessage(newMessage);
        SetScrollPosition(0);
    }

    private void SpawnChatMessage(PartyManager.PartyMessage newMessage)
    {
        // Own messages use the "You" prefab and others the "Them" prefab; joined and created
        // notices share one notice prefab, left notices use another, and other types spawn
        // nothing.
        switch(newMessage._type)
        {
            case PartyManager.PartyMessage.MessageType.Normal:
            {
                if(newMessage._senderId == ClientMetagameNetworkManager.inst.playerId)
                {
                    // spawn the message on the right side
                    SpawnChild<ElementPartyChat>(previewChat, ElementPartyChat.PartyChatYou, (p) =>
                    {
                        ElementPartyChat.Init(p, newMessage._senderName, newMessage._sentTime, newMessage._message, GuildRole.Member, false);
                    });
                }
                else
                {
                    // spawn the message on the left side
                    SpawnChild<ElementPartyChat>(previewChat, ElementPartyChat.PartyChatThem, (p) =>
                    {
                        ElementPartyChat.Init(p, newMessage._senderName, newMessage._sentTime, newMessage._message, GuildRole.Member, false);
                    });
                }
                break;
            }
            case PartyManager.PartyMessage.MessageType.NotifJoined:
            case PartyManager.PartyMessage.MessageType.NotifCreated:
            {
                SpawnChild<ElementGuildChatNotif>(previewChat, ElementGuildChatNotif.GuildChatNotifJoined, (p) =>
                {
                    ElementGuildChatNotif.InitPartyNotif(p, newMessage._type, newMessage._senderName);
                });
                break;
            }
            case PartyManager.PartyMessage.MessageType.NotifLeft:
            {
                SpawnChild<ElementGuildChatNotif>(previewChat, ElementGuildChatNotif.GuildChatNotifLeft, (p) =>
                {
                    ElementGuildChatNotif.InitPartyNotif(p, newMessage._type, newMessage._senderName);
                });
                break;
            }
        }
    }

    private void Refresh()
    {
        // The check mark shows only when the party, its guild ad list and the player's guild all
        // exist and the list holds that guild's id.
        if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null && ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.guildAdIds != null && ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
        {
            if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.guildAdIds.Contains(ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild.guildId))
            {
                toggleAdvertiseCheckRoot.SetActive(true);
            }
            else
            {
                toggleAdvertiseCheckRoot.SetActive(false);
            }
        }
        else
        {
            toggleAdvertiseCheckRoot.SetActive(false);
        }

        // Re-enabled on every data update, ending the lock set in OnGuildAdClick.
        toggleAdvertiseButton.interactable = true;
        if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null)
        {
            // A full party hides the toggle; a party with room shows it only with a guild, and
            // without one its visibility is left as it was.
            if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party.members.Count >= PartyData.MAXNUM_PARTY_MEMBERS)
            {
                toggleAdvertiseButton.gameObject.SetActive(false);
            }
            else
            {
                if (ClientMetagameNetworkManager.SubManager<GuildManager>.inst.guild != null)
                {
                    toggleAdvertiseButton.gameObject.SetActive(true);
                }
            }
        }
    }

    private void OnTabChanged(int newTabIndex, bool instant)
    {
        // Page index 2 counts as the party screen; any other page reports the member as on another
        // screen.
        if (newTabIndex == 2)
        {
            ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(PartyStatus.PartyScreen);
        }
        else
        {
            ClientMetagameNetworkManager.SubManager<PartyManager>.inst.SetPartyMemberStatus(PartyStatus.OtherScreen);
        }
    }
}
