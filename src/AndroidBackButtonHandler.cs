/*
 * Handles the Android back key by game state: in a standalone match it quits the match, in Prepare
 * or MainMenu it closes a dialog or offers an exit dialog, and otherwise it ignores the press.
 * Update polls the key each frame and hands off to HandleBack.
 */
using UnityEngine;

public class AndroidBackButtonHandler : MonoBehaviour
{
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef header = new ProtoDataRef("UI_AndroidBack_Header");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef info = new ProtoDataRef("UI_AndroidBack_Info");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef buttonOne = new ProtoDataRef("UI_AndroidBack_ButtonOne");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef buttonTwo = new ProtoDataRef("UI_AndroidBack_ButtonTwo");

	private void Update()
	{
		// GetKeyUp fires once on release, so one press makes one HandleBack call.
		if( Input.GetKeyUp( KeyCode.Escape ) ) 
		{
			HandleBack();
		} 
	}

	private void HandleBack()
	{
		if( KTSingleton<MetagameManager>.inst.MetagameState == MetagameManager.State.Game && KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone )
		{		
			ClientUI.QuitMatch();
		}
		else if( KTSingleton<MetagameManager>.inst.MetagameState != MetagameManager.State.Prepare && KTSingleton<MetagameManager>.inst.MetagameState != MetagameManager.State.MainMenu )
		{
			// Any other state ignores the back key, including a match that is not standalone.
			return;
		}
		else
		{
			// ClickClose returning false means no dialog was closed, so the exit prompt is shown
			// instead.
			if( DialogManager.Instance.ClickClose() == false )
				showExitDialog();
		}
	}

	private void showExitDialog()
	{
		DialogButtonTwo.Spawn( 
			header,
			info,
			null,
			() =>
			{
				// Confirming fades in the load screen, reloads the metagame, then sends the app to
				// the background through the current activity instead of ending the process.
				LoadScreen.FadeIn( -1 );
				ClientMetagameNetworkManager.inst.Reload( -1 );  
				AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				activity.Call<bool>("moveTaskToBack", true);
			},
			buttonOne,
			buttonTwo 
		);
	}
}
