/*
 * Drives the Deathmatch HUD. Each state update refreshes the team score labels and a kill-count
 * warning. While the game is in the Active phase, each tick also updates a time-left label and the
 * music countdown, and shows an on-screen countdown for the final 20 seconds. Init, reached
 * through the base class, and TutorialInit both sync the labels once on entry.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class DeathmatchGameModeDisplay : GameModeDisplay<DeathmatchModeState>
{
    #region Fields
    // -- constants -- //
    // -- delegates / events -- //
    // -- statics -- //

    // -- singletons -- //
    // -- inspector fields -- //
    #region Serialized Fields
    [SerializeField]
    private Label _timeLeftLabel;
    [SerializeField]
    private Image _timeLeftBackground;
    [SerializeField]
    private Image _timeLeftBackgroundOutline;
    [SerializeField]
    private Text[] _scoreLabels;
    [SerializeField]
    private Image[] _scoreBackgrounds;
    [SerializeField]
    private Label _warningLabel;
    /// <summary>
    /// Seconds left below which the overlay countdown starts.
    /// </summary>
    private const float CountdownTimeLeft = 20f;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextSmallWarn = new ProtoDataRef("GameMode_Deathmatch_smallwarn");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextBigWarn = new ProtoDataRef("GameMode_Deathmatch_bigwarn");
    #endregion
    // -- private fields --//
    #endregion // Fields

    #region Init
    public override void OnCreate()
    {
        base.OnCreate();
        Tick += OnTick;
    }

    protected override void Init()
    {
        base.Init();
        OnGameModeStateUpdated();
    }

    private void OnTick(float dtime)
    {
        // Nothing updates outside the Active phase, so the time label and music countdown hold
        // their last values during other phases.
        if (GameStateManager.inst.CurrentGamePhase != GameStateManager.GamePhase.Active)
        {
            return;
        }
        var timeRemaining = GameMode.TimeLeft();
        _timeLeftLabel.SetTime2(new System.TimeSpan(0, 0, Mathf.CeilToInt(timeRemaining)));
        int secondsRemaining = Mathf.CeilToInt(timeRemaining);

        KTSingleton<AudioMgr>.inst.SetMusicCountdown(secondsRemaining);

        // Example: at 19.4 seconds left the condition holds and the overlay shows 20, the
        // rounded-up value; at exactly 20.0 it does not.
        if (timeRemaining < CountdownTimeLeft && timeRemaining >= 0)
        {
            var durationSecs = 0.666f;
            KTSingletonSpawned<MatchProgressOverlay>.inst.SetCountdownText(secondsRemaining, 1f, durationSecs);
        }
    }
    #endregion // Init

    #region Callbacks
    protected override void OnGameModeStateUpdated()
    {
        base.OnGameModeStateUpdated();

        // Label 0 always shows the local team and label 1 the other team.
        var leftTeam = ConvertTeam(0);
        var rightTeam = ConvertTeam(1);
        _scoreLabels[0].text = GameMode.teamScores[leftTeam].ToString();
        _scoreLabels[1].text = GameMode.teamScores[rightTeam].ToString();

        // The local player's own kill count: above 7 shows the big warning, 5 to 7 the small one,
        // and 4 or fewer clears the label.
        int killCount = GameMode.playerScores[PlayerManager.inst.LocalPlayer.ServerState.matchId];
        if (killCount > 7)
        {
            _warningLabel.Set(warningTextBigWarn);
        }
        else if (killCount > 4)
        {
            _warningLabel.Set(warningTextSmallWarn);
        }
        else
        {
            _warningLabel.Clear();
        }
    }

    protected override void OnConclusionStarted()
    {
        base.OnConclusionStarted();
        _warningLabel.gameObject.SetActive(false);
    }
    #endregion // Callbacks

    #region Interface
    /// <summary>
    /// Runs Init directly and sets the time label once, because OnTick writes it only in the Active
    /// phase.
    /// </summary>
    public void TutorialInit()
    {
        Init();
        var timeRemaining = GameMode.TimeLeft();
        _timeLeftLabel.SetTime2(new System.TimeSpan(0, 0, Mathf.CeilToInt(timeRemaining)));
    }
    #endregion // Interface
}
