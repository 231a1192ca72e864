/*
 * Pooled portrait showing a hero's icon and a player's name; the static Init forwards to the
 * private InitInternal, which resolves the hero data and loads its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementHeroPortrait : PoolObject
{
    [SerializeField] private Image _imageHero  = null;
    [SerializeField] private Label _namePlayer = null;

    private ProtoCharacter _character;

    public override void OnCreate()
    {
        base.OnCreate();
    }

    private void InitInternal(ProtoDataRef heroId, string playerName)
    {
        _character       = heroId.Data<ProtoCharacter>();
        _imageHero.sprite = AssetManager.Load<Sprite>(_character.SpriteIcon);
            
        _namePlayer.SetExact(playerName);
    }

    public static void Init(ElementHeroPortrait element, ProtoDataRef heroId, string playerName)
    {
        element.InitInternal(heroId, playerName);
    }
}
