/*
 * Shows a UI text that follows a world position. Each frame it projects msg.Pos through the game
 * camera to the screen, and then into the parent rect's local space through the UI camera. Alpha
 * and offset come from curves over progressB. Lifetime comes from progress. When progress passes
 * 1, the component tells the manager and destroys its object. Bind must run before the first
 * Update, because Update reads msg.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlyoffText : MonoBehaviour
{
	[SerializeField][Header("Config")] Text txt;
	[Header("Params")] FlyoffKey key;
	FlyoffMsg msg;
	RectTransform rt;
	RectTransform parentRt;
	[Header("State")] float TimeAccumulator;
	float TimeAccumulatorPos;
	float progress;
	float progressB;
	[Header("Tuning")] public Vector2 Offset;
	public float Duration = .5f;
	public KTCurve TimeToAlpha = new KTCurve();
	public KTCurve TimeToXOffset = new KTCurve();
	public KTCurve TimeToYOffset = new KTCurve();
	public FlyoffKey Key => key;
	public float Progress => progress;

	public void Start()
	{
		// Both casts assume the object and its parent sit under a UI canvas.
		rt = (RectTransform)transform;
		parentRt = (RectTransform)transform.parent;
	}

	public void Bind(FlyoffKey key, FlyoffMsg msg)
	{
		this.key = key;
		this.msg = msg;
		txt.text = msg.ToString();
	}

	/// <summary>
	/// Resets only the lifetime clock. The fade and offset curves keep running from where they are,
	/// so repeated updates keep the text alive without replaying its animation.
	/// </summary>
	public void UpdateAndExtend(FlyoffMsg msg)
	{
		txt.text = msg.ToString();
		TimeAccumulator = 0;
	}

	public void OnValidate()
	{
	}

	public void Update()
	{
		Vector2 v0 = RectTransformUtility.WorldToScreenPoint(KTSingleton<GameCamera>.inst.Camera, msg.Pos);
		Camera uiCam = KTSingletonSpawned<UICamera>.inst.Camera;
		Vector2 v1;
		bool success = RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, v0, uiCam, out v1);
		if (!success)
		{
			// While projection fails, neither clock advances, so the text neither fades nor
			// expires.
			return;
		}
		TimeAccumulator += Time.deltaTime;
		TimeAccumulatorPos += Time.deltaTime;
		progress = TimeAccumulator / Duration;
		progressB = TimeAccumulatorPos / Duration;
		float a = TimeToAlpha.Eval(progressB);
		Color col = txt.color;
		col.a = a;
		txt.color = col;
		Vector2 delta = new Vector2(TimeToXOffset.Eval(progressB), TimeToYOffset.Eval(progressB));
		rt.anchoredPosition = v1 + Offset + delta;
		// With Duration 0.5 and no extension, this happens on the first frame after 0.5 s.
		if (progress > 1)
		{
			KTSingletonSpawned<FlyoffTextMgr>.inst.HandleFlyoverFinish(this);
			Destroy(gameObject);
		}
	}
}
