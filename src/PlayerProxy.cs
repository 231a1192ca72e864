using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The link between a player's object on the server and the client that owns it. The server sends
/// the client its team's game state, the game events, the phase, the phase time and a disconnect;
/// the client sends the server its move and ability input, that it is ready to receive state, and
/// that it has loaded.
/// Calls on the server go to the player's connection only once the client is ready.
/// </summary>
public class PlayerProxy : NetworkBehaviour
{
	public const short GameStateMsgId = 148;
	public const short GamePhaseMsgId = 149;
	public const short PhaseTimeMsgId = 150;
	public const short DisconnectMsgId = 151;
	public const short MoveMsgId = 152;
	public const short ActionMsgId = 153;
	public const short ReadyMsgId = 154;
	public const short LoadedMsgId = 155;
	public const short GameEventMsgId = 156;

	/// <summary>
	/// Set by ServerNetworkHandler.ProxyReady; cleared when the player's last connection goes.
	/// </summary>
	public bool ready;

	/// <summary>
	/// A message's payload as written by the game's own serializer.
	/// </summary>
	class PayloadMessage : MessageBase
	{
		public byte[] data = new byte[0];

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(data.Length);
			foreach (byte b in data)
			{
				writer.Write(b);
			}
		}

		public override void Deserialize(NetworkReader reader)
		{
			data = new byte[reader.ReadInt32()];
			for (int i = 0; i < data.Length; ++i)
			{
				data[i] = reader.ReadByte();
			}
		}
	}

	Player player
	{
		get
		{
			return GetComponent<Player>();
		}
	}

	static byte[] Write(object value)
	{
		var output = new SerializationOutput();
		output.Serialize(value);
		return output.GetStream().ToArray();
	}

	static T Read<T>(NetworkMessage msg)
	{
		byte[] data = msg.ReadMessage<PayloadMessage>().data;
		return (T)new SerializationInput(new MemoryStream(data)).Serialize(typeof(T));
	}

	void SendToClient(short msgId, object value, KTNetworkManager.ETransmissionCat category)
	{
		SendToClient(msgId, Write(value), category);
	}

	void SendToClient(short msgId, byte[] data, KTNetworkManager.ETransmissionCat category)
	{
		if (!ready || connectionToClient == null)
		{
			return;
		}

		var msg = new PayloadMessage { data = data };
		connectionToClient.Send(msgId, msg);
		if (KTNetworkManager.inst != null)
		{
			KTNetworkManager.inst.LogTransmission(category, msg.data.Length);
		}
	}

	void SendToServer(short msgId, object value, KTNetworkManager.ETransmissionCat category)
	{
		if (connectionToServer == null)
		{
			return;
		}

		var msg = new PayloadMessage { data = Write(value) };
		connectionToServer.Send(msgId, msg);
		if (category != KTNetworkManager.ETransmissionCat._NUM && KTNetworkManager.inst != null)
		{
			KTNetworkManager.inst.LogTransmission(category, msg.data.Length);
		}
	}

	/** SERVER TO CLIENT **/
	public void Transmit(GameState state, bool full)
	{
		SendToClient(GameStateMsgId, state, full ? KTNetworkManager.ETransmissionCat.Transmit_FullGameState : KTNetworkManager.ETransmissionCat.Transmit_CharactersContinuous);
	}

	/// <summary>
	/// A game event as its own Write puts it (its type tag first, read back by GameEvent.ReadFactory).
	/// </summary>
	public void TransmitEvent(GameEvent gameEvent)
	{
		var stream = new MemoryStream();
		gameEvent.Write(new BinaryWriter(stream));
		SendToClient(GameEventMsgId, stream.ToArray(), KTNetworkManager.ETransmissionCat.Transmit_GameEvents);
	}

	public void UpdateGamePhase(GameStateManager.GamePhase phase)
	{
		SendToClient(GamePhaseMsgId, (int)phase, KTNetworkManager.ETransmissionCat.Transmit_GamePhase);
	}

	public void UpdatePhaseTime(float phaseTime)
	{
		SendToClient(PhaseTimeMsgId, phaseTime, KTNetworkManager.ETransmissionCat.Transmit_GamePhase);
	}

	/// <summary>
	/// Tells the owning client to leave the match (an idle player is kicked).
	/// </summary>
	public void CallRpcDisconnect()
	{
		if (connectionToClient != null)
		{
			connectionToClient.Send(DisconnectMsgId, new PayloadMessage());
		}
	}

	/** CLIENT TO SERVER **/
	public void SendMove(MoveMsg msg)
	{
		SendToServer(MoveMsgId, msg.MoveControl, KTNetworkManager.ETransmissionCat.TransmitUp_MoveMsg);
	}

	public void SendAction(ActionMsg msg)
	{
		SendToServer(ActionMsgId, msg, KTNetworkManager.ETransmissionCat.TransmitUp_ActionMsg);
	}

	public void SendLoaded()
	{
		SendToServer(LoadedMsgId, true, KTNetworkManager.ETransmissionCat._NUM);
	}

	public override void OnStartServer()
	{
		NetworkServer.RegisterHandler(MoveMsgId, msg => FromClient(msg, p => p.DoMoveMsg(new MoveMsg { MoveControl = Read<GameVec>(msg) })));
		NetworkServer.RegisterHandler(ActionMsgId, msg => FromClient(msg, p => p.DoAbilityMsg(Read<ActionMsg>(msg))));
		NetworkServer.RegisterHandler(LoadedMsgId, msg => FromClient(msg, p => p.LoadedAndReady()));
		NetworkServer.RegisterHandler(ReadyMsgId, msg => FromClient(msg, p => ServerNetworkHandler.inst.ProxyReady(p)));
	}

	/// <summary>
	/// On the client that owns the player (not the server's own objects): the server's messages go
	/// to this process's GameStateManager, and the server is told the client is ready for state.
	/// </summary>
	public override void OnStartLocalPlayer()
	{
		if (isServer)
		{
			return;
		}

		NetworkClient client = KTNetworkManager.inst.client;
		client.RegisterHandler(GameStateMsgId, msg =>
		{
			GameState state = Read<GameState>(msg);
			// The character data is not sent: a hero keeps the one it had, a new one gets its own.
			foreach (HeroState hero in state.heroStates)
			{
				HeroState known = GameStateManager.inst.GameState != null ? GameStateManager.inst.GetHeroState(hero.matchId) : null;
				if (known != null) hero.characterData = known.characterData;
				else hero.SetCharacterData();
			}
			GameStateManager.inst.GameState = state;
			GameStateManager.inst.UpdateGameState();
		});
		// A step's events follow its state and are handed out as the server handed them out.
		client.RegisterHandler(GameEventMsgId, msg =>
		{
			GameEvent gameEvent = GameEvent.ReadFactory(new BinaryReader(new MemoryStream(msg.ReadMessage<PayloadMessage>().data)));
			if (gameEvent != null)
			{
				GameStateManager.inst.QueueGameEvent(gameEvent);
				GameStateManager.inst.ConsumeGameEvents();
			}
		});
		client.RegisterHandler(GamePhaseMsgId, msg => GameStateManager.inst.UpdateGamePhase((GameStateManager.GamePhase)Read<int>(msg)));
		client.RegisterHandler(PhaseTimeMsgId, msg => GameStateManager.inst.UpdatePhaseTime(Read<float>(msg)));
		// The server kicks an idle player: the match is no longer the player's to go back to.
		client.RegisterHandler(DisconnectMsgId, msg =>
		{
			ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.OnAfkDisconnect();
			KTNetworkManager.inst.StopClient();
		});
		SendToServer(ReadyMsgId, true, KTNetworkManager.ETransmissionCat._NUM);
	}

	/// <summary>
	/// A client's message acts on the player its connection owns; others are dropped.
	/// </summary>
	static void FromClient(NetworkMessage msg, System.Action<Player> action)
	{
		foreach (PlayerController controller in msg.conn.playerControllers)
		{
			if (controller.gameObject != null)
			{
				action(controller.gameObject.GetComponent<Player>());
				return;
			}
		}
	}
}
