// Stand-in for UnityEngine.Networking.NetworkServer (UNET, not the real library): listens on a TCP
// port, keeps the connections (the local client's first), hands each message to the handler
// registered for its id, gives spawned objects net ids and sends them to every connection, and
// sends the state of objects whose behaviours set a dirty bit once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
		internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
		static TcpListener listener;
		static uint nextNetId = 1;
		static int nextConnectionId = 1;

		public static bool active { get; private set; }

		public static bool Listen(int serverPort)
		{
			try
			{
				listener = new TcpListener(IPAddress.Any, serverPort);
				listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("NetworkServer.Listen on port " + serverPort + " failed: " + e.Message);
				listener = null;
				return false;
			}
			active = true;
			NetworkLoop.Hook();
			return true;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

		/// <summary>The server's end of a local client's pair.</summary>
		internal static NetworkConnection AddLocalConnection()
		{
			var conn = new NetworkConnection(0, handlers, null) { serverSide = true };
			connections.Insert(0, conn);
			return conn;
		}

		internal static void OnConnected(NetworkConnection conn)
		{
			conn.isConnected = true;
			conn.InvokeHandler(MsgType.Connect, new byte[0]);
			foreach (NetworkIdentity identity in spawned.Values.ToList()) SendSpawn(identity, conn);
		}

		public static void Spawn(GameObject obj)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			if (!identity.netId.IsEmpty()) return;
			identity.netId = new NetworkInstanceId(nextNetId++);
			identity.isServer = true;
			spawned[identity.netId.Value] = identity;
			foreach (NetworkBehaviour b in identity.behaviours) b.OnStartServer();
			foreach (NetworkConnection conn in connections.Where(c => c.isConnected).ToList()) SendSpawn(identity, conn);
			foreach (NetworkBehaviour b in identity.behaviours) b.ClearAllDirtyBits();
		}

		static void SendSpawn(NetworkIdentity identity, NetworkConnection conn)
		{
			var writer = new NetworkWriter();
			writer.WritePackedUInt32(identity.netId.Value);
			writer.Write(identity.assetId.ToString());
			writer.Write(identity.transform.position);
			if (conn.peer == null)
			{
				foreach (NetworkBehaviour b in identity.behaviours) b.OnSerialize(writer, true);
			}
			conn.SendBytes(MsgType.ObjectSpawn, writer.ToArray());
		}

		/// <summary>Makes the object the connection's player: spawns it if needed and tells that client it owns it.</summary>
		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			conn.playerControllers.Add(new PlayerController { gameObject = player, playerControllerId = playerControllerId, unetView = identity });
			identity.connectionToClient = conn;
			Spawn(player);
			var writer = new NetworkWriter();
			writer.WritePackedUInt32(identity.netId.Value);
			writer.Write(playerControllerId);
			conn.SendBytes(MsgType.Owner, writer.ToArray());
			return true;
		}

		/// <summary>Once a frame: new TCP connections, incoming frames, closed connections, dirty state.</summary>
		internal static void Poll()
		{
			while (listener != null && listener.Pending())
			{
				var conn = new NetworkConnection(nextConnectionId++, handlers, listener.AcceptTcpClient()) { serverSide = true };
				connections.Add(conn);
				OnConnected(conn);
			}
			foreach (NetworkConnection conn in connections.ToList()) conn.Poll();
			connections.RemoveAll(c => c.closed);
			foreach (var pair in spawned.ToList())
			{
				if (pair.Value == null) { spawned.Remove(pair.Key); continue; }
				NetworkBehaviour[] dirty = pair.Value.behaviours;
				if (!dirty.Any(b => b.syncVarDirtyBits != 0)) continue;
				var writer = new NetworkWriter();
				writer.WritePackedUInt32(pair.Key);
				foreach (NetworkBehaviour b in dirty) { b.OnSerialize(writer, false); b.ClearAllDirtyBits(); }
				byte[] payload = writer.ToArray();
				foreach (NetworkConnection conn in connections.Where(c => c.isConnected && c.peer == null).ToList()) conn.SendBytes(MsgType.UpdateVars, payload);
			}
		}

		public static void Shutdown()
		{
			listener?.Stop();
			listener = null;
			foreach (NetworkConnection conn in connections.ToList()) conn.Close(false);
			connections.Clear();
			spawned.Clear();
			handlers.Clear();
			active = false;
		}
	}

	/// <summary>Polls the server and the clients every frame after its Start and Update calls, as the engine does.</summary>
	static class NetworkLoop
	{
		static bool hooked;

		internal static void Hook()
		{
			if (hooked) return;
			hooked = true;
			EnginePlayer.NetworkUpdate += () =>
			{
				if (NetworkServer.active) NetworkServer.Poll();
				NetworkClient.PollAll();
			};
		}
	}
}
