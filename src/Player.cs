using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The player prefab's component: one per hero of the match, a human's or a bot's. The server
/// sets team, match id, hero and AI flag through the Network* setters, which mark them to be sent
/// to the clients. Input goes to the hero's control on the server, from a remote client through
/// the player's proxy.
/// </summary>
[RequireComponent(typeof(PlayerProxy))]
public class Player : NetworkBehaviour
{
	public int team;
	public int id;
	public string heroId;
	public bool isAI;
	/// <summary>
	/// The account token a human joins with (the bind message's value); a bot's is its hero id.
	/// </summary>
	public string playerId;
	public int connectionCount;
	public PlayerProxy proxy;

	private string _playerName;
	private int _lastActionHandle;

	public bool IsStandalonePlayer { get; set; }

	public string playerName
	{
		get
		{
			return _playerName;
		}
	}

	public int Networkteam
	{
		get { return team; }
		set { team = value; SetDirtyBit(1u); }
	}

	public int Networkid
	{
		get { return id; }
		set { id = value; SetDirtyBit(2u); }
	}

	public string NetworkheroId
	{
		get { return heroId; }
		set { heroId = value; SetDirtyBit(4u); }
	}

	public bool NetworkisAI
	{
		get { return isAI; }
		set { isAI = value; SetDirtyBit(8u); }
	}

	/// <summary>
	/// The hero this player steers in the match's state.
	/// </summary>
	public HeroState ServerState
	{
		get
		{
			return GameStateManager.inst.GetHeroState(id);
		}
	}

	void Awake()
	{
		proxy = GetComponent<PlayerProxy>();
		// The asset id follows the object's name, which SetName changes: it is fixed here, from the
		// prefab's name, so that clients build the object from the same prefab.
		NetworkIdentity identity = GetComponent<NetworkIdentity>();
		identity.assetId = identity.assetId;
	}

	void Start()
	{
		if (PlayerManager.inst != null)
		{
			PlayerManager.inst.Register(this);
		}
	}

	void OnDestroy()
	{
		if (PlayerManager.inst != null)
		{
			PlayerManager.inst.Unregister(this);
		}
	}

	/// <summary>
	/// The name shown for the hero; the object takes it too, as the Resolver is given the object's name.
	/// </summary>
	public void SetName(string playerName)
	{
		_playerName = playerName;
		name = playerName;
		SetDirtyBit(16u);
	}

	public int GenActionHandle()
	{
		return ++_lastActionHandle;
	}

	/// <summary>
	/// This player's side has loaded the match: the server counts it, a remote client tells the server.
	/// </summary>
	public void LoadedAndReady()
	{
		if (NetworkServer.active)
		{
			PlayerManager.inst.MarkLoaded(this);
		}
		else
		{
			proxy.SendLoaded();
		}
	}

	/// <summary>
	/// Replaces the hero's move input and queues the control's actions, as a plan of the tutorial does.
	/// </summary>
	public void SetControl(PlayerControl control)
	{
		PlayerControl heroControl = ServerState.Control;
		heroControl.MoveControl = control.MoveControl;
		heroControl.ActionQueue.AddRange(control.ActionQueue);
	}

	public void DoMoveMsg(MoveMsg msg)
	{
		if (NetworkServer.active)
		{
			ServerState.Control.MoveControl = msg.MoveControl;
		}
		else
		{
			proxy.SendMove(msg);
		}
	}

	public void DoAbilityMsg(ActionMsg msg)
	{
		if (NetworkServer.active)
		{
			ServerState.Control.ActionQueue.Add(msg);
		}
		else
		{
			proxy.SendAction(msg);
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		writer.Write(team);
		writer.Write(id);
		writer.Write(heroId ?? string.Empty);
		writer.Write(isAI);
		writer.Write(_playerName ?? string.Empty);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		team = reader.ReadInt32();
		id = reader.ReadInt32();
		heroId = reader.ReadString();
		isAI = reader.ReadBoolean();
		SetName(reader.ReadString());
	}
}
