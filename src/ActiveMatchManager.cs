/*
 * Tracks the client's current match from connection to end. Server RPCs and local calls set
 * ActiveMatch and MatchStatsDisplayId, flip ActiveInLastMatch, and ask the metagame manager to
 * load the game or return to the menu. A nested analytics holder sums per-match FPS, ping, load,
 * matchmaking and disconnect figures. At match end those totals are folded into running averages
 * kept in PlayerPrefs and sent to an analytics tracer. When the server reports a match finished,
 * its id is queued and stats are requested; the stats callback applies trophies, rank, coins,
 * chest, streak and lifetime counters to the local account and spawns the results dialog.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// Client's handling of all things match-related. (Verbose, but that's to be expected.)
/// </summary>
public class ActiveMatchManager : ClientMetagameNetworkManager.SubManager<ActiveMatchManager>
{
	/// <summary>
	/// Localized string keys used as the title and the body of the dialog that
	/// NotifyStartMatchFailed shows.
	/// </summary>
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef errorTitleFormat = new ProtoDataRef("UI_Global_Error");
	[HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	private static readonly ProtoDataRef failedStartFormat = new ProtoDataRef("UI_Matches_FailedStart");

	/// <summary>
	/// Were we in one of the player's matches on the last refresh of that list?
	/// Also used as a cached variable during the glue between match end and match stats return.
	/// </summary>
	public bool ActiveInLastMatch { get; private set; }

	//used in tandem with ActiveMatchId while the player is actively in a match
	private string _lastActiveMatch;

	/// <summary>
	/// Per-match counters are instance fields, and StartRecordingFPS replaces the whole instance to
	/// reset them. The Recorded* statics are cross-match averages, each cached in a nullable field
	/// so PlayerPrefs is read at most once per key until the setter overwrites both the cache and
	/// the stored value.
	/// </summary>
	public class AnalyticsData {
		private const string fpsKey = "analyticsFPS";
		/// <summary>
		/// Holds the sum of the FPS samples passed to LogFPS, so dividing it by numFPSUpdates gives
		/// the mean FPS.
		/// </summary>
		public float totalFrames = 0;
		public int numFPSUpdates = 0;
		private static float? _cachedFPS = null;

		private const string pingKey = "analyticsPing";
		public float totalPing = 0;
		public int numPingUpdates = 0;
		private static float? _cachedPing = null;

		private const string matchmakingKey = "analyticsMatchmaking";
		/// <summary>
		/// A float counter that LogNetworkDisconnect raises by one per call; both trace methods
		/// cast it to int.
		/// </summary>
		public float totalNetworkErrorCount = 0;
		public float totalNetworkErrorTimeSeconds = 0;
		public float totalLoadTime = 0;
		public float totalMatchingTime = 0;
		/// <summary>
		/// Set by the success callback in RejoinMatch and reported by both trace methods.
		/// </summary>
		public bool joinedMidMatch = false;
		private static float? _cachedMatchmaking = null;

		private const string loadTimeKey = "analyticsLoadTime";
		private static float? _cachedLoadTime = null;

		private const string playCountKey = "playCount";
		private static int? _cachedPlayCount = null;

		public void LogPing(float newPing)
		{
			totalPing += newPing;
			numPingUpdates++;
		}

		public void LogFPS(float newFPS)
		{
			totalFrames += newFPS;
			numFPSUpdates++;
		}

		public void LogNetworkDisconnect(float secondsDisconnected) {
			totalNetworkErrorCount++;
			totalNetworkErrorTimeSeconds += secondsDisconnected;
		}

		public void LogLoadTime(float secondsLoading)
		{
			totalLoadTime += secondsLoading;
		}

		public void LogMatchingTime(float secondsMatching)
		{
			// Overwrites the field rather than adding to it, so only the most recent value passed
			// in is kept.
			totalMatchingTime = secondsMatching;
		}

		public void SetJoinedMidMatch(bool didJoinMidMatch) {
			joinedMidMatch = didJoinMidMatch;
		}

		/// <summary>
		/// Returns 0 when no samples were logged, so callers never divide by zero; for example,
		/// samples of 30 and 60 give 90 / 2 = 45.
		/// </summary>
		public float GetAverageFPS()
		{
			if (numFPSUpdates > 0) {
				return totalFrames / numFPSUpdates;
			} else {
				return 0f;
			}
		}

		public float GetAveragePing()
		{
			if (numPingUpdates > 0) {
				return totalPing / numPingUpdates;
			} else {
				return 0f;
			}
		}

		/// <summary>
		/// Backed by PlayerPrefs, where a key that was never written reads as 0, which the
		/// Analytics* getters treat as no data.
		/// </summary>
		public static float RecordedAverageFPS {
			set {
				_cachedFPS = value;
				PlayerPrefs.SetFloat (fpsKey, value);
			}
			get {
				if (_cachedFPS == null) {
					_cachedFPS = PlayerPrefs.GetFloat (fpsKey, 0f);
				}

				return (float)_cachedFPS;
			}
		}

		/// <summary>
		/// Falls back to the current match's live average when nothing is stored yet. It reports -1
		/// if that is also 0, so consumers can tell missing data from a real value.
		/// </summary>
		public static float AnalyticsAverageFPS {
			get {
				float avgFPS = RecordedAverageFPS;
				if (avgFPS == 0f) {
					float latestCalc = ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst._analyticsData.GetAverageFPS();
					return latestCalc == 0f ? -1 : latestCalc;
				} else {
					return avgFPS;
				}
			}
		}

		public static float RecordedAveragePing {
			set {
				_cachedPing = value;
				PlayerPrefs.SetFloat (pingKey, value);
			}
			get {
				if (_cachedPing == null) {
					_cachedPing = PlayerPrefs.GetFloat (pingKey, 0f);
				}

				return (float)_cachedPing;
			}
		}

		/// <summary>
		/// Unlike the FPS variant, this has no live fallback, so a stored 0 becomes -1 directly.
		/// </summary>
		public static float AnalyticsAveragePing {
			get {
				float avgPing = RecordedAveragePing;
				return avgPing == 0f ? -1 : avgPing;
			}
		}

		public static float RecordedAverageMatchmaking {
			set {
				_cachedMatchmaking = value;
				PlayerPrefs.SetFloat (matchmakingKey, value);
			}
			get {
				if (_cachedMatchmaking == null) {
					_cachedMatchmaking = PlayerPrefs.GetFloat (matchmakingKey, 0f);
				}

				return (float)_cachedMatchmaking;
			}
		}

		public static float AnalyticsAverageMatchmaking {
			get {
				float avgMatchmaking = RecordedAverageMatchmaking;
				return avgMatchmaking == 0f ? -1 : avgMatchmaking;
			}
		}

		public static float RecordedAverageLoadTime {
			set {
				_cachedLoadTime = value;
				PlayerPrefs.SetFloat (loadTimeKey, value);
			}
			get {
				if (_cachedLoadTime == null) {
					_cachedLoadTime = PlayerPrefs.GetFloat (loadTimeKey, 0f);
				}

				return (float)_cachedLoadTime;
			}
		}

		public static float AnalyticsAverageLoadTime {
			get {
				float avgLoadTime = RecordedAverageLoadTime;
				return avgLoadTime == 0f ? -1f : avgLoadTime;
			}
		}

		/// <summary>
		/// Counts the matches folded into the averages; RecordMetrics uses it to weight the old
		/// average.
		/// </summary>
		public static int RecordedPlayCount {
			set {
				_cachedPlayCount = value;
				PlayerPrefs.SetInt (playCountKey, value);
			}
			get {
				if (_cachedPlayCount== null) {
					_cachedPlayCount= PlayerPrefs.GetInt (playCountKey, 0);
				}

				return (int)_cachedPlayCount;
			}
		}

		/// <summary>
		/// Returns early when no FPS sample was logged, so such a match moves neither the averages
		/// nor the play count.
		/// </summary>
		public void RecordMetrics() {
			if (numFPSUpdates == 0) {
				return;
			}

			const int FPS_EMA_FACTOR = 99;
			const int FPS_DENOMINATOR = FPS_EMA_FACTOR + 1;

			// The old average is weighted by at most 99 prior matches, so once that cap is reached
			// each new match counts for 1/100. For example, play count 3, stored FPS 40 and this
			// match 60 give (40*3+60)/4 = 45; with play count 500 they give (40*99+60)/100 = 40.2.
			int count = Mathf.Min (FPS_EMA_FACTOR , RecordedPlayCount);
			int updatedCount = count + 1;

			RecordedAverageFPS = ((RecordedAverageFPS * count)
				+ GetAverageFPS()) / updatedCount;

			// Ping is folded in even when no ping sample was logged, in which case GetAveragePing
			// contributes 0.
			RecordedAveragePing = ((RecordedAveragePing * count)
				+ GetAveragePing()) / updatedCount;

			// Zero totals are skipped for matchmaking and load time, so matches without those
			// phases leave those averages unchanged while still sharing the same count.
			if (totalMatchingTime != 0f) {
				RecordedAverageMatchmaking = ((RecordedAverageMatchmaking * count)
					+ totalMatchingTime) / updatedCount;
			}

			if (totalLoadTime != 0f) {
				RecordedAverageLoadTime = ((RecordedAverageLoadTime * count)
					+ totalLoadTime) / updatedCount;
			}

			// The stored count keeps growing past 100, while the weight above stays capped at 99.
			RecordedPlayCount = updatedCount;
		}
	};

	/// <summary>
	/// Public, and replaced wholesale by StartRecordingFPS; AnalyticsAverageFPS reads it through
	/// the singleton.
	/// </summary>
	public AnalyticsData _analyticsData = new AnalyticsData ();

	// Initialization of our match state.
	protected override void OnInit()
	{
		// Starts with no known match, so the first ConnectToGame with a non-null id records that
		// id and sets ActiveInLastMatch.
		this.ActiveInLastMatch = false;
		this._lastActiveMatch = null;
	}

	/// <summary>
	/// Ids of finished matches whose stats are awaited. OnMatchStatsReceived applies results only
	/// for ids in this set and unsubscribes from the stats event once the set is empty.
	/// </summary>
	private HashSet<string> _matchesToAddToHistory = new HashSet<string>();

	[MetaClientRpc]
	public void ConnectToGame(string matchId, string playerToken, string matchAddr, int matchPort, string mapId, GameModeWithOptions gameMode, GameModifier[] gameModifiers)
	{
		// The menu state change is skipped when no main menu manager exists; the rest of the work
		// continues over several frames in ConnectToGameAsync.
		if (MainMenuStateManager.inst != null)
		{
			MainMenuStateManager.inst.SetState(MainMenuStateManager.State.ConnectingToGame);
		}
		StartCoroutine(ConnectToGameAsync(matchId, playerToken, matchAddr, matchPort, mapId, gameMode, gameModifiers));
	}

	/// <summary>
	/// Secondary method to give ourselves an opportunity to perform asynchronous resolution of the match server address if needed.
	/// </summary>
	private IEnumerator ConnectToGameAsync (string matchId, string playerToken, string matchAddr, int matchPort, string mapId, GameModeWithOptions gameMode, GameModifier[] modifiers)
	{
		// The DNS lookup runs asynchronously, and the coroutine yields one frame at a time until
		// it completes instead of blocking the frame.
		IAsyncResult ar = System.Net.Dns.BeginGetHostAddresses(matchAddr, null, null);
		while (!ar.IsCompleted)
		{
			yield return null;
		}

		// EndGetHostAddresses rethrows any failure from the lookup, which ends the coroutine here
		// before any match state changes.
		System.Net.IPAddress[] ipas = System.Net.Dns.EndGetHostAddresses(ar);

		// Defaults to the first result but prefers the first IPv4 address. For example, [IPv6,
		// IPv4] picks the IPv4 entry, while an IPv6-only list keeps the first entry.
		System.Net.IPAddress addr = ipas [0];
		foreach (System.Net.IPAddress a in ipas)
		{
			if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				addr = a;
				break;
			}
		}

		// Update match info (for display, mostly)
		ActiveMatch = new MatchInfo(addr.ToString(), matchPort, matchId, mapId, gameMode, modifiers);
		// Points the stats display at the new match so the stats UI follows it.
		MatchStatsDisplayId = ActiveMatch.id;
		// log match id for last match
		if (this._lastActiveMatch != matchId)
		{
			// Only a new id sets ActiveInLastMatch to true. Reconnecting to the same id leaves the
			// flag as it was, for example false after NotifyPlayerDiedInMatch.
			this._lastActiveMatch = ActiveMatch.id;
			this.ActiveInLastMatch = true;
		}

		// notify subscribers (for UI, mostly)
		NotifyDataUpdated();

		// Raise match start
		StartRecordingFPS ();
		// Marks this as a networked game before the transition, the opposite of what
		// StartStandaloneMatch and StartReplay set.
		GameStartContext.IsStandalone = false;
		MetagameManager.inst.TransitionToGame();
	}

	public void StartRecordingFPS () {
		// A fresh instance discards totals from any prior match. The FPS indicator spawned here is
		// what both trace methods check for before they report.
		_analyticsData = new AnalyticsData ();
		DebugIndicator.Spawn("IndicatorFPS");
	}

	/// <summary>
	/// The client can end the game at any point. Disconnect from the server and load the metagame scene.
	/// </summary>
	public void ReturnToLobby()
	{
		// Metrics are traced before the transition, while ActiveMatch still holds the id and mode
		// that the trace call reads.
		TraceMatchEnd ();

		MetagameManager.inst.TransitionToMainMenu();
	}

	/// <summary>
	/// Shut down the game (and the game client).
	/// </summary>
	public void StopGame()
	{
		// shutdown the client
		if (ClientNetworkHandler.inst != null)
		{
			// Client cleanup runs first, then the match info is dropped and the network layer is
			// shut down.
			ClientNetworkHandler.inst.CleanupClient();
		}

		ActiveMatch = null;
		NetworkManager.Shutdown();
	}

	/// <summary>
	/// Requests a refresh of the server status of a player's queued match, if it wasn't already queried.
	/// </summary>
	public void RefreshPlayerMatchStatus(Action<bool> onFinish)
	{
		// The response is an object array whose first element is the match id and whose second is
		// the in-match flag; both overwrite local state every time a response arrives.
		QueueRpc<object[]>(ClientRpcMethods.GetPlayerMatchStatus(), false,
			delegate(object[] inMatchData) {
				// If the match ID has changed, mark it for notifications
				this._lastActiveMatch = (string) inMatchData[0];
				this.ActiveInLastMatch = (bool) inMatchData[1];
				if (onFinish != null)
				{
					onFinish(this.ActiveInLastMatch);
				}
			}
		);
	}

	/// <summary>
	/// Requests rejoining the player's running match, if not already in a match.
	/// </summary>
	public void RejoinMatch(Action Success, Action Failure)
	{
		// Requests a rejoin only when no match is active; otherwise Failure is called at once. The
		// success path runs whatever bool the server returns.
		if (ActiveMatch == null)
		{
			QueueRpc<bool>(ClientRpcMethods.RejoinMatch(), false,
				(bool result) => {
					// Flags the current analytics holder so the trace calls report a mid-match
					// join.
					_analyticsData.SetJoinedMidMatch (true);
					if (Success != null) {
						Success ();
					}
				},
				(string errorMessage) => {
					if (Failure != null) {
						Failure ();
					}
				}
			);
		}
		else
		{
			if (Failure != null) {
				Failure ();
			}
		}
	}

	public void SetNextStandaloneMatchInfo (MatchInfo matchInfo)
	{
		_nextStandaloneMatch = matchInfo;
	}

	private MatchInfo _nextStandaloneMatch = null;
	/// <summary>
	/// Uses the info preset through SetNextStandaloneMatchInfo if there is any; otherwise it builds
	/// a practice match from the event. The slot is cleared after use, so each preset applies to
	/// one start only.
	/// </summary>
	public void StartStandaloneMatch(MetaEvent me)
	{
		StartRecordingFPS ();
		LoadScreen.FadeIn (-1f);
		// test match from main
		if (_nextStandaloneMatch == null) {
			SetupPracticeMatchInfo (me);
		}

		ActiveMatch = _nextStandaloneMatch;
		MatchStatsDisplayId = manager.ActiveMatchId;
		_nextStandaloneMatch = null;
		GameStartContext.IsStandalone = true;

		MetagameManager.inst.TransitionToGame();
	}

	public void StartReplay()
	{
		PanelMaster.UnSpawn();

		// Replay data supplies the match info, and replays are flagged standalone like practice
		// matches.
		ActiveMatch = ReplayPlaybackManager.SetupMatch();
		MatchStatsDisplayId = ActiveMatch.id;
		GameStartContext.IsStandalone = true;

		MetagameManager.inst.TransitionToGame();
	}

	private void SetupPracticeMatchInfo(MetaEvent me)
	{
		PlayerInfo[] players = new PlayerInfo[1];
		// Builds a one-player roster from the current account and the selected hero.
		players[0] = new PlayerInfo(playerId, PlayerAccountManager.PlayerName, 0, LoadoutManager.inst.SelectedHeroId, 0);
		PlayerAccount account = PlayerAccountManager.inst.Account;

		// A missing account, or a null event further down, returns early and leaves
		// _nextStandaloneMatch null, so StartStandaloneMatch then sets ActiveMatch to null.
		if (account == null)
		{
			Debug.LogError("null player account");
			return;
		}

		players[0].hero = new PlayerAccountMatchHero(account.GetSelectedHero(), account);

		if (me == null)
		{
			return;
		}

		// Random.Range with int arguments excludes the upper bound, so any index from 0 to
		// Length-1 can be picked.
		string mapId = me.mapIds[UnityEngine.Random.Range(0, me.mapIds.Length)];
		_nextStandaloneMatch = new MatchInfo("None", mapId,
			me.mode, me.modifiers, me.eventId, players, true);
	}

	[MetaClientRpc]
	public void NotifyMatchFinished(string matchId)
	{
		// No info on whether we won the match here; just handle state.
		OnMatchFinished(matchId);

		// Request post-game stats.
		_matchesToAddToHistory.Add(matchId);
		// Subscribes before requesting stats, so a reply raised during GetMatchStats is not
		// missed.
		MetagameStatsManager.inst.MatchStatsReceived += OnMatchStatsReceived;

		MetagameStatsManager.inst.GetMatchStats(matchId);
	}

	void OnMatchStatsReceived(string matchId, bool success)
	{
		// Failed fetches, and stats for ids not queued here, leave the account unchanged.
		if (success && _matchesToAddToHistory.Contains(matchId))
		{
			_matchesToAddToHistory.Remove(matchId);

			UpdatePlayerAccountWithMatchResults(MetagameStatsManager.inst.matchStatsMap[matchId]);

			NotifyDataUpdated();

			DialogMatchResults.Spawn(MetagameStatsManager.inst.matchStatsMap[matchId]);
		}

		// Unsubscribes only after the last queued match is processed; a failed fetch leaves its id
		// queued, which keeps the handler attached.
		if (_matchesToAddToHistory.Count == 0)
		{
			MetagameStatsManager.inst.MatchStatsReceived -= OnMatchStatsReceived;
		}

		// Depending on client settings, either close the client or stay open and start the lobby process again
		if ((ClientMetagameNetworkManager.inst != null) && CommandLineManager.Instance.aiControlled)
		{
			// AI-controlled clients return to the lobby after every stats event, whether it
			// succeeded or not.
			this.ReturnToLobby ();
		}
	}

	public void TraceMatchEnd ()
	{
		// Reports only while the FPS indicator exists, and destroys it at the end, so a second
		// call for the same match does nothing.
		if (null != IndicatorFPS.Instance && null != IndicatorFPS.Instance.gameObject) {

			// Record start match stats
			_analyticsData.RecordMetrics ();

			bool joinedMidMatch = _analyticsData.joinedMidMatch;
			float totalNetworkTimeoutSeconds = _analyticsData.totalNetworkErrorTimeSeconds;
			int totalNetworkTimeoutCount = (int) _analyticsData.totalNetworkErrorCount;

			bool isInPartyAtMatchEnd = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null;

			float avgFPS = _analyticsData.GetAverageFPS();
			float avgLag = _analyticsData.GetAveragePing();

			float loadTime = _analyticsData.totalLoadTime;

			float matchmakingTime = _analyticsData.totalMatchingTime;

			bool isStandalone = KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone;

			FunPlusData.GetInstance ().TraceMatchEnd (ActiveMatch.id, ActiveMatch.mode.ToString (), joinedMidMatch,
				totalNetworkTimeoutSeconds, totalNetworkTimeoutCount, isInPartyAtMatchEnd, avgFPS, avgLag, loadTime, matchmakingTime,
				isStandalone);

			// Remove the in-game debug display of FPS
			UnityEngine.Object.Destroy(IndicatorFPS.Instance.gameObject);
		}
	}

	public void TraceMatchSuspend() {
		// Sends the same report as TraceMatchEnd but leaves the averages and the indicator
		// untouched, so it can be sent repeatedly and a later TraceMatchEnd still runs.
		if (null != IndicatorFPS.Instance && null != IndicatorFPS.Instance.gameObject) {
			bool joinedMidMatch = _analyticsData.joinedMidMatch;
			float totalNetworkTimeoutSeconds = _analyticsData.totalNetworkErrorTimeSeconds;
			int totalNetworkTimeoutCount = (int) _analyticsData.totalNetworkErrorCount;

			bool isInPartyAtMatchEnd = ClientMetagameNetworkManager.SubManager<PartyManager>.inst.party != null;

			float avgFPS = _analyticsData.GetAverageFPS();
			float avgLag = _analyticsData.GetAveragePing();

			float loadTime = _analyticsData.totalLoadTime;

			float matchmakingTime = _analyticsData.totalMatchingTime;

			bool isStandalone = KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone;

			FunPlusData.GetInstance ().TraceMatchSuspend (ActiveMatch.id, ActiveMatch.mode.ToString (), joinedMidMatch,
				totalNetworkTimeoutSeconds, totalNetworkTimeoutCount, isInPartyAtMatchEnd, avgFPS, avgLag, loadTime, matchmakingTime,
				isStandalone);
		}
	}

	private void UpdatePlayerAccountWithMatchResults(MatchStats matchStats)
	{
		// Each null check logs and returns, so nothing after a failed check is applied, while
		// changes made before it stay in place.
		if(matchStats == null)
		{
			Debug.LogError("UpdatePlayerAccountWithMatchResults matchStats == null");
			return;
		}

		if(playerAccount == null)
		{
			Debug.LogError("UpdatePlayerAccountWithMatchResults playerAccount == null");
			return;
		}

		if (playerAccount.lifetimeStats == null)
		{
			Debug.LogError("null lifetime stats");
			return;
		}

		if (playerAccount.chests == null)
		{
			Debug.LogError("null chests");
			return;
		}

		MatchPlayer mp = matchStats.GetPlayer(playerId);
		if(mp == null)
		{
			Debug.LogError("UpdatePlayerAccountWithMatchResults mp == null");
			return;
		}

		// Coins granted for a rank-up in this match; they are subtracted later so only the
		// remainder counts toward the event's coin cap.
		int rankUpCoins = 0;
		if (mp.hero == null)
		{
			Debug.LogError("UpdatePlayerAccountWithMatchResults mp.hero == null");
			return;
		}

		// Find the hero in the current hero list so its rank is up to date.
		PlayerAccountHero thisHero;
		// If the hero is not in the loadout, its trophies, uses and rank are left unchanged, but
		// the rest of the method still runs.
		if (LoadoutManager.inst.TryGetHero(mp.hero.heroId, out thisHero))
		{
			ProtoMetagameTuning.HeroRank rankData = ProtoSingleton<ProtoMetagameTuning>.inst.GetRankData(thisHero.rank);
			if (rankData == null) {
				Debug.LogError("UpdatePlayerAccountWithMatchResults rankData == null");
				return;
			}

			thisHero.trophies += mp.trophiesEarned.total;
			thisHero.uses++;

			// Reaching the top of the rank's range promotes the hero one rank and awards rank-up
			// coins; at max rank, trophies are clamped to the range max instead. For example, with
			// range max 100 and 95 trophies plus 10 earned: below max rank the rank rises and
			// trophies stay 105, while at max rank trophies become 100.
			if (thisHero.trophies >= rankData.trophyRange.max)
			{
				if (thisHero.rank < ProtoSingleton<ProtoMetagameTuning>.inst.maxHeroRank)
				{
					thisHero.rank++;
					rankUpCoins = ProtoSingleton<ProtoMetagameTuning>.inst.coinsForRankUp;
				}
				else
				{
					thisHero.trophies = rankData.trophyRange.max;
				}
			}
		}

		// Recalculate the total trophy count each time a match is over and update the corresponding variables.
		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.totalTrophies =
			ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.GetTotalTrophies();

		// The guild copy of the trophy total is refreshed only when guild player info exists.
		GuildPlayerInfo thisPlayer =  ClientMetagameNetworkManager.SubManager<GuildManager>.inst.MyGuildPlayerInfo;
		if (thisPlayer != null) {
			thisPlayer.trophies = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.totalTrophies;
			ClientMetagameNetworkManager.SubManager<GuildManager>.inst.UpdateTotalTrophyCount ();
		}

		// Update metaEvent
		MetaEvent metaEvent = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(matchStats.eventId);
		if(metaEvent == null)
		{
			Debug.LogError("couldn't get meta event");
			return;
		}

		if(metaEvent.mode == null)
		{
			Debug.LogError("couldn't get meta event mode");
			return;
		}

		if (metaEvent != null) {
			MetaEventPlayerProgress metaEventPlayerProgress = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEventProgress (matchStats.eventId);
			if (metaEventPlayerProgress != null) {
				if (!metaEventPlayerProgress.bonusCollected) {
					metaEventPlayerProgress.bonusCollected = true;
				}

				// Event coins are coins earned minus rank-up coins, clamped to the remaining
				// allowance. For example, earned 50, rank-up 20, max 100 and already 90 give
				// clamp(30, 0, 10) = 10. The check against 0 keeps a negative result from reducing
				// progress.
				int coinsEarned = mp.coinsEarned.total - rankUpCoins;
				coinsEarned = Mathf.Clamp (coinsEarned, 0, metaEvent.maxCoins - metaEventPlayerProgress.coinsEarned);
				if (coinsEarned > 0) {
					metaEventPlayerProgress.coinsEarned += coinsEarned;
				}
			}
		}

		Dictionary<string, int> doobers = new Dictionary<string, int>();
		doobers.Add("Coins", mp.coinsEarned.total);

		// add chest
		PlayerAccountChest chestSlot = null;
		if (!string.IsNullOrEmpty (mp.chestReward) && playerAccount.chests  != null)
		{
			// The chest reward goes into the first empty slot; with no empty slot, no chest is
			// placed locally.
			chestSlot = playerAccount.chests.FirstEmpty();
			if (chestSlot != null)
			{
				chestSlot.chestId = mp.chestReward;
				chestSlot.timestamp = default(DateTime);
				chestSlot.newCrate = true;
				doobers["Chest"] = 1;
			}
		}

		//Get a win streak going
		if (mp.IsWinnerInMatch(matchStats))
		{
			// The streak is signed: positive values count consecutive wins and negative values
			// consecutive losses. A win after losses resets it to 1 and a loss after wins resets
			// it to -1; for example, -3 followed by a win gives 1, and 2 followed by a loss gives
			// -1.
			if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak < 0) {
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak = 1;
			} else {
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak += 1;
			}
		} else if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak > 0) {
			ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak = -1;
		} else {
			ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.winLossStreak -= 1;
		}

		// The coin award is queued until the return to the main menu. Its trigger animates the
		// coins from the event tile if one is found, otherwise from the main tab, and plays the
		// chest animation from the same point.
		InventoryHelper.Add(DooberOptions.Coins(mp.coinsEarned.total, Vector3.zero).
			SetStyle(DooberOptions.Style.Starburst).ShowFloaterText(TipText.PRESET_COLOR_COINS).SetTriggers(delegate(ref DooberOptions options)
			{
				TabMain tabMain = null != PanelMaster.Instance ? PanelMaster.Instance.GetTab<TabMain>() : null;
				if (null != tabMain)
				{
					Vector3 animFrom = tabMain.transform.position;

					MetaEvent me = ClientMetagameNetworkManager.SubManager<MetaEventManager>.inst.GetMetaEvent(matchStats.eventId);
					if(me != null)
					{
						ElementEvent ee = tabMain.GetEventUI(me.order);
						if(ee != null)
						{
							animFrom = ee.transform.position;
						}
					}

					options.startPos = animFrom;
					options.endPos = options.display.collectPos;

					if(chestSlot != null)
					{
						ElementChest ec = tabMain.GetChestUI(chestSlot);
						if(ec != null)
						{
							ec.Animate(animFrom, 1.3f);
						}
					}
				}
			},
			null, null),
			DooberFactory.DooberQueueTrigger.ReturnToMainMenu);

		// A missing mode logs and stops before the kills, deaths, win/loss and record stats are
		// updated.
		ProtoGameMode gameMode = ProtoDatabase.Get<ProtoGameMode>(metaEvent.mode.modeId);
		if(gameMode == null)
		{
			Debug.LogError("null mode " + metaEvent.mode.modeId);
			return;
		}

		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.kills += mp.GetInt(MatchStatType.Kills);
		ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.deaths += mp.GetInt(MatchStatType.Deaths);

		// Wins and losses go to the solo or the team counters according to the mode's stats type.
		if (gameMode.statsType == ProtoGameMode.LifetimeStatsType.Solo)
		{
			if (mp.IsWinnerInMatch(matchStats))
			{
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.soloWins += 1;
			}
			else
			{
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.soloLosses += 1;
			}
		}
		else
		{
			if (mp.IsWinnerInMatch(matchStats))
			{
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.teamWins += 1;
			}
			else
			{
				ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.teamLosses += 1;
			}
		}

		// Max trophies and longest kill streak only ever rise; the kill streak is read only when
		// that stat is present.
		if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.maxTrophies < mp.trophiesEarned.max)
		{
			ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.maxTrophies = mp.trophiesEarned.max;
		}
		if (mp.data.ContainsKey(MatchStatType.BestKillStreak) && ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.longestKillStreak < mp.data[MatchStatType.BestKillStreak])
		{
			ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.lifetimeStats.longestKillStreak = (int) mp.data[MatchStatType.BestKillStreak];
		}
	}

	[MetaClientRpc]
	public void NotifyMatchTerminated(string matchId)
	{
		// Captures the flag first, because OnMatchFinished clears it when matchId is the last
		// active match; only that true-to-false change unsubscribes from stats and returns to the
		// lobby.
		bool wasActive = ActiveInLastMatch;
		OnMatchFinished(matchId);
		if(wasActive && !ActiveInLastMatch)
		{
			MetagameStatsManager.inst.MatchStatsReceived -= OnMatchStatsReceived;
			// Return to lobby
			ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.ReturnToLobby();
		}
	}

	// local method
	public void TerminateMatch()
	{
		// Finishes the current match, stops listening for stats, shuts the network down, and
		// cleans up the client last, which is the reverse of StopGame's order.
		OnMatchFinished(ActiveMatch.id);
		MetagameStatsManager.inst.MatchStatsReceived -= OnMatchStatsReceived;
		ActiveMatch = null;
		NetworkManager.Shutdown();
		if (ClientNetworkHandler.inst != null)
		{
			ClientNetworkHandler.inst.CleanupClient();
		}
	}

	/// <summary>
	/// Cleans up network stack and match data locally, and triggers callbacks for the end of the match.
	/// </summary>
	private void OnMatchFinished(string matchId)
	{
		// If this is the current match, mark it so.
		if(this._lastActiveMatch == matchId)
		{
			// Only the match the player was in clears the flag; other ids leave it set.
			this.ActiveInLastMatch = false;
		}

		// If this is the match we're currently querying stats on, notify UI.
		if(this.manager.ActiveMatchId == matchId)
		{
			// The UI refresh is tied to the id the manager reports as active.
			NotifyDataUpdated();
		}

		if (GameStateManager.inst != null)
		{
			GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Finished);
		}

		// Shutdown the network stack (for multiple matches back-to-back, bugs 20151 and 20342)
		if(KTNetworkManager.inst != null)
		{
			// Close down connections cleanly
			KTNetworkManager.inst.StopClient();
			// The server side is stopped as well when a server handler exists.
			if(ServerNetworkHandler.inst != null)
			{
				KTNetworkManager.inst.StopServer();
			}

			// Reset to local address
			KTNetworkManager.inst.networkAddress = MatchInfo.DefaultAddress;
			// Address and port go back to the defaults, so the next connection starts from a known
			// state.
			KTNetworkManager.inst.networkPort = MatchInfo.DefaultPort;
		}
	}

	/// <summary>
	/// Shows an error dialog whose single button returns to the lobby, which also traces the match
	/// end if the FPS indicator is present.
	/// </summary>
	[MetaClientRpc]
	public void NotifyStartMatchFailed()
	{
		// It is assumed we just did something prior (JoinMatch, etc.) that put us in a non-lobby state, and since it failed we need to get out of it.
		DialogButtonOne.Spawn(errorTitleFormat, failedStartFormat, delegate()
			{ ReturnToLobby(); });
	}

	/// <summary>
	/// Clears the in-match flag without checking playerId.
	/// </summary>
	[MetaClientRpc]
	public void NotifyPlayerDiedInMatch(string playerId)
	{
		// Since we should only ever get notified of our own player death in the match that we're in, we'll assume this callback is only for ourselves.
		this.ActiveInLastMatch = false;
		NotifyDataUpdated();
	}

	/// <summary>
	/// Has the same effect as a death notification but is called locally.
	/// </summary>
	public void OnAfkDisconnect() {
		this.ActiveInLastMatch = false;
		NotifyDataUpdated ();
	}

	/// <summary>
	/// Returns true and has no side effects.
	/// </summary>
	[MetaClientRpc]
	public bool MasterServerHeartbeat()
	{
		return true;
	}
}
