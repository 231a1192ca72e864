/*
 * Displays one party chat message as a scroller cell, using one of two prefab assets for messages
 * sent by the local player or by others. Init fills sender name, role label and text, and resizes
 * the bubble so the whole message fits; every tick then redraws how long ago the message was sent.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

public class ElementPartyChat : EnhancedScrollerCellView
{
    [HardcodedAssetReference(typeof(GameObject))]
    public static readonly AssetManagerRef PartyChatYou = new AssetManagerRef("ElementPartyChatYou");

    [HardcodedAssetReference(typeof(GameObject))]
    public static readonly AssetManagerRef PartyChatThem = new AssetManagerRef("ElementPartyChatThem");
       
    [SerializeField]
    private Label textPartyMember;
    [SerializeField]
    private Label textPartyTimestamp;
    [SerializeField]
    private Label textPartyMsg;
    [SerializeField]
    private Label textPlayerRole;
    [SerializeField]
    private RectTransform chatRootTransform;
    
    /// <summary>
    /// Send time of the message; OnTick measures elapsed time from it.
    /// </summary>
    private DateTime sentTimestamp;

    public override void OnCreate()
    {
        base.OnCreate();
        Tick += OnTick;
    }

    /// <summary>
    /// Returns the bubble height needed for a message: the bubble's current height minus the text
    /// area's height, plus the text's preferred height at the text area's width. Example: bubble
    /// 120, text area 40, text needing 100 gives 180.
    /// </summary>
    public float GetPreferredHeightForMessage(string message)
    {
        TextGenerator textGen = new TextGenerator();
        TextGenerationSettings generationSettings = textPartyMsg.GetGenerationSettings(textPartyMsg.rectTransform.rect.size);
        // Scale factor 1 keeps the measured height in layout units, matching the rect sizes it is
        // combined with.
        generationSettings.scaleFactor = 1f;

        float preferredHeight = textGen.GetPreferredHeight(message, generationSettings);

        return chatRootTransform.rect.height - textPartyMsg.rectTransform.rect.height + preferredHeight;
    }

	private void OnTick(float deltaTime)
	{
		// Current time minus send time, so the span grows as the message ages.
		TimeSpan timeRemaining = SharedMath.Now - sentTimestamp;
		textPartyTimestamp.SetTime3(timeRemaining);
	}

    private void InitInternal(string memberName, DateTime timestamp, string partyMsg, GuildRole playerRole, bool showRole = true)
    {
        sentTimestamp = timestamp;
        textPartyMember.SetExact(memberName);

        if(showRole)
        {
            textPlayerRole.enabled = true;
        }
        else
        {
            textPlayerRole.enabled = false;
        }

        // The role text is filled in even when the label is hidden.
        textPlayerRole.Set(LabelHelper.GetGuildRole(playerRole));

        // Height comes from the message passed in, so the resize does not depend on the label's
        // old text.
        float msgHeight = GetPreferredHeightForMessage(partyMsg);
        chatRootTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, msgHeight);

        textPartyMsg.SetExact(partyMsg);
    }

    public static void Init(ElementPartyChat element, string memberName, DateTime timestamp, string partyMsg, GuildRole playerRole, bool showRole = true)
    {
        element.InitInternal(memberName, timestamp, partyMsg, playerRole, showRole);
    }
}
