/*
 * Runs match setup on the server and tracks which spawned players are driven by humans and which
 * by bots. When the network manager starts, it sizes per-team pools of humans, AI entries and
 * heroes from the game mode. SetupMatch then caches the roster, sets up managers and spawns one
 * player per usable start position. Once every spawned player has registered, the game phase
 * advances, and players with no bound human are marked ready as bots. A bind message moves a
 * player from the AI set to the human set by token, and a disconnect moves it back. AfkTick
 * toggles reward eligibility and kicks idle players.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class ServerNetworkHandler : GameNetworkHandler
{
    public delegate string HeroSelectOverrider();
    /// <summary>
    /// LockHeroId consults these in order. The first one that returns non-null decides the hero
    /// outright, which skips the team pool, the rarity filter and the modifiers, and leaves that
    /// hero in the pool.
    /// </summary>
    public static List<HeroSelectOverrider> heroSelectOverriders = new List<HeroSelectOverrider>();

    /// <summary>
    /// Localized bot name formats used only in Standalone mode; SpawnPlayer fills their "num"
    /// replacement with the player's id.
    /// </summary>
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef practiceBotNameFormat = new ProtoDataRef("Bots_Practice_name");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef teamBotNameFormat = new ProtoDataRef("Bots_Team_name");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef enemyBotNameFormat = new ProtoDataRef("Bots_Enemy_name");

    /// <summary>
    /// Hero a spawned player starts with; it stays only when the team has neither a waiting human
    /// nor an available hero.
    /// </summary>
    const string DefaultHeroId = "Sniper";

    /// <summary>
    /// Rarities bots may pick from: Common plus the rarity of every hero in the match roster,
    /// rebuilt by CacheMatchPlayers.
    /// </summary>
    HashSet<Rarity> validBotRarities = new HashSet<Rarity>();
    /// <summary>
    /// Next network id for a bot; it starts at the count of cached humans and increases by one per
    /// bot spawned.
    /// </summary>
    int _aiPlayerIdCounter;
    /// <summary>
    /// Stays true only while every roster entry has player level at most 1 and rank at most 2;
    /// otherwise unseeded bots default to Normal difficulty.
    /// </summary>
    bool easyBots = true;

    /// <summary>
    /// Keyed by the hero's playerId, which BindPlayerGameObjectToClient matches against the token
    /// sent by a connecting client.
    /// </summary>
    Dictionary<string, Player> humanPlayerMap = new Dictionary<string, Player> ();

    /// <summary>
    /// players holds bound or local-standalone players, and playersAI holds everyone else; bind and
    /// disconnect move a player between the two.
    /// </summary>
    HashSet<Player> players = new HashSet<Player>();
    HashSet<Player> playersAI = new HashSet<Player>();
    /// <summary>
    /// AfkTick swaps a player between these two sets as its activity crosses the tuning thresholds.
    /// </summary>
    HashSet<Player> playersPermittedToEarnRewards = new HashSet<Player>();
    HashSet<Player> playersEarningRewards = new HashSet<Player>();
    /// <summary>
    /// Players already sent a disconnect RPC, kept so the RPC is not repeated every tick.
    /// </summary>
    HashSet<Player> kickedPlayers = new HashSet<Player>();

    /// <summary>
    /// Per-team arrays indexed by team number, allocated in OnManagerStarted; CacheMatchPlayers and
    /// SpawnPlayer index them by team and need them sized first.
    /// </summary>
    private HashSet<PlayerInfo>[] _humanPlayersByTeam;
    private Queue<PlayerInfo>[] _aiPlayersByTeam;
    private HashSet<string>[] _availableHeroesByTeam;

    /// <summary>
    /// Spawned players still to register; OnPlayerRegistered counts it down to zero.
    /// </summary>
    private int _playersRegistering;

    /// <summary>
    /// Measures setup time from Awake until every player has registered, then restarts to measure
    /// loading time.
    /// </summary>
    Stopwatch stopwatch;

    /// <summary>
    /// The first hero picked at random, or the Mod_Mirror parameter if no random pick came first;
    /// under Mod_Mirror every player gets this hero.
    /// </summary>
    string mirrorHero = string.Empty;

    public ServerNetworkHandler()
    {
    }

    ProtoGameMode activeGameMode
    {
        get
        {
            // Used when there is no active match, matching the fallback in InitializeManagers.
            string gameMode = "Deathmatch";
            if (MetagameNetworkManager.inst.ActiveMatch != null)
            {
                gameMode = MetagameNetworkManager.inst.ActiveMatch.mode.modeId;
            }

            return ProtoGameMode.GetDataForMode(gameMode);
        }
    }

    private static ProtoDataRef RandomHero
    {
        get
        {
            return ProtoAvailableHeroList.RandomHero;
        }
    }

    private string[] HeroIds
    {
        get
        {
            // Recomputed on each access: heroes available at the maximum account level, minus
            // heroes in Development and minus the random-hero placeholder.
            List<string> fullList = AvailableLoadoutHelper.GetCharacterIds(ProtoSingleton<ProtoMetagameTuning>.inst.maxAccountLevel);
            fullList.RemoveAll((string id) =>
            {
                ProtoAvailableHeroList.HeroAvailability heroAvailability = AvailableLoadoutHelper.GetHeroAvailability(id);
                return (heroAvailability.availability == LoadoutAvailability.Development);
            });

            fullList.Remove(RandomHero.Id);

            return fullList.ToArray();
        }
    }

    public MasterObject MasterObject { get; private set; }
    public int PlayersLoading { get; private set; }

    public static ServerNetworkHandler inst { get; private set; }

    public float initTime { get; private set; }
    public float loadingTime { get; private set; }

    protected override void Awake()
    {
        // Started before base.Awake, so initTime includes base setup.
        this.stopwatch = Stopwatch.StartNew();

        base.Awake();

        inst = this;
    }

    void OnDestroy()
    {
        inst = null;
    }

    protected override void OnManagerStarted()
    {
        base.OnManagerStarted();

        ReplayPlaybackManager.RunReplay();
        ReplayRecorder.inst.StartRecording();

        MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
        // Only a real match, outside replays and tutorials, overrides the address and port;
        // otherwise the network manager keeps its own settings.
        if (match != null && !ReplayPlaybackManager.ReplayRunning && !TutorialSequenceManager.Active && match.id != "None")
        {
            this._networkManager.networkAddress = match.networkAddress;
            this._networkManager.networkPort = match.networkPort;
        }

        this._networkManager.StartServer();

        // setup player/AI data for team size
        int teamCount = activeGameMode.numTeams;
        // These arrays must exist before SetupMatch, because CacheMatchPlayers fills them by team
        // index.
        this._humanPlayersByTeam = new HashSet<PlayerInfo>[teamCount];
        this._aiPlayersByTeam = new Queue<PlayerInfo>[teamCount];
        for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
        {
            this._humanPlayersByTeam[teamIndex] = new HashSet<PlayerInfo>();
            this._aiPlayersByTeam[teamIndex] = new Queue<PlayerInfo>();
        }
        this._availableHeroesByTeam = new HashSet<string>[teamCount];
        for (int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
        {
            // Each team gets its own copy of the hero ids, so picks on one team never remove
            // heroes from another.
            this._availableHeroesByTeam[teamIndex] = new HashSet<string>(HeroIds);
        }

        SetupMatch();

        PlayerManager.inst.PlayerLoaded += OnPlayerLoaded;

        // Countdown end is hooked so loading time is still recorded if the phase ends before every
        // player has loaded.
        GameStateManager.inst.PhaseEnded[GameStateManager.GamePhase.Countdown] += OnEndCountdownPhase;
    }

    void SetupMatch()
    {
        // The roster is cached before spawning, and the Resolver gets its game mode before
        // SpawnPlayer calls AddHero. FinishSetup runs only after every hero has been added.
        CacheMatchPlayers();

        CreateManagers();
        InitializeManagers();

        SpawnPlayers();

        FinishInitializingManagers();
    }

    void CacheMatchPlayers()
    {
        // Get and validate list of human players
        validBotRarities.Clear();
        validBotRarities.Add(Rarity.Common); // allow Common rarity bots

        if(MetagameNetworkManager.inst.ActiveMatch != null)
        {
            MatchInfo matchInfo = MetagameNetworkManager.inst.ActiveMatch;

            foreach (PlayerInfo player in matchInfo.players)
            {
                // An aiDifficulty of Count marks a human entry; any other value is a bot seeded
                // from the roster.
                if (player.hero.aiDifficulty == AIManager.EDifficultyLevel.Count)
                {
                    // A human beyond playersPerTeam is logged and left out of the match.
                    if (this._humanPlayersByTeam[player.team].Count < activeGameMode.playersPerTeam)
                    {
                        this._humanPlayersByTeam[player.team].Add(player);
                    }
                    else
                    {
                        Debug.LogError("how are there more players than allowed on a team?");
                    }
                }
                else
                {
                    this._aiPlayersByTeam[player.team].Enqueue(player);
                }

                validBotRarities.Add(ProtoDatabase.Get<ProtoCharacter>(player.hero.heroId).rarity);
                // One experienced entry, for example rank 3 or level 2, turns easyBots off for the
                // whole match.
                if (player.hero.playerLevel > 1 || player.hero.rank > 2)
                {
                    easyBots = false;
                }
            }
        }
        else
        {
            Debug.LogError("No ActiveMatch!");
        }

        // Example: teams with 2 and 1 cached humans make bot ids start at 3.
        this._aiPlayerIdCounter = 0;
        foreach (HashSet<PlayerInfo> teamSet in this._humanPlayersByTeam)
        {
            this._aiPlayerIdCounter += teamSet.Count;
        }
        for (int teamIndex = 0; teamIndex < this._humanPlayersByTeam.Length; ++teamIndex)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Team {0}", teamIndex + 1);
            foreach (PlayerInfo playerInfo in this._humanPlayersByTeam[teamIndex])
            {
                builder.AppendFormat(" | {0} playing {1}", playerInfo.hero.playerName, playerInfo.hero.heroId);
            }
            // For example, 3 players per team with 1 human gives "2 AI Players".
            int aiCount = activeGameMode.playersPerTeam - this._humanPlayersByTeam[teamIndex].Count;
            if (aiCount > 0)
            {
                builder.AppendFormat(" | {0} AI Players", aiCount);
            }
        }
    }

    void CreateManagers()
    {
        // Standalone play has no remote clients, so the bind handler is registered only otherwise.
        if (!KTNetworkManager.standalone)
        {
            NetworkServer.RegisterHandler(KTNetworkManager.BindPlayerMessageId, BindPlayerGameObjectToClient);
        }

        GameObject serverManager = (GameObject)Instantiate(Resources.Load<GameObject>("ServerMgr"));

        // Create MasterObject which manages sync between clients and server.
        var masterObject = (GameObject)Instantiate(Resources.Load<GameObject>("MasterObject"));
        this.MasterObject = masterObject.GetComponent<MasterObject>();

        NetworkServer.Spawn(masterObject);
    }

    void InitializeManagers()
    {
        // Do basic setup needed for different systems to initialize successfully.
        KTSingleton<Resolver>.inst.InitialSetup();

        GameModeWithOptions mode = null;
        GameModifierSet modifiers = null;

        if(MetagameNetworkManager.inst.ActiveMatch != null)
        {
            mode = MetagameNetworkManager.inst.ActiveMatch.mode;
            modifiers = MetagameNetworkManager.inst.ActiveMatch.modifiers;
        }
        else
        {
            mode = new GameModeWithOptions("Deathmatch");
            modifiers = new GameModifierSet();
        }

        KTSingleton<Resolver>.inst.SetGameMode(mode, modifiers);
    }

    void SpawnPlayers()
    {
        ProtoMapData protoMapData = ProtoMapData.GetMap();
        MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
        // Saved and restored around spawning, so random hero picks do not shift the global random
        // sequence seen by later code.
        Random.State state = Random.state;

        int spawnedPlayerCount = 0;
        // With a match, the mode's totalPlayers caps spawns; without one, every start position is
        // used.
        int totalPlayerCount = match != null ? ProtoGameMode.GetDataForMode(match.mode).totalPlayers : protoMapData.startPositions.Count;
        foreach (ProtoMapData.ProtoStartPosition startPosition in protoMapData.startPositions)
        {
            // The human count falls as SpawnPlayer consumes humans. With two team-0 positions, one
            // human and addBots off, the first position spawns the human and the second is
            // skipped.
            if ((startPosition.team < this._humanPlayersByTeam.Length &&
                this._humanPlayersByTeam[startPosition.team].Count > 0) || // always spawn humans
                match == null || match.addBots) // spawn AI if no active match or add AI is enabled in the match info data
            {
                SpawnPlayer(startPosition);
                ++spawnedPlayerCount;
            }

            // Spawning stops at the cap even if start positions remain.
            if (spawnedPlayerCount >= totalPlayerCount)
            {
                break;
            }
        }
        Random.state = state;

        // The count is set and the handler subscribed only after all spawns, so registrations are
        // counted against the final total.
        this._playersRegistering = spawnedPlayerCount;
        PlayerManager.inst.PlayerRegistered += OnPlayerRegistered;
    }

    /// <summary>
    /// Creates one networked player at a start position and fills it, in this order: from a waiting
    /// human, from a roster bot or random hero, or left as the default. It then registers the
    /// player's hero with the Resolver.
    /// </summary>
    void SpawnPlayer(ProtoMapData.ProtoStartPosition startPosition)
    {
        var startingCoordinate = startPosition.coord;

        bool isAI = false;

        var newPlayer = (GameObject)Instantiate(_networkManager.playerPrefab);
        Player player = newPlayer.GetComponent<Player>();

        player.Networkteam = startPosition.team;
        player.NetworkheroId = DefaultHeroId;
        PlayerInfo humanPlayerInfo = null;

        // Debug logging info
        string isHumanInfo = "Unknown";

        if (this._humanPlayersByTeam[player.team].Count > 0)
        {
            // A HashSet has no defined order, so which of a team's humans takes this position is
            // arbitrary.
            humanPlayerInfo = this._humanPlayersByTeam[player.team].First();
            this._humanPlayersByTeam[player.team].Remove(humanPlayerInfo);
            // human is true, so the bot rarity filter is not applied to a human's chosen hero.
            player.NetworkheroId = LockHeroId(player.team, humanPlayerInfo.hero.heroId, true);

            player.Networkid = humanPlayerInfo.id;
            player.playerId = humanPlayerInfo.hero.playerId;
            player.SetName(humanPlayerInfo.hero.playerName);
            player.IsStandalonePlayer = false;
            if (KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone)
            {
                // Only the local account's player counts as the standalone player.
                player.IsStandalonePlayer = (humanPlayerInfo.hero.playerId == ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId);
            }

            isHumanInfo = "Yes";
        }
        else if (this._availableHeroesByTeam[player.team].Count > 0) // else create AI player
        {
            // A bot is made only while the team's hero pool is non-empty; otherwise neither branch
            // runs, and the player keeps DefaultHeroId and no assigned id or name.
            if (this._aiPlayersByTeam[player.team].Count > 0)
            {
                // Roster bots are used in roster order; once they run out, bots get a random hero.
                humanPlayerInfo = this._aiPlayersByTeam[player.team].Dequeue();
                player.NetworkheroId = LockHeroId(player.team, humanPlayerInfo.hero.heroId, false);
                player.playerId = humanPlayerInfo.hero.playerId;
            }
            else
            {
                player.NetworkheroId = LockHeroId(player.team, RandomHero.Id, false);
            }
            player.Networkid = this._aiPlayerIdCounter++;

            string botName = ProtoSingleton<ProtoAITuning>.inst.GetFancyName();
            if (KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone)
            {
                ProtoDataRef format = practiceBotNameFormat;
                // Practice naming applies unless a tutorial is active with the intro finished;
                // then team 0 bots get the team format and others the enemy format.
                if (TutorialSequenceManager.Active && ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.IsSequenceFinished((string)TutorialState.IntroTutorial))
                {
                    format = (player.team == 0 ? teamBotNameFormat : enemyBotNameFormat);
                }
                Dictionary<string, object> replacements = new Dictionary<string, object>
                {
                    {"num", player.id}
                };
                botName = format.Data<ProtoLocalizedString>().GetValueWithReplacements(replacements);
            }
            player.SetName(botName);

            isHumanInfo = "No";
        }

        // IsStandalonePlayer is only set true in Standalone mode for the local account. Every other
        // player, humans included, starts in playersAI until a connection binds it.
        if (player.IsStandalonePlayer && !ReplayPlaybackManager.ReplayRunning)
        {
            isAI = false;
            this.players.Add(player);
        }
        else
        {
            isAI = true;
            this.playersAI.Add(player);
        }

        player.NetworkisAI = isAI;

        NetworkServer.Spawn(player.gameObject);

        // Add human players to the pool of assignable players. Hook the player up to its
        // NetworkConnection so we can initialize ownership.
        if (humanPlayerInfo != null && humanPlayerInfo.hero.aiDifficulty == AIManager.EDifficultyLevel.Count && !ReplayPlaybackManager.ReplayRunning)
        {
            // Only humans who may later bind are mapped: every human in a real non-tutorial match,
            // or the local account in Standalone. Dictionary.Add throws if two humans share a
            // playerId.
            if((!TutorialSequenceManager.Active && MetagameNetworkManager.inst.ActiveMatchId != "None") || 
                (humanPlayerInfo.hero.playerId == ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.playerId && KTNetworkManager.Mode == KTNetworkManager.EMode.Standalone))
            {
                this.humanPlayerMap.Add(humanPlayerInfo.hero.playerId, player);
            }
        }

        PlayerAccountMatchHero accountMatchHero = null;
        // Roster hero data is kept only if the locked hero matches the requested one; under
        // Mod_Random, Mod_Mirror or an overrider, a fresh hero record replaces it.
        if (humanPlayerInfo != null && humanPlayerInfo.hero.heroId == player.heroId)
        {
            accountMatchHero = humanPlayerInfo.hero;
        }
        else
        {
            accountMatchHero = new PlayerAccountMatchHero(player.heroId);
        }

        // Precedence: a roster bot's own difficulty, then tutorial difficulties by team, then Easy
        // for an inexperienced roster, otherwise Normal.
        AIManager.EDifficultyLevel botDifficulty = AIManager.EDifficultyLevel.Normal;
        // if the specific bot is loaded from match connection info always use its difficulty regardless
        if (humanPlayerInfo != null && humanPlayerInfo.hero.aiDifficulty != AIManager.EDifficultyLevel.Count)
        {
            botDifficulty = humanPlayerInfo.hero.aiDifficulty;
        }
        // If in tutorial, use easier bots
        else if (TutorialSequenceManager.Active)
        {
            if (player.team == 0)
            {
                botDifficulty = AIManager.EDifficultyLevel.Easy;
            }
            else
            {
                botDifficulty = AIManager.EDifficultyLevel.VeryEasy;
            }
        }
        else if (easyBots)
        {
            botDifficulty = AIManager.EDifficultyLevel.Easy;
        }

        // Needs the game mode from InitializeManagers to already be set on the Resolver.
        KTSingleton<Resolver>.inst.AddHero(player.id, player.name, player.team, startingCoordinate, accountMatchHero, isAI, botDifficulty);
    }

    /// <summary>
    /// Returns the final hero for a player on a team, applying overriders, random choice and the
    /// mirror modifier, and removes the result from that team's pool.
    /// </summary>
    string LockHeroId(int team, string inputHeroId, bool human)
    {
        foreach (HeroSelectOverrider overrider in ServerNetworkHandler.heroSelectOverriders)
        {
            string overrideResult = overrider();
            if (overrideResult != null)
            {
                return overrideResult;
            }
        }

        // Filtering works on a copy, so excluding heroes for a bot never removes them from the
        // team pool.
        HashSet<string> validHeroIdSet = new HashSet<string>(this._availableHeroesByTeam[team]);
        if (!human) // Remove bot ineligible heroes
        {
            validHeroIdSet.RemoveWhere((string check) =>
            {
                return (!validBotRarities.Contains(ProtoDatabase.Get<ProtoCharacter>(check).rarity));
            });
        }

        var modifiers = KTSingleton<GameModifierMgr>.inst.CurrentModifierSet.ToModifiersArray();

        var heroId = inputHeroId;

        if (modifiers.HasModifier("Mod_Random") || heroId == RandomHero.Id)
        {
            // Unity's integer Random.Range excludes the maximum, so with 5 eligible ids the index
            // is 0 to 4; at least one eligible id is needed.
            int index = Random.Range(0, validHeroIdSet.Count);
            heroId = validHeroIdSet.ElementAt(index);

            if (string.IsNullOrEmpty(this.mirrorHero))
                this.mirrorHero = heroId;
        }

        if (modifiers.HasModifier("Mod_Mirror"))
        {
            // The modifier parameter applies only if no random pick has set the mirror hero yet.
            if (string.IsNullOrEmpty(this.mirrorHero))
                this.mirrorHero = modifiers.GetModifier("Mod_Mirror").param;

            heroId = this.mirrorHero;
        }

        // Keeps teammates from sharing a hero; removing an id that is not in the pool, as can
        // happen under Mod_Mirror, does nothing.
        this._availableHeroesByTeam[team].Remove(heroId);

        return heroId;
    }

    void FinishInitializingManagers()
    {
        // Performs initialization of all managers.
        KTSingleton<Resolver>.inst.FinishSetup();
    }

    void OnPlayerRegistered(Player p)
    {
        // Registration finishes when the count reaches zero; the handler then unsubscribes, so the
        // block runs once.
        if (--this._playersRegistering == 0)
        {
            // Performs setup that happens when match is ready to start

            this.initTime = (float)stopwatch.Elapsed.TotalMilliseconds;
            // Restarted here so loadingTime covers only the load that follows registration.
            stopwatch = Stopwatch.StartNew();

            PlayerManager.inst.PlayerRegistered -= OnPlayerRegistered;

            // Every registered player must report loaded before OnPlayerLoaded reaches zero.
            this.PlayersLoading = PlayerManager.inst.AllPlayers.Count();

            // Advance game state and trigger phase changes for different systems.
            GameStateManager.inst.UpdateGameState();

            // The intro tutorial skips the countdown and goes straight to the Active phase.
            if (TutorialSequenceManager.Active && !ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.IsSequenceFinished((string)TutorialState.IntroTutorial))
            {
                GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Active);
            }
            else
            {
                GameStateManager.inst.UpdateGamePhase(GameStateManager.GamePhase.Countdown);
            }

            // Mapped humans still in playersAI have not bound yet; they keep waiting but start
            // earning rewards. Every other AI player is marked ready as a bot.
            var humanPlayerConnections = new List<Player>(this.humanPlayerMap.Values);
            foreach (Player player in this.playersAI)
            {
                if (!humanPlayerConnections.Contains(player))
                {
                    player.LoadedAndReady();
                    KTSingleton<MatchStatsTracker>.inst.SetHumanControlled(player.id, false);
                }
                else
                {
                    KTSingleton<MatchStatsTracker>.inst.SetHumanControlled(player.id, true);
                    playersEarningRewards.Add(player);
                    KTSingleton<MatchStatsTracker>.inst.SetEarnedRewards(player.id, true);
                }
            }
        }
    }

    void OnPlayerLoaded(Player p)
    {
        this.PlayersLoading--;

        // Acts only once, when the last player loads; unsubscribing prevents repeats.
        if (this.PlayersLoading == 0)
        {

            PlayerManager.inst.PlayerLoaded -= OnPlayerLoaded;

            if (GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Countdown)
            {
                // want to look at how long this took.
                this.loadingTime = (float)stopwatch.Elapsed.TotalMilliseconds;
                stopwatch.Stop();

                // Wait a minTime for countdown phase to last
                var delta = GameStateManager.inst.CountdownTime - GameStateManager.inst.MinCountdownTime;
                // Phase time is only raised, never lowered. With CountdownTime 10 and
                // MinCountdownTime 3, a phase time below 7 jumps to 7.
                if (GameStateManager.inst.PhaseTime < delta)
                {
                    GameStateManager.inst.UpdatePhaseTime(delta);
                }
            }
        }
    }

    void OnEndCountdownPhase()
    {
        // Records loading time only if OnPlayerLoaded has not already stopped the stopwatch.
        if (stopwatch.IsRunning)
        {
            this.loadingTime = (float)stopwatch.Elapsed.TotalMilliseconds;
            stopwatch.Stop();
        }
    }

    public void AfkTick()
    {
        List<HeroState> allHeroes = GameStateManager.inst.GameState.heroStates;

        // Standalone play holds every idle timer at zero, so no one loses rewards or is kicked.
        if (KTNetworkManager.standalone)
        {
            for (int i = 0; i < allHeroes.Count; ++i)
            {
                HeroState hero = allHeroes[i];
                hero.afkTimer = 0;
            }
            return;
        }

        for (int i = 0; i < allHeroes.Count; ++i)
        {
            HeroState hero = allHeroes[i];
            Player playerObject = PlayerManager.inst[hero.matchId];

            // Enable rewards when a hero passes an activity threshold
            if (this.playersPermittedToEarnRewards.Contains(playerObject))
            {
                // A permitted player starts earning once its active time passes the tuning
                // threshold while its afkTimer is below 30.
                if (hero.activeTime > ProtoSingleton<ProtoGameTuning>.inst.EnableRewardsTime && hero.afkTimer < 30f)
                {
                    this.playersPermittedToEarnRewards.Remove(playerObject);
                    this.playersEarningRewards.Add(playerObject);
                    KTSingleton<MatchStatsTracker>.inst.SetEarnedRewards(hero.matchId, true);
                }
            }
            // Disable rewards when a hero fails to be active for long enough
            else if (this.playersEarningRewards.Contains(playerObject))
            {
                // An earning player loses rewards once its idle time reaches the tuning threshold,
                // and goes back to the permitted set.
                if (hero.afkTimer >= ProtoSingleton<ProtoGameTuning>.inst.DisableRewardsTime)
                {
                    this.playersEarningRewards.Remove(playerObject);
                    this.playersPermittedToEarnRewards.Add(playerObject);
                    KTSingleton<MatchStatsTracker>.inst.SetEarnedRewards(hero.matchId, false);
                }
            }

            // Disconnect players that have been inactive for long enough
            if (hero.afkTimer >= ProtoSingleton<ProtoGameTuning>.inst.DisconnectTime && !this.kickedPlayers.Contains(playerObject) && playerObject.connectionToClient != null && !CommandLineManager.Instance.integrationTest)
            {
                playerObject.proxy.CallRpcDisconnect();
                this.kickedPlayers.Add(playerObject);
            }
            // Forgive some inactive players that have been re-activted
            else if (this.kickedPlayers.Contains(playerObject) && hero.afkTimer < 15f)
            {
                this.kickedPlayers.Remove(playerObject);
            }
        }
    }

    public delegate void MulticastDelegate(PlayerProxy pp);
    public void Multicast(MulticastDelegate rpc)
    {
        foreach (Player player in PlayerManager.inst.AllPlayers)
        {
            // Proxies not yet ready have no game state, so they are skipped; TeamMulticast adds a
            // team filter to the same rule.
            if (player.proxy.ready)
            {
                rpc(player.proxy);
            }
        }
    }

    public void TeamMulticast(int team, MulticastDelegate rpc)
    {
        foreach (Player player in PlayerManager.inst.AllPlayers)
        {
            if (player.team == team && player.proxy.ready)
            {
                rpc(player.proxy);
            }
        }
    }

    void BindPlayerGameObjectToClient(NetworkMessage nm)
    {
        // The message value is the connecting client's token, which must equal a mapped playerId.
        var msg = nm.ReadMessage<UnityEngine.Networking.NetworkSystem.StringMessage>();

        // Bind incoming connection with a player
        var playerToken = msg.value;
        Player player;
        if (this.humanPlayerMap.TryGetValue(playerToken, out player))
        {
            // A counter rather than a flag, so OnServerDisconnected releases the player only when
            // its last connection drops.
            ++player.connectionCount;
            if (KTNetworkManager.Mode == KTNetworkManager.EMode.PureServer)
            {
                // On a pure server, AI control is removed and its move input zeroed, so the bot's
                // last movement does not carry over.
                player.NetworkisAI = false;
                player.ServerState.isAiControlled = false;
                player.ServerState.Control.MoveControl = GameVec.zero;
            }

            NetworkServer.AddPlayerForConnection(nm.conn, player.gameObject, 0);
            this.players.Add(player);
            this.playersAI.Remove(player);
            // Observers are rebuilt so the new connection starts receiving this player's proxy.
            player.proxy.gameObject.GetComponent<NetworkIdentity>().RebuildObservers(true);

            // Binding during the Active phase starts afkTimer at -15 instead of 0, so the timer
            // takes 15 units longer to reach the idle thresholds.
            player.ServerState.afkTimer = GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Active ? -15 : 0.0f;
        }
        else
        {
			// An unknown token gets its connection dropped.
			nm.conn.Disconnect();
			Debug.LogErrorFormat("Player with token ' {0} ' attempted to connect with invalid token | Time : {1}.",
				playerToken, GameStateManager.inst.TotalGameTime);
        }
    }

    // Called once clients have assigned their proxy pair and are ready to receive state.
    public void ProxyReady(Player player)
    {
        // Transmit current state to client now that they are ready.
        player.proxy.ready = true;

        // Before any phase is set there is no state to send, so the client only gets the ready
        // flag.
        if (GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.None)
        {
            // Each team receives its own view of the game state.
            GameState gameState = GameStateManager.GetTeamGameState(player.team);
            player.proxy.Transmit(gameState, true);
            player.proxy.UpdateGamePhase(GameStateManager.inst.CurrentGamePhase);
            player.proxy.UpdatePhaseTime(GameStateManager.inst.PhaseTime);
        }
    }

    protected override void OnServerConnected(NetworkConnection conn)
    {
        base.OnServerConnected(conn);
    }

    protected override void OnServerDisconnected(NetworkConnection conn)
    {
        base.OnServerDisconnected(conn);

        // disconnect all players on the connection
        for (int i = 0; i < conn.playerControllers.Count; ++i)
        {
            PlayerController player_ctrl = conn.playerControllers[i];

            if (player_ctrl.gameObject == null)
                continue;

            Player player = player_ctrl.gameObject.GetComponent<Player>();

            // if no connections to this ID, clean up and make available player
            int count = --player.connectionCount;
            // The player returns to bot control only when no connection to it is left.
            if (count == 0)
            {
                this.players.Remove(player);
                this.playersAI.Add(player);
                player.NetworkisAI = true;
                player.ServerState.isAiControlled = true;

                player.proxy.ready = false;

                // Notify meta server of disconnect
                ServerMetagameNetworkManager.inst.NotifyPlayerDisconnectGameServer(player.playerId);

                // Clear Player connection data for disconnect if we are returning him to pool.
                player_ctrl.gameObject = null;
                // Detaching the controller keeps the Clear below from affecting the player object,
                // so it stays in the match for a later rebind.
                player_ctrl.unetView = null;
            }
        }

        conn.playerControllers.Clear();
    }
}
