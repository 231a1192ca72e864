/*
 * Fills a pooled match-results card with one player's hero portrait, hero name, player name and
 * champion level, all looked up from the ProtoCharacter for the player's hero id.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class ElementMatchResultsHero : PoolObject
{
    [SerializeField]
    private Image imageHero;
    [SerializeField]
    private Label textLevel;
    [SerializeField]
    private Label heroNameLabel;
    [SerializeField]
    private Label playerNameLabel;
    [OptionalObjectField]
    [SerializeField]
    [PrepopulateComponent]
    [HideInInspector]
    private FadeInOut fadeTransitionComp;

    public void Init(MatchPlayer player)
    {
        ProtoCharacter protoCharacter = ProtoDatabase.Get<ProtoCharacter>(player.hero.heroId);

        heroNameLabel.Set(protoCharacter.name);
        playerNameLabel.SetExact(player.playerName);
        imageHero.sprite = AssetManager.Load<Sprite>(protoCharacter.SpriteIcon);

        fadeTransitionComp.transitionEnabled = true;
        
        // Clears child objects and resets the portrait alpha and level container, so a reused
        // instance starts fully visible.
        UnspawnChildren();
        imageHero.SetAlpha(1);
        textLevel.transform.parent.gameObject.SetActive(true);
        textLevel.SetNum(player.hero.GetChampionLevel());
    }
}
