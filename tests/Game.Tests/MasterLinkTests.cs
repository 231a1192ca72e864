/*
 * Checks MasterClient's link to a master, with the test acting as the master through a loopback
 * listener. A frame is an 8-byte header, the bitwise complement of the length and then the length,
 * followed by a JSON payload, all XOR-masked with the build key. Calls go out and their replies
 * are matched back by methodId; calls from the master run through an RpcReferenceMap, and its
 * return is sent back. MasterClient only does work inside Tick, so every wait keeps ticking it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

public class MasterLinkTests
{
	/// <summary>
	/// Logs each call as its method name followed by its params in compact JSON, and answers every
	/// call with "pong".
	/// </summary>
	class Map : RpcReferenceMap
	{
		public readonly List<string> calls = new List<string>();
		public override object InvokeRpcMethod(string rpcMethod, JArray jaParams)
		{
			calls.Add(rpcMethod + jaParams.ToString(Newtonsoft.Json.Formatting.None));
			return "pong";
		}
	}

	// The master's side of a frame: [~len][len][payload], masked from offset 0 with the build key.
	static byte[] Mask(byte[] data, int offset)
	{
		// Each byte is XORed with the key byte at its stream offset modulo the key length. XOR
		// undoes itself, so one method both masks and unmasks.
		byte[] key = GeneratedBuildData.BuildSecretKey;
		for (int i = 0; i < data.Length; i++)
			data[i] ^= key[(i + offset) % key.Length];
		return data;
	}

	static void WriteFrame(Stream s, int header, int length, byte[] payload)
	{
		// The header and the payload share one buffer masked from offset 0, so the payload's mask
		// continues from offset 8.
		var frame = new byte[8 + payload.Length];
		BitConverter.GetBytes(header).CopyTo(frame, 0);
		BitConverter.GetBytes(length).CopyTo(frame, 4);
		payload.CopyTo(frame, 8);
		s.Write(Mask(frame, 0));
	}

	static void WriteJson(Stream s, string json)
	{
		byte[] payload = Encoding.UTF8.GetBytes(json);
		// The first word is the complement of the length: a 5-byte payload gives ~5 = -6 and then
		// 5.
		WriteFrame(s, ~payload.Length, payload.Length, payload);
	}

	static JObject ReadJson(Stream s)
	{
		byte[] header = Mask(ReadExactly(s, 8), 0);
		int length = BitConverter.ToInt32(header, 4);
		Assert.Equal(~length, BitConverter.ToInt32(header, 0));
		// The payload is unmasked from offset 8, continuing the key where the 8 header bytes
		// ended, as WriteFrame masks it.
		return JObject.Parse(Encoding.UTF8.GetString(Mask(ReadExactly(s, length), 8)));
	}

	static byte[] ReadExactly(Stream s, int n)
	{
		var buffer = new byte[n];
		// Stream.ReadExactly blocks until all n bytes arrive and throws if the stream ends first.
		s.ReadExactly(buffer);
		return buffer;
	}

	static void TickUntil(MasterClient mc, Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		while (!done())
		{
			// Fails the test after five seconds rather than hanging on a frame that never comes.
			Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
			mc.Tick();
			Thread.Sleep(1);
		}
	}

	static T TickFor<T>(MasterClient mc, Task<T> task)
	{
		// ReadJson blocks, so it runs on a task while this thread ticks the client so that its
		// frame is actually sent.
		TickUntil(mc, () => task.IsCompleted);
		return task.Result;
	}

	static (MasterClient, NetworkStream, TcpListener) Connect(Map map, Action disconnected = null, Action headerFailure = null)
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		bool connected = false;
		MasterClient mc = null;
		// Port 0 lets the system pick a free port. The callbacks are, in order, connected, failed
		// and disconnected; failure is left null here.
		MasterClient.CreateMasterClient(ref mc, map, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port,
			() => connected = true, null, disconnected);
		mc.OnHeaderFailure += headerFailure;
		TickUntil(mc, () => connected);
		// The client's connection waits in the listener's backlog, so it can be accepted after the
		// client reports that it is connected.
		return (mc, listener.AcceptTcpClient().GetStream(), listener);
	}

	[Fact]
	public void CallsAndRepliesCrossTheMaskedFramesBothWays()
	{
		var map = new Map();
		var (mc, master, listener) = Connect(map);
		using (listener.Server)
		{
			var call = new MasterClient.InvokeRemoteAsync<RpcResult<int>>(mc, null, "GetNumber", new JArray(7));
			call.Send();
			JObject sent = TickFor(mc, Task.Run(() => ReadJson(master)));
			Assert.Equal("GetNumber", (string)sent["method"]);
			Assert.Equal(7, (int)sent["params"][0]);

			// The reply echoes the call's methodId, which is how the client finds the waiting
			// call; its return object carries success and the value.
			WriteJson(master, "{\"method\":\"GetNumber\",\"methodId\":" + sent["methodId"] + ",\"return\":{\"success\":true,\"value\":14}}");
			TickUntil(mc, () => !call.keepWaiting);
			Assert.True(call.RpcCallSucceeded());
			Assert.Equal(14, (int)call.r);

			// The master calls the client: the map answers, echoing method and methodId.
			WriteJson(master, "{\"method\":\"Ping\",\"methodId\":3,\"params\":[\"hi\"]}");
			JObject answer = TickFor(mc, Task.Run(() => ReadJson(master)));
			Assert.Equal(new[] { "Ping[\"hi\"]" }, map.calls);
			Assert.Equal("{\"method\":\"Ping\",\"methodId\":3,\"return\":\"pong\"}", answer.ToString(Newtonsoft.Json.Formatting.None));
		}
	}

	[Fact]
	public void ATimedOutCallDropsItsLateReplyAndAnUnreadableReplyFails()
	{
		var (mc, master, listener) = Connect(new Map());
		using (listener.Server)
		{
			var late = new MasterClient.InvokeRemoteAsync<RpcResult<int>>(mc, TimeSpan.FromMilliseconds(20), "Slow", new JArray());
			late.Send();
			JObject sent = TickFor(mc, Task.Run(() => ReadJson(master)));
			TickUntil(mc, () => !late.keepWaiting);
			Assert.True(late.TimedOut);

			var bad = new MasterClient.InvokeRemoteAsync<RpcResult<int>>(mc, null, "Bad", new JArray());
			bad.Send();
			JObject sentBad = TickFor(mc, Task.Run(() => ReadJson(master)));
			// The reply to the call that already timed out arrives late and must be dropped, so
			// its r stays null.
			WriteJson(master, "{\"method\":\"Slow\",\"methodId\":" + sent["methodId"] + ",\"return\":{\"success\":true,\"value\":1}}");
			// A return that is a plain string cannot be read as a result, so the Bad call finishes
			// as failed.
			WriteJson(master, "{\"method\":\"Bad\",\"methodId\":" + sentBad["methodId"] + ",\"return\":\"not a result\"}");
			TickUntil(mc, () => !bad.keepWaiting);
			Assert.Null(late.r);
			Assert.False(bad.RpcCallSucceeded());
		}
	}

	[Fact]
	public void AFailedConnectABadHeaderAndALostConnectionReachTheirCallbacks()
	{
		var closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		// The port is bound and then released, so nothing listens on it and the connect is
		// refused.
		closed.Stop();
		bool failed = false;
		MasterClient refused = null;
		MasterClient.CreateMasterClient(ref refused, new Map(), "127.0.0.1", port, null, () => failed = true, null);
		TickUntil(refused, () => failed);

		// A header whose two words share bits is refused.
		bool headerFailed = false;
		var (mc, master, listener) = Connect(new Map(), null, () => headerFailed = true);
		using (listener.Server)
		{
			// The two header words are 7 and 7 instead of ~7 and 7; since they share bits, the
			// header is refused.
			WriteFrame(master, 7, 7, new byte[7]);
			TickUntil(mc, () => headerFailed);
			// A refused header also drops the connection.
			Assert.False(mc.Connected);
		}

		bool lost = false;
		(mc, master, listener) = Connect(new Map(), () => lost = true);
		using (listener.Server)
		{
			// Closing the master's end of the stream must reach the disconnected callback given to
			// Connect.
			master.Close();
			TickUntil(mc, () => lost);
		}
	}
}
