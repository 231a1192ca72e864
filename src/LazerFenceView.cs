/*
 * Places the parts of a fence between world points A and B: two probes on a bar that slides from A
 * toward B, three lasers, and a vertical scale-in. Progress sets the bar's spot by lerping from A
 * to B. UpdateProbes, reached through RefreshVisuals, puts the probes at that spot, half of Width
 * to each side and raised by Height, then re-aims the lasers. Threaten shows the object and runs
 * ScaleIn. MaybeActivate then runs Activate, which sweeps Progress from 0 to 1, and both
 * coroutines move State forward. Two mesh builders turn the same values into wall or door geometry
 * with tiled UVs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LazerFenceView : MonoBehaviour {
	[SerializeField]
	[Header("Config")]
	MeshFilter mf;

	/// <summary>
	/// World width that one texture repeat covers; wall and door UVs divide lengths by it, so it
	/// must not be zero.
	/// </summary>
	public float UVTargetWidth = 3f;
	public OvertimeProbe ProbeA;
	public OvertimeProbe ProbeB;
	public OvertimeLaser LaserAB;
	public OvertimeLaser LaserA;
	public OvertimeLaser LaserB;

	[Header("Params")]
	public Vector3 A;
	public Vector3 B;
	public float Width;
	public float Height;
	public float Depth;
	public float SideLength;
	/// <summary>
	/// Position of the bar, from 0 at A to 1 at B; Vector3.Lerp clamps it, so values outside 0..1
	/// pin the bar to an end.
	/// </summary>
	public float Progress;
	public EState State;

	/// <summary>
	/// States in lifecycle order: Threaten sets Threatening, ScaleIn moves it to Threat,
	/// MaybeActivate to Activating, Activate to Active, and Deactivate returns to Deactive from any
	/// state.
	/// </summary>
	public enum EState {
		Deactive,
		Threatening,
		Threat,
		Activating,
		Active,
	}

	/// <summary>
	/// Seconds taken by both the scale-in and the activation sweep.
	/// </summary>
	float scaleInTime = 1f;

	/// <summary>
	/// Shared refresh used by both coroutines; it repositions probes and lasers only and does not
	/// rebuild a mesh.
	/// </summary>
	public void RefreshVisuals() {
		UpdateProbes();
	}

	// wall
	void GenWallMesh() {

		DynamicMeshColors mesh = new DynamicMeshColors();

		var P = Vector3.Lerp(A, B, Progress);

		var h = B - A;
		var direction = h.normalized;
		// depthVec runs along the fence line and xform across it, so the wall is Width wide across
		// the line and 2·Depth thick along it, centred on P.
		var depthVec = direction * Depth;
		var xform = KTUtils.Rotate90_XZ(direction) * (Width * 0.5f);
		var heightVec = Vector3.up * Height;

		// Whole number of texture repeats across the face, so the tiling ends on a seam; Width 7
		// with UVTargetWidth 3 gives ceil(2.33) = 3.
		var uvTop = Mathf.CeilToInt(Width / UVTargetWidth);

		// face fw
		mesh.Add(P + xform - depthVec, new Vector2(0f, 0f));
		mesh.Add(P - xform - depthVec, new Vector2(uvTop, 0f));
		mesh.Add(P - xform + heightVec - depthVec, new Vector2(uvTop, 1f));
		mesh.Add(P + xform + heightVec - depthVec, new Vector2(0f, 1f));
		// Each group of four Add calls followed by CommitQuadCCW makes one quad. The back face
		// lists its corners in the opposite order to the front face.
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// face bk
		mesh.Add(P + xform + depthVec, new Vector2(0f, 0f));
		mesh.Add(P + xform + heightVec + depthVec, new Vector2(0f, 1f));
		mesh.Add(P - xform + heightVec + depthVec, new Vector2(uvTop, 1f));
		mesh.Add(P - xform + depthVec, new Vector2(uvTop, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// top panel
		mesh.Add(P - xform + heightVec - depthVec, new Vector2(1f, 1f));
		mesh.Add(P - xform + heightVec + depthVec, new Vector2(1f, 1f));
		mesh.Add(P + xform + heightVec + depthVec, new Vector2(1f, 1f));
		mesh.Add(P + xform + heightVec - depthVec, new Vector2(1f, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A panel
		mesh.Add(P + xform - depthVec, new Vector2(0f, 0f));
		mesh.Add(P + xform - depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P + xform + depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P + xform + depthVec, new Vector2(0f, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B panel
		mesh.Add(P - xform - depthVec, new Vector2(0f, 0f));
		mesh.Add(P - xform + depthVec, new Vector2(0f, 0f));
		mesh.Add(P - xform + depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P - xform - depthVec + heightVec, new Vector2(0f, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);


		// Horns reach four times Depth along the line from P, flat at the top height. Their v runs
		// from hornProgress 0.9 to 1, so they reuse the top strip of the texture.
		var inDepthVec = depthVec * 4f;

		var hornProgress = 0.9f;
		var invHornProgress = 1f - hornProgress;

		// horn A inner
		mesh.Add(P - xform + heightVec - inDepthVec, new Vector2(uvTop, hornProgress));
		mesh.Add(P - xform + heightVec - depthVec, new Vector2(uvTop, 1f));
		mesh.Add(P + xform + heightVec - depthVec, new Vector2(1f, 1f));
		mesh.Add(P + xform + heightVec - inDepthVec, new Vector2(1f, hornProgress));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// horn A outer
		mesh.Add(P - xform + heightVec + inDepthVec, new Vector2(uvTop, hornProgress));
		mesh.Add(P + xform + heightVec + inDepthVec, new Vector2(1f, hornProgress));
		mesh.Add(P + xform + heightVec + depthVec, new Vector2(1f, 1f));
		mesh.Add(P - xform + heightVec + depthVec, new Vector2(uvTop, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A panel
		mesh.Add(P + xform - inDepthVec, new Vector2(0f, invHornProgress));
		mesh.Add(P + xform - inDepthVec + heightVec, new Vector2(0f, hornProgress));
		mesh.Add(P + xform - depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P + xform - depthVec, new Vector2(0f, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A horn A
		mesh.Add(P + xform + inDepthVec, new Vector2(0f, invHornProgress));
		mesh.Add(P + xform + depthVec, new Vector2(0f, 0f));
		mesh.Add(P + xform + depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P + xform + inDepthVec + heightVec, new Vector2(0f, hornProgress));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B panel
		mesh.Add(P - xform - inDepthVec, new Vector2(0f, invHornProgress));
		mesh.Add(P - xform - depthVec, new Vector2(0f, 0f));
		mesh.Add(P - xform - depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P - xform - inDepthVec + heightVec, new Vector2(0f, hornProgress));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B horn A
		mesh.Add(P - xform + inDepthVec, new Vector2(0f, invHornProgress));
		mesh.Add(P - xform + inDepthVec + heightVec, new Vector2(0f, hornProgress));
		mesh.Add(P - xform + depthVec + heightVec, new Vector2(0f, 1f));
		mesh.Add(P - xform + depthVec, new Vector2(0f, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// The Mesh is created only once; later builds overwrite the same instance through
		// CreateMesh.
		if(mf.sharedMesh == null) {
			mf.sharedMesh = new Mesh();
		}
		mesh.CreateMesh(mf.sharedMesh);
	}

	// door
	void GenDoorMesh() {


		DynamicMeshColors mesh = new DynamicMeshColors();

		var P = Vector3.Lerp(A, B, Progress);
		// Offset from A to the bar. The side sections reach back by this offset from each side of
		// the middle, which is why totalWidth counts it twice.
		var centerOffset = P - A;

		var steepness = 4f;

		var seg = B - A;
		var direction = seg.normalized;
		var orthoDepth = KTUtils.Rotate90_XZ(direction) * Depth;
		var f = direction * Depth;
		// fwDepth and bkDepth add the along-line Depth to plus or minus the sideways Depth, so the
		// middle panel's corners are skewed diagonally against the side sections.
		var fwDepth = orthoDepth + f;
		var bkDepth = -orthoDepth + f;
		// steepness scales those diagonals fourfold to place the lower edge of the horns.
		var backSteepDepth = fwDepth * steepness;
		var backSteepDepthOther = bkDepth * steepness;

		var xform = KTUtils.Rotate90_XZ(direction) * (Width * 0.5f);
		var heightVec = Vector3.up * Height;


		// u counts texture repeats along side, middle and side. Example: |centerOffset| 5, Width
		// 2, UVTargetWidth 3 give totalWidth 12, totalMeshes 4, UVMidA 1.667, UVMidB 2.333, UVMidC
		// 4.
		var totalWidth = centerOffset.magnitude * 2f + Width;
		var totalMeshes = totalWidth / UVTargetWidth;

		var UVTopBot = 0f;
		var UVMidA = centerOffset.magnitude / totalWidth * totalMeshes;
		var UVMidB = (centerOffset.magnitude + Width) / totalWidth * totalMeshes;
		var UVMidC = totalMeshes;

		// Shifting by minus the middle's centre, here −2, gives TopBot −2, MidA −0.333, MidB 0.333
		// and MidC 2, so the middle panel's texture stays centred on u = 0 whatever Progress is.
		var UVshift = -(UVMidA + UVMidB) / 2f;

		UVTopBot = UVTopBot + UVshift;
		UVMidA = UVMidA + UVshift;
		UVMidB = UVMidB + UVshift;
		UVMidC = UVMidC + UVshift;

		// v of the horns' lower edge; their upper edge stays at 1.
		var notchNormUp = 0.9f;

		// side A panel - negative
		mesh.Add(P + xform - orthoDepth - centerOffset, new Vector2(UVTopBot, 0f));
		mesh.Add(P + xform - fwDepth, new Vector2(UVMidA, 0f));
		mesh.Add(P + xform - fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.Add(P + xform - orthoDepth + heightVec - centerOffset, new Vector2(UVTopBot, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A panel - positive
		mesh.Add(P + xform + orthoDepth - centerOffset, new Vector2(UVTopBot, 0f));
		mesh.Add(P + xform + orthoDepth + heightVec - centerOffset, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform + fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.Add(P + xform + fwDepth, new Vector2(UVMidA, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A end cap
		mesh.Add(P + xform + orthoDepth - centerOffset, new Vector2(UVTopBot, 0f));
		mesh.Add(P + xform - orthoDepth - centerOffset, new Vector2(UVTopBot, 0f));
		mesh.Add(P + xform - orthoDepth + heightVec - centerOffset, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform + orthoDepth + heightVec - centerOffset, new Vector2(UVTopBot, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// middle panel - negative
		mesh.Add(P + xform - fwDepth, new Vector2(UVMidA, 0f));
		mesh.Add(P - xform - bkDepth, new Vector2(UVMidB, 0f));
		mesh.Add(P - xform + heightVec - bkDepth, new Vector2(UVMidB, 1f));
		mesh.Add(P + xform + heightVec - fwDepth, new Vector2(UVMidA, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// middle panel - positive
		mesh.Add(P + xform + fwDepth, new Vector2(UVMidA, 0f));
		mesh.Add(P + xform + heightVec + fwDepth, new Vector2(UVMidA, 1f));
		mesh.Add(P - xform + heightVec + bkDepth, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform + bkDepth, new Vector2(UVMidB, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B panel - positive
		mesh.Add(P - xform + orthoDepth - centerOffset, new Vector2(UVMidB, 0f));
		mesh.Add(P - xform + orthoDepth - centerOffset + heightVec, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform - bkDepth + heightVec, new Vector2(UVMidC, 1f));
		mesh.Add(P - xform - bkDepth, new Vector2(UVMidC, 0f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B panel - negative
		mesh.Add(P - xform - orthoDepth - centerOffset, new Vector2(UVMidB, 0f));
		mesh.Add(P - xform + bkDepth, new Vector2(UVMidC, 0f));
		mesh.Add(P - xform + bkDepth + heightVec, new Vector2(UVMidC, 1f));
		mesh.Add(P - xform - orthoDepth + heightVec - centerOffset, new Vector2(UVMidB, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B end cap
		mesh.Add(P - xform + orthoDepth - centerOffset, new Vector2(UVMidC, 0f));
		mesh.Add(P - xform - orthoDepth - centerOffset, new Vector2(UVMidC, 0f));
		mesh.Add(P - xform - orthoDepth + heightVec - centerOffset, new Vector2(UVMidC, 1f));
		mesh.Add(P - xform + orthoDepth + heightVec - centerOffset, new Vector2(UVMidC, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A top
		mesh.Add(P + xform + orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform - orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform - fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.Add(P + xform + fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A horn - positive
		mesh.Add(P + xform + orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform + fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.Add(P + xform + backSteepDepth + heightVec, new Vector2(UVMidA, notchNormUp));
		mesh.Add(P + xform - backSteepDepthOther - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A horn - negative
		mesh.Add(P + xform - orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform - backSteepDepth - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.Add(P + xform - backSteepDepth + heightVec, new Vector2(UVMidA, notchNormUp));
		mesh.Add(P + xform - fwDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side A horn end
		mesh.Add(P + xform - orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform + orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P + xform - backSteepDepthOther - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.Add(P + xform - backSteepDepth - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// middle top
		mesh.Add(P + xform + heightVec - fwDepth, new Vector2(UVMidA, 1f));
		mesh.Add(P - xform + heightVec - bkDepth, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform + heightVec + bkDepth, new Vector2(UVMidB, 1f));
		mesh.Add(P + xform + heightVec + fwDepth, new Vector2(UVMidA, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// middle horn - positive
		mesh.Add(P + xform + heightVec + fwDepth, new Vector2(UVMidA, 1f));
		mesh.Add(P - xform + heightVec + bkDepth, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform + heightVec + backSteepDepthOther, new Vector2(UVMidB, notchNormUp));
		mesh.Add(P + xform + heightVec + backSteepDepth, new Vector2(UVMidA, notchNormUp));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// middle horn - negative
		mesh.Add(P + xform + heightVec - fwDepth, new Vector2(UVMidA, 1f));
		mesh.Add(P + xform + heightVec - backSteepDepth, new Vector2(UVMidA, notchNormUp));
		mesh.Add(P - xform + heightVec - backSteepDepthOther, new Vector2(UVMidB, notchNormUp));
		mesh.Add(P - xform + heightVec - bkDepth, new Vector2(UVMidB, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B top
		mesh.Add(P - xform + bkDepth + heightVec, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform - bkDepth + heightVec, new Vector2(UVMidB, 1f));
		mesh.Add(P - xform + orthoDepth - centerOffset + heightVec, new Vector2(UVMidC, 1f));
		mesh.Add(P - xform - orthoDepth - centerOffset + heightVec, new Vector2(UVMidC, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B horn - negative
		mesh.Add(P - xform - orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P - xform - backSteepDepth - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.Add(P - xform + backSteepDepthOther + heightVec, new Vector2(UVMidA, notchNormUp));
		mesh.Add(P - xform + bkDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B horn - positive
		mesh.Add(P - xform + orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P - xform - bkDepth + heightVec, new Vector2(UVMidA, 1f));
		mesh.Add(P - xform - backSteepDepthOther + heightVec, new Vector2(UVMidA, notchNormUp));
		mesh.Add(P - xform - backSteepDepthOther - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		// side B horn end
		mesh.Add(P - xform - orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P - xform + orthoDepth - centerOffset + heightVec, new Vector2(UVTopBot, 1f));
		mesh.Add(P - xform - backSteepDepthOther - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.Add(P - xform - backSteepDepth - centerOffset + heightVec, new Vector2(UVTopBot, notchNormUp));
		mesh.CommitQuadCCW(Color.white, 0f, 1f);

		if(mf.sharedMesh == null) {
			mf.sharedMesh = new Mesh();
		}
		mesh.CreateMesh(mf.sharedMesh);
	}

	/// <summary>
	/// Uses the same P and xform as the mesh builders, so the probes sit on the bar's top corners.
	/// </summary>
	public void UpdateProbes() {
		var P = Vector3.Lerp(A, B, Progress);

		var h = B - A;
		var direction = h.normalized;
		var xform = KTUtils.Rotate90_XZ(direction) * (Width * 0.5f);

		ProbeA.Move(P + xform + Vector3.up * Height);
		ProbeB.Move(P - xform + Vector3.up * Height);
		LaserAB.Adjust();

		// LaserA and LaserB get fixed destinations above A, offset sideways like the probes, while
		// the probes move with Progress. StaticDest is assigned before each Adjust call.
		LaserA.StaticDest = A + xform + Vector3.up * Height;
		LaserB.StaticDest = A - xform + Vector3.up * Height;
		LaserA.Adjust();
		LaserB.Adjust();

		// Yaw offsets of 180 and 270 degrees on top of the fence direction give each probe its own
		// facing.
		ProbeA.transform.rotation = Quaternion.Euler(0f, 180f, 0f) * Quaternion.LookRotation(h);
		ProbeB.transform.rotation = Quaternion.Euler(0f, 270f, 0f) * Quaternion.LookRotation(h);
	}

	public void Deactivate() {
		// Deactivating the GameObject also stops any running ScaleIn or Activate, since Unity
		// halts coroutines on inactive objects.
		this.gameObject.SetActive(false);
		this.State = EState.Deactive;
	}

	public void Threaten() {
		// The object must be active before StartCoroutine, because Unity will not start a
		// coroutine on an inactive GameObject.
		this.gameObject.SetActive(true);
		this.State = EState.Threatening;

		StartCoroutine(ScaleIn());
	}

	public IEnumerator ScaleIn() {
		RefreshVisuals();
		var n = 0f;
		// y scale starts at 0, and n grows by the frame's share of scaleInTime; with scaleInTime 1
		// at 60 fps this takes about 60 frames.
		while(n < 1f) {
			transform.localScale = new Vector3(1f, n, 1f);
			n += Time.deltaTime / scaleInTime;
			yield return null;
		}
		// n usually passes 1 on its last step, so the scale is pinned to exactly 1.
		transform.localScale = new Vector3(1f, 1f, 1f);
		// Moves only from Threatening, so an activation started during the scale-in keeps its
		// Activating state.
		if(this.State == EState.Threatening) {
			this.State = EState.Threat;
		}
	}

	public void MaybeActivate() {
		// Calls in Deactive, Activating or Active are ignored, so repeated calls cannot start
		// overlapping sweeps.
		if(State == EState.Threatening || State == EState.Threat) {
			this.State = EState.Activating;

			StartCoroutine(Activate());
		}
	}

	public IEnumerator Activate() {
		var n = 0f;
		while(n < 1f) {
			Progress = n;
			RefreshVisuals();
			n += Time.deltaTime / scaleInTime;
			yield return null;
		}

		// The loop exits with n at or past 1 without applying it, so a final pass pins Progress to
		// exactly 1.
		Progress = 1f;
		RefreshVisuals();

		this.State = EState.Active;
	}
}
