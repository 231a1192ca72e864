/*
 * Draws a grid area, minus an optional excluded area, as a mesh of slightly inset quads. It
 * animates the area in and out by feeding a "_Progress" value to the material. Each quad's four
 * uv2 entries hold that cell's distance from a grow point, so the material gets both a per-vertex
 * distance and a progress value. Show rebuilds the mesh and starts TURNING_ON, during which OnTick
 * raises progress by 5 per second up to progressMax. Clear rebuilds the distances from a shrink
 * point and runs TURNING_OFF, which sends a negative value until TurnOff empties the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class CellAreaOverlay : Spawnable
{
	[PrepopulateComponent][SerializeField] Renderer myRenderer;
	[SerializeField][PrepopulateComponent] MeshFilter mf;
	public enum EState
	{
		OFF,
		ON,
		TURNING_ON,
		TURNING_OFF,
	}

	/// <summary>
	/// Only OnTick, Show, Clear and TurnOff move this between states; OFF and ON ignore ticks.
	/// </summary>
	public EState state = EState.OFF;
	/// <summary>
	/// Measured in the same world units as the uv2 distances. OnSpawn sets it to float.MinValue
	/// until the next Show resets it to 0.
	/// </summary>
	float progress;
	public float progressMin;
	public float progressMax = 1;
	public float Inset { get => _inset; set => _inset = value; }
	[SerializeField] float _inset = 0.05f;
	const float progressTimeUp = 5f;
	const float progressTimeDown = 5f;

	DynamicMesh dm = new DynamicMesh();

	CellArea lastArea;
	CellArea lastExcept;

	/// <summary>
	/// If the area is barely shown (progress under 0.3 while turning on), the mesh is dropped at
	/// once. Otherwise the current reveal is mirrored: with progressMax 4 and progress 1 it turns
	/// off starting from 3. Show is called with false so progressMin and progressMax are kept while
	/// the distances are recomputed from shrinkTo.
	/// </summary>
	public void Clear(Vector3 shrinkTo)
	{
		switch (state)
		{
			case EState.OFF:
			case EState.TURNING_OFF:
				break;
			case EState.ON:
				Show(lastArea, lastExcept, shrinkTo, false);
				progress = progressMax;
				state = EState.TURNING_OFF;
				// A zero-length tick pushes the starting value to the material in the same frame.
				OnTick(0);
				break;
			case EState.TURNING_ON:
				if (progress < 0.3f)
				{
					TurnOff();
				}
				else
				{
					Show(lastArea, lastExcept, shrinkTo, false);
					progress = progressMax - progress;
					state = EState.TURNING_OFF;
					OnTick(0);
				}
				break;
		}
	}

	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
		SpawnStart += OnSpawn;
	}

	void OnSpawn()
	{
		progress = float.MinValue;
		state = EState.OFF;
	}

	/// <summary>
	/// progressMax becomes the distance from growFrom to the farthest included cell centre. For
	/// cells 1, 2 and 3 units away, the reveal finishes at 3, after 0.6 s at 5 units per second. A
	/// null area produces an empty mesh with progressMax 0.
	/// </summary>
	public void Show(CellArea area, CellArea except, Vector3 growFrom, bool updateProgressMinMax = true)
	{
		lastArea = area;
		lastExcept = except;
		dm.Clear();

		List<Vector2> interpDistUv2 = new List<Vector2>();
		int numQuads = 0;
		if (updateProgressMinMax)
		{
			progress = 0;
			progressMin = 0;
			progressMax = 0;
		}
		if (area != null)
		{
			foreach (SearchNode sn in area.coords)
			{
				// Cells in both areas are left out, so the overlay shows only the difference.
				if (except != null && except.coords.Contains(sn))
				{
					continue;
				}
				float dist = Vector3.Distance(KTTransform.CoordToWorld(sn.coord), growFrom);
				if (updateProgressMinMax && dist > progressMax)
				{
					progressMax = dist;
				}
				numQuads++;
				Coord2 coord = sn.coord;
				Vector3 p0 = KTTransform.CornerToWorld(coord);
				Vector3 p1 = KTTransform.CornerToWorld(coord + new Coord2(1, 0));
				Vector3 p2 = KTTransform.CornerToWorld(coord + new Coord2(1, 1));
				Vector3 p3 = KTTransform.CornerToWorld(coord + new Coord2(0, 1));
				// Each corner moves toward the opposite corner by Inset of the diagonal, 5% by
				// default, leaving a visible gap between neighbouring quads.
				Vector3 v0 = Vector3.Lerp(p0, p2, Inset);
				Vector3 v1 = Vector3.Lerp(p1, p3, Inset);
				Vector3 v2 = Vector3.Lerp(p2, p0, Inset);
				Vector3 v3 = Vector3.Lerp(p3, p1, Inset);
				dm.AddRect(v0, v1, v2, v3);
				// The distance is stored four times, once per corner passed to AddRect, so uv2
				// stays in step with the quads.
				Vector2 distVec = new Vector2(dist, 0);
				interpDistUv2.Add(distVec);
				interpDistUv2.Add(distVec);
				interpDistUv2.Add(distVec);
				interpDistUv2.Add(distVec);
			}
		}

		dm.CreateMesh(mf.mesh);
		mf.mesh.uv2 = interpDistUv2.ToArray();

		// An overlay that is already ON restarts only when the progress range was reset. While
		// TURNING_ON, the animation keeps going over the new mesh.
		switch (state)
		{
			case EState.OFF:
			case EState.TURNING_OFF:
			case EState.ON when updateProgressMinMax:
				state = EState.TURNING_ON;
				OnTick(0);
				break;
		}
	}

	/// <summary>
	/// Speeds are in progress units per second, scaled by dtime. Ticks in OFF and ON change
	/// nothing.
	/// </summary>
	public void OnTick(float dtime)
	{
		switch (state)
		{
			case EState.OFF:
			case EState.ON:
				break;
			case EState.TURNING_ON:
				progress += dtime * progressTimeUp;
				if (progress > progressMax)
				{
					progress = progressMax;
					state = EState.ON;
				}
				myRenderer.material.SetFloat("_Progress", progress);
				break;
			case EState.TURNING_OFF:
				progress -= dtime * progressTimeDown;
				if (progress <= progressMin)
				{
					progress = progressMin;
					TurnOff();
				}
				// The value stays negative while progress is at most progressMax. It runs from
				// -0.01 at the start to -(progressMax - progressMin) - 0.01. For example, with
				// progressMax 3 and progress 1 it sends -2.01.
				float invertedProg = -0.01f - (progressMax - progress);
				myRenderer.material.SetFloat("_Progress", invertedProg);
				break;
		}
	}

	/// <summary>
	/// Empties the mesh by building it from the cleared DynamicMesh.
	/// </summary>
	void TurnOff()
	{
		state = EState.OFF;
		dm.Clear();
		dm.CreateMesh(mf.mesh);
	}

	/// <summary>
	/// Both overlays take the larger progressMax, so their animations share one range. Each
	/// progress is then clamped into its own range.
	/// </summary>
	public void SequenceAfter(CellAreaOverlay overlay)
	{
		progressMax = overlay.progressMax = Mathf.Max(progressMax, overlay.progressMax);
		progress = Mathf.Clamp(progress, progressMin, progressMax);
		overlay.progress = Mathf.Clamp(overlay.progress, overlay.progressMin, overlay.progressMax);
	}
}
