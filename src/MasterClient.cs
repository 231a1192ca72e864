/*
 * Runs a JSON remote-call protocol over a Client connection, where each message is a UTF-8 JSON
 * object with a method, an optional methodId, and either params or a return value. Outgoing calls
 * use InvokeRemote when no reply is needed, or InvokeRemoteAsync objects that register a pending
 * entry keyed by method and id and wait in a Unity coroutine. Incoming bytes go to InvokeLocal. It
 * either runs a server call through the RpcReferenceMap and answers it, or passes a returned value
 * to the matching pending entry, whose removal ends the wait. Connection outcomes are relayed to
 * the callbacks given at creation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Resolves calls the server makes by method name. InvokeLocal passes it the method string and
/// params array, and sends the returned object back when the call carries a methodId.
/// </summary>
public abstract class RpcReferenceMap
{
    protected RpcReferenceMap()
    {
    }

    public abstract object InvokeRpcMethod(string rpcMethod, JArray jaParams);
}

/*
 * This class represents the client-side of the RPC system. It connects to a server as a
 * client and relays method invocations to it.
 */
public class MasterClient : IConnectionStatusListener, IIncomingDataListener
{
    /// <summary>
    /// Lets InvokeLocal hand a raw return token to a pending request through SetResult. The caller
    /// then reads success, timeout and cancellation from it.
    /// </summary>
    public interface ResultSettableIRA
    {
        void Send();
        void SetResult(JToken result);

        bool RpcCallSucceeded();
        bool TimedOut { get; }
        bool Cancelled { get; }
        RpcResult GetRpcResult();
    }

    private Client                                                          client;
    private RpcReferenceMap                                                 rpcReferenceMap;
    /// <summary>
    /// Shared id counter. Each InvokeRemoteAsync pre-increments it, so ids start at 1 and rise by
    /// one per request, and the same method can be awaited several times under different keys.
    /// </summary>
    private int                                                             currentMethodId;
    /// <summary>
    /// Requests awaiting a result, keyed as built by ManglePendingMethodKey. The presence of an
    /// entry is what keeps an InvokeRemoteAsync waiting.
    /// </summary>
    private Dictionary<string, ResultSettableIRA>                           pendingMethods = new Dictionary<string, ResultSettableIRA>();

    private event Action OnConnected;
    private event Action OnConnectedFailure;
    private event Action OnDisconnected;
    /// <summary>
    /// Unlike the other three events, this one is public and is not cleared by Disable.
    /// </summary>
    public event Action OnHeaderFailure;

    /// <summary>
    /// The constructor is private, so instances come from CreateMasterClient, which always calls
    /// Connect. That guarantees client is set before Connected or Tick read it.
    /// </summary>
    private MasterClient(RpcReferenceMap referenceMap, Action OnConnected, Action OnConnectedFailure, Action OnDisconnected)
    {
        rpcReferenceMap = referenceMap;
        this.OnConnected += OnConnected;
        this.OnConnectedFailure += OnConnectedFailure;
        this.OnDisconnected += OnDisconnected;
    }

    public static void CreateMasterClient(ref MasterClient masterClient, RpcReferenceMap referenceMap, string host, int port, Action OnConnected, Action OnConnectedFailure, Action OnDisconnected)
    {
        // The caller's reference is assigned before Connect runs.
        masterClient = new MasterClient(referenceMap, OnConnected, OnConnectedFailure, OnDisconnected);
        masterClient.Connect(host, port);
    }

    // Trigger the initial connection loop.
    public void Connect(string host, int port)
    {
        // The previous Client is told to disconnect before the field is overwritten, since no
        // other reference to it is kept here.
        if(client != null)
        {
            client.Disconnect();
        }

        client = new Client(this, host, port);
    }

    public void Disable()
    {
        // Clearing the map and the three callbacks stops further notifications to the owner.
        rpcReferenceMap = null;
        OnConnected = null;
        OnConnectedFailure = null;
        OnDisconnected = null;
        
        if(client != null)
        {
            client.Disconnect();
        }
    }

