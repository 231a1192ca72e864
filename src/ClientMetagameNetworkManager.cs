using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The client's counterpart of ServerMetagameNetworkManager. It connects the MasterClient to the
/// master server named in the build data, logs in, carries every metagame call of its sub-managers
/// through one queue, and receives the master's calls through ClientRpcMethodReferenceMap. The
/// sub-managers are the SubManager components on its GameObject and its children.
/// </summary>
public partial class ClientMetagameNetworkManager : MetagameNetworkManager
{
	public static ClientMetagameNetworkManager inst { get; private set; }

	/// <summary>
	/// The clock every metagame date (chest timers, events, SharedMath.Now) is read from: the
	/// master's clock, as its login timestamp set it.
	/// </summary>
	public static DateTime UtcNow
	{
		get { return DateTime.UtcNow + serverClockOffset; }
	}
	private static TimeSpan serverClockOffset = TimeSpan.Zero;

	/// <summary>
	/// A build under store review: payments are not traced to analytics.
	/// </summary>
	public static bool Submission { get; private set; }

	/// <summary>
	/// Raised whenever a sub-manager's data changed, for the screens to refresh.
	/// </summary>
	public event Action DataUpdated;

	public string playerId { get; private set; }

	/// <summary>
	/// Connected and logged in: queued calls are sent only then.
	/// </summary>
	public bool Online { get; private set; }
	public bool Offline { get { return !Online; } }

	/// <summary>
	/// False after the master said the client's version does not match its own.
	/// </summary>
	public bool VersionValid { get; private set; }

	private const string PlayerIdKey = "MetagamePlayerId";
	private const string PrivateIdKey = "MetagamePrivateId";
	private const float ReconnectSeconds = 2f;

	private readonly List<SubManager> subManagers = new List<SubManager>();
	private readonly Queue<Func<IEnumerator>> rpcQueue = new Queue<Func<IEnumerator>>();
	private bool sendingQueue;
	private bool stayOffline;
	private Coroutine reconnecting;
	private bool awoken;

	protected override void Awake()
	{
		inst = this;
		base.Awake();
		awoken = true;
		VersionValid = true;

		// The client start: A/B test values, then the frame rate that reads them, then audio.
		TestWrapper.Init();
		PerformanceManager.Init();
		SetupAudioSession.Init();

		foreach( SubManager subManager in GetComponentsInChildren<SubManager>( true ) )
		{
			Register( subManager );
		}

		MasterClient.CreateMasterClient( ref masterClient, GetRpcMessageHandler(), GeneratedBuildData.ServerUrl, GeneratedBuildData.ServerPort, OnConnected, OnConnectedFailure, OnDisconnected );
	}

	/// <summary>
	/// The connection goes with the manager.
	/// </summary>
	void OnDestroy()
	{
		if( masterClient != null )
		{
			masterClient.Disable();
		}
	}

	protected override RpcReferenceMap GetRpcMessageHandler()
	{
		RpcReferenceMap map = null;
		CreateRpcMessageHandler( ref map );
		return map;
	}

	/// <summary>
	/// Gives each sub-manager its manager and its static inst, once.
	/// </summary>
	public void Register( SubManager subManager )
	{
		if( subManagers.Contains( subManager ) )
		{
			return;
		}
		subManagers.Add( subManager );
		subManager.Init( this );
	}

	public void NotifyDataUpdated()
	{
		if( DataUpdated != null )
		{
			DataUpdated();
		}
	}

	/** CONNECTION AND LOGIN **/

	protected override void OnConnected()
	{
		StartCoroutine( Login() );
	}

	protected override void OnConnectedFailure()
	{
		Reconnect( ReconnectSeconds );
	}

	protected override void OnDisconnected()
	{
		Online = false;
		Reconnect( ReconnectSeconds );
	}

	/// <summary>
	/// Logs in with the account this device was given before, or asks for a new one. The master's
	/// answer names the account and the private id that proves it on the next start.
	/// </summary>
	private IEnumerator Login()
	{
		ClientRpcMethods.RpcCall call = ClientRpcMethods.Login( PlayerPrefs.GetString( PlayerIdKey, string.Empty ), PlayerPrefs.GetString( PrivateIdKey, string.Empty ), ClientVersion );
		var login = new MasterClient.InvokeRemoteAsync<RpcResult<RpcLoginResult>>( masterClient, null, call.method, call.args );
		login.Send();
		yield return login;

		RpcLoginResult result = login.RpcCallSucceeded() ? login.r.value : null;
		if( result == null || !string.IsNullOrEmpty( result.errorMessage ) )
		{
			Debug.LogErrorFormat( "Login failed : {0}", result != null ? result.errorMessage : ErrorMessage( login ) );
			Reconnect( ReconnectSeconds );
			yield break;
		}

		playerId = result.playerId;
		PlayerPrefs.SetString( PlayerIdKey, result.playerId );
		if( !string.IsNullOrEmpty( result.privateId ) )
		{
			PlayerPrefs.SetString( PrivateIdKey, result.privateId );
		}
		PlayerPrefs.Save();
		if( result.timestamp != default( DateTime ) )
		{
			serverClockOffset = result.timestamp - DateTime.UtcNow;
		}
		Online = !stayOffline;

		OnLoggedIn( result );
		NotifyDataUpdated();
	}

