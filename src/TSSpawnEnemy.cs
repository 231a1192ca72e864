/*
 * Spawns a scripted enemy hero during the tutorial. It first loads the asset manager for the
 * configured hero asynchronously, then adds the hero through the resolver with very easy AI and
 * overrides its hp, max hp, AI data and position in the game state. Finally it instantiates a
 * player object on team 1 for that match id and creates its view. The step finishes only after the
 * spawn, not when OnStarted returns.
 */
using System.Collections;
using UnityEngine;

public class TSSpawnEnemy : TutorialStep
{
    [SerializeField]
    private int _matchId;
    [SerializeField]
    private GameVec _position;
    [SerializeField]
    private PlayerAccountMatchHero _heroData;
    /// <summary>
    /// Used for both the current and the maximum hp of the spawned hero.
    /// </summary>
    [SerializeField]
    private int hp;
    [RequiredProtoDataType(typeof(ProtoCharacterAI))]
    [SerializeField]
    private ProtoDataRef _aiData;
    protected override void OnStarted()
    {
        StartCoroutine(EnsureAssetManager());
    }

    private IEnumerator EnsureAssetManager()
    {
        // Load the Asset manager for the player
        yield return StartCoroutine(AssetManager.LoadAsyncSpecificAssetManager(_heroData.heroId));

        // Runs only after the yielded load coroutine has completed.
        SpawnEnemy();
    }

    private void SpawnEnemy()
    {
        // The hero is added at Coord2.zero and then moved to _position by the state override
        // below.
        KTSingleton<Resolver>.inst.AddHero(_matchId, "", 1, Coord2.zero, _heroData, true, AIManager.EDifficultyLevel.VeryEasy);
        HeroState gameHero = GameStateManager.inst.GetHeroState(_matchId);
        gameHero.hp = new StatScalar(hp);
        gameHero.characterData.maxHP = new StatScalar(hp);
        gameHero.characterData.aiData = _aiData;
        gameHero.pos = _position;

        GameObject playerGO = Instantiate(KTNetworkManager.inst.playerPrefab);
        Player playerComponent = playerGO.GetComponent<Player>();
        playerComponent.Networkteam = 1;
        playerComponent.NetworkheroId = _heroData.heroId;
        playerComponent.Networkid = _matchId;
        playerComponent.playerId = "";
        playerComponent.SetName("");
        playerComponent.IsStandalonePlayer = false;

        KTSingleton<PlayerViewManager>.inst.CreateView(playerComponent);
        MarkFinished();
    }
}
