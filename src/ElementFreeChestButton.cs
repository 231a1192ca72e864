/*
 * A pooled shop button that shows a free chest in one of two states. In the ready state it shows
 * the free chest icon and an open label. In the in-progress state it shows the next-in label and
 * uses the open label for a countdown. The owner picks the state with InitReady or InitInProgress,
 * which also store the click action, and then pushes the remaining time through UpdateTimeLeft.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementFreeChestButton
//--------------------------------------------------------------
[HardcodedScriptIsPrefabName]
public class ElementFreeChestButton : PoolObject
{
	[SerializeField]
	Image chestImage;
	[SerializeField]
	Label nextInLabel;
	[SerializeField]
	Label openLabel;
	[SerializeField]
	Image readyBackground;
	[SerializeField]
	Image inProgressBackground;
	[SerializeField]
	Button chestButton;

	[HardcodedProtoDataReference(typeof(ProtoChestSharedData))]
	static readonly ProtoDataRef freeChestSharedData = new ProtoDataRef("Chest_Free");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	static readonly ProtoDataRef openFormat = new ProtoDataRef("UI_Shop_FreeChestOpen");

	UnityAction onClick;

	public override void OnCreate()
    {
		// Reproduce the base OnCreate()
		base.OnCreate();

		// The listener is added once per pooled instance, and later Init calls only swap the
		// stored action, so reuse does not stack listeners.
		chestButton.onClick.AddListener(OnClicked);
	}

	public void InitReady(UnityAction action)
    {
		readyBackground.gameObject.SetActive(true);
		inProgressBackground.gameObject.SetActive(false);

        ProtoChestSharedData freeChest = freeChestSharedData.Data<ProtoChestSharedData>();
		chestImage.sprite = AssetManager.Load<Sprite>(freeChest.iconRef);
		// The ready state hides the next-in label and shows the localized open text instead.
		nextInLabel.gameObject.SetActive(false);
		openLabel.Set(openFormat);
		onClick = action;
	}

	public void InitInProgress(UnityAction action)
    {
		readyBackground.gameObject.SetActive(false);
		inProgressBackground.gameObject.SetActive(true);
		openLabel.Clear();
		nextInLabel.gameObject.SetActive(true);
		onClick = action;
	}

	public void UpdateTimeLeft(System.TimeSpan timeLeft)
    {
		// The countdown is written into openLabel, which InitInProgress cleared.
		openLabel.SetTime(timeLeft);
	}

	void OnClicked()
    {
		// One of the Init methods must have run first, since they are what set onClick.
		onClick();
	}
}
