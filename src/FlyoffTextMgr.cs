/*
 * Queues flyoff messages and spawns a text object for each one. CreateMsg gives each message a new
 * key, stores it in Messages and adds it to Pending. Each tick, OnTick fires pending messages
 * unless they are crowded by another. A fired text removes itself from Messages through
 * HandleFlyoverFinish when it ends. TryGetLiveMsg, GetMsg and UpdateAndExtend let callers find a
 * message by hash and change its text.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyoffTextMgr : KTSingletonSpawned<FlyoffTextMgr>
{
	[RequiredAssetManagerType(typeof(GameObject), false)]
	public AssetManagerRef[] Prefabs;
	Dictionary<string, GameObject> IdToPrefab = new Dictionary<string, GameObject>();
	public Dictionary<FlyoffKey, FlyoffMsgWrapped> Messages = new Dictionary<FlyoffKey, FlyoffMsgWrapped>();
	public List<FlyoffMsgWrapped> Pending = new List<FlyoffMsgWrapped>();
	public int KeyCounter = 1;

	public override void OnCreate()
	{
		base.OnCreate();
		foreach (AssetManagerRef amr in Prefabs)
		{
			GameObject go = AssetManager.Load<GameObject>(amr);
			// The name splits at the first underscore only, so "Flyoff_Damage_Big" maps to the id
			// "Damage_Big".
			string[] tokens = go.name.Split(new char[] { '_' }, 2);
			if (tokens.Length > 1)
			{
				string id = tokens[1];
				IdToPrefab[id] = go;
			}
			else
			{
				Debug.LogErrorFormat("FlyoffTextPrefab isn't fitting A_B pattern : {0}", go.name);
			}
		}
		Tick += OnTick;
	}

	public FlyoffKey CreateKey()
	{
		// Ids start at 1, so CreateKey does not hand out the 0 used by TryGetLiveMsg on a miss
		// until the counter overflows.
		return new FlyoffKey { id = KeyCounter++ };
	}

	public FlyoffKey CreateMsg(FlyoffMsg msg)
	{
		FlyoffKey key = CreateKey();
		var newMsg = new FlyoffMsgWrapped { key = key, msg = msg };
		Messages[key] = newMsg;
		Pending.Add(newMsg);
		return key;
	}

	List<int> toRemove = new List<int>();

	public void OnTick(float dtime)
	{
		toRemove.Clear();
		for (int x = 0; x < Pending.Count; x++)
		{
			FlyoffMsgWrapped msg = Pending[x];
			bool blocked = false;

			// Pending messages are also in Messages, but their textComponent is null, so they
			// never block. A message is held back while another text within 1 unit is under 30%
			// through its lifetime.
			foreach (FlyoffMsgWrapped msgD in Messages.Values)
			{
				if (msg == msgD)
				{
					continue;
				}
				if (msgD.textComponent != null)
				{
					if (msgD.textComponent.Progress < .3f)
					{
						// Comparing the squared length with 1 is the same as comparing the
						// distance with 1.
						float dist = (msg.msg.Pos - msgD.msg.Pos).sqrMagnitude;
						if (dist < 1f)
						{
							blocked = true;
							break;
						}
					}
				}
			}
			if (!blocked)
			{
				Fire(msg);
				toRemove.Add(x);
			}
		}
		// Indices are removed from highest to lowest so the earlier stored indices still point at
		// the right items.
		for (int x = toRemove.Count - 1; x >= 0; x--)
		{
			Pending.RemoveAt(toRemove[x]);
		}
	}

	void Fire(FlyoffMsgWrapped msg)
	{
		Debug.Assert(msg.textComponent == null);
		GameObject prefab;
		// An empty name uses the first prefab. An unknown name logs an error and falls back to the
		// same prefab. Prefabs must therefore hold at least one entry.
		if (string.IsNullOrEmpty(msg.msg.PrefabName))
		{
			prefab = AssetManager.Load<GameObject>(Prefabs[0]);
		}
		else if (!IdToPrefab.TryGetValue(msg.msg.PrefabName, out prefab))
		{
			Debug.LogErrorFormat("FlyoffMgr.Unknown flyofftext prefab : {0}", msg.msg.PrefabName);
			prefab = AssetManager.Load<GameObject>(Prefabs[0]);
		}

		msg.textComponent = KTUtils.InstantiatePrefabWithComponent<FlyoffText>(
			prefab, transform, true, null, true, true);
		msg.textComponent.Bind(msg.key, msg.msg);
	}
	
	public void HandleFlyoverFinish(FlyoffText text)
	{
		Messages.Remove(text.Key);
	}

	/// <summary>
	/// Scans every message, including pending ones, and returns the first whose Hash matches in
	/// dictionary order.
	/// </summary>
	public bool TryGetLiveMsg(int hash, out FlyoffKey key)
	{
		key = new FlyoffKey(0);
		foreach (var msg in Messages)
		{
			if (msg.Value.msg.Hash == hash)
			{
				key = msg.Key;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Throws for a key whose text has already finished and been removed.
	/// </summary>
	public FlyoffMsg GetMsg(FlyoffKey key)
	{
		return Messages[key].msg;
	}

	public void UpdateAndExtend(FlyoffKey key, string newText, StatScalarLocal newValI)
	{
		FlyoffMsgWrapped msg = Messages[key];
		msg.UpdateAndExtend(newText, newValI);
	}
}
