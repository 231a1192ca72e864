/*
 * The MetaEvent given to Spawn is kept for the buttons. Play closes this dialog and opens
 * DialogChooseHero. Party asks PartyManager to create a party for the event and then closes.
 */
using UnityEngine;

/// <summary>
/// An event's start screen: its mode, map and modifiers, and the two ways in: play now (choose a
/// hero, then matchmaking) or open a party for it that guild mates can join.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogStartMatch : DialogBase
{
	[SerializeField]
	private Label modeNameLabel = null;
	[SerializeField]
	private Label modeDescriptionLabel = null;
	[SerializeField]
	private Label mapNameLabel = null;
	[SerializeField]
	private Preview modifiersRoot = null;
	[SerializeField]
	private ButtonKillteam buttonPlay = null;
	[SerializeField]
	private ButtonKillteam buttonParty = null;

	private MetaEvent me;

	public override void OnCreate()
	{
		base.OnCreate();
		buttonPlay.onClick.AddListener(OnClickPlay);
		buttonParty.onClick.AddListener(OnClickParty);
	}

	private void InitInternal(MetaEvent me)
	{
		this.me = me;
		ProtoGameMode mode = ProtoGameMode.GetDataForMode(me.mode);
		modeNameLabel.Set(mode.name);
		modeDescriptionLabel.Set(mode.description);
		// Only the event's first map is named, so mapIds needs at least one entry.
		mapNameLabel.Set(ProtoDatabase.Get<ProtoMapData>(me.mapIds[0]).name);
		UnspawnChildren();
		if (me.modifiers != null)
		{
			foreach (GameModifier modifier in me.modifiers)
			{
				ProtoGameModifier protoMod = ProtoDatabase.Get<ProtoGameModifier>(modifier.id);
				// A modifier id missing from the database gets no icon instead of failing.
				if (protoMod != null)
					SpawnChild<ElementModIcon>(modifiersRoot, (ElementModIcon emi) => emi.Init(protoMod));
			}
		}
		// The party button shows only while the player has no party.
		buttonParty.gameObject.SetActive(ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party == null);
	}

	private void OnClickPlay()
	{
		// Copied to a local so the hero callback keeps this event even after the pooled dialog is
		// reused.
		MetaEvent metaEvent = me;
		DialogChooseHero.Spawn((ProtoCharacter hero) =>
		{
			// Matchmaking starts only if LoadoutManager accepts the chosen hero for this event.
			if (ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.UpdateSelectedHeroId(hero.id, metaEvent))
				ClientMetagameNetworkManager.SubManager<MatchmakingManager>.inst.EnterMatchmaking(metaEvent);
		}, metaEvent);
		Close();
	}

	private void OnClickParty()
	{
		ClientMetagameNetworkManager.SubManager<PartyManager>.inst.CreateParty(me);
		Close();
	}

	public static void Spawn(MetaEvent me)
	{
		DialogManager.SpawnDialog<DialogStartMatch>(dialog => dialog.InitInternal(me));
	}
}
