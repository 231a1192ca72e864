/*
 * Shows kill messages as a sliding stack. Each CharacterKill game event whose killer passes the
 * team filter spawns a message through GameModeDisplay.inst, and that message goes to the head of
 * _activeMessages. Every listed message is then tweened to its stacked slot, while the new one
 * slides in horizontally, stays for 2 seconds, fades out and leaves the list. With _localKillFeed
 * set, only kills by the local team appear; otherwise only kills by anyone else. Events are
 * subscribed on spawn, except in Tutorial matches, and unsubscribed on despawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameKillFeed : Spawnable
{

    #region Fields
    // -- constants -- //
    // -- delegates / events -- //
    // -- statics -- //
    // -- singletons -- //
    // -- serialized fields -- //
    [SerializeField]
    private ClientUI _clientUI;
    [SerializeField]
    private Preview _killFeedPreview;
    [SerializeField]
    private Transform _killFeedFirstPosition;
    /// <summary>
    /// Selects which killer team this feed shows and the side that messages slide in from.
    /// </summary>
    [SerializeField]
    private bool _localKillFeed;
    // -- private fields -- //
    private Vector3 _spawnStartPosition;
    private Vector3 _onScreenStartPosition;
    /// <summary>
    /// Messages still on screen, newest first; a message's list index is its stack slot.
    /// </summary>
    private List<GameKillFeedMessage> _activeMessages;
    /// <summary>
    /// Vertical moves started by the latest restack; all of them are killed before the next one.
    /// </summary>
    private List<Tweener> _activeVerticalTweeners;
    #endregion // Fields

    #region Init
    public override void OnCreate()
    {
        base.OnCreate();
        SpawnStart += OnSpawnStart;
        DespawnStart += OnDespawnStart;
    }

    private void OnSpawnStart()
    {
        _activeMessages = new List<GameKillFeedMessage>();
        _activeVerticalTweeners = new List<Tweener>();
        _onScreenStartPosition = _killFeedFirstPosition.transform.localPosition;
        float xDir = _localKillFeed ? -1 : 1;
        _spawnStartPosition = _onScreenStartPosition + new Vector3(500 * xDir, 0, 0);
        // There is no subscription without an active match or in a Tutorial match, so the feed
        // stays empty then.
        if (MetagameNetworkManager.inst.ActiveMatch != null && MetagameNetworkManager.inst.ActiveMatch.mode.modeId != "Tutorial")
        {
            GameStateManager.inst.OnGameEvent += OnGameEvent;
        }
    }

    private void OnDespawnStart()
    {
        // Removing a handler that was never added has no effect, which covers the Tutorial case.
        if (GameStateManager.inst != null)
            GameStateManager.inst.OnGameEvent -= OnGameEvent;
    }
    #endregion // Init

    #region Callbacks
    private void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.type)
        {
            case GameEvent.EType.CharacterKill:
                OnCharacterKill(gameEvent as GameEvent_CharacterKill);
                break;
        }
    }

    private void OnCharacterKill(GameEvent_CharacterKill geck)
    {
        HeroState deadHero = GameStateManager.inst.GetHeroState(geck.killedId);
        if (deadHero == null)
        {
            return;
        }
        // Defaults used when no character state exists for the killer id: team -1 and the fixed
        // name.
        int killerTeam = -1;
        string killerName = "The Arena";
        CharacterState killerCharacter = GameStateManager.inst.GetCharacterState(geck.killerId);
        if (killerCharacter != null)
        {
            killerName = killerCharacter.Hero.playerName;
            killerTeam = killerCharacter.team;
        }
        // The local feed drops kills by other teams, and the other feed drops kills by the local
        // team, so a team -1 kill appears only in the non-local feed.
        if (_localKillFeed && killerTeam != PlayerManager.inst.LocalTeam
            || !_localKillFeed && killerTeam == PlayerManager.inst.LocalTeam)
        {
            return;
        }
        GameModeDisplay.inst.SpawnKillFeedMessage(_clientUI, _killFeedPreview, gkfm =>
            {
                gkfm.Setup(deadHero.playerName, killerName, _localKillFeed, geck.deathInfo);
                // kill all previous tweeners
                for (int i = 0; i < _activeVerticalTweeners.Count; i++)
                {
                    // Kill(false) halts each move in place, so the new targets computed below
                    // start from the current positions.
                    _activeVerticalTweeners[i].Kill(false);
                }
                _activeVerticalTweeners.Clear();
                // move all previous objects
                _activeMessages.Insert(0, gkfm);
                // The new message takes slot 0 and every older one is pushed one slot down.
                for (int i = 0; i < _activeMessages.Count; i++)
                {
                    GameKillFeedMessage msg = _activeMessages[i];
                    AnimateVertical(msg, i);
                }
                // spawn in this object
                AnimateIn(gkfm);
            });
    }
    #endregion // Callbacks

    #region Interface
    #endregion // Interface

    #region Private Functions
    private void AnimateVertical(GameKillFeedMessage gkfm, int height)
    {
        RectTransform rectTransform = gkfm.transform as RectTransform;
        // Example: with 40-unit-tall messages, slot 2 targets 90 units below the spawn y; covering
        // 90 units takes 90/400 = 0.225 seconds, so every move runs at 400 units per second.
        var yTarget = _spawnStartPosition.y - height*(rectTransform.sizeDelta.y + 5f);
        var yDelta = Mathf.Abs(yTarget - rectTransform.localPosition.y);
        var duration = yDelta / 400;

        _activeVerticalTweeners.Add(rectTransform.DOLocalMoveY(yTarget, duration));
    }

    private void AnimateIn(GameKillFeedMessage gkfm)
    {
        Sequence sequence = DOTween.Sequence();

        Graphic[] gkfmGraphics = gkfm.GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in gkfmGraphics)
        {
            // Graphics end each sequence faded to 0, so they are restored to full alpha before the
            // message shows.
            graphic.SetAlpha(1);
        }
        RectTransform rectTransform = gkfm.transform as RectTransform;

        // add initial spawn tweener
        rectTransform.localPosition = _spawnStartPosition;
        sequence.Append(rectTransform.DOLocalMoveX(_onScreenStartPosition.x, 0.3f));

        // Timeline: a 0.3s slide-in, a 2s hold, a 0.3s fade, then removal from the list, 2.6s
        // after spawning.
        sequence.AppendInterval(2f);

        // despawn
        sequence.AppendCallback(() =>
        {
            // Unity's null check also catches destroyed objects, so neither callback touches a
            // destroyed message or feed.
            if (gkfm != null && this != null)
            {
                foreach (Graphic graphic in gkfmGraphics)
                {
                    graphic.DOFade(0, 0.3f);
                }
            }
        });
        sequence.AppendInterval(0.3f);
        sequence.AppendCallback(() =>
        {
            if (gkfm != null && this != null)
            {
                // Once removed, the message is no longer moved by later restacks.
                _activeMessages.Remove(gkfm);
            }
        });
    }
    #endregion // Private Functions
}
