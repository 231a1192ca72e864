using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visual part of a CharacterView: the pooled skin prefab with its animation and materials,
/// and the foot overlay it spawns. Bind hands the view to each of them; the view then drives movement, looks,
/// animation triggers and the status effect views through this object.
/// </summary>
public class CharacterViewSub : PoolObject
{
	[SerializeField]
	[PrepopulateComponentInChildren]
	private CharacterView_Animation anim;

	[SerializeField]
	[PrepopulateComponentInChildren]
	private CharacterView_Materials materials;

	[SerializeField]
	[OptionalObjectField]
	private Transform overlayPoint;

	public CharacterView View { get; private set; }

	/// <summary>
	/// Where sounds and overlays of the hero sit (its overlay point, else its root).
	/// </summary>
	public Vector3 overlayPosition
	{
		get { return overlayPoint != null ? overlayPoint.position : transform.position; }
	}

	/// <summary>
	/// The view record of the bound character (facing mode, turn limit, audio).
	/// </summary>
	public ProtoCharacterView Data
	{
		get { return View.ViewData; }
	}

	public CharacterView_Animation Animation { get { return anim; } }
	public CharacterView_Materials Materials { get { return materials; } }

	/// <summary>
	/// One view per status effect the character carries, by effect id.
	/// </summary>
	public readonly Dictionary<string, PoolRef<StatusEffectView>> StatusEffectViews = new Dictionary<string, PoolRef<StatusEffectView>>();

	public override void OnCreate()
	{
		base.OnCreate();
		DespawnStart += OnDespawn;
	}

	public void Bind(CharacterView view)
	{
		View = view;
		if (anim != null)
		{
			anim.Bind(this, view);
		}
		if (materials != null)
		{
			materials.Bind(this, view);
		}
		// The ring at the hero's feet, in the colour of its relationship.
		SpawnChild<FootOverlay>(null, foot => foot.Bind(view));
		view.OnHPChanged += OnHPChanged;
	}

	void OnDespawn()
	{
		if (View != null)
		{
			View.OnHPChanged -= OnHPChanged;
		}
		foreach (PoolRef<StatusEffectView> effectView in StatusEffectViews.Values)
		{
			effectView.Despawn();
		}
		StatusEffectViews.Clear();
	}

	/// <summary>
	/// A hit blinks the materials.
	/// </summary>
	void OnHPChanged(CharacterView view, StatScalar prev, StatScalar hp)
	{
		if (hp < prev && materials != null)
		{
			materials.DoTakeDamageVFX();
		}
	}

	public void TriggerAnim(string animName)
	{
		if (anim != null)
		{
			anim.TriggerAnim(animName);
		}
	}

	public void SetLookDir(GameVec dir, float ttl, bool isFullLook)
	{
		if (anim != null)
		{
			anim.SetLookDir(dir, ttl, isFullLook);
		}
	}

	/// <summary>
	/// vel is the character's velocity; moveSpeed its fraction of the full speed.
	/// </summary>
	public void SetMoveState(GameVec vel, float moveSpeed)
	{
		if (anim != null)
		{
			anim.SetMoveDir(vel, moveSpeed);
		}
	}

	/// <summary>
	/// Spawns a view for each status effect that has one and is new on the character, and finishes
	/// the views of effects it no longer carries.
	/// </summary>
	public void UpdateStatusEffectViews()
	{
		CharacterState cs = View.characterState;
		var current = new HashSet<string>();
		foreach (StatusEffect effect in cs.statusEffects)
		{
			current.Add(effect.protoEffectId);
			if (StatusEffectViews.ContainsKey(effect.protoEffectId))
			{
				continue;
			}
			ProtoStatusEffect data = effect.Data;
			if (data == null || !data.viewData.HasValue)
			{
				continue;
			}
			ProtoStatusEffectView viewData = data.viewData.Data<ProtoStatusEffectView>();
			if (viewData == null || !viewData.prefab.HasValue)
			{
				continue;
			}
			CharacterView view = View;
			StatusEffectViews[effect.protoEffectId] = PoolsManager.Instance.Spawn<StatusEffectView>(viewData.prefab, v => v.Begin(viewData, view), transform);
		}
		var finished = new List<string>();
		foreach (var pair in StatusEffectViews)
		{
			if (!current.Contains(pair.Key))
			{
				finished.Add(pair.Key);
			}
		}
		foreach (string id in finished)
		{
			StatusEffectView effectView = StatusEffectViews[id].poolObject;
			if (effectView != null)
			{
				effectView.Finish();
			}
			StatusEffectViews.Remove(id);
		}
	}
}
