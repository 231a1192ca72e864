// The metagame's part of the scenes: its screens are pooled prefabs loaded by their class name
// (blank placeholders holding that class; TabHeroes is one of the MainMenu PanelMaster's tabs,
// Scenes.Framework.cs). Registered here, built like the placeholders (a UI object's RectTransform,
// null serialized fields of Component or GameObject type filled with blank children): the prefabs
// loaded under another name than their class (the line variants of the guild and party chats), and
// those whose arrays the code indexes (the leaderboard's two sub tab buttons, a chest slot's image
// and glow, a chest card's reveal effect per rarity). Only for the classes that are in the build.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildMainMenuMetagame()
	{
	}

	static partial void RegisterPrefabsMetagame()
	{
		MgPrefab("ElementPartyChat", "ElementPartyChatYou");
		MgPrefab("ElementPartyChat", "ElementPartyChatThem");
		foreach (string notif in new[] { "Promotion", "Demotion", "Kicked", "Joined", "Left", "JoinAccept", "JoinReject", "Created" })
		{
			MgPrefab("ElementGuildChatNotif", "ElementGuildChatNotif" + notif);
		}
		MgPrefab("ElementLeaderboard", "ElementLeaderboard", c => MgArray(c, "subTabButtons", 2));
		MgPrefab("ElementChest", "ElementChest", c => { MgArray(c, "imageChest", 1); MgArray(c, "glowRaysImage", 1); });
		MgPrefab("ElementChestDrop", "ElementChestDrop", c => c.GetType().GetField("revealEffects", MgFields).SetValue(c,
			new[] { new AssetManagerRef("ChestDropRevealNone"), new AssetManagerRef("ChestDropRevealCommon"), new AssetManagerRef("ChestDropRevealRare"),
				new AssetManagerRef("ChestDropRevealEpic"), new AssetManagerRef("ChestDropRevealLegendary") }));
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
