// Part of the master server stand-in: one connection to a game client or a match server. Frames
// are the game's own (Client.cs): [~length][length][payload], the whole frame XOR-masked with the
// build's secret key from offset 0; the payload is the JSON-RPC of MasterClient.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Peer
{
	static int nextId;

	readonly TcpClient tcp;
	readonly NetworkStream stream;
	readonly List<byte> received = new List<byte>();
	readonly Dictionary<int, Action<JToken>> pendingReplies = new Dictionary<int, Action<JToken>>();
	int nextMethodId;

	public readonly int Id = ++nextId;
	/// <summary>
	/// Set when the peer announces itself as a match server (NotifyGameServerInstanceSpawned).
	/// </summary>
	public string InstanceId;
	/// <summary>
	/// Set when a game client logs in: the player it plays.
	/// </summary>
	public string PlayerId;
	/// <summary>
	/// The match a match server is running (null: it is idle), set when it is started and cleared
	/// when it is terminated.
	/// </summary>
	public string MatchId;
	public bool Closed { get; private set; }

	internal Peer(TcpClient tcp)
	{
		this.tcp = tcp;
		stream = tcp.GetStream();
	}

	public override string ToString()
	{
		return InstanceId != null ? "match server " + InstanceId : PlayerId != null ? "player " + PlayerId : "peer " + Id;
	}

	/// <summary>
	/// Calls a method of the peer and asks for no answer.
	/// </summary>
	public void Call(string method, params object[] args)
	{
		Send(new JObject { { "method", method }, { "params", ToParams(args) } });
	}

	/// <summary>
	/// Calls a method of the peer; its answer (the "return" value) goes to onReply on the master's loop.
	/// </summary>
	public void Request(string method, Action<JToken> onReply, params object[] args)
	{
		int methodId = ++nextMethodId;
		pendingReplies[methodId] = onReply;
		Send(new JObject { { "method", method }, { "methodId", methodId }, { "params", ToParams(args) } });
	}

	static JArray ToParams(object[] args)
	{
		var jaParams = new JArray();
		foreach (object arg in args)
		{
			jaParams.Add(arg != null ? JToken.FromObject(arg) : JValue.CreateNull());
		}
		return jaParams;
	}

	internal void Send(JObject message)
	{
		if (Closed)
		{
			return;
		}

		byte[] payload = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
		var frame = new byte[8 + payload.Length];
		BitConverter.GetBytes(~payload.Length).CopyTo(frame, 0);
		BitConverter.GetBytes(payload.Length).CopyTo(frame, 4);
		payload.CopyTo(frame, 8);
		try
		{
			stream.Write(Mask(frame, 0), 0, frame.Length);
		}
		catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
		{
			Close();
		}
	}

	static byte[] Mask(byte[] data, int offset)
	{
		byte[] key = GeneratedBuildData.BuildSecretKey;
		if (key.Length > 0)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] ^= key[(i + offset) % key.Length];
			}
		}
		return data;
	}

	/// <summary>
	/// The messages that have arrived in full; closes the peer when the other end has gone or a
	/// header is wrong.
	/// </summary>
	internal List<JObject> Receive()
	{
		var messages = new List<JObject>();
		try
		{
			while (!Closed && tcp.Client.Poll(0, SelectMode.SelectRead))
			{
				var buffer = new byte[4096];
				int n = stream.Read(buffer, 0, buffer.Length);
				if (n == 0)
				{
					Close();
					break;
				}
				for (int i = 0; i < n; i++)
				{
					received.Add(buffer[i]);
				}
			}
		}
		catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
		{
			Close();
		}

		while (received.Count >= 8)
		{
			byte[] header = Mask(received.GetRange(0, 8).ToArray(), 0);
			int check = BitConverter.ToInt32(header, 0);
			int length = BitConverter.ToInt32(header, 4);
			if ((check & length) != 0 || check != ~length)
			{
				Console.WriteLine("[master] bad frame header from " + this + ": closing it");
				Close();
				break;
			}
			if (received.Count < 8 + length)
			{
				break;
			}
			byte[] payload = Mask(received.GetRange(8, length).ToArray(), 8);
			received.RemoveRange(0, 8 + length);
			try
			{
				messages.Add(JObject.Parse(Encoding.UTF8.GetString(payload)));
			}
			catch (JsonException e)
			{
				Console.WriteLine("[master] unreadable message from " + this + ": " + e.Message);
			}
		}
		return messages;
	}

	/// <summary>
	/// An answer to one of this side's requests: handed to its callback.
	/// </summary>
	internal bool TakeReply(JObject message)
	{
		JToken methodId = message["methodId"];
		if (message["return"] == null || methodId == null || !pendingReplies.TryGetValue((int)methodId, out Action<JToken> onReply))
		{
			return false;
		}
		pendingReplies.Remove((int)methodId);
		onReply?.Invoke(message["return"]);
		return true;
	}

	public void Close()
	{
		if (Closed)
		{
			return;
		}
		Closed = true;
		tcp.Close();
	}
}