    public bool Connected { get { return client.Connected; } }

    IIncomingDataListener IConnectionStatusListener.OnConnectComplete(bool success)
    {
        if (success)
        {
            if(OnConnected != null)
            {
                OnConnected();
            }
        }
        else
        {
            if(OnConnectedFailure != null)
            {
                OnConnectedFailure();
            }
        }

        // Only a successful connection returns this object as its incoming-data listener; a failed
        // one returns null.
        return success ? this : null;
    }

    void IConnectionStatusListener.OnConnectionBroken()
    {
        if(OnDisconnected != null)
        {
            OnDisconnected();
        }
    }

    void IConnectionStatusListener.OnHeaderFailure()
    {
        if(OnHeaderFailure != null)
        {
            OnHeaderFailure();
        }
    }

    void IIncomingDataListener.OnIncomingData(byte[] data)
    {
        InvokeLocal(Encoding.UTF8.GetString(data));
    }

    public void InvokeRemote(string method, JArray jaParams)
    {
        // Sends method and params without a methodId, so no pending entry is made. Nothing is sent
        // while disconnected.
        if (client != null && client.Connected)
        {
            JObject jrpc = new JObject { { "method",    method   }, { "params", jaParams } };
            string  json = jrpc.ToString(Formatting.None);

            byte[] buffer = Encoding.UTF8.GetBytes(json);
            client.Send(ref buffer);
        }
    }

    /// <summary>
    /// Call Send, then yield this object in a coroutine. It stops waiting when InvokeLocal stores
    /// the result and removes the pending entry, on timeout, or after Cancel. The outcome is then
    /// read from r, TimedOut and Cancelled.
    /// </summary>
    public class InvokeRemoteAsync<T> : CustomYieldInstruction, ResultSettableIRA where T:RpcResult
    {
        private MasterClient        mc;
        private string              method;
        private int                 methodId;
        private JArray              jaParams;
        private TimeSpan            timeout;
        private DateTime            start;
        public T                    r;

        public InvokeRemoteAsync(MasterClient mc_, TimeSpan? timeout_, string method_, JArray jaParams_)
        {
            mc          = mc_;
            // Without a timeout the request waits DEFAULT_TIMEOUT_SECONDS, which is ten seconds.
            timeout     = timeout_.HasValue ? timeout_.Value : TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SECONDS);
            method      = method_;
            methodId    = ++mc.currentMethodId;
            jaParams    = jaParams_;
        }

        protected const int DEFAULT_TIMEOUT_SECONDS = 10;

        public bool RpcCallSucceeded()
        {
            // False both when no result arrived and when the result could not convert to T,
            // because SetResult leaves r null in that case.
            return (r != null) && r.success;
        }

        public bool TimedOut { get; private set; }
        public bool Cancelled { get; private set; }

        public RpcResult GetRpcResult() { return r; }
        public override bool keepWaiting
        {
            get
            {
                // start is only set in Send, so the object must be sent before it is yielded.
                // Example: with the 10 second default, a poll 10 seconds after Send removes the
                // pending key and sets TimedOut. A later reply then finds no entry and is dropped.
                var elapsed = DateTime.Now - start;
                if (elapsed >= timeout)
                {
                    mc.RemovePendingMethod(method, methodId);
                    TimedOut = true;
                    return false;
                }

                return mc.HasPendingMethod(method, methodId);
            }
        }

        public void Send()
        {
            // AddPendingMethod uses Dictionary.Add, which would throw on the duplicate key, so a
            // second Send for the same method and id is refused here.
            if (mc.HasPendingMethod(method, methodId))
            {
                Debug.LogErrorFormat("Trying to call a method multiple times at once! | Method : {0} | Method Id : {1}", method, methodId);
                return;
            }

            TimedOut    = false;
            start       = DateTime.Now;

            JObject     jrpc    = new JObject { { "method", method }, { "methodId", methodId }, { "params", jaParams } };
            string      json    = jrpc.ToString(Formatting.None);
            byte[]      buffer  = Encoding.UTF8.GetBytes(json);

            mc.client.Send(ref buffer);
            // Registration follows the send, so keepWaiting sees a pending entry only once the
            // request has gone out.
            mc.AddPendingMethod(method, methodId, this);
        }

