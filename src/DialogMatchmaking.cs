using UnityEngine;

/// <summary>
/// Shown while a match is being found: the mode being matched and its team size. The practice
/// match closes it once the match has started.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogMatchmaking : DialogBase
{
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef searchingFormat = new ProtoDataRef("UI_Matchmaking_Searching");

	[SerializeField]
	private Label modeNameLabel;
	[SerializeField]
	private Label statusLabel;

	public void InitTutorialCards(ProtoGameMode gameMode)
	{
		modeNameLabel.Set(gameMode.name);
		statusLabel.Set(searchingFormat);
	}
}
