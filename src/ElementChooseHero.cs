/*
 * Pooled hero button that shows a hero's icon and, when clicked, reports that hero through the
 * callback given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[HardcodedScriptIsPrefabName]
public class ElementChooseHero : PoolObject
{
    [SerializeField] private Image imageHero = null;
    [SerializeField] private ButtonKillteam buttonHero = null;

    ProtoCharacter character;

    Action<ProtoCharacter> callbackChooseHero = null;

    public override void OnCreate()
    {
        base.OnCreate();

        buttonHero.onClick.AddListener(OnClickHero);
    }

    private void OnClickHero()
    {
        // A disabled button swallows the click without calling back.
        if (buttonHero.disabled)
            return;

        callbackChooseHero(character);
    }

    public void Init(ProtoDataRef heroId, Action<ProtoCharacter> callbackChooseHero, bool interactable)
    {
        // Resolves the hero data once so each click hands back the same ProtoCharacter.
        character = heroId.Data<ProtoCharacter>();
        imageHero.sprite = AssetManager.Load<Sprite>(character.SpriteIcon);
        this.callbackChooseHero = callbackChooseHero;
        buttonHero.interactable = interactable;
    }
}
