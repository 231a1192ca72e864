// The master server stand-in's core (not the game's master server): listens on 127.0.0.1, keeps
// one connection (Peer) per game client or match server, and hands each incoming JSON-RPC call to
// the public instance method of Master of the same name, its parameters converted from the call's
// params in order. The handlers stand in the partial files beside this one (Master.*.cs).
// A handler's return value is answered as a successful RpcResult holding it (an RpcResult is sent
// as it is; a void handler answers success); an RpcException it throws is answered as a failed
// RpcResult with its code. Calls without a methodId get no answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;

public partial class Master
{
	readonly MasterOptions options;
	readonly List<Peer> peers = new List<Peer>();
	readonly List<KeyValuePair<DateTime, Action>> timers = new List<KeyValuePair<DateTime, Action>>();
	TcpListener listener;
	volatile bool stopping;

	/// <summary>
	/// The connection whose call is being handled.
	/// </summary>
	Peer Caller { get; set; }

	/// <summary>
	/// Raised on the master's loop when a connection has closed.
	/// </summary>
	event Action<Peer> PeerClosed;

	IEnumerable<Peer> Peers
	{
		get { return peers; }
	}

	internal Master(MasterOptions options)
	{
		this.options = options;
	}

	/// <summary>
	/// Listens and serves until Stop; false when the port can't be had.
	/// </summary>
	internal bool Run()
	{
		try
		{
			listener = new TcpListener(IPAddress.Loopback, options.port);
			// A master started again at once finds its port in TIME_WAIT from the last run's links.
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
		}
		catch (SocketException e)
		{
			Console.WriteLine("[master] can't listen on 127.0.0.1:" + options.port + ": " + e.Message);
			return false;
		}
		Console.WriteLine("[master] listening on 127.0.0.1:" + options.port);
		while (!stopping)
		{
			Poll();
			Thread.Sleep(2);
		}
		foreach (Peer peer in peers)
		{
			peer.Close();
		}
		listener.Stop();
		Console.WriteLine("[master] stopped");
		return true;
	}

	internal void Stop()
	{
		stopping = true;
	}

	/// <summary>
	/// Runs the action on the master's loop once the seconds have passed.
	/// </summary>
	internal void After(double seconds, Action action)
	{
		timers.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddSeconds(seconds), action));
	}

	void Poll()
	{
		while (listener.Pending())
		{
			var peer = new Peer(listener.AcceptTcpClient());
			peers.Add(peer);
			Console.WriteLine("[master] " + peer + " connected");
		}

		foreach (Peer peer in peers.ToList())
		{
			foreach (JObject message in peer.Receive())
			{
				Handle(peer, message);
			}
			if (peer.Closed)
			{
				peers.Remove(peer);
				Console.WriteLine("[master] " + peer + " disconnected");
				PeerClosed?.Invoke(peer);
			}
		}

		DateTime now = DateTime.UtcNow;
		foreach (KeyValuePair<DateTime, Action> timer in timers.Where(t => t.Key <= now).ToList())
		{
			timers.Remove(timer);
			timer.Value();
		}
	}

	void Handle(Peer peer, JObject message)
	{
		if (peer.TakeReply(message) || message["params"] == null)
		{
			return;
		}

		string method = (string)message["method"];
		JToken methodId = message["methodId"];
		RpcResult result;
		try
		{
			result = Invoke(peer, method, (JArray)message["params"]);
		}
		catch (RpcException e)
		{
			result = new RpcResult { success = false, errorCode = e.errorCode, errorDescription = e.Message };
		}
		catch (Exception e)
		{
			Console.WriteLine("[master] " + method + " from " + peer + " failed: " + e);
			result = new RpcResult { success = false, errorDescription = e.Message };
		}

		if (methodId != null)
		{
			peer.Send(new JObject { { "method", method }, { "methodId", methodId }, { "return", JToken.FromObject(result) } });
		}
	}

	RpcResult Invoke(Peer peer, string method, JArray jaParams)
	{
		MethodInfo target = GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		if (target == null)
		{
			Console.WriteLine("[master] no handler for " + method + " from " + peer);
			throw new RpcException(ServerErrorCode.None, "unknown method " + method);
		}

		ParameterInfo[] parameters = target.GetParameters();
		var args = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			Type type = parameters[i].ParameterType;
			if (i < jaParams.Count && jaParams[i].Type != JTokenType.Null)
			{
				args[i] = jaParams[i].ToObject(type);
			}
			else
			{
				args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
			}
		}

		object value;
		Caller = peer;
		try
		{
			value = target.Invoke(this, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			throw;
		}
		finally
		{
			Caller = null;
		}

		if (value is RpcResult rpcResult)
		{
			return rpcResult;
		}
		if (target.ReturnType == typeof(void))
		{
			return new RpcResult { success = true };
		}
		var wrapped = (RpcResult)Activator.CreateInstance(typeof(RpcResult<>).MakeGenericType(target.ReturnType));
		wrapped.success = true;
		wrapped.GetType().GetField("value").SetValue(wrapped, value);
		return wrapped;
	}
}
