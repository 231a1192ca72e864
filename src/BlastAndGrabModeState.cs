/*
 * Runs a two-team gem-collection mode. Tick drops gems from the map's first Special cell on a
 * timer, heroes score by grabbing gems that have come to rest, and a killed hero's whole score is
 * scattered back onto the floor around them. Per-hero scores in playerScores are the source of
 * truth: UpdateTeamGems sums them into teamGems, and GetWinningTeam reads those sums, so each
 * score change is followed by UpdateTeamGems. When the leading team changes, Tick restarts the win
 * countdown, and TimeLeft reports how long that team must hold the lead. Init must run first,
 * since it sizes playerScores and allocates teamGems.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class BlastAndGrabModeState : GameModeState<BlastAndGrabModeState.BlastAndGrabModeData>
{
    [System.Serializable]
    public struct BlastAndGrabModeData : GameModeData
    {
        public float gemSpawnTime;
        public float winCountdownTime;
        public float gemsToWin;

        public const int NumOptions = 3;
        /// <summary>
        /// Maps a flat options array onto the fields in this order: spawn interval, win countdown,
        /// gems to win. A wrong length is only logged and the three slots are still read, so fewer
        /// than three entries throws and extra entries are ignored.
        /// </summary>
        public void Set(float[] options)
        {
            if (options.Length != NumOptions)
            {
                Debug.LogErrorFormat("Options for Blast And Grab Mode Data is invalid! | Input : {0}", options.StringJoin(","));
            }

            gemSpawnTime = options[0];
            winCountdownTime = options[1];
            gemsToWin = options[2];
        }

        public void SetToDefaults()
        {
            Set(ProtoSingleton<ProtoGameModeDataTuning>.inst.blastAndGrabTuningSet.DefaultOptions());
        }

        /// <summary>
        /// Returns the fields in the same order Set reads them, so GetOptions and Set round-trip.
        /// </summary>
        public float[] GetOptions()
        {
            return new float[] { gemSpawnTime, winCountdownTime, gemsToWin };
        }
    }

    /// <summary>
    /// Caps the gems spawned from the centre over the whole match; gems dropped on a kill go
    /// through SpawnGem directly and do not count toward it.
    /// </summary>
    public const int MaxSpawnedGems = 31;
    /// <summary>
    /// Once PhaseTime passes this, TimeLeft clears any leader and returns zero.
    /// </summary>
    private const int ForcedDrawTime = 1200;

    public List<int> playerScores;   // index is hero matchId
    public int teamWinning;   // 0 or 1 if the team is winning, -1 if tie/unspecified

    private float gemSpawnTimer;
    private int totalGemsSpawned;
    private GameVec gemSpawnCenter;
    public float winTime;
    /// <summary>
    /// The x and y components are the minimum and maximum distance a centre-spawned gem travels.
    /// </summary>
    private static readonly GameVec GemSpawnTravelRange = new GameVec(1.6f, 2.4f);


    [HardcodedProtoDataReference(typeof(ProtoProjectile))]
    private static readonly ProtoDataRef GemProjectileRef = new ProtoDataRef("Pickup_BlastAndGrab_Gem");

    public BlastAndGrabModeState()
        : base()
    {
    }

    public override string GameMode { get { return "BlastAndGrab"; } }
    private float GemSpawnTime { get { return gameModeData.gemSpawnTime; } }
    public float WinCountdownTime { get { return gameModeData.winCountdownTime; } }
    /// <summary>
    /// Rounded from the float tuning value, so 9.6 becomes 10.
    /// </summary>
    public int GemsToWin { get { return Mathf.RoundToInt(gameModeData.gemsToWin); } }
    /// <summary>
    /// Also yields 1 when teamWinning is -1, so it only means something while a team leads.
    /// </summary>
    public int teamNotWinning { get { return teamWinning == 0 ? 1 : 0; } }
    public int[] teamGems { get; private set; }


    public override void Init()
    {
        playerScores = new List<int>();
        foreach (HeroState ps in GameState.heroStates)
        {
            // Pads with zeros so that each hero's matchId is a valid index; heroes with matchIds 0
            // and 2 give three slots, and slot 1 stays unused.
            while (playerScores.Count < ps.matchId)
                playerScores.Add(0);
            playerScores.Add(0);
        }
        teamGems = new int[2];
        teamWinning = -1;
        // The first Special cell found becomes the gem spawn centre; if there is none,
        // gemSpawnCenter keeps its default value.
        foreach (CellState cell in MapHelper.inst.AllCells())
        {
            if (cell.state != CellState.State.Special) continue;
            gemSpawnCenter = KTTransform.CoordToGame(cell.coord);
            break;
        }
        // The first gem appears 1.5 time units before the pre-match countdown has elapsed.
        gemSpawnTimer = GameStateManager.inst.CountdownTime - 1.5f;
        totalGemsSpawned = 0;
        // A zero-length tick spawns a gem at once if the countdown is shorter than 1.5. Both teams
        // start at zero gems, which reads as a tie, so no leader is set.
        Tick(0.0f);
    }

    public override void Tick(float dtime)
    {
        this.gemSpawnTimer -= dtime;
        // Spawns at most one gem per tick. The timer is reset rather than carried over, so any
        // overshoot past zero is dropped.
        if (this.gemSpawnTimer < 0.0f && totalGemsSpawned < MaxSpawnedGems)
        {
            SpawnGem(gemSpawnCenter, GemSpawnTravelRange, -1);
            this.gemSpawnTimer = GemSpawnTime;
            ++totalGemsSpawned;
        }
        int winningTeam = GetWinningTeam();
        if (teamWinning != winningTeam)
        {
            teamWinning = winningTeam;
            hasUpdate = true;
            // Only a new leader restarts the countdown. Falling back to a tie leaves winTime as it
            // is, and TimeLeft ignores it while there is no leader.
            if (teamWinning >= 0)
                winTime = GameStateManager.inst.PhaseTime + WinCountdownTime;
        }
    }

    public override float TimeLeft()
    {
        if (GameStateManager.inst.PhaseTime > ForcedDrawTime)
        {
            teamWinning = -1;
            return 0.0f;
        }
        else
        {
            // With winTime 100 at PhaseTime 95, this gives 5. With no leader, the constant 1.0
            // keeps the timer from running out.
            float winCountdown = winTime - GameStateManager.inst.PhaseTime;
            return teamWinning >= 0 ? winCountdown : 1.0f;
        }
    }

    // Call after an event
    // Returns < 0 while still pending
    public override int Result()
    {
        return teamWinning;
    }

    public override float PlayerRespawnTime(HeroState hs)
    {
        return 5.0f; // hack, would need like fancy graphs to do right so will just handwave it for now
    }

    public override string OnHeroKill(CharacterState killer, HeroState killed)
    {
        // The killed hero's whole score is dropped as loose gems tagged with their matchId, and
        // that score is reset to zero.
        int scoredMeter = playerScores[killed.matchId];
        GameVec travelRange = new GameVec(0.2f, 1.0f);
        // More than five gems spread over a wider ring, out to 1.2 instead of 1.0, with no minimum
        // distance.
        if (scoredMeter > 5)
            travelRange = new GameVec(0.0f, 1.2f);
        for (int i = 0; i < scoredMeter; ++i)
            SpawnGem(killed.pos, travelRange, killed.matchId);
        playerScores[killed.matchId] = 0;

        UpdateTeamGems();
        hasUpdate = true;
        // The number of gems dropped is returned as the kill's text.
        return scoredMeter.ToString();
    }

    public override void OnPickupGrabbed(CharacterState cs, ProjectileState pickup)
    {
        // Only unfinished gems that have stopped moving can be grabbed; gems still in flight are
        // ignored.
        if (!pickup.HasFinished && pickup.vel == GameVec.zero)
        {
            if (pickup.protoId == GemProjectileRef.Id)
            {
                HeroState hs = cs as HeroState;
                // Characters that are not heroes cannot collect gems.
                if (hs != null)
                {
                    playerScores[hs.matchId]++;
                    UpdateTeamGems();
                    hasUpdate = true;
                    KTSingleton<MatchStatsTracker>.inst.IncrementStat(MatchStatType.BGOrbsCollected, hs.matchId, 1);
                    // Finishing the gem after scoring means the HasFinished check rejects any
                    // later grab of the same pickup.
                    GameStateManager.inst.FinishProjectile(pickup, true);
                }
            }
        }
    }

    public override void Refresh()
    {
        UpdateTeamGems();
    }

    protected override GameModeState<BlastAndGrabModeData> CopyDataState()
	{
        // Copies the scores and win state only; teamGems is rebuilt from the copied scores rather
        // than copied.
        BlastAndGrabModeState ret = new BlastAndGrabModeState();
        ret.playerScores = new List<int>(this.playerScores);
        ret.teamWinning = this.teamWinning;
        ret.winTime = this.winTime;
        ret.UpdateTeamGems();
        return ret;
    }

    public override string ToString()
    {
        // Reports 0 for both teams before teamGems has been allocated.
        int red = this.teamGems != null ? this.teamGems[0] : 0;
        int blue = this.teamGems != null ? this.teamGems[1] : 0;
        return string.Format("[BlastAndGrabModeState: teamWinning={0}, teamGems0={1}, teamGems1={2}]",
            this.teamWinning, red, blue);
    }

    private void SpawnGem(GameVec centerPos, GameVec spawnTravelRange, int matchId)
    {
        ProtoProjectile proto = GemProjectileRef.Data<ProtoProjectile>();
        GameVec startPos = centerPos;
        // Picks a random distance within the range and a random direction on the unit circle.
        float travelAmt = UnityEngine.Random.Range(spawnTravelRange.x, spawnTravelRange.y);
        GameVec travelDir = GameVec.GenRandom_UnitCircle();
        GameVec endPos = startPos + travelDir * travelAmt;

        // collision check against level
        MathUtils.RaycastResult path = MathUtils.Raycast_MovingCircle_Grid(startPos, endPos, proto.radius, MapHelper.inst.NotWalkableGrid, true);
        if (path.collided)
        {
            endPos = path.blockPos;
            travelAmt = path.blockDist;
        }

        // The pickup lives for its fuse time plus its travel time; 2.0 units at speed 4 adds 0.5.
        float travelTime = travelAmt / proto.speed;
        Resolver.inst.SpawnPickup(proto, startPos, endPos, proto.fuseTime + travelTime, matchId, -1);
        hasUpdate = true;
    }

    public void UpdateTeamGems()
    {
        // Allocated on demand so a copy that never ran Init can still sum scores.
        if (teamGems == null)
            teamGems = new int[2];
        teamGems[0] = 0;
        teamGems[1] = 0;
        foreach (HeroState hs in this.GameState.heroStates)
        {
            // Each hero's team must be 0 or 1, and each matchId must index into playerScores.
            int score = playerScores[hs.matchId];
            teamGems[hs.team] += score;
        }
    }

    public override int GetWinningTeam()
    {
        // Equal counts never win, and one side must reach GemsToWin. With 10 to win, 10 vs 8 gives
        // 0, 9 vs 8 gives -1, and 12 vs 12 gives -1.
        if (teamGems[0] == teamGems[1])
            return -1;
        if (teamGems[0] < GemsToWin && teamGems[1] < GemsToWin)
            return -1;
        return teamGems[0] > teamGems[1] ? 0 : 1;
    }

    public override bool IsPlayerHighValue(int matchId)
    {
        // Ids outside the list are never high value; a hero holding seven or more gems is.
        if (matchId < 0 || matchId >= playerScores.Count)
            return false;
        return playerScores[matchId] >= 7;
    }
}
