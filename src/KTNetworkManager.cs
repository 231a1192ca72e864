/*
 * Counts network traffic, game events and network errors for one match, tracks the connection
 * mode, and relays the base network manager's connect, disconnect and start callbacks to C#
 * events. Every sent or received message goes through LogTransmission, which adds it to the
 * per-category totals in the shared netReport and flags long silences as client disconnects. When
 * the game phase changes to Conclusion and final reporting is on, DoReport turns that report into
 * a flat dictionary and sends it to the analytics tracer. Start must find an active match;
 * otherwise no handlers are added and phase changes are never observed, so no report is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class KTNetworkManager : UnityEngine.Networking.NetworkManager
{
    public const short BindPlayerMessageId = 147;
    
    /// <summary>
    /// Network.time of the previous LogTransmission call. It starts at 0, so the first logged
    /// message after more than one second of network time also counts as a gap.
    /// </summary>
    private double lastTransmission = 0;
    internal NetReport netReport = new NetReport();
    /// <summary>
    /// Gaps between transmissions longer than this are logged as disconnects, but only in Client
    /// mode.
    /// </summary>
    private double timeToCountAsReconnect = 1; //Seconds

    #region NetworkModes
    public enum EMode
    {
        Standalone = 0,     // clients are local - on server
        PureServer,         // clients are remote, hitting the server
        Client,             // clients are remote, hitting the relay server
    }
    /// <summary>
    /// Standalone is checked first, so a standalone game reports Standalone even when the command
    /// line also says it is a server.
    /// </summary>
    public static KTNetworkManager.EMode Mode
    {
        get
        {
            if (standalone) return KTNetworkManager.EMode.Standalone;
            if (CommandLineManager.Instance.isServer) return KTNetworkManager.EMode.PureServer;
            return KTNetworkManager.EMode.Client;
        }
    }

    public static bool standalone
    {
        get{ return GameStartContext.IsStandalone; }
    }
    #endregion

    #region Update Handlers
    public enum ETransmissionCat
    {
        Transmit_GamePhase,
        Transmit_FullGameState,
        Transmit_CharactersContinuous,
        Transmit_CharacterUpdates,
        Transmit_ProjectileQueue,
        Transmit_ProjectileUpdates,
        Transmit_GameEvents,
        Transmit_GameModeUpdates,

        TransmitUp_MoveMsg,
        TransmitUp_ActionMsg,


        /// <summary>
        /// Not a real category. Its value is the category count and sizes NetReport.categoryLogs,
        /// so new categories must be added above it.
        /// </summary>
        _NUM,
    }  

    [System.Serializable]
    public class CatLog
    {
        public ETransmissionCat cat;
        public int count;
        public long totalSent;
        public long longestMessage;
    }
    [System.Serializable]
    public class NetReport
    {
        public int playerId = -1;
        public CatLog[] categoryLogs; // record the number of times a message is sent over the network
        public double firstReport = -1;
        public double lastReport = -1;
        public int popCounter;
        public int showNetworkErrorScreenCounter;
        public int[] gameEventCounts;
        /// <summary>
        /// Stays null until CountNetworkError first counts an error. It is then grown to the
        /// highest error code seen plus one, and is indexed by the NetworkError value.
        /// </summary>
        public int[] errorCounts;

        public NetReport()
        {
            // Each category's CatLog sits at the index equal to its enum value, which
            // LogTransmission relies on when it indexes by (int)category.
            categoryLogs = new CatLog[(int)ETransmissionCat._NUM];
            for ( int i = 0; i < categoryLogs.Length; ++i )
            {
                categoryLogs[i] = new CatLog();
                categoryLogs[i].cat = (ETransmissionCat)i;
                categoryLogs[i].count = 0;
                categoryLogs[i].totalSent = 0;
                categoryLogs[i].longestMessage = 0;
            }
            // One slot per GameEvent.EType. LogGameEvent indexes by (byte)type, so every value it
            // receives must be below _NUM.
            gameEventCounts = new int[(int)GameEvent.EType._NUM];
        }

        public string ToStringVerbose( NetReport[] clientReports )
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            ToStringBuilder( sb, clientReports );
            return sb.ToString();
        }

        /// <summary>
        /// Server and client reports go into one JSON object. Clients are keyed by playerId, so two
        /// clients with the same id keep only the last one.
        /// </summary>
        public string ToJson( NetReport[] clientReports )
        {
            var d = new Dictionary<string, object>();
            
            d[ "Server" ] = this;

            foreach ( var r in clientReports )
            {
                d[string.Format( "Client{0}", r.playerId )] = r;
            }

            return JsonConvert.SerializeObject(d);
        }

        /// <summary>
        /// Server header first, then a Total line, one line per category that was used, nonzero
        /// game event counts, counters, caught errors and, last, each client report. Client reports
        /// get null for clientReports, so nesting stops at one level.
        /// </summary>
        private void ToStringBuilder( System.Text.StringBuilder sb, NetReport[] clientReports)
        {
            if ( playerId == -1 )
            {
                sb.Append( "NetReport\n" );
                sb.AppendFormat( "---- Server ----\n" );
            }
            else
            {
                sb.AppendFormat( "---- Client {0} ----\n", playerId );
            }
            
            // Rates divide by this span. For example, 120 messages and 48,000 bytes over 60 s give
            // freq 2.00 and avgSent 800.00 B/s. If nothing was logged, both ends stay at -1, the
            // span is 0, and the double division yields NaN or Infinity rather than throwing.
            var duration = (lastReport - firstReport);

            CatLog totalCat = new CatLog();
            for ( int idx = 0; idx < categoryLogs.Length; ++idx)
            {
                var l = categoryLogs[idx];
                totalCat.count += l.count;
                // The total's longest message is the largest across all categories, not a sum.
                // Index 0 seeds it.
                if (idx == 0 || l.longestMessage > totalCat.longestMessage) totalCat.longestMessage = l.longestMessage;
                totalCat.totalSent += l.totalSent;
            }

            sb.AppendFormat( "{0,38} count:{1,8:N0} freq:{2,12:N} totalSent:{3,12:N0} B avgSent{4,12:N} B/s longest:{5,8:N0} B",
                "Total",  totalCat.count, (totalCat.count / duration), totalCat.totalSent, (totalCat.totalSent / duration), totalCat.longestMessage );

            for ( int i = 0; i < categoryLogs.Length; ++i )
            {
                var l = categoryLogs[i];
                
                if (l.count > 0)
                {
                    sb.Append("\n");
                    sb.AppendFormat("cat:{0,34} count:{1,8:N0} freq:{2,12:N} totalSent:{3,12:N0} B avgSent{4,12:N} B/s longest:{5,8:N0} B",
                        l.cat, l.count, (l.count / duration), l.totalSent, (l.totalSent / duration), l.longestMessage );
                }
            }

            sb.Append( "\n" );
            sb.Append( "GameEvents :\n" );
            for ( int i = 0; i < gameEventCounts.Length; ++i )
            {
                var t = (GameEvent.EType)(byte)i;
                if (gameEventCounts[i] > 0)
                {
                    sb.AppendFormat( "  {0,30} : {1}\n", t, gameEventCounts[i] );
                }
            }

            sb.AppendFormat( "\nDuration: {0} PopCounter: {1} ShowNetworkFailureScreenCounter: {2}", duration, popCounter, showNetworkErrorScreenCounter );

            if ( errorCounts != null && errorCounts.Length > 0 )
            {
                sb.AppendFormat( "\nNetReport.Caught :" );
                for ( int i = 0; i < errorCounts.Length; ++i )
                {
                    if ( errorCounts[i] > 0 )
                    {
                        // Prints both the raw code and its NetworkError name, because the array
                        // index is the error code.
                        sb.AppendFormat( "\n    {0},{1} : {2}", i, (UnityEngine.Networking.NetworkError)i, errorCounts[i] );
                    }
                }
            }

            if (clientReports != null)
            {
                foreach (var crp in clientReports)
                {
                    sb.Append("\n");
                    crp.ToStringBuilder(sb, null );
                }
            }
        }

        /// <summary>
        /// Builds the same figures as ToStringBuilder, but as nested dictionaries keyed by category
        /// name, and sends them as one traced event named reportName.
        /// </summary>
        public void ToRumReport( string reportName, string matchID, int numHumans )
        {
            var d = new Dictionary<string,object>();
            var duration = (lastReport - firstReport);

            CatLog totalCat = new CatLog();
            for ( int idx = 0; idx < categoryLogs.Length; ++idx)
            {
                var l = categoryLogs[idx];
                totalCat.count += l.count;
                if (idx == 0 || l.longestMessage > totalCat.longestMessage) totalCat.longestMessage = l.longestMessage;
                totalCat.totalSent += l.totalSent;
            }

            {   // Totals
                var cd = new Dictionary<string, object>();
                cd["count"] = totalCat.count;
                cd["freq"] = (totalCat.count / duration);
                cd["totalSent"] = totalCat.totalSent;
                cd["avgSent"] = (totalCat.totalSent / duration);
                cd["longest"] = totalCat.longestMessage;
                d["Total"] = cd;
            }

            for ( int i = 0; i < categoryLogs.Length; ++i )
            {
                var l = categoryLogs[i];
                
                if ( l.count > 0 )
                {
                    var cd = new Dictionary<string, object>();
                    cd["count"] = l.count;
                    cd["freq"] = (l.count / duration);
                    cd["totalSent"] = l.totalSent;
                    cd["avgSent"] = (l.totalSent / duration);
                    cd["longest"] = l.longestMessage;
                    d[l.cat.ToString()] = cd;
                }
            }

            var gameEvents = new Dictionary<string,object>();
            d["GameEventCounts"] = gameEvents;
            // Every event type is preset to 0 so the report always has the same keys, even for
            // events that never happened. Nonzero counts then overwrite their entries.
            foreach( GameEvent.EType eType in System.Enum.GetValues(typeof(GameEvent.EType)))
            {
                gameEvents[eType.ToString()] = 0;
            }
            if (gameEventCounts != null)
            {
                for ( int i = 0; i < gameEventCounts.Length; ++i )
                {
                    if (gameEventCounts[i] > 0)
                    {
                        gameEvents[( (GameEvent.EType) (byte) i ).ToString()] = gameEventCounts[i];
                    }
                }
            }

            d["Duration"] = duration;
            d["PopCounter"] = popCounter;
            d["NumHumans"] = numHumans;
            d["MatchID"] = matchID;

            // DoReport passes 0 for client reports too, so those also carry the local account's
            // lifetime stats; a server's bots-only match has no account.
            if ( numHumans == 0 && ClientMetagameNetworkManager.inst != null ) // a standalone AI game
            {
                var acct = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
                d["NumGamePlayed"] = acct.lifetimeStats.TotalGamesPlayed;
                d["NumGameWon"] = acct.lifetimeStats.TotalGamesWon;
            }

            d["ShowNetworkErrorScreenCounter"] = showNetworkErrorScreenCounter;

            var errorCounters = new Dictionary<string,object>();
            d["ErrorCounts"] = errorCounters;
            // As with game events, every NetworkError name is preset to 0 so error keys are
            // present even when errorCounts is still null.
            foreach( UnityEngine.Networking.NetworkError err in System.Enum.GetValues(typeof(UnityEngine.Networking.NetworkError)))
            {
                errorCounters[err.ToString()] = 0;
            }
            if (errorCounts != null)
            {                
                for ( int i = 0; i < errorCounts.Length; ++i )
                {
                    if ( errorCounts[i] > 0 )
                    {
                        errorCounters[( ( UnityEngine.Networking.NetworkError )i ).ToString()] = errorCounts[i];
                    }
                }
            }

            FunPlus.FunPlusSDK.GetFunPlusRUM().TraceEvent( reportName, d );

        }

    }

    #endregion

    #region NetworkManager managing

    /// <summary>
    /// Handler types for the events below. Each event mirrors one base NetworkManager override and
    /// fires after that override runs.
    /// </summary>
    public delegate void NetworkHandler();
    public delegate void NetworkConnectionHandler( UnityEngine.Networking.NetworkConnection conn);
    public delegate void NetworkClientHandler( UnityEngine.Networking.NetworkClient client);    
    
    public event NetworkHandler ManagerStarted;
    public event NetworkConnectionHandler ServerConnected;
    public event NetworkConnectionHandler ServerDisconnected;
    public event NetworkConnectionHandler ClientConnected;
    public event NetworkConnectionHandler ClientDisconnected;
    public event NetworkClientHandler ClientStarted;
    public event NetworkHandler ClientStopped;

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static KTNetworkManager inst { get; private set; }

    /// <summary>
    /// Captured in Start so reports can still name the match when DoReport runs later.
    /// </summary>
    private string LastActivateMatchID { get; set; }

    private void Awake()
    {
        inst = this;
    }

    /// <summary>
    /// Returns before doing anything if there is no active match, and only logs an error when the
    /// metagame is already in the Game state. Later setup, including the phase subscription, then
    /// never happens.
    /// </summary>
    private void Start()
    {            
        if (MetagameNetworkManager.inst.ActiveMatch == null)
        {
            if (KTSingleton<MetagameManager>.inst.MetagameState == MetagameManager.State.Game)
            {
                Debug.LogError("No Active Match!");
            }
            return;
        }
        this.LastActivateMatchID = MetagameNetworkManager.inst.ActiveMatchId;

        if ( CommandLineManager.Instance.isServer )
        {
            gameObject.AddComponent<ServerNetworkHandler>();
            LogManager.ClearThrottling();
        }
        else
        {
            gameObject.AddComponent<ClientNetworkHandler>();
        }

        // A standalone game hosts its local clients, so it also gets a server handler next to the
        // client handler added above.
        if (standalone)
        {
            gameObject.AddComponent<ServerNetworkHandler>();
        }

        SerializableTypeRegistry.Initialize();

        // Fires only after the handlers and the type registry are in place, so listeners can rely
        // on both.
        if (ManagerStarted != null)
            ManagerStarted();

        // Subscribe to game mode/phase transitions
        GameStateManager.inst.GamePhaseChanged += OnGamePhaseChanged;
    }

    /// <summary>
    /// Clears every event so this object no longer holds references to its subscribers. The phase
    /// handler is removed only if the state manager still exists, because it may already be
    /// destroyed during teardown.
    /// </summary>
    void OnDestroy()
    {
        StopServer();
        ManagerStarted = null;
        ServerConnected = null;
        ServerDisconnected = null;
        ClientConnected = null;
        ClientDisconnected = null;
        ClientStarted = null;
        ClientStopped = null;

        if (GameStateManager.inst != null)
        {
            GameStateManager.inst.GamePhaseChanged -= OnGamePhaseChanged;
        }
    }

    public override void OnServerConnect( UnityEngine.Networking.NetworkConnection conn )
    {
        base.OnServerConnect( conn );
        if ( ServerConnected != null )
            ServerConnected( conn );
    }

    /// <summary>
    /// Base is not called here, so only the ServerDisconnected subscribers react to a server-side
    /// disconnect.
    /// </summary>
    public override void OnServerDisconnect( UnityEngine.Networking.NetworkConnection conn )
    {
        if (ServerDisconnected != null)
            ServerDisconnected(conn);
    }

    public override void OnClientConnect( UnityEngine.Networking.NetworkConnection conn )
    {
        base.OnClientConnect( conn );
        if ( ClientConnected != null )
            ClientConnected( conn );
    }
    public override void OnClientDisconnect( UnityEngine.Networking.NetworkConnection conn )
    {
        // A nonzero lastError means the connection did not end cleanly. It is traced before the
        // base handling and the ClientDisconnected subscribers run.
        if ( conn.lastError != 0 )
        {
            FunPlus.FunPlusSDK.GetFunPlusRUM().TraceEvent( "OnClientDisconnectWithError",
                new Dictionary<string, object>()
                {
                    {"Error", conn.lastError.ToString()}
                } );
        }
        base.OnClientDisconnect( conn );
        if ( ClientDisconnected != null )
            ClientDisconnected( conn );
    }

    public override void OnStartClient( UnityEngine.Networking.NetworkClient client )
    {
        base.OnStartClient( client );
        if ( ClientStarted != null )
            ClientStarted( client );


        // Error-message counting is registered only when the client talks to a remote server. Any
        // message that fails to parse as an ErrorMessage is dropped without counting.
        if ( Mode != EMode.Standalone )
        {
            client.RegisterHandler( ( short )UnityEngine.Networking.MsgType.Error, ( UnityEngine.Networking.NetworkMessage msg ) => {
                try {
                    var eMsg = msg.ReadMessage<UnityEngine.Networking.NetworkSystem.ErrorMessage>();
                        CountNetworkError( eMsg.errorCode );
                } catch( System.Exception )
                {
                    // it's okay, it's was just a different message type
                }
           });
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The server side registers the same error counting as OnStartClient, again skipped in a
        // standalone game.
        if ( Mode != EMode.Standalone )
        {
            UnityEngine.Networking.NetworkServer.RegisterHandler( ( short )UnityEngine.Networking.MsgType.Error,  ( UnityEngine.Networking.NetworkMessage msg ) => {
                try
                {
                var eMsg = msg.ReadMessage<UnityEngine.Networking.NetworkSystem.ErrorMessage>();
                    CountNetworkError( eMsg.errorCode );
                } catch( System.Exception )
                {
                    // it's okay, it's was just a different message type
                }
           } );
        }
    }

    /// <summary>
    /// Codes that are negative or not defined in NetworkError are ignored. For example, a first
    /// error with code 6 resizes a null array to length 7 and sets slot 6 to 1.
    /// </summary>
    private void CountNetworkError( int e )
    {
        if ( e < 0 || !System.Enum.IsDefined( typeof( UnityEngine.Networking.NetworkError ), e ) )
        {
            return;
        }
        if ( netReport.errorCounts == null || netReport.errorCounts.Length <= e )
        {
            System.Array.Resize( ref netReport.errorCounts, e + 1 );
        }
        ++netReport.errorCounts[e];
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        if ( ClientStopped != null )
            ClientStopped();
    }

    public override void OnClientError( UnityEngine.Networking.NetworkConnection conn, int errorCode )
    {
        Debug.LogError( "OnClientError " + errorCode );
    }
    #endregion

    /// <summary>
    /// The gap check runs, and lastTransmission moves forward, even when reporting is off. For
    /// example, a message at 12.5 s after one at 10.0 s logs a 2.5 s disconnect for a client.
    /// </summary>
    public void LogTransmission( ETransmissionCat category, long size )
    {
        var time = UnityEngine.Network.time;
        var delta = time - lastTransmission;
        lastTransmission = time;
        if ( delta > timeToCountAsReconnect && Mode == EMode.Client )
        {
            ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst._analyticsData.LogNetworkDisconnect(( float )delta);
        }

        if ( MiscConsts.DoAnyNetworkReporting )
        {
            var rep = netReport.categoryLogs[(int)category];
            ++rep.count;
            rep.totalSent += size;
            if (size > rep.longestMessage) rep.longestMessage = size;
            // firstReport is set once, by the first reported message. lastReport only moves
            // forward, so the two bound the span that rates are computed over.
            if (netReport.firstReport < 0) netReport.firstReport = time;
            if (time > netReport.lastReport) netReport.lastReport = time;
        }
    }

    public void LogGameEvent( GameEvent.EType type )
    {
        // Indexes by the event type's byte value. The array size comes from GameEvent.EType._NUM,
        // so a value at or above _NUM would throw here.
        ++netReport.gameEventCounts[( byte )type];
    }

    void DoReport()
    {

        // A pure server counts its non-AI players. A client reports only once its local player
        // exists, and always passes 0 humans. A standalone game sends no report.
        switch ( Mode )
        {
            case EMode.PureServer:
                // Called from server
                int numHumans = 0;
                foreach ( var player in PlayerManager.inst.AllPlayers  )
                {
                    if ( !player.isAI ) ++numHumans;
                }
                netReport.ToRumReport( "ServerNetworkReport", LastActivateMatchID, numHumans );
                break;
            case EMode.Client:
                if ( PlayerManager.inst != null && PlayerManager.inst.LocalPlayer != null )
                {
                    netReport.ToRumReport( "ClientNetworkReport", LastActivateMatchID, 0 );
                }
                break;
            case EMode.Standalone:
            default:
                break;
        }
    }

    public void LogSnap(int matchId, GameVec pos0, GameVec pos1)
    {
        // Each call adds one to the count reported as PopCounter. The match id and positions do
        // not affect it.
        ++netReport.popCounter;
    }

    public void LogShowNetworkErrorScreen()
    {
        ++netReport.showNetworkErrorScreenCounter;
    }

    /// <summary>
    /// Sets the concurrent-user status: TUTORIAL whenever a tutorial is running in the Active or
    /// Finished phase, otherwise INMATCH on Active and MAINMENU on Finished. Other phases leave the
    /// status as it is.
    /// </summary>
    private void OnGamePhaseChanged()
    {
        if (GameStateManager.inst != null)
        {
            switch (GameStateManager.inst.CurrentGamePhase)
            {
                case GameStateManager.GamePhase.Active:
                    if (TutorialSequenceManager.Active)
                    {
                        CCUStatus.SetCCUStatus("TUTORIAL");
                    }
                    else
                    {
                        CCUStatus.SetCCUStatus("INMATCH");
                    }
                    break;
                case GameStateManager.GamePhase.Finished:
                    if (TutorialSequenceManager.Active)
                    {
                        CCUStatus.SetCCUStatus("TUTORIAL");
                    }
                    else
                    {
                        CCUStatus.SetCCUStatus("MAINMENU");
                    }
                    break;
            }
        }

        if ( MiscConsts.kDoNetworkReporting_Final )
        {
            // The network report is sent only on entering the Conclusion phase. Each such change
            // sends the whole report gathered so far.
            if ( GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Conclusion )
            {
                DoReport();
            }
        }
    }
}