	private void Reconnect( float delaySeconds )
	{
		Online = false;
		if( stayOffline || reconnecting != null || !isActiveAndEnabled )
		{
			return;
		}
		reconnecting = StartCoroutine( ReconnectAfter( delaySeconds ) );
	}

	private IEnumerator ReconnectAfter( float delaySeconds )
	{
		if( delaySeconds > 0f )
		{
			yield return new WaitForSeconds( delaySeconds );
		}
		reconnecting = null;
		masterClient.Connect( GeneratedBuildData.ServerUrl, GeneratedBuildData.ServerPort );
	}

	/// <summary>
	/// Starts the session over: drops the connection and every cached answer, connects and logs
	/// in again. A delay of zero or less reconnects at once.
	/// </summary>
	public void Reload( int delaySeconds = 0 )
	{
		Online = false;
		stayOffline = false;
		rpcQueue.Clear();
		masterClient.Disable();
		OnReload();
		StartCoroutine( Restart( delaySeconds ) );
	}

	private IEnumerator Restart( float delaySeconds )
	{
		if( delaySeconds > 0f )
		{
			yield return new WaitForSeconds( delaySeconds );
		}
		MasterClient.CreateMasterClient( ref masterClient, GetRpcMessageHandler(), GeneratedBuildData.ServerUrl, GeneratedBuildData.ServerPort, OnConnected, OnConnectedFailure, OnDisconnected );
	}

	/// <summary>
	/// Binds a platform account (Google Play) to this player, so a new device can log in to it.
	/// </summary>
	public IEnumerator BindPlayerAccount( string id, AccountBindType bindType )
	{
		while( Offline )
		{
			yield return null;
		}
		ClientRpcMethods.RpcCall call = ClientRpcMethods.BindPlayerAccount( id, bindType );
		var bind = new MasterClient.InvokeRemoteAsync<RpcResult<bool>>( masterClient, null, call.method, call.args );
		bind.Send();
		yield return bind;
		if( !bind.RpcCallSucceeded() )
		{
			Debug.LogErrorFormat( "Failed to bind account {0} : {1}", bindType, ErrorMessage( bind ) );
		}
	}

	/** INBOUND (MASTER TO CLIENT) **/

	/// <summary>
	/// The master names the node that relays this client's messages; the client stays connected
	/// to its master and answers whether it took the information.
	/// </summary>
	public bool PropagateMsgcNodeInfo( string msgcAddress, int msgcPort )
	{
		MsgcAddress = msgcAddress;
		MsgcPort = msgcPort;
		return true;
	}

	public string MsgcAddress { get; private set; }
	public int MsgcPort { get; private set; }

	public void ClientEcho( string fromPlayerId, string target, string msg )
	{
		Debug.Log( string.Format( "Echo from {0} to {1} : {2}", fromPlayerId, target, msg ) );
	}

	/// <summary>
	/// The master asks for the client's version; it answers NotifyVersionValidated or
	/// NotifyVersionMismatch.
	/// </summary>
	public string ValidateVersion()
	{
		return ClientVersion;
	}

	public static string ClientVersion
	{
		get { return GeneratedBuildData.BaseVersion + "." + GeneratedBuildData.BuildNumber; }
	}

	public void NotifyVersionValidated()
	{
		VersionValid = true;
	}

	/// <summary>
	/// An old client must not play on: it goes offline and tells the user to update.
	/// </summary>
	public void NotifyVersionMismatch( string serverVersion, string serverSha, string clientVersion )
	{
		VersionValid = false;
		Debug.LogErrorFormat( "Version mismatch | Server : {0} ({1}) | Client : {2}", serverVersion, serverSha, clientVersion );
		SetClientOffline();
		ShowVersionMismatch( serverVersion, clientVersion );
	}

	/// <summary>
	/// The master drops this client (a version mismatch, or another device logged in): no more
	/// calls are sent and no reconnect is tried until Reload.
	/// </summary>
	public void SetClientOffline()
	{
		stayOffline = true;
		Online = false;
	}

	/** OUTBOUND (CLIENT TO MASTER) **/

