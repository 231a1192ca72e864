/*
 * Drives the Blast and Grab HUD: a two-row grid of score bars (one row per team, one column per
 * gem needed to win), numeric score labels, a short highlight flash on each score change, a
 * looping pulse on the winning team's row, an end countdown and a warning label. Rows and labels
 * use local-view indices from ConvertTeam, where the local player's team is always 0, while gem
 * counts are read by server team index. OnSpawnStart builds the grid and then syncs it through
 * OnGameModeStateUpdated, which every later state update repeats. OnTick drives the countdown only
 * while a team is winning.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class BlastAndGrabGameModeDisplay : GameModeDisplay<BlastAndGrabModeState>
{
    #region Fields
    // -- constants -- //
    private const float BaseAlpha = 0.7f;
    private const int MaxTeams = 2;

    /// <summary>
    /// Local-view index of the winning team, or -1 when no team leads; it starts at -2, which
    /// ConvertTeam never returns, so the first state update always runs TeamWinningChanged.
    /// </summary>
    private int _lastTeamWinning = -2;
    /// <summary>
    /// One reusable flash sequence per local team, built in SetupFlashHighlight and replayed by
    /// UpdateScore.
    /// </summary>
    private DG.Tweening.Sequence[] _flashHighlightTweeners = new DG.Tweening.Sequence[MaxTeams];

    // -- delegates / events -- //
    [FMODUnity.EventRef]
    public static readonly string orbCollect = "event:/UI_Menu_Collect_Orb_01";
    // -- inspector fields -- //
    #region Serialized Fields
    [SerializeField]
    private Text[] _scoreLabels;
    [SerializeField]
    private Preview[] _scoreBarGrids;
    [SerializeField]
    private Color[] _scoreColors = 
    {
        new Color(8f / 255f, 132f / 255f, 247f / 255f),
        new Color(244f / 255f, 60f / 255f, 88f / 255f),
    };
    [SerializeField]
    private Color _emptyColor;
    [SerializeField]
    private Image[] _scoreUpdateHighlights;
    [SerializeField]
    private Label _warningLabel;
    // -- statics -- // 
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextWinning = new ProtoDataRef("GameMode_BlastAndGrab_winning");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextLosing = new ProtoDataRef("GameMode_BlastAndGrab_losing");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextBigWarn = new ProtoDataRef("GameMode_BlastAndGrab_bigwarn");
    #endregion
    // -- singletons -- //
    // -- private fields --//
    private int[] _lastTeamGems;
    /// <summary>
    /// Bar cells indexed as [local team row, gem column]; the column count equals GemsToWin at
    /// spawn time.
    /// </summary>
    private BlastAndGrabGameModeDisplayScoreBar[,] _scoreBars;
    /// <summary>
    /// Looping pulse on the winning team's row; it is killed and replaced whenever the winner
    /// changes.
    /// </summary>
    private DG.Tweening.Sequence _winTweener;
    #endregion // Fields

    #region Init
    public override void OnCreate()
    {
        base.OnCreate();
        Tick += OnTick;
        // Both highlight sequences must exist before any state update calls Restart on them.
        SetupFlashHighlight(0);
        SetupFlashHighlight(1);
    }

    private void SetupFlashHighlight(int index)
    {
        Image image = _scoreUpdateHighlights[index];
        Sequence seq = DOTween.Sequence();
        // The peak alpha is the image's authored alpha, read here before SetAlpha(0) below, so the
        // flash rises to that value in 0.1s and falls to 0 in another 0.1s.
        seq.Append(image.DOFade(image.color.a, 0.1f));
        seq.Append(image.DOFade(0, 0.1f));
        // With auto-kill off and the sequence paused, it survives completion, and Restart can
        // replay it on every score change.
        seq.SetAutoKill(false);
        seq.Pause();
        _flashHighlightTweeners[index] = seq;
        // The highlight stays active at zero alpha, so only the tween makes it visible.
        _scoreUpdateHighlights[index].SetAlpha(0);
        _scoreUpdateHighlights[index].gameObject.SetActive(true);
    }

    protected override void OnSpawnStart()
    {
        base.OnSpawnStart();
        // Existing children are removed so the grid built below holds only this spawn's bars.
        UnspawnChildren();

        int numScoreBars = GameMode.GemsToWin;
        _scoreBars = new BlastAndGrabGameModeDisplayScoreBar[MaxTeams, numScoreBars];

        for (int teamIndex = 0; teamIndex < MaxTeams; teamIndex++)
        {
            for (int gemIndex = 0; gemIndex < numScoreBars; gemIndex++)
            {
                // Copies of the loop counters: a for-loop variable is shared by every closure, so
                // a callback that ran after the loops advanced would otherwise write to the wrong
                // cell.
                int index1 = teamIndex;
                int index2 = gemIndex;
                this.SpawnChild<BlastAndGrabGameModeDisplayScoreBar>(_scoreBarGrids[index1], display =>
                {
                    // New bars start in the empty colour; UpdateScore fills them.
                    display.Sprite.color = _emptyColor;
                    _scoreBars[index1, index2] = display;
                });
            }
        }

        // Counts and labels start at zero, so the following OnGameModeStateUpdated redraws only
        // teams that already hold gems.
        _lastTeamGems = new int[MaxTeams];
        _scoreLabels[0].text = "0";
        _scoreLabels[1].text = "0";
        OnGameModeStateUpdated();
    }

    private void OnTick(float dtime)
    {
        // The countdown runs only while some team is winning.
        if (_lastTeamWinning >= 0)
        {
            var timeRemaining = GameMode.TimeLeft();
            float lastCountdownTime = GameMode.WinCountdownTime - 1.9000001f;
            // Example: with WinCountdownTime 10 the limit is 8.0999999, floored to 8, so the
            // countdown shows from 8 seconds left down to 0; at 7.3 seconds left it displays 8.
            if ((timeRemaining <= Mathf.FloorToInt(lastCountdownTime)) && timeRemaining >= 0)
            {
                int secondsRemaining = Mathf.CeilToInt(timeRemaining);
                var duration = 0.666f;
                KTSingletonSpawned<MatchProgressOverlay>.inst.SetCountdownText(
                    secondsRemaining, 1f, duration);
            }
        }
    }
    #endregion // Init

    #region Callbacks
    protected override void OnGameModeStateUpdated()
    {
        base.OnGameModeStateUpdated();
        UpdateScore(0);
        UpdateScore(1);
        // ConvertTeam keeps -1 (no team winning) as -1 and otherwise maps to the local view, so 0
        // here means the local team leads.
        int teamWinning = ConvertTeam(GameMode.teamWinning);
        if (teamWinning != _lastTeamWinning)
        {
            TeamWinningChanged(teamWinning);
        }
        // The local player's own gem count, read by match id and used only when neither team is
        // winning.
        int gemCount = GameMode.playerScores[PlayerManager.inst.LocalPlayer.ServerState.matchId];
        if (teamWinning == 0)
        {
            _warningLabel.Set(warningTextWinning);
        }
        else if (teamWinning == 1)
        {
            _warningLabel.Set(warningTextLosing);
        }
        else if (gemCount >= 3)
        {
            // This branch is reached only when teamWinning is -1 and the local player carries at
            // least 3 gems.
            _warningLabel.Set(warningTextBigWarn);
        }
        else
        {
            _warningLabel.Clear();
        }
    }
    #endregion // Callbacks

    #region Interface
    #endregion // Interface

    #region Private Functions
    private void UpdateScore(int localTeam)
    {
        // The method returns early until the mode state has a gem array.
        if (GameMode.teamGems == null)
        {
            return;
        }
        // ConvertTeam swaps 0 and 1 when the local player is on team 1 and is its own inverse, so
        // the same call also turns a local row index into the server team index.
        int team = ConvertTeam(localTeam);
        var score = GameMode.teamGems[team];
        if (score != _lastTeamGems[team])
        {
            if (score > _lastTeamGems[team])
            {
                // The collect sound plays only on an increase; a drop still redraws, without
                // sound.
                KTSingleton<AudioMgr>.inst.Trigger(orbCollect);
            }
            _scoreLabels[localTeam].text = score.ToString();

            // loop through columns
            for (int column = 0, numColumns = _scoreBars.GetLength(1); column < numColumns; ++column)
            {
                BlastAndGrabGameModeDisplayScoreBar scoreBar = _scoreBars[localTeam, column];
                // Example with 5 columns and a score of 3: columns 0 to 2 take the team colour at
                // alpha 0.7, and columns 3 and 4 revert to the empty colour.
                if (column < score)
                {
                    scoreBar.Sprite.color = _scoreColors[localTeam];
                    scoreBar.Sprite.SetAlpha(BaseAlpha);
                }
                else
                {
                    scoreBar.Sprite.color = _emptyColor;
                }
            }
            // Restart(true) replays the flash from its start, including any delay, even while it
            // is still playing.
            _flashHighlightTweeners[localTeam].Restart(true);
            _lastTeamGems[team] = score;
        }
    }

    private void TeamWinningChanged(int teamWinning)
    {
        _lastTeamWinning = teamWinning;
        if (_winTweener != null)
        {
            // Kill(false) stops the old pulse without completing it, leaving those bars at
            // whatever alpha they had reached.
            _winTweener.Kill(false);
            _winTweener = null;
        }
        if (teamWinning >= 0)
        {
            _winTweener = DOTween.Sequence();
            for (int gemIndex = 0; gemIndex < _scoreBars.GetLength(1); ++gemIndex)
            {
                var bar = _scoreBars[teamWinning, gemIndex];
                // Every bar is inserted at the same two times, so the whole row pulses in unison:
                // alpha goes from 0.56 to 1 over 0.6s, then back to 0.56 over the next 0.6s.
                _winTweener.Insert(0, bar.Sprite.DOFade(1, 0.6f).ChangeStartValue(0.56f));
                _winTweener.Insert(0.6f, bar.Sprite.DOFade(0.56f, 0.6f).ChangeStartValue(1));
            }
            // A loop count of -1 repeats the pulse until the next winner change kills it.
            _winTweener.SetLoops(-1);
        }
        else
        {
            // With no team winning, the countdown is cleared and every bar in both rows returns to
            // BaseAlpha.
            KTSingletonSpawned<MatchProgressOverlay>.inst.ClearCountdownText();

            // loop through rows
            for (int row = 0, numRows = _scoreBars.GetLength(0); row < numRows; ++row)
            {
                // loop through columns
                for (int column = 0, numColumns = _scoreBars.GetLength(1); column < numColumns; ++column)
                {
                    BlastAndGrabGameModeDisplayScoreBar scoreBar = _scoreBars[row, column];
                    scoreBar.Sprite.SetAlpha(BaseAlpha);
                }
            }
        }
        // The overlay is told on every change, including -1 when no team leads.
        KTSingletonSpawned<MatchProgressOverlay>.inst.ShowWinningTeam(teamWinning);
    }
        
    protected override void OnConclusionStarted()
    {
        base.OnConclusionStarted();
        // The warning label is hidden once the conclusion phase starts.
        _warningLabel.gameObject.SetActive(false);
    }
    #endregion // Private Functions
}
