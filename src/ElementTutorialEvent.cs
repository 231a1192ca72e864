/*
 * Shows a fixed practice event card and starts it as a local match. On spawn, the card reads the
 * mode name, description and icon, and the image and optional particle overlay of the first map.
 * Play opens hero selection for the practice event. The chosen hero goes into the loadout, a
 * matchmaking dialog appears, and after a fixed delay a standalone match starts and the dialog
 * closes. Overlay particles are rebuilt on each spawn and destroyed when despawning starts.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

// This class just handles the UI setup and link to start matches.
// It isn't a source of truth for data, nor should it save/load from anywhere.
// grep TutorialEvent for all tutorial related code 
[HardcodedScriptIsPrefabName]
public class ElementTutorialEvent : UIPoolObject
{
    /// <summary>
    /// Built once when the type is first used; start and end come from UtcNow at that moment,
    /// giving a 100-day window. Only the first map id is read when setting up visuals.
    /// </summary>
    public static readonly MetaEvent TutorialEvent = new MetaEvent
    {
        eventId = "TutorialEvent", 
        mapIds = new [] { "TDMOLD_M1" }, 
        mode = new GameModeWithOptions("Deathmatch", new float [] { 90.0f, 30.0f, 2.0f }), 
        modifiers = new GameModifier[0],
        order = 0, 
        maxCoins = 16,
        startTime = ClientMetagameNetworkManager.UtcNow.ToString(),
        endTime = (ClientMetagameNetworkManager.UtcNow+TimeSpan.FromDays(100.0)).ToString()
    };
    
    [SerializeField]    public ButtonKillteam buttonPlay;

    [SerializeField]    private Label modeNameLabel;  
    [SerializeField]    private Image eventImage;
    [SerializeField]    private Image modeIconImage;
    [SerializeField]    private Label modeDescriptionLabel;
    [SerializeField]    private Transform overlayEffectRoot;
    
    // Events should be fetched like this instead, so we can hook it up to other UI objects
    [SerializeField]    private UIGameElement gameElement;
    private DialogMatchmaking matchmakingDialog;

    /// <summary>
    /// Seconds the matchmaking dialog stays up before the match starts.
    /// </summary>
    private const float MatchmakingTime = 5f;
    
    public UIGameElement GameElement
    {
        get { return gameElement; }
    }
    
    public override void OnCreate()
    {
        base.OnCreate();
        buttonPlay.onClick.AddListener(OnClickPlay);
        SpawnStart += SetupEventVisuals;
        DespawnStart += OnDespawnStart;
    }
    
    private void OnClickPlay() 
    {
        // The chosen character is passed to StartPractice.
        DialogChooseHero.Spawn(StartPractice, TutorialEvent);
        
        // one button triggers both button sounds. Event shouldn't contain any sound effect, since may practise in many places
        KTSingleton<AudioMgr>.inst.Trigger(TabMain.startBattleSfx);
    }
    
    private void StartPractice(ProtoCharacter protoCharacter)
    {
        // The loadout is set for the practice event before the match so the chosen hero is used in
        // it.
        ClientMetagameNetworkManager.SubManager<LoadoutManager>.inst.UpdateSelectedHeroId(protoCharacter.id, TutorialEvent);
        ProtoGameMode gameMode = ProtoGameMode.GetDataForMode(TutorialEvent.mode);
        
        DialogManager.SpawnDialog<DialogMatchmaking>(
            dialog =>
            {
                // Kept so DelayedStartMatch can close the dialog later.
                matchmakingDialog = dialog;
                matchmakingDialog.InitTutorialCards(gameMode);
            });
        // add extra time for the element to 'animate' 
        StartCoroutine(DelayedStartMatch());
    }
        
    /// <summary>
    /// Timeline: 5 seconds of matchmaking, then the match starts, then the dialog closes 1 second
    /// later, 6 seconds after the hero was chosen.
    /// </summary>
    private IEnumerator DelayedStartMatch()
    {
        yield return new WaitForSeconds(MatchmakingTime);
        ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.StartStandaloneMatch(TutorialEvent);
        yield return new WaitForSeconds(1f);
        matchmakingDialog.Close();
    }
    
    private void SetupEventVisuals()
    {
        ProtoGameMode mode = ProtoDatabase.Get<ProtoGameMode>(TutorialEvent.mode.modeId);
        modeNameLabel.Set(mode.name);

        ProtoMapData mapData = ProtoDatabase.Get<ProtoMapData>(TutorialEvent.mapIds[0]);
        eventImage.sprite = AssetManager.Load<Sprite>(mapData.eventImage);
            
        modeIconImage.sprite = AssetManager.Load<Sprite>(mode.descriptionIcon);
        modeDescriptionLabel.Set(mode.description);
        
        // Visual FX
        KTUtils.DestroyAllChildren(overlayEffectRoot);
        // The overlay is optional per map.
        if (mapData.eventOverlay != null)
        {
            var particleSystemGO = AssetManager.Load<ParticleSystem>(mapData.eventOverlay).gameObject;
            var particleEffect = UnityEngine.Object.Instantiate(particleSystemGO);
            // Setting transform.parent keeps the world position, so the local position, rotation
            // and scale are reset afterwards to place the effect at the root's origin.
            particleEffect.transform.parent = overlayEffectRoot;
            particleEffect.transform.localPosition = Vector3.zero;
            particleEffect.transform.localRotation = Quaternion.identity;
            particleEffect.transform.localScale = Vector3.one;
        }
    }
    
    public void SetOverlayShown(bool shown)
    {
        // Only hides or shows the root; the spawned effect stays in place.
        overlayEffectRoot.gameObject.SetActive(shown);
    }
    
    private void OnDespawnStart()
    {
        KTUtils.DestroyAllChildren(overlayEffectRoot);
    }
}
