/*
 * Base class for shop entries that can carry one storefront effect. A subclass calls
 * CreateStorefrontEffect from its Init to instantiate the effect prefab, inactive, under a parent
 * it chooses. The owning group then toggles the effect through SetStorefrontEffectShown, and the
 * instance is destroyed when the entry finishes despawning.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------
// ElementShopGroupEntry
//--------------------------------------------------------------
public abstract class ElementShopGroupEntry : UIPoolObject
 {
	GameObject storefrontEffect;

	public override void OnCreate()
    {
		base.OnCreate();

		DespawnDone += OnDespawnDone;
	}

	protected virtual void OnDespawnDone()
    {
		if (storefrontEffect != null) {
			UnityEngine.Object.Destroy(storefrontEffect);
		}
	}

	protected void CreateStorefrontEffect(AssetManagerRef storefrontEffectRef, Transform parent) {
		// Entries with no effect configured keep storefrontEffect null, which makes the show and
		// destroy calls do nothing.
		if (storefrontEffectRef.HasValue) {
			GameObject effect = UnityEngine.Object.Instantiate(
				AssetManager.Load<GameObject>(storefrontEffectRef), parent);
			// The effect starts hidden and becomes visible only when the owner asks for it.
			effect.SetActive(false);
			storefrontEffect = effect;
		}
	}

	public void SetStorefrontEffectShown(bool shown) {
		if (storefrontEffect != null) {
			storefrontEffect.gameObject.SetActive(shown);
		}
	}

}
