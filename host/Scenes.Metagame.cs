// The metagame's part of the scenes: its screens are pooled prefabs loaded by their class name
// (blank placeholders holding that class; TabHeroes is one of the MainMenu PanelMaster's tabs,
// Scenes.Framework.cs). Registered here, built like the placeholders (a UI object's RectTransform,
// null serialized fields of Component or GameObject type filled with blank children): the prefabs
// loaded under another name than their class (the line variants of the guild and party chats, their
// message label inside the row's root), and
// those with sections whose own fields the code uses (the chest rewards dialog; the guild chat's and
// member list's row prefabs, sized by their LayoutElement; an event tile's time label, whose
// container the tile hides), those whose
// arrays the code indexes (the guild and leaderboard tabs' icons, the leaderboard's two sub tab buttons, a chest slot's image
// and glow, a chest card's reveal effect per rarity). Only for the classes that are in the build.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Where the main menu's tips (TipText: a locked event, a guild mate's party invitation, a
	/// guild the player can't afford) appear: a TipTextRoot on the MainMenu canvas.
	/// </summary>
	static partial void BuildMainMenuMetagame()
	{
		GameObject canvas = GameObject.Find("MainMenuCanvas");
		var tips = new GameObject("TipTextRoot", typeof(RectTransform));
		tips.transform.SetParent(canvas != null ? canvas.transform : null, false);
		TipTextRoot root = tips.AddComponent<TipTextRoot>();
		root.tipRoot = tips.transform;
		root.rt = (RectTransform)tips.transform;
	}

	static partial void RegisterPrefabsMetagame()
	{
		MgPrefab("ElementPartyChat", "ElementPartyChatYou", MgChatRow);
		MgPrefab("ElementPartyChat", "ElementPartyChatThem", MgChatRow);
		foreach (string notif in new[] { "Promotion", "Demotion", "Kicked", "Joined", "Left", "JoinAccept", "JoinReject", "Created" })
		{
			MgPrefab("ElementGuildChatNotif", "ElementGuildChatNotif" + notif);
		}
		MgPrefab("DialogChestRewards", "DialogChestRewards");
		MgPrefab("ElementEvent", "ElementEvent", c => MgContainer(c, "timeLeftLabel"));
		MgPrefab("ElementGuild", "ElementGuild", MgCellLayouts);
		MgPrefab("DialogGuildInfo", "DialogGuildInfo", MgCellLayouts);
		MgPrefab("TabFriends", "TabFriends", c => MgSprites(c, "tabIcons", 2));
		MgPrefab("TabNews", "TabNews", c => MgSprites(c, "tabIcons", 2));
		MgPrefab("ElementLeaderboard", "ElementLeaderboard", c => MgArray(c, "subTabButtons", 2));
		MgPrefab("ElementChest", "ElementChest", c => { MgArray(c, "imageChest", 1); MgArray(c, "glowRaysImage", 1); });
		MgPrefab("ElementChestDrop", "ElementChestDrop", c => c.GetType().GetField("revealEffects", MgFields).SetValue(c,
			new[] { new AssetManagerRef("ChestDropRevealCommon"), new AssetManagerRef("ChestDropRevealRare"), new AssetManagerRef("ChestDropRevealEpic"),
				new AssetManagerRef("ChestDropRevealLegendary"), new AssetManagerRef("ChestDropRevealNone") }));
	}

	const BindingFlags MgFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	static void MgPrefab(string className, string prefabName, Action<Component> setup = null)
	{
		Type type = typeof(TabBase).Assembly.GetType(className);
		if (type == null)
		{
			return;
		}
		Resources.RegisterPrefab(prefabName, go =>
		{
			go.AddComponent(typeof(RectTransform));
			Component component = go.AddComponent(type);
			MgFill(component, 2);
			if (setup != null)
			{
				setup(component);
			}
		});
	}

	static bool MgSerialized(FieldInfo f)
	{
		return !f.IsStatic && !f.IsInitOnly && f.GetCustomAttribute<NonSerializedAttribute>() == null && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
	}

	/// <summary>The component's null serialized fields of Component or GameObject type get blank children (theirs too, depth levels down).</summary>
	static void MgFill(Component component, int depth)
	{
		for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(MgFields))
			{
				Type ft = f.FieldType;
				if (MgSerialized(f) && f.GetValue(component) == null && (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)))
				{
					f.SetValue(component, MgChild(component, f.Name, ft, depth - 1));
				}
			}
		}
	}

	static object MgChild(Component parent, string name, Type type, int depth = 1)
	{
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		if (type == typeof(GameObject))
		{
			return child;
		}
		Component component = child.AddComponent(type);
		if (depth > 0)
		{
			MgFill(component, depth);
		}
		return component;
	}

	/// <summary>The field's object sits in a container of its own, which the code shows and hides.</summary>
	static void MgContainer(Component component, string field)
	{
		var item = (Component)component.GetType().GetField(field, MgFields).GetValue(component);
		var container = new GameObject(field + "Container");
		container.transform.SetParent(component.transform, false);
		item.transform.SetParent(container.transform, false);
	}

	/// <summary>A chat row's name line, and the row with one line (14) of message below it.</summary>
	const float MgNameLineHeight = 30f, MgChatRowHeight = MgNameLineHeight + 14f;

	/// <summary>
	/// A chat row: its message label fills the row's root below the name line, so that the root stays that
	/// much higher than the message (ElementPartyChat.GetPreferredHeightForMessage).
	/// </summary>
	static void MgChatRow(Component row)
	{
		var root = (RectTransform)row.GetType().GetField("chatRootTransform", MgFields).GetValue(row);
		var message = (RectTransform)((Component)row.GetType().GetField("textPartyMsg", MgFields).GetValue(row)).transform;
		root.sizeDelta = new Vector2(600f, MgChatRowHeight);
		message.SetParent(root, false);
		message.anchorMin = Vector2.zero;
		message.anchorMax = Vector2.one;
		message.sizeDelta = new Vector2(0f, -MgNameLineHeight);
		message.anchoredPosition = new Vector2(0f, -MgNameLineHeight / 2f);
	}

	/// <summary>The cell prefabs a scroller's rows are sized by hold a LayoutElement, a chat row high (MgChatRow).</summary>
	static void MgCellLayouts(Component component)
	{
		foreach (FieldInfo f in component.GetType().GetFields(MgFields))
		{
			if (f.FieldType.Name == "EnhancedScrollerCellView" && f.GetValue(component) is Component cell)
			{
				cell.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().preferredHeight = MgChatRowHeight;
			}
		}
	}

	/// <summary>A serialized array of sprites (one blank sprite per tab of the guild and leaderboard tabs).</summary>
	static void MgSprites(Component component, string field, int count)
	{
		var sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			sprites[i] = Resources.Load<Sprite>(component.GetType().Name + "Icon" + i);
		}
		component.GetType().GetField(field, MgFields).SetValue(component, sprites);
	}

	/// <summary>A serialized array of components filled with that many blank children.</summary>
	static void MgArray(Component component, string field, int count)
	{
		FieldInfo f = component.GetType().GetField(field, MgFields);
		Type element = f.FieldType.GetElementType();
		Array array = Array.CreateInstance(element, count);
		for (int i = 0; i < count; i++)
		{
			array.SetValue(MgChild(component, field + i, element), i);
		}
		f.SetValue(component, array);
	}
}
