// Stand-in for UnityEngine.Networking.NetworkManager (UNET, not the real library): starts the
// server on networkPort, a client to networkAddress:networkPort, or both in one process (host),
// and calls its virtuals when connections come and go.
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		static NetworkManager singleton;

		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public GameObject playerPrefab;
		public System.Collections.Generic.List<GameObject> spawnPrefabs = new System.Collections.Generic.List<GameObject>();
		public NetworkClient client;

		public bool StartServer()
		{
			singleton = this;
			if (!NetworkServer.Listen(networkPort)) return false;
			NetworkServer.RegisterHandler(MsgType.Connect, msg => OnServerConnect(msg.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, msg => OnServerDisconnect(msg.conn));
			OnStartServer();
			return true;
		}

		public NetworkClient StartClient()
		{
			singleton = this;
			client = new NetworkClient();
			ConfigureClient();
			client.Connect(networkAddress, networkPort);
			return client;
		}

		/// <summary>The server plus a client in this process, handed messages directly.</summary>
		public NetworkClient StartHost()
		{
			if (!StartServer()) return null;
			client = ClientScene.ConnectLocalServer();
			ConfigureClient();
			return client;
		}

		void ConfigureClient()
		{
			client.RegisterHandler(MsgType.Connect, msg => OnClientConnect(msg.conn));
			client.RegisterHandler(MsgType.Disconnect, msg => OnClientDisconnect(msg.conn));
			client.RegisterHandler(MsgType.Error, msg => OnClientError(msg.conn, msg.ReadMessage<ErrorMessage>().errorCode));
			if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
			foreach (GameObject prefab in spawnPrefabs) ClientScene.RegisterPrefab(prefab);
			OnStartClient(client);
		}

		public void StopServer()
		{
			if (NetworkServer.active) NetworkServer.Shutdown();
		}

		public void StopClient()
		{
			if (client == null) return;
			NetworkClient stopped = client;
			client = null;
			OnStopClient();
			stopped.Shutdown();
		}

		/// <summary>Stops the client and the server and forgets the manager; its object stays, as the engine's does.</summary>
		public static void Shutdown()
		{
			if (singleton == null) return;
			singleton.StopClient();
			singleton.StopServer();
			singleton = null;
		}

		public virtual void OnServerConnect(NetworkConnection conn) { }
		public virtual void OnServerDisconnect(NetworkConnection conn) { }
		public virtual void OnClientConnect(NetworkConnection conn) { }
		public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }
		public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopClient() { }
	}
}
