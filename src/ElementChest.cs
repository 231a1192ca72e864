/*
 * Drives one pooled chest slot that mirrors the account's chest at chestIndex. On every Tick,
 * OnTick reads that slot, derives a SlotState with GetState, and calls StateChanged only when the
 * state differs from currentState. StateChanged swaps the visible root, fills in chest art and
 * texts, and rebuilds the looping DOTween sequences through UpdateAnimationSequence. Animate plays
 * a fly-in for a newly granted chest and then clears its newCrate flag so normal ticking takes
 * over. The slot owns three sequences (unlockSeq, workingSeq, animateSeq), and OnDespawnDone kills
 * them.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FMODUnity;

[HardcodedScriptIsPrefabName]
public class ElementChest : PoolObject
{
  enum SlotState
  {
    NoCrate,
    LockedCrate,
    WorkingCrate,
    ReadyCrate
  }

  [SerializeField] ButtonKillteam buttonChest;
  [SerializeField] Image[] imageChest;
  [SerializeField] Image[] glowRaysImage;

  [SerializeField] GameObject openRoot;
  [SerializeField] RectTransform openBackgroundContainer;

  [SerializeField] GameObject unlockingRoot;
  [SerializeField] Label textUnlockingTime;
  [SerializeField] Label textGemsToUnlock;

  [SerializeField] GameObject lockedRoot;
  [SerializeField] Label crateNameLabel;
  [SerializeField] Label textLockTime;

  [SerializeField] Transform infoLockedRoot;
  [SerializeField] Transform infoUnlockRoot;
  [SerializeField] Image glowImage;

  Sequence unlockSeq;
  Sequence workingSeq;

  [SerializeField] GameObject idleRoot;

  [SerializeField] Image animateChestImage;
  [SerializeField] Transform animateChestRoot;
  Vector3 origAnimatePosition;
  Sequence animateSeq;

  /// <summary>
  /// Set by Init and used as the slot index by ChestSource, OnTick and OnClick.
  /// </summary>
  int chestIndex;
  [FMODUnity.EventRef]
  private static readonly string newCrateAudioTrigger = "event:/UI_Menu_Collect_Crate_01";
  [SerializeField] UIGameElement gameElement;
  public UIGameElement GameElement { get { return gameElement; } }

  /// <summary>
  /// Compared on every tick so StateChanged runs only on transitions; its default, NoCrate, is the
  /// first enum member.
  /// </summary>
  SlotState currentState;

  public PlayerAccountChest ChestSource
  {
    get
    {
      return ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.chestSlots[chestIndex];
    }
  }


  /// <summary>
  /// A chest still flagged newCrate counts as NoCrate, so the slot stays empty until Animate's
  /// fly-in clears the flag. Precedence is newCrate, then readyToOpen, then unlocking, then locked.
  /// An empty or null chestId is always NoCrate.
  /// </summary>
  SlotState GetState(PlayerAccountChest chest)
  {
    if (!string.IsNullOrEmpty(chest.chestId))
    {
      if (chest.newCrate)
        return SlotState.NoCrate;
      else if (chest.readyToOpen)
        return SlotState.ReadyCrate;
      else if (chest.unlocking)
        return SlotState.WorkingCrate;
      else
        return SlotState.LockedCrate;
    }
    else
      return SlotState.NoCrate;
  }


  void StateChanged(SlotState newState, PlayerAccountChest chest)
  {
    idleRoot.SetActive(false);
    lockedRoot.SetActive(false);
    unlockingRoot.SetActive(false);
    openRoot.SetActive(false);

    currentState = newState;
    // Empty slots get a non-interactable button, and OnClick also ignores slots with no chestId.
    buttonChest.interactable = currentState != SlotState.NoCrate;

    switch (currentState)
    {
      case SlotState.NoCrate:
        idleRoot.SetActive(true);
        break;

      case SlotState.LockedCrate:
        lockedRoot.SetActive(true);
        break;

      case SlotState.WorkingCrate:
        unlockingRoot.SetActive(true);
        break;

      case SlotState.ReadyCrate:
        openRoot.SetActive(true);
        break;

      default:
        Debug.LogError("Unknown crate slot state : " + currentState.ToString());
        break;
    }

    // workingSeq is dropped on every transition so UpdateAnimationSequence rebuilds it with the
    // loop time of the new state; unlockSeq is left to UpdateAnimationSequence.
    if (workingSeq != null)
    {
      workingSeq.Kill();
      workingSeq = null;
    }

    // Chest data is looked up only when a crate is shown, since a NoCrate slot may have no
    // chestId.
    if (currentState != SlotState.NoCrate)
    {
      int index;
      ProtoChestSharedData chestShared = PlayerAccount.GetChestShared(new ProtoDataRef(chest.chestId), out index);

      for (int i = 0; i < imageChest.Length; i++)
      {
        var img = imageChest[i];
        img.sprite = AssetManager.Load<Sprite>(chestShared.iconRef);
      }

      if (currentState == SlotState.LockedCrate)
      {
        glowImage.color = chestShared.glowColor;
      }

      crateNameLabel.Set(chestShared.name);

      // Calculate the locked time until the crate can be unlocked.
      if (chestShared.minutesToUnlock == 0)
      {
        textLockTime.SetTime(PlayerAccountChest.MinUnlockTime);
      }
      else
      {
        // Integer division drops leftover minutes: 180 gives 3 hours and 90 gives 1 hour.
        textLockTime.SetTime(new System.TimeSpan(chestShared.minutesToUnlock / 60, 0, 0));	// In hours
      }
    }

    UpdateAnimationSequence();
  }

  public override void OnCreate()
  {
    base.OnCreate();

    Tick += OnTick;
    DespawnDone += OnDespawnDone;

    buttonChest.onClick.AddListener(OnClick);

    // Records the prefab's resting spot, which Animate uses as the landing point of the fly-in.
    origAnimatePosition = animateChestRoot.localPosition;
  }

  public void Init(int chestIndex)
  {
    this.chestIndex = chestIndex;

    PlayerAccountChest chest = ChestSource;

    // Forcing NoCrate first makes the next OnTick call StateChanged for any occupied slot, so a
    // reused pooled slot cannot keep texts from its previous index when the state happens to
    // match.
    StateChanged(SlotState.NoCrate, chest);
    animateChestRoot.gameObject.SetActive(false);
    OnTick(Time.deltaTime);
  }

  void OnTick(float deltaTime)
  {
    if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst == null)
    {
      Debug.LogError("null PlayerAccountManager.inst");
      return;
    }
    // A missing Account returns quietly; every other missing link logs an error.
    if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account == null)
      return;
    if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests == null)
    {
      Debug.LogError("null PlayerAccountManager.inst.Account.chests");
      return;
    }
    if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.chestSlots == null)
    {
      Debug.LogError("null PlayerAccountManager.inst.Account.chests.chestSlots");
      return;
    }

    PlayerAccountChest chest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.chestSlots[chestIndex];

    SlotState state = GetState(chest);

    if (currentState != state)
    {
      StateChanged(state, chest);
    }

    // Locked crates show the locked-info root while any chest is unlocking, and the unlock prompt
    // otherwise.
    var anyUnlockingChest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.UnlockingChest() != null;

    if (currentState == SlotState.LockedCrate)
    {
      infoLockedRoot.gameObject.SetActive(anyUnlockingChest);
      infoUnlockRoot.gameObject.SetActive(!anyUnlockingChest);
    }
    else if (currentState == SlotState.WorkingCrate)
    {
      // Remaining time is the chest's timestamp minus the server-synced now; the gem cost is
      // refreshed on the same tick.
      var unlockRemain = chest.timestamp - ClientMetagameNetworkManager.UtcNow;
      textUnlockingTime.SetTime(unlockRemain);

      textGemsToUnlock.SetNum(PlayerAccount.GetUnlockGems(chest));
    }
  }

  void OnClick()
  {
    // Clicks are ignored while the party manager asks to block actions. Ready chests open the
    // rewards flow; unready chests open the info dialog for this index.
    if (ClientMetagameNetworkManager.SubManager<PartyManager>.inst.ShouldBlockActionWhenReady())
    {
      return;
    }

    if (ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account != null)
    {
      PlayerAccountChest chest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.chestSlots[chestIndex];

      if (!string.IsNullOrEmpty(chest.chestId))
      {
        if (chest.readyToOpen)
        {
          DialogChestRewards.OpenChestInSlot(chestIndex, null);
        }
        else
        {
          DialogManager.SpawnDialog<DialogChestInfo>(dialog =>
          {
            dialog.Init(chestIndex);
          });
        }
      }
    }
  }


  /// <summary>
  /// Only StateChanged calls this, so the unlocking-chest check is read at transition time. Empty
  /// slots, and locked slots while another chest unlocks, stop all loops and hide the rays. Other
  /// locked slots pulse the unlock prompt. Working and ready slots spin the glow rays.
  /// </summary>
  void UpdateAnimationSequence()
  {
    bool anyUnlockingChest = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account.chests.UnlockingChest() != null;

    if (currentState == SlotState.NoCrate || (currentState == SlotState.LockedCrate && anyUnlockingChest))
    {
      if (unlockSeq != null)
      {
        unlockSeq.Kill();
        unlockSeq = null;
      }

      if (workingSeq != null)
      {
        workingSeq.Kill();
        workingSeq = null;
      }

      for (int i = 0; i < glowRaysImage.Length; i++)
      {
        var glowRay = glowRaysImage[i];
        glowRay.gameObject.SetActive(false);
      }
    }
    else if (currentState == SlotState.LockedCrate)
    {
      if (workingSeq != null)
      {
        workingSeq.Kill();
        workingSeq = null;
      }

      // An already-running pulse is kept; it scales 1 → 1.04 → 1 over 1.6 seconds and loops
      // forever.
      if (unlockSeq == null)
      {
        for (int i = 0; i < glowRaysImage.Length; i++)
        {
          var glowRay = glowRaysImage[i];
          glowRay.gameObject.SetActive(false);
        }

        unlockSeq = DOTween.Sequence();
        unlockSeq.Append(infoUnlockRoot.transform.DOScale(1.04f, 0.8f));
        unlockSeq.Append(infoUnlockRoot.transform.DOScale(1.0f, 0.8f));
        unlockSeq.SetLoops(-1);
      }
    }
    else
    {
      if (unlockSeq != null)
      {
        unlockSeq.Kill();
        unlockSeq = null;
      }

      if (workingSeq == null)
      {
        // A working crate's rays make one turn in 12 seconds; a ready crate's rays turn faster, in
        // 7.5 seconds.
        float oneLoopTime = currentState == SlotState.WorkingCrate ? 12.0f : 7.5f;
        workingSeq = DOTween.Sequence();
        for (int i = 0; i < glowRaysImage.Length; i++)
        {
          var glowRay = glowRaysImage[i];
          glowRay.gameObject.SetActive(true);
          glowRay.transform.localRotation = Quaternion.identity;

          workingSeq.Insert(0.0f, glowRay.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, 360.0f), oneLoopTime, RotateMode.FastBeyond360).SetEase(Ease.Linear));
          // At the end of each loop every ray snaps back to identity, so the next loop starts
          // again from zero rotation.
          workingSeq.InsertCallback(oneLoopTime, () =>
          {
            glowRay.transform.localRotation = Quaternion.identity;
          });
        }

        if (currentState == SlotState.ReadyCrate)
        {
          // small scale up/down effect when idle
          Vector3 maxScale = new Vector3(1.05f, 1.03f, 1.0f);
          openBackgroundContainer.localScale = Vector3.one;

          Sequence squashIdleSeq = DOTween.Sequence();
          squashIdleSeq.Append(openBackgroundContainer.DOScale(maxScale, 0.6f).SetEase(Ease.Linear));
          squashIdleSeq.Append(openBackgroundContainer.DOScale(1.0f, 0.6f).SetEase(Ease.OutBounce));
          squashIdleSeq.AppendInterval(2.55f);
          // One squash cycle is 0.6 + 0.6 + 2.55 = 3.75 seconds, and two loops make 7.5 seconds,
          // matching the ready-crate ray loop so both restart together.
          squashIdleSeq.SetLoops(2);

          workingSeq.Insert(0.0f, squashIdleSeq);
        }

        workingSeq.SetLoops(-1);
      }
    }
  }

  public void Animate(Vector3 spawnPosition, float delay)
  {
    PlayerAccountChest chest = ChestSource;

    // The slot shows as empty while the chest image flies in.
    StateChanged(SlotState.NoCrate, chest);

    int index;
    ProtoChestSharedData chestShared = PlayerAccount.GetChestShared(new ProtoDataRef(chest.chestId), out index);

    animateChestImage.sprite = AssetManager.Load<Sprite>(chestShared.iconRef);
    animateChestImage.SetAlpha(0.0f);
    animateChestRoot.position = spawnPosition;
    animateChestRoot.localScale = Vector3.one;

    // The target is taken after moving to the spawn point, so the chest rises 50 local units above
    // where it spawned.
    Vector3 targetPosition = animateChestRoot.localPosition;
    targetPosition.y += 50.0f;

    animateSeq = DOTween.Sequence();
    animateSeq.InsertCallback(delay, () =>
    {
      animateChestRoot.gameObject.SetActive(true);
    });
    animateSeq.Insert(delay, animateChestImage.DOFade(1.0f, 0.2f));
    animateSeq.Insert(delay, animateChestRoot.DOLocalMove(targetPosition, 0.8f).SetEase(Ease.OutBack));
    animateSeq.Insert(delay, animateChestRoot.DOScale(1.4f, 0.8f));
    animateSeq.AppendInterval(0.4f);

    // Duration here is delay + 0.8 + 0.4. For example, with a delay of 0.5 it is 1.7: the return
    // move runs 1.7–2.5, the shrink 1.8–2.4 and the fade-out 2.4–2.5, and the callback fires at
    // 2.5.
    float printPosition = animateSeq.Duration();
    animateSeq.Insert(printPosition + 0.1f, animateChestRoot.DOScale(0.5f, 0.6f).SetEase(Ease.InQuad));
    animateSeq.Insert(printPosition, animateChestRoot.DOLocalMoveX(origAnimatePosition.x, 0.8f).SetEase(Ease.InCirc));
    animateSeq.Insert(printPosition, animateChestRoot.DOLocalMoveY(origAnimatePosition.y, 0.8f).SetEase(Ease.Linear));
    animateSeq.Insert(printPosition + 0.7f, animateChestImage.DOFade(0.0f, 0.1f));
    animateSeq.AppendCallback(() =>
    {
      StateChanged(SlotState.LockedCrate, chest);

      // Clearing newCrate stops GetState from reporting NoCrate, and OnTick(0) then moves the slot
      // to its real state, for example WorkingCrate if the chest is unlocking.
      ChestSource.newCrate = false;
      OnTick(0.0f);

      animateChestRoot.gameObject.SetActive(false);

      // animateSeq is reused for the landing punch on the button, so OnDespawnDone can still kill
      // it.
      animateSeq = DOTween.Sequence();
      animateSeq.Append(buttonChest.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f, 10, 1.0f));
      KTSingleton<AudioMgr>.inst.Trigger(newCrateAudioTrigger);
    });
  }

  void OnDespawnDone()
  {
    // A slot despawned mid-flight never runs the landing callback, so the flag is cleared here;
    // without this, GetState would keep reporting NoCrate for that chest.
    ChestSource.newCrate = false;

    if (unlockSeq != null)
    {
      unlockSeq.Kill();
      unlockSeq = null;
    }

    if (workingSeq != null)
    {
      workingSeq.Kill();
      workingSeq = null;
    }

    if (animateSeq != null)
    {
      animateSeq.Kill();
      animateSeq = null;
    }

    // Undoes any scale left by an interrupted punch, so a respawned slot starts at normal size.
    buttonChest.transform.localScale = Vector3.one;
  }
}
