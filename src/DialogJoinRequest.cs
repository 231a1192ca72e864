/*
 * Sends the player's request to join a guild, with a typed message, and then closes. Spawn sets
 * the guild id and empties the field on each spawn, and the send button reads both.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks an invite-only guild to take the player in, with a short message to its leaders.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogJoinRequest : DialogBase
{
	[SerializeField]
	private InputField inputFieldMessage = null;
	[SerializeField]
	private ButtonKillteam buttonSend = null;

	private string guildId;

	public override void OnCreate()
	{
		base.OnCreate();
		// Each typed character is checked, and the message is capped at the guild join request
		// length.
		inputFieldMessage.onValidateInput += InputFieldConstraints.ValidateChar;
		inputFieldMessage.characterLimit = InputFieldConstraints.maxCharactersGuildJoinRequest;
		buttonSend.onClick.AddListener(OnClickSend);
	}

	private void OnClickSend()
	{
		ClientMetagameNetworkManager.SubManager<GuildManager>.inst.SendJoinRequest(guildId, inputFieldMessage.text);
		Close();
	}

	public static void Spawn(string guildId)
	{
		DialogManager.SpawnDialog<DialogJoinRequest>(dialog =>
		{
			dialog.guildId = guildId;
			// The dialog is pooled, so the field would otherwise still hold the last message
			// typed.
			dialog.inputFieldMessage.text = string.Empty;
		});
	}
}
