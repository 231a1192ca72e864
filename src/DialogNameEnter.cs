using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's dialog asking a new player for a name. The field takes the characters and length
/// of a user name; an empty name is not sent and the dialog stays open. Once a name is sent to the
/// server the dialog closes, and it can't be closed before.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogNameEnter : DialogBase
{
	[SerializeField] private InputField inputFieldName = null;
	[SerializeField] private ButtonKillteam buttonConfirm = null;

	private bool nameSent = false;

	public override void OnCreate()
	{
		base.OnCreate();

		inputFieldName.contentType = InputField.ContentType.Custom;
		inputFieldName.onValidateInput += InputFieldConstraints.ValidateChar;
		inputFieldName.characterLimit = InputFieldConstraints.maxCharactersUserName;
		buttonConfirm.onClick.AddListener( OnClickConfirm );
		SpawnStart += OnSpawnStart;
	}

	private void OnSpawnStart()
	{
		nameSent = false;
		inputFieldName.text = string.Empty;
	}

	private void OnClickConfirm()
	{
		string playerName = inputFieldName.text.Trim();
		if( playerName.Length == 0 )
			return;

		nameSent = true;
		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.SetPlayerName( playerName );
		Close();
	}

	public override bool CanClose()
	{
		return nameSent;
	}
}
