// Stand-in for UnityEngine.Networking.NetworkClient and ClientScene (UNET, not the real library):
// a client connects over TCP to the address and port it is given, or to the server in the same
// process (host mode), hands messages to the handlers registered for their ids, and builds the
// objects the server spawns from the prefabs registered for their asset ids.
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		static readonly List<NetworkClient> clients = new List<NetworkClient>();
		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

		public NetworkConnection connection { get; private set; }
		public bool isConnected { get { return connection != null && connection.isConnected; } }

		public NetworkClient()
		{
			handlers[MsgType.ObjectSpawn] = ClientScene.OnObjectSpawn;
			handlers[MsgType.Owner] = ClientScene.OnOwner;
			handlers[MsgType.UpdateVars] = ClientScene.OnUpdateVars;
			clients.Add(this);
			NetworkLoop.Hook();
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

		/// <summary>Connects in the background; the Connect (or Error and Disconnect) handler runs in a later frame.</summary>
		public void Connect(string serverIp, int serverPort)
		{
			connection = new NetworkConnection(0, handlers, new TcpClient());
			connection.connecting = connection.Connect(serverIp == "localhost" ? "127.0.0.1" : serverIp, serverPort);
		}

		internal void ConnectLocal()
		{
			NetworkConnection serverEnd = NetworkServer.AddLocalConnection();
			connection = new NetworkConnection(0, handlers, null) { peer = serverEnd, pendingConnect = true };
			serverEnd.peer = connection;
		}

		public bool Send(short msgType, MessageBase msg) { return connection != null && connection.Send(msgType, msg); }

		public void Disconnect() { connection?.Close(false); }

		public void Shutdown()
		{
			Disconnect();
			clients.Remove(this);
		}

		internal static void PollAll()
		{
			foreach (NetworkClient c in clients.ToList()) c.connection?.Poll();
		}
	}

	public static class ClientScene
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		public static readonly List<PlayerController> localPlayers = new List<PlayerController>();

		public static void RegisterPrefab(GameObject prefab)
		{
			NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
			if (identity == null) { Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component"); return; }
			prefabs[identity.assetId.ToString()] = prefab;
		}

		public static NetworkClient ConnectLocalServer()
		{
			var client = new NetworkClient();
			client.ConnectLocal();
			return client;
		}

		/// <summary>In host mode the object is the server's own; otherwise it is made from its prefab and its state read.</summary>
		internal static void OnObjectSpawn(NetworkMessage msg)
		{
			var netId = new NetworkInstanceId(msg.reader.ReadPackedUInt32());
			string assetId = msg.reader.ReadString();
			Vector3 position = msg.reader.ReadVector3();
			NetworkIdentity identity;
			if (msg.conn.peer != null)
			{
				identity = NetworkServer.spawned[netId.Value];
			}
			else
			{
				if (!prefabs.TryGetValue(assetId, out GameObject prefab))
				{
					Debug.LogError("Failed to spawn server object, assetId=" + assetId + " netId=" + netId);
					return;
				}
				identity = Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<NetworkIdentity>();
				identity.netId = netId;
				foreach (NetworkBehaviour b in identity.behaviours) b.OnDeserialize(msg.reader, true);
			}
			identity.isClient = true;
			identity.connectionToServer = msg.conn;
			objects[netId] = identity;
			foreach (NetworkBehaviour b in identity.behaviours) b.OnStartClient();
		}

		internal static void OnOwner(NetworkMessage msg)
		{
			if (!objects.TryGetValue(new NetworkInstanceId(msg.reader.ReadPackedUInt32()), out NetworkIdentity identity)) return;
			identity.isLocalPlayer = true;
			identity.hasAuthority = true;
			localPlayers.Add(new PlayerController { gameObject = identity.gameObject, playerControllerId = msg.reader.ReadInt16(), unetView = identity });
			foreach (NetworkBehaviour b in identity.behaviours) b.OnStartLocalPlayer();
		}

		internal static void OnUpdateVars(NetworkMessage msg)
		{
			if (!objects.TryGetValue(new NetworkInstanceId(msg.reader.ReadPackedUInt32()), out NetworkIdentity identity) || identity == null) return;
			foreach (NetworkBehaviour b in identity.behaviours) b.OnDeserialize(msg.reader, false);
		}
	}
}