	/// <summary>
	/// Calls are sent one at a time in the order queued, each once the client is online. With
	/// retry, a call that got no answer in time is sent again; an answer with an error is not.
	/// onSuccess gets the answer's value; onError gets the error's localized message.
	/// </summary>
	public void QueueRpc<T>( ClientRpcMethods.RpcCall call, bool retry, Action<T> onSuccess = null, Action<string> onError = null )
	{
		rpcQueue.Enqueue( () => SendRpc( call, retry, onSuccess, onError ) );
		if( !sendingQueue )
		{
			StartCoroutine( SendQueue() );
		}
	}

	private IEnumerator SendQueue()
	{
		sendingQueue = true;
		while( rpcQueue.Count > 0 )
		{
			yield return StartCoroutine( rpcQueue.Dequeue()() );
		}
		sendingQueue = false;
	}

	private IEnumerator SendRpc<T>( ClientRpcMethods.RpcCall call, bool retry, Action<T> onSuccess, Action<string> onError )
	{
		MasterClient.InvokeRemoteAsync<RpcResult<T>> rpc;
		do
		{
			while( Offline )
			{
				yield return null;
			}
			rpc = new MasterClient.InvokeRemoteAsync<RpcResult<T>>( masterClient, null, call.method, call.args );
			rpc.Send();
			yield return rpc;
		}
		while( rpc.TimedOut && retry );

		if( rpc.RpcCallSucceeded() )
		{
			if( onSuccess != null )
			{
				onSuccess( rpc.r.value );
			}
		}
		else
		{
			string message = ErrorMessage( rpc );
			Debug.LogErrorFormat( "{0} failed : {1}", call.method, message );
			if( onError != null )
			{
				onError( message );
			}
		}
	}

	/// <summary>
	/// The localized message of the answer's error code, else the master's description.
	/// </summary>
	public static string ErrorMessage( MasterClient.ResultSettableIRA rpc )
	{
		if( rpc.TimedOut )
		{
			return "Timed out";
		}
		RpcResult result = rpc.GetRpcResult();
		if( result == null )
		{
			return "No answer";
		}
		ProtoDataRef messageRef;
		if( result.TryGetErrorCodeMessage( out messageRef ) )
		{
			ProtoLocalizedString message = messageRef.Data<ProtoLocalizedString>();
			if( message != null )
			{
				return message.GetValue();
			}
		}
		return result.errorDescription;
	}

	/** PARTS THAT NEED THE SESSION'S SCREENS AND MANAGERS (ClientMetagameNetworkManager.Session.cs) **/

	partial void CreateRpcMessageHandler( ref RpcReferenceMap map );
	partial void OnLoggedIn( RpcLoginResult result );
	partial void OnReload();
	partial void ShowVersionMismatch( string serverVersion, string clientVersion );

	/// <summary>
	/// Base of every sub-manager: a component beside the manager, registered by it.
	/// </summary>
	public abstract partial class SubManager : MonoBehaviour
	{
		public ClientMetagameNetworkManager manager { get; private set; }

		public string playerId { get { return manager != null ? manager.playerId : null; } }
		public bool Online { get { return manager != null && manager.Online; } }
		public bool Offline { get { return !Online; } }

		/// <summary>
		/// The match the client is in; it is the manager's, for every sub-manager to see.
		/// </summary>
		public MatchInfo ActiveMatch
		{
			get { return manager.ActiveMatch; }
			set { manager.ActiveMatch = value; }
		}

		/// <summary>
		/// The id of the match whose stats the results screen shows.
		/// </summary>
		public string MatchStatsDisplayId
		{
			get { return manager.MatchStatsDisplayId; }
			set { manager.MatchStatsDisplayId = value; }
		}

		internal void Init( ClientMetagameNetworkManager manager )
		{
			this.manager = manager;
			SetInst();
			OnInit();
		}

		protected abstract void SetInst();

		protected virtual void Awake()
		{
			ClientMetagameNetworkManager parent = GetComponentInParent<ClientMetagameNetworkManager>();
			if( parent != null && parent.awoken )
			{
				parent.Register( this );
			}
		}

		protected virtual void OnInit()
		{
		}

		protected void QueueRpc<R>( ClientRpcMethods.RpcCall call, bool retry, Action<R> onSuccess = null, Action<string> onError = null )
		{
			manager.QueueRpc( call, retry, onSuccess, onError );
		}

		protected void NotifyDataUpdated()
		{
			manager.NotifyDataUpdated();
		}
	}

	public abstract class SubManager<T> : SubManager where T : SubManager<T>
	{
		public static T inst { get; private set; }

		protected override void SetInst()
		{
			inst = (T)this;
		}
	}

	public string MatchStatsDisplayId { get; set; }
}
