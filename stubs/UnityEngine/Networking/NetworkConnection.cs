// Stand-in for UnityEngine.Networking.NetworkConnection (UNET, not the real library): one end of a
// link. A local pair (host mode) hands each message straight to the other end's handler; a TCP
// link sends each message as one frame [int32 length][int16 msg id][payload] and reads frames
// when the frame loop polls it. Also PlayerController and NetworkError.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public bool isConnected;
		public NetworkError lastError;
		public readonly List<PlayerController> playerControllers = new List<PlayerController>();

		internal Dictionary<short, NetworkMessageDelegate> handlers;
		/// <summary>The other end of a local pair; null for a TCP link.</summary>
		internal NetworkConnection peer;
		/// <summary>The server's end: closing it tells the server's Disconnect handler.</summary>
		internal bool serverSide;
		internal bool pendingConnect, closed;
		internal Task connecting;
		TcpClient tcp;
		byte[] buffer = new byte[4096];
		int filled;

		internal NetworkConnection(int connectionId, Dictionary<short, NetworkMessageDelegate> handlers, TcpClient tcp)
		{
			this.connectionId = connectionId;
			this.handlers = handlers;
			this.tcp = tcp;
		}

		/// <summary>Connects as UNET does: a refused attempt is tried again, up to 10 attempts 1 s apart.</summary>
		internal async Task Connect(string host, int port)
		{
			for (int attempt = 1; ; attempt++)
			{
				try { await tcp.ConnectAsync(host, port); return; }
				catch (SocketException) when (attempt < 10 && !closed) { tcp.Close(); tcp = new TcpClient(); }
				await Task.Delay(1000);
			}
		}

		public bool Send(short msgType, MessageBase msg)
		{
			var writer = new NetworkWriter();
			msg.Serialize(writer);
			return SendBytes(msgType, writer.ToArray());
		}

		internal bool SendBytes(short msgType, byte[] payload)
		{
			if (!isConnected) return false;
			if (peer != null)
			{
				peer.InvokeHandler(msgType, payload);
				return true;
			}
			var frame = new MemoryStream();
			var w = new BinaryWriter(frame);
			// The 4-byte length here counts the 2-byte id and is read only by this stub's
			// HandleFrames; UNET's header is a 2-byte size and a 2-byte id.
			w.Write(payload.Length + 2);
			w.Write(msgType);
			w.Write(payload);
			try
			{
				tcp.GetStream().Write(frame.GetBuffer(), 0, (int)frame.Length);
				return true;
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
			{
				// Every send, read or connect failure is reported as Timeout in this stub; UNET
				// passes on the transport's own error code.
				Fail(NetworkError.Timeout);
				return false;
			}
		}

		public void Disconnect() { Close(serverSide); }

		internal void Close(bool notify)
		{
			if (closed) return;
			closed = true;
			bool was = isConnected;
			isConnected = false;
			pendingConnect = false;
			connecting = null;
			tcp?.Close();
			tcp = null;
			NetworkConnection other = peer;
			peer = null;
			other?.Close(true);
			if (notify && was) InvokeHandler(MsgType.Disconnect, new byte[0]);
		}

		void Fail(NetworkError error)
		{
			lastError = error;
			var writer = new NetworkWriter();
			new ErrorMessage { errorCode = (int)error }.Serialize(writer);
			InvokeHandler(MsgType.Error, writer.ToArray());
			isConnected = true;
			Close(true);
		}

		internal void InvokeHandler(short msgType, byte[] payload)
		{
			if (!handlers.TryGetValue(msgType, out NetworkMessageDelegate handler))
			{
				if (msgType != MsgType.Connect && msgType != MsgType.Disconnect && msgType != MsgType.Error)
				{
					Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
				}
				return;
			}
			try
			{
				handler(new NetworkMessage { msgType = msgType, conn = this, reader = new NetworkReader(payload) });
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>Finishes a pending connect and hands on the frames that have arrived.</summary>
		internal void Poll()
		{
			if (pendingConnect)
			{
				pendingConnect = false;
				isConnected = true;
				if (peer != null) NetworkServer.OnConnected(peer);
				InvokeHandler(MsgType.Connect, new byte[0]);
			}
			if (connecting != null)
			{
				if (!connecting.IsCompleted) return;
				bool failed = connecting.IsFaulted;
				connecting = null;
				if (failed) { Fail(NetworkError.Timeout); return; }
				isConnected = true;
				InvokeHandler(MsgType.Connect, new byte[0]);
			}
			try
			{
				while (tcp != null && tcp.Client.Poll(0, SelectMode.SelectRead))
				{
					if (filled == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
					int n = tcp.GetStream().Read(buffer, filled, buffer.Length - filled);
					if (n == 0) { Close(true); return; }
					filled += n;
					HandleFrames();
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
			{
				Fail(NetworkError.Timeout);
			}
		}

		void HandleFrames()
		{
			int offset = 0;
			while (tcp != null && filled - offset >= 4)
			{
				int length = BitConverter.ToInt32(buffer, offset);
				if (length < 2) { Fail(NetworkError.BadMessage); return; }
				if (filled - offset - 4 < length) break;
				short msgType = BitConverter.ToInt16(buffer, offset + 4);
				var payload = new byte[length - 2];
				Array.Copy(buffer, offset + 6, payload, 0, payload.Length);
				offset += 4 + length;
				InvokeHandler(msgType, payload);
			}
			if (tcp == null) return;
			Array.Copy(buffer, offset, buffer, 0, filled - offset);
			filled -= offset;
		}
	}

	public class PlayerController
	{
		public short playerControllerId;
		public NetworkIdentity unetView;
		public GameObject gameObject;
	}

	public enum NetworkError
	{
		Ok = 0,
		WrongHost,
		WrongConnection,
		WrongChannel,
		NoResources,
		BadMessage,
		Timeout,
		MessageToLong,
		WrongOperation,
		VersionMismatch,
		CRCMismatch,
		DNSFailure,
		UsageError
	}
}
