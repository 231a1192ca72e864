/*
 * Drives the Capture the Flag HUD: two numeric team scores with a short highlight flash on change,
 * a time-left label refreshed every tick, and a warning label shown while the local team's flag
 * slot names a holder. Scores are read by server team index but shown at local-view indices from
 * ConvertTeam, with the local team at 0. OnSpawnStart zeroes the stored scores and syncs once;
 * later changes arrive through OnGameModeStateUpdated.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class CaptureTheFlagGameModeDisplay : GameModeDisplay<CaptureTheFlagModeState>
{
    #region Fields
    // -- constants -- //
    private const float BaseAlpha = 0.7f;
    private const int MaxTeams = 2;

    // -- delegates / events -- //
    [FMODUnity.EventRef]
    public static readonly string orbCollect = "event:/UI_Menu_Collect_Orb_01";
    // -- inspector fields -- //
    #region Serialized Fields
    [SerializeField]
    private Text[] _scoreLabels;
    [SerializeField]
    private Label _timeLeftLabel;
    [SerializeField]
    private Image[] _scoreUpdateHighlights;
    [SerializeField]
    private Label _warningLabel;
    // -- statics -- // 
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef warningTextFlagCaptured = new ProtoDataRef("GameMode_CaptureTheFlag_captured");
    #endregion
    // -- singletons -- //
    // -- private fields --//
    private int _lastTeamWinning = -2;
    private DG.Tweening.Sequence[] _flashHighlightTweeners = new DG.Tweening.Sequence[MaxTeams];
    /// <summary>
    /// Last score per server team index, zeroed on each spawn.
    /// </summary>
    private int[] _lastTeamScore;

    #endregion // Fields

    #region Init
    public override void OnCreate()
    {
        base.OnCreate();
        Tick += OnTick;
        SetupFlashHighlight(0);
        SetupFlashHighlight(1);
    }

    private void SetupFlashHighlight(int index)
    {
        Image image = _scoreUpdateHighlights[index];
        Sequence seq = DOTween.Sequence();
        // The flash rises to the image's authored alpha, captured before the alpha is zeroed, then
        // drops to 0; the sequence stays paused and alive so UpdateScore can reuse it.
        seq.Append(image.DOFade(image.color.a, 0.1f));
        seq.Append(image.DOFade(0, 0.1f));
        seq.SetAutoKill(false);
        seq.Pause();
        _flashHighlightTweeners[index] = seq;
        _scoreUpdateHighlights[index].SetAlpha(0);
        _scoreUpdateHighlights[index].gameObject.SetActive(true);
    }

    protected override void OnSpawnStart()
    {
        base.OnSpawnStart();
        UnspawnChildren();
        _lastTeamScore = new int[MaxTeams];
        _scoreLabels[0].text = "0";
        _scoreLabels[1].text = "0";
        OnGameModeStateUpdated();
    }

    private void OnTick(float dtime)
    {
        var timeRemaining = GameMode.TimeLeft();
        // Time left is rounded up to whole seconds, so 59.2 seconds shows as one minute.
        _timeLeftLabel.SetTime2(new System.TimeSpan(0, 0, Mathf.CeilToInt(timeRemaining)));
    }
    #endregion // Init

    #region Callbacks
    protected override void OnGameModeStateUpdated()
    {
        base.OnGameModeStateUpdated();
        UpdateScore(0);
        UpdateScore(1);
        int teamWinning = ConvertTeam(GameMode.teamWinning);
        if (teamWinning != _lastTeamWinning)
        {
            TeamWinningChanged(teamWinning);
        }

        // ConvertTeam(0) gives the server index of the local player's team.
        var myTeam = ConvertTeam(0);

        // -1 marks an empty slot; any other match id turns the warning on.
        if (GameMode.flagHolderMatchIds[myTeam] != -1)
        {
            _warningLabel.gameObject.SetActive(true);
            _warningLabel.Set(warningTextFlagCaptured);
        }
        else
        {
            _warningLabel.gameObject.SetActive(false);
        }
    }
    #endregion // Callbacks

    #region Interface
    #endregion // Interface

    #region Private Functions
    private void UpdateScore(int localTeam)
    {
        int team = ConvertTeam(localTeam);
        var score = GameMode.teamScore[team];
        if (score != _lastTeamScore[team])
        {
            if (score > _lastTeamScore[team])
            {
                // The sound plays only on an increase; a decrease still updates the label.
                KTSingleton<AudioMgr>.inst.Trigger(orbCollect);
            }
            _scoreLabels[localTeam].text = score.ToString();
            // Replays the reusable flash from its start.
            _flashHighlightTweeners[localTeam].Restart(true);
            _lastTeamScore[team] = score;
        }
    }

    private void TeamWinningChanged(int teamWinning)
    {
        _lastTeamWinning = teamWinning;
    }
        
    protected override void OnConclusionStarted()
    {
        base.OnConclusionStarted();
    }
    #endregion // Private Functions
}
