using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The four laser fences of overtime, one per side of the board (left, right, bottom, top), each
/// sweeping from its edge toward the middle. Set gives each fence the distance it has closed in
/// (game units) and its speed; between two updates the fence moves on at that speed.
/// </summary>
public class LazerFenceMgr : MonoBehaviour
{
	[HardcodedAssetReference(typeof(GameObject))]
	public static readonly AssetManagerRef lazerFenceViewRef = new AssetManagerRef("LazerFenceView");

	public readonly List<LazerFenceView> Fences = new List<LazerFenceView>();
	float[] positions = new float[0];
	float[] velocities = new float[0];
	float[] maxDistances = new float[0];
	public bool IsActive { get; private set; }

	/// <summary>
	/// Creates the four fences along the current board's edges, lowered.
	/// </summary>
	public void InitFourProbes()
	{
		foreach (LazerFenceView fence in Fences)
		{
			if (fence != null)
			{
				Destroy(fence.gameObject);
			}
		}
		Fences.Clear();

		ProtoMapData map = ProtoMapData.GetMap();
		Vector3 min = KTTransform.CornerToWorld(new Coord2(0, 0));
		Vector3 max = KTTransform.CornerToWorld(new Coord2(map.width, map.height));
		Vector3 center = (min + max) * 0.5f;
		Vector3[] edges = {
			new Vector3(min.x, center.y, center.z), new Vector3(max.x, center.y, center.z),
			new Vector3(center.x, center.y, min.z), new Vector3(center.x, center.y, max.z),
		};
		float[] widths = { Mathf.Abs(max.z - min.z), Mathf.Abs(max.z - min.z), Mathf.Abs(max.x - min.x), Mathf.Abs(max.x - min.x) };
		maxDistances = new float[edges.Length];
		GameObject prefab = AssetManager.Load<GameObject>(lazerFenceViewRef);
		for (int i = 0; i < edges.Length; i++)
		{
			GameObject go = Instantiate(prefab, transform);
			LazerFenceView fence = go.GetComponent<LazerFenceView>();
			fence.A = edges[i];
			fence.B = center;
			fence.Width = widths[i];
			fence.Progress = 0.0f;
			maxDistances[i] = GameVec.Distance(KTTransform.WorldToGame(edges[i]), KTTransform.WorldToGame(center));
			fence.Deactivate();
			Fences.Add(fence);
		}
		positions = new float[Fences.Count];
		velocities = new float[Fences.Count];
	}

	/// <summary>
	/// Inactive lowers every fence. Active raises them (a fence standing still at its edge is a
	/// warning) and places each at its distance, moving on at its speed.
	/// </summary>
	public void Set(bool active, float[] fencePositions, float[] fenceVelocities)
	{
		IsActive = active;
		for (int i = 0; i < Fences.Count; i++)
		{
			LazerFenceView fence = Fences[i];
			if (!active)
			{
				fence.Deactivate();
				continue;
			}
			positions[i] = i < fencePositions.Length ? fencePositions[i] : 0.0f;
			velocities[i] = i < fenceVelocities.Length ? fenceVelocities[i] : 0.0f;
			if (fence.State == LazerFenceView.EState.Deactive)
			{
				fence.Threaten();
			}
			Place(i);
		}
	}

	void Update()
	{
		if (!IsActive)
		{
			return;
		}
		for (int i = 0; i < Fences.Count; i++)
		{
			if (velocities[i] != 0.0f)
			{
				positions[i] = Mathf.Clamp(positions[i] + velocities[i] * Time.deltaTime, 0.0f, maxDistances[i]);
				Place(i);
			}
		}
	}

	void Place(int i)
	{
		LazerFenceView fence = Fences[i];
		fence.Progress = maxDistances[i] > 0.0f ? Mathf.Clamp01(positions[i] / maxDistances[i]) : 0.0f;
		if (velocities[i] != 0.0f || positions[i] > 0.0f)
		{
			fence.State = fence.Progress >= 1.0f ? LazerFenceView.EState.Active : LazerFenceView.EState.Activating;
		}
		fence.RefreshVisuals();
	}
}
