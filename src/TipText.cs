/*
 * Pooled floating UI label that fades in, drifts vertically and fades out before despawning
 * itself. Static Spawn shows text from a data reference at the root's origin and keeps only one
 * such tip alive by killing the previous one. SpawnNum places a number at a world position and
 * lets any number of them overlap. Both spawn through PoolsManager under TipTextRoot's tipRoot and
 * set up the label in the spawn callback.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;

[HardcodedScriptIsPrefabName]
public class TipText : PoolObject
{
	public static Color PRESET_COLOR_COINS = Color.white;
	public static Color PRESET_COLOR_XP = new Color(90.0f/255.0f, 215.0f/255.0f,214.0f/255.0f);

	[SerializeField] private Label labelTip;

	[SerializeField] private float lifetime = 2.0f;
	[SerializeField] private float movement = 20.0f;

	[SerializeField]
	private Image imageBackground;

	[SerializeField]
	[PrepopulateComponent]
	private RectTransform rt;

	private Sequence _movementSequence;

	private static PoolRef instanceRef;

	public override void OnCreate()
	{
		base.OnCreate();
		// Killing the sequence on despawn stops a pending tween, including its Despawn callback,
		// from acting on the object after it is despawned.
		DespawnDone += OnDespawnDone;
	}

	private void OnDespawnDone()
	{
		if(_movementSequence != null)
		{
			_movementSequence.Kill();
		}
	}

	private void InitInternal(ProtoDataRef textRef, Dictionary<string, object> replacements, Vector2 anchorPos)
	{
		float moveScale = 1.0f;
		// Anchors below zero flip the drift: at y = 50 the label moves down by movement, and at y
		// = -50 it moves up by it.
		if(anchorPos.y < 0.0f)
		{
			moveScale = -1.0f;
		}
		labelTip.Set(textRef, replacements);
		rt.anchoredPosition = anchorPos;
		labelTip.SetAlpha(0);
		imageBackground.SetAlpha(0);
		//move up, increase fade, decrease background fade, destroy when fully faded
		_movementSequence = DOTween.Sequence();
		// The move spans lifetime (2 s by default) while both fade-ins take 0.2 s; Append starts
		// after that, so the background fades out at 2.0 to 2.2 s, the label at 2.2 to 2.4 s, and
		// then Despawn runs.
		_movementSequence.Insert(0, rt.DOLocalMoveY(rt.localPosition.y - (moveScale * movement), lifetime).SetEase(Ease.Linear));
		_movementSequence.Insert(0, labelTip.DOFade(1, 0.2f));
		_movementSequence.Insert(0, imageBackground.DOFade(0.05f, 0.2f));
		_movementSequence.Append(imageBackground.DOFade(0, 0.2f));
		_movementSequence.Append(labelTip.DOFade(0, 0.2f));
		_movementSequence.OnComplete(() =>
			{
				Despawn();
			});
	}

	private void InitNumInternal(int value, bool showPlus, Vector2 anchorPos, Color textColor)
	{
		// Fixed at -1, so number tips always rise by movement.
		float moveScale = -1.0f;
		// Zero and positive values get a plus only when showPlus is set; negative values already
		// carry their minus sign.
		string prefix = (value >= 0 && showPlus == true)? "+" : string.Empty;

		labelTip.SetExact(prefix + value.ToString());
		labelTip.color = textColor;
		rt.anchoredPosition = anchorPos;
		labelTip.SetAlpha(0);
		imageBackground.SetAlpha(0);
		//move up, increase fade, decrease background fade, destroy when fully faded
		_movementSequence = DOTween.Sequence();
		_movementSequence.Insert(0, rt.DOLocalMoveY(rt.localPosition.y - (moveScale * movement), lifetime).SetEase(Ease.Linear));
		_movementSequence.Insert(0, labelTip.DOFade(1, 0.2f));
		_movementSequence.Insert(0, imageBackground.DOFade(0.05f, 0.2f));
		_movementSequence.Append(imageBackground.DOFade(0, 0.2f));
		_movementSequence.Append(labelTip.DOFade(0, 0.2f));
		_movementSequence.OnComplete(() =>
			{
				Despawn();
			});
	}


	private static Vector3 GetWorldPosition(RectTransform rt)
	{
		// The average of the four world corners is the rectangle's centre.
		var corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		var worldPosition = Vector3.zero;
		foreach (var v in corners)
		{
			worldPosition += v;
		}
		return worldPosition / corners.Length;
	}

	private static void SpawnInternal(ProtoDataRef textRef, Dictionary<string, object> replacements, Vector2 anchorPos)
	{
		if(instanceRef != null)
		{
			instanceRef.Kill();
		}

		instanceRef = PoolsManager.Instance.Spawn<TipText>((TipText p)=>
			{
				p.InitInternal(textRef, replacements, anchorPos);
			}, TipTextRoot.Instance.tipRoot);
	}

	private static void SpawnNumInternal(int value, bool showPlus, Vector2 anchorPos, Color textColor)
	{
		PoolsManager.Instance.Spawn<TipText>((TipText p)=>
			{
				p.InitNumInternal(value, showPlus, anchorPos, textColor);
			}, TipTextRoot.Instance.tipRoot);
	}

	public static void Spawn(ProtoDataRef textRef, Dictionary<string, object> replacements = null)
	{
		replacements = replacements ?? new Dictionary<string, object>();

		SpawnInternal(textRef, replacements, Vector3.zero);
	}

	public static void SpawnNum(int value, bool showPlus, Vector3 anchorWorldPos, Color textColor)
	{
		var camera = UICamera.inst.Camera;

		var screenPos = RectTransformUtility.WorldToScreenPoint(camera, anchorWorldPos);
		// Truncates to whole pixels before converting into the root's local space; the result
		// becomes the tip's anchoredPosition.
		screenPos = new Vector2((int)screenPos.x, (int)screenPos.y);
		Vector2 anchorPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(TipTextRoot.Instance.rt, screenPos, camera, out anchorPos);

		SpawnNumInternal(value, showPlus, anchorPos, textColor);
	}

	public static  void KillAll()
	{
		// Only the tracked text tip is despawned; number tips are never tracked and keep running.
		if(instanceRef != null)
		{
			instanceRef.Despawn();
		}
	}
}
