/*
 * Drives the Sole Survivor HUD: a players-left label counting alive heroes, the match-over text
 * whenever the local hero is dead, and a laser fence manager that Init creates and every state
 * update then feeds with fence positions and velocities.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class SoleSurvivorGameModeDisplay : GameModeDisplay<SoleSurvivorModeState>
{
    #region Fields 
    [SerializeField]
    private Label _playersLeftLabel;

    /// <summary>
    /// Null until Init creates it, so earlier state updates skip the fence.
    /// </summary>
    private LazerFenceMgr lazerFenceMgr;
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef playersLeftFormat = new ProtoDataRef("GameMode_SoleSurvivor_playersLeft");
    /// <summary>
    /// Recounted on every access by scanning all hero states.
    /// </summary>
    private int playersAlive
    {
        get
        {
            int count = 0;
            for (int i = 0; i < this.GameState.heroStates.Count; i++)
            {
                count += this.GameState.heroStates[i].Alive ? 1 : 0;
            }
            return count;
        }
    }

    [HardcodedAssetReference(typeof(GameObject))]
    private static readonly AssetManagerRef lazerFenceMgrPrefabRef = new AssetManagerRef("LazerFenceMgr");

    #endregion // Fields

    #region Init

    protected override void Init()
    {
        base.Init();
        UnityEngine.GameObject lazerFenceMgrPrefab = AssetManager.Load<UnityEngine.GameObject>(lazerFenceMgrPrefabRef);
        GameObject lazerFenceMgrInstance = GameObject.Instantiate(lazerFenceMgrPrefab);

        lazerFenceMgrInstance.transform.position = Vector3.zero;
        lazerFenceMgr = lazerFenceMgrInstance.GetComponent<LazerFenceMgr>();
        // The manager is set up before the sync below, so it can take fence positions immediately.
        lazerFenceMgr.InitFourProbes();
        OnGameModeStateUpdated();
    }
    #endregion // Init

    #region Callbacks

    protected override void OnGameModeStateUpdated()
    {
        base.OnGameModeStateUpdated();
        _playersLeftLabel.Set(playersLeftFormat, "playersLeft", playersAlive.ToString());
        HeroState localPlayerHeroState = PlayerManager.inst.LocalPlayer.ServerState;
        // The match-over text is set again on every update while the local hero is dead.
        if (localPlayerHeroState.Dead)
        {
            KTSingletonSpawned<MatchProgressOverlay>.inst.SetCountdownText(
                LabelHelper.MatchOverRef, 0.5f, 0.333f);
        }

        SoleSurvivorModeState soleSurvivorModeState = GameStateManager.inst.GameState.gameModeState as SoleSurvivorModeState;
        // The fence updates only when the mode state has this type and the manager exists.
        if (soleSurvivorModeState != null && lazerFenceMgr != null)
        {
            lazerFenceMgr.Set(true, soleSurvivorModeState.GetLaserFencePositions(), soleSurvivorModeState.GetLaserFenceVelocities());
        }
    }        
    #endregion // Callbacks
}
