/*
 * Registers a game state modifier that, for each resolution it receives, finds the first hero
 * whose match id equals _playerId, overwrites the selected fields and flags the hero as modified
 * by the tutorial. The step finishes as soon as the modifier is registered, so the overrides are
 * applied by later resolutions rather than inside this step.
 */
using UnityEngine;

public class TSUpdatePlayerGameState : TutorialStep {
    [System.Serializable]
    public struct GameStateField
    {
        public bool modify;
        public int fieldValue;
    }

    [SerializeField]
    private int _playerId;
    [SerializeField]
    private GameStateField _xCoord;
    [SerializeField]
    private GameStateField _yCoord;
    [SerializeField]
    private GameStateField _hp;
    [SerializeField]
    private GameStateField _energy;
    [SerializeField]
    private GameStateField _maxHp;
    [SerializeField]
    private GameStateField _maxAmmo;
    protected override void OnStarted() {
        GameStateManager.GameStateModifier += ModifyResolution;
        MarkFinished();
    }

    private void ModifyResolution(GameState resolution) {
        foreach(var hs in resolution.heroStates) {
            if(hs.matchId == _playerId) {
                UpdateHeroState(hs);
                hs.modifiedByTutorial = true;
                break;
            }
        }
    }

    private void UpdateHeroState(HeroState hs)
    {
        // The position is rebuilt from the current coord with x and/or y replaced, then converted
        // to game space; pos is reassigned even when neither axis is modified.
        Coord2 pos = hs.coord;
        if (_xCoord.modify) pos.x = _xCoord.fieldValue;
        if (_yCoord.modify) pos.y = _yCoord.fieldValue;
        hs.pos = KTTransform.CoordToGame(pos);
        if (_hp.modify) hs.hp.Set(_hp.fieldValue);
        if (_energy.modify) hs.ammo = _energy.fieldValue;
        if (_maxHp.modify) hs.characterData.maxHP.Set(_maxHp.fieldValue);
        if (_maxAmmo.modify) hs.characterData.maxAmmo = _maxAmmo.fieldValue;
    }
}
