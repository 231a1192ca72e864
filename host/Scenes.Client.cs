// The client's part of the Game scene: the loading sequence, the player and map views, the match
// camera on its rig, the touch catcher over the screen, the 3D UI root; and the ClientUI prefab
// (the match HUD: joystick area, quit button, mode display, the super button and the ability
// joystick, with Interaction turning the touches into the hero's commands), spawned once the
// local player is live.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void BuildGameClient()
	{
		// A dedicated match server (-server) has no client objects.
		if (CommandLineManager.Instance.isServer) return;
		GameLoadingManager loading = Add<GameLoadingManager>("GameLoadingManager").GetComponent<GameLoadingManager>();
		Add<PlayerViewManager>("PlayerViewManager");
		Add<MapViewManager>("MapViewManager");
		Add<Character3dUIRoot>("Character3dUIRoot");

		var rig = new GameObject("CameraRig");
		var camera = new GameObject("GameCamera");
		camera.transform.SetParent(rig.transform, false);
		camera.transform.localPosition = new Vector3(0f, 16f, -8f);
		camera.transform.localRotation = Quaternion.Euler(63f, 0f, 0f);
		camera.AddComponent<Camera>();
		camera.AddComponent<GameCamera>();

		var canvas = new GameObject("ClientCanvas");
		canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<GraphicRaycaster>();
		GameObject catcher = Child(canvas, "InputCatcher", Screen.width, Screen.height);
		catcher.AddComponent<Image>();
		catcher.AddComponent<InputCatcher>();
		// In-match tips (an uncharged super, no ammo) show under a TipTextRoot.
		GameObject tips = Child(canvas, "TipTextRoot", Screen.width, Screen.height);
		TipTextRoot tipRoot = tips.AddComponent<TipTextRoot>();
		tipRoot.tipRoot = tips.transform;
		tipRoot.rt = (RectTransform)tips.transform;

		loading.Sequence(loading, () => PoolsManager.Instance.Spawn<ClientUI>(null, canvas.transform), GameLoadingManager.Event.LocalPlayerLive);
	}

	static partial void RegisterPrefabsClient()
	{
		Resources.RegisterPrefab("ClientUI", BuildClientUI);
	}

	static void BuildClientUI(GameObject go)
	{
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		ClientUI ui = go.AddComponent<ClientUI>();

		ui.BottomLeft = Corner(Child(go, "BottomLeft", Screen.width / 2, Screen.height), 0f);
		GameObject joystick = Child(ui.BottomLeft.gameObject, "MoveJoystick", 200, 200);
		joystick.AddComponent<FadeInOut>();
		ui.MoveJoystickBg = Child(joystick, "MoveJoystickBg", 200, 200).GetComponent<RectTransform>();
		ui.gameModeDisplayPreview = Child(go, "GameModeDisplay", 400, 100).AddComponent<Preview>();
		GameObject quit = Child(go, "QuitButton", 100, 60);
		quit.AddComponent<Image>();
		ui.quitButton = quit.AddComponent<Button>();

		ui.bottomRightRoot = Corner(Child(go, "BottomRight", Screen.width / 2, Screen.height), 1f).gameObject;
		ui.bottomRightRoot.AddComponent<FadeInOut>();
		GameObject super = Child(ui.bottomRightRoot, "SuperButton", 160, 160);
		AbilityButtonUlt_Simple superButton = super.AddComponent<AbilityButtonUlt_Simple>();
		superButton.canvasGroup = super.AddComponent<CanvasGroup>();
		superButton.JoystickCenterTo = super.GetComponent<RectTransform>();
		superButton.imgBg = Child(super, "Bg", 160, 160).AddComponent<Image>();
		superButton.imgChargeRing = Child(super, "ChargeRing", 160, 160).AddComponent<Image>();
		superButton.imgMain = Child(super, "Main", 160, 160).AddComponent<Image>();
		superButton.imgCharged1 = Child(super, "Charged", 160, 160).AddComponent<Image>();
		superButton.imgCharged2 = Child(super, "Charged2", 160, 160).AddComponent<Image>();
		superButton.imgEngaged = Child(super, "Engaged", 160, 160).AddComponent<Image>();
		GameObject abilityJoystick = Child(ui.bottomRightRoot, "AbilityJoystick", 200, 200);
		AbilityJoystick aimJoystick = abilityJoystick.AddComponent<AbilityJoystick>();
		Wire(aimJoystick, "bg", Child(abilityJoystick, "Bg", 200, 200).AddComponent<Image>());
		Wire(aimJoystick, "perimeter", Child(abilityJoystick, "Perimeter", 200, 200).AddComponent<Image>());
		Wire(aimJoystick, "doinker", Child(abilityJoystick, "Doinker", 60, 60).AddComponent<Image>());
		// The screen's border pulse of a charged or engaged super, and its full flash.
		GameObject highlight = Child(go, "ScreenHighlight", Screen.width, Screen.height);
		ScreenHighlight screenHighlight = highlight.AddComponent<ScreenHighlight>();
		Wire(screenHighlight, "BorderImage", Child(highlight, "Border", Screen.width, Screen.height).AddComponent<Image>());
		Wire(screenHighlight, "FullImage", Child(highlight, "Full", Screen.width, Screen.height).AddComponent<Image>());

		GameObject interaction = Child(go, "Interaction", Screen.width, Screen.height);
		InteractionOverlays overlays = interaction.AddComponent<InteractionOverlays>();
		Wire(interaction.AddComponent<Interaction>(), "overlays", overlays);
		BuildKillFeeds(go);
	}

	/// <summary>
	/// Sets a serialized field, as the prefab would hold it.
	/// </summary>
	static void Wire(Component component, string field, object value)
	{
		component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
	}

	/// <summary>
	/// Sets the object at its parent's lower-left (x 0) or lower-right (x 1) corner, its pivot
	/// there, so its rect runs from the corner inwards.
	/// </summary>
	static RectTransform Corner(GameObject child, float x)
	{
		var rt = child.GetComponent<RectTransform>();
		rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(x, 0f);
		rt.anchoredPosition = Vector2.zero;
		return rt;
	}

	static GameObject Child(GameObject parent, string name, float width, float height)
	{
		var child = new GameObject(name);
		child.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		child.transform.SetParent(parent.transform, false);
		return child;
	}
}