        public void Cancel()
        {
            if (Cancelled == false)
            {
                // The cancel message carries method and methodId with neither params nor return.
                // Removing the entry makes keepWaiting return false on its next poll.
                JObject jrpc    = new JObject { { "method", method }, { "methodId", methodId } };
                string  json    = jrpc.ToString(Formatting.None);
                byte[]  buffer  = Encoding.UTF8.GetBytes(json);

                mc.client.Send(ref buffer);
                mc.RemovePendingMethod(method, methodId);

                Cancelled = true;
            }
        }

        public void SetResult(JToken result)
        {
            try
            {
                // Conversion failures are logged and leave r null rather than propagating, so a
                // malformed result reads as an unsuccessful call.
                r = result.ToObject<T>();
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("Caught exception setting result to type {0}! | Result : {1}\n{2}", typeof(T).Name, result, e);
                r = null;
            }
        }
    }

    // pending methods

    private static string ManglePendingMethodKey(string method, int methodId)
    {
        // Example: method "Ping" with id 7 gives the key "Ping:7".
        return string.Format("{0}:{1}", method, methodId);
    }

    private void AddPendingMethod(string method, int methodId, ResultSettableIRA ira)
    {
        pendingMethods.Add(ManglePendingMethodKey(method, methodId), ira);
    }

    private void RemovePendingMethod(string method, int methodId)
    {
        pendingMethods.Remove(ManglePendingMethodKey(method, methodId));
    }

    private bool HasPendingMethod(string method, int methodId)
    {
        return pendingMethods.ContainsKey(ManglePendingMethodKey(method, methodId));
    }

    private void InvokeLocal(string methodWithParams)
    {
        try
        {
            // Parse or field errors anywhere below are caught by the outer handler and logged.
            var     jo      = JObject.Parse(methodWithParams);
            string  method  = jo["method"].Value<string>();
            int?    methodId = jo["methodId"] != null ? jo["methodId"].Value<int>() : default(int?);

            // The params branch is checked first, so a message carrying both params and return is
            // treated as an incoming call.
            if (jo["params"] != null) // server -> client method call, send back result
            {
                JArray jaParams = jo["params"].Value<JArray>();
                object retVal = rpcReferenceMap.InvokeRpcMethod(method, jaParams);

                if(methodId != null)
                {
                    var jo2 = new JObject();
                    jo2["method"] = method;
                    jo2["methodId"] = methodId.Value;
                    // A null return value is sent as an empty string, so the reply always carries
                    // a return field.
                    jo2["return"] = retVal != null ? JToken.FromObject(retVal) : string.Empty;

                    byte[] buffer = Encoding.UTF8.GetBytes(jo2.ToString(Formatting.None));
                    client.Send(ref buffer);
                }
            }
            else if (jo["return"] != null && methodId != null) // got back method result
            {
                JToken rv = jo["return"];

                string pendingMethodKey = ManglePendingMethodKey(method, methodId.Value);
                // A result with no matching entry is dropped, for example one arriving after its
                // request timed out or was cancelled.
                if (pendingMethods.TryGetValue(pendingMethodKey, out ResultSettableIRA cb))
                {
                    cb.SetResult(rv);
                    pendingMethods.Remove(pendingMethodKey);
                }
                else
                {
                    // fire-and-forget requests don't have a callback
                }
            }
            else
            {
                Debug.LogError($"InvokeLocal: params not found - [{methodWithParams}]");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"InvokeLocal Error: {methodWithParams}, {e}");
        }
    }

    public void Tick()
    {
        // Forwards the update to the current Client.
        client.Tick();
    }
}
