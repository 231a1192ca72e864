using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Flies doobers: DooberElement icons spawned at the start position that move, one after another,
/// to the end position, each one counted as collected when it arrives. A doober can wait for the
/// main menu (queued until the PanelMaster ticks it out).
/// </summary>
public static class DooberFactory
{
	public enum DooberQueueTrigger
	{
		Immediate,
		AutomaticOnStateChange,
		ReturnToMainMenu,
	}

	public const int MaxElements = 20;
	public const float Stagger = 0.05f;

	private static readonly List<KeyValuePair<DooberQueueTrigger, DooberOptions>> queued = new List<KeyValuePair<DooberQueueTrigger, DooberOptions>>();

	public static int QueuedCount { get { return queued.Count; } }

	public static void SpawnDoobers(DooberOptions options)
	{
		SpawnDoobers(options, DooberQueueTrigger.Immediate);
	}

	public static void SpawnDoobers(DooberOptions options, DooberQueueTrigger trigger)
	{
		if (trigger == DooberQueueTrigger.Immediate)
		{
			Fly(options);
		}
		else
		{
			queued.Add(new KeyValuePair<DooberQueueTrigger, DooberOptions>(trigger, options));
		}
	}

	/// <summary>
	/// Flies the queued doobers whose moment came: back in the main menu, and (for those waiting
	/// on a state change) once the menu is in its main state.
	/// </summary>
	public static void ReleaseQueued(bool inMainMenu, bool inMainState)
	{
		for (int i = 0; i < queued.Count; i++)
		{
			DooberQueueTrigger trigger = queued[i].Key;
			if (inMainMenu && (trigger == DooberQueueTrigger.ReturnToMainMenu || (inMainState && trigger == DooberQueueTrigger.AutomaticOnStateChange)))
			{
				DooberOptions options = queued[i].Value;
				queued.RemoveAt(i--);
				Fly(options);
			}
		}
	}

	private static void Fly(DooberOptions options)
	{
		if (options.onStart != null)
		{
			options.onStart(ref options);
		}
		int total = Mathf.Max(0, options.totalValue);
		float cluster = Mathf.Max(1f, options.valueClusterSize);
		int count = Mathf.Clamp(Mathf.CeilToInt(total / cluster), total > 0 ? 1 : 0, MaxElements);
		Transform parent = options.parent;
		if (parent == null && CanvasManager.Instance != null && CanvasManager.Instance.canvas != null)
		{
			parent = CanvasManager.Instance.canvas.transform;
		}
		if (count == 0 || PoolsManager.Instance == null)
		{
			Finish(options);
			return;
		}

		int collected = 0;
		int arrived = 0;
		for (int i = 0; i < count; i++)
		{
			// The last icon carries what the others left, so the clusters add up to the total.
			int value = i < count - 1 ? total / count : total - (total / count) * (count - 1);
			float delay = options.burstDelay + i * Stagger;
			PoolsManager.Instance.Spawn<DooberElement>(d =>
			{
				if (d.spriteImage != null)
				{
					d.spriteImage.sprite = options.sprite;
				}
				Transform t = d.transform;
				t.position = options.startPos;
				t.localScale = Vector3.one * options.startScale * (options.style == DooberOptions.Style.Starburst ? options.burstScale : 1f);
				t.DOScale(Vector3.one * options.endScale, options.collectDuration).SetDelay(delay);
				t.DOMove(options.endPos, options.collectDuration).SetDelay(delay).OnComplete(() =>
				{
					collected += value;
					if (options.onCollected != null)
					{
						options.onCollected(value);
					}
					if (options.onCollect != null)
					{
						options.onCollect(ref options);
					}
					d.Despawn();
					if (++arrived == count)
					{
						Finish(options);
					}
				});
			}, parent);
		}
	}

	private static void Finish(DooberOptions options)
	{
		if (options.showFloaterText && options.totalValue > 0 && UICamera.inst != null && TipTextRoot.Instance != null)
		{
			TipText.SpawnNum(options.totalValue, true, options.endPos, options.floaterTextColor);
		}
		if (options.onFinish != null)
		{
			options.onFinish(ref options);
		}
	}
}
