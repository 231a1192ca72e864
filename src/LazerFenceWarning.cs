/*
 * Shows a flat overlay of inset quads on walkable cells that are in one edge set but not the
 * other, fading it in and out through the material's _Progress value. Warn builds the overlay at
 * once, or, if one is showing, fades that one out and builds the new one from OnExit. Update
 * advances the Entering and Exiting fades over TransitionTime. SetNextSector rebuilds the same
 * mesh from the map's cells without touching the fade state.
 */
using UnityEngine;

public class LazerFenceWarning : MonoBehaviour {
	public MeshRenderer mr;
	public MeshFilter mf;

	private DynamicMeshColors dmc = new DynamicMeshColors();

	public float TransitionTime = 1.33f;
	public float Inset = 0.1f;

	private float TimeAccumulator;
	private EState State = EState.Exited;
	/// <summary>
	/// Pending rebuild, run once when an exit fade finishes; a newer Warn replaces it.
	/// </summary>
	private System.Action OnExit;

	public enum EState {
		Entering,
		Live,
		Exiting,
		Exited,
	}

	public void Warn(ProtoMapData.ProtoOvertimeEdgeSet es1, ProtoMapData.ProtoOvertimeEdgeSet es2) {
		if(State == EState.Exited) {
			StartWarn(es1, es2);
		} else {
			OnExit = () => {
				StartWarn(es1, es2);
			};
			State = EState.Exiting;
			TimeAccumulator = 0f;
		}
	}

	public void StartWarn(ProtoMapData.ProtoOvertimeEdgeSet es1, ProtoMapData.ProtoOvertimeEdgeSet es2) {

		dmc.Clear();
		dmc.Offset = new Vector3(0f, 0.008f, 0f);

		var map = ProtoMapData.GetMap ();

		for (int j = 0; j < map.height; j++) {
			for(int i = 0; i < map.width; i++) {
				var coord = new Coord2(i, j);

				if (!MapHelper.inst.cellGrid [j, i].IsWalkable) {
					continue;
				}

				if(!es1.Contains (coord) && es2.Contains (coord)) {

					var A = KTTransform.CornerToWorld (coord);
					
					var B = KTTransform.CornerToWorld (coord + new Coord2(1, 0));
					var C = KTTransform.CornerToWorld (coord + new Coord2(1, 1));
					var D = KTTransform.CornerToWorld (coord + new Coord2 (0, 1));
					
					// swap for mirror
					if (KTTransform.FlipMode == KTTransform.EMirrorFlipMode.XZMirror) {
						var tmp = A;
						A = C;
						C = tmp;
						tmp = B;
						B = D;
						D = tmp;
					}
					
					// Moves each corner along its diagonal toward the opposite corner by Inset;
					// 0.1 leaves diagonals 80 percent of the cell's.
					var As = (C - A) * Inset;
					var Ds = (D - B) * Inset;
					
					dmc.Add(A + As);
					dmc.Add(B + Ds);
					dmc.Add(C - As);
					dmc.Add(D - Ds);
					dmc.AddUV(0f, 0f);
					dmc.AddUV(1f, 0f);
					dmc.AddUV(1f, 1f);
					dmc.AddUV(0f, 1f);
					
					dmc.CommitQuadCCW((Color32)Color.white, 0f, 1f);
				}
			}
		}

		dmc.CreateMesh(mf.mesh);
		State = EState.Entering;
		TimeAccumulator = 0f;

	}

	void Update() {

		switch(State) {
		case EState.Entering:
			TimeAccumulator += Time.deltaTime;
			float f = TimeAccumulator / TransitionTime;
			if(f > 1f) {
				f = 1f;
				State = EState.Live;
				TimeAccumulator = 0f;
			}
			mr.material.SetFloat("_Progress", f);
			break;
		case EState.Exiting:
			TimeAccumulator += Time.deltaTime;
			f = TimeAccumulator / TransitionTime;
			if(f > 1f) {
				f = 1f;
				// State is set to Exited before OnExit runs, so the Entering state that StartWarn
				// sets is the one that remains.
				State = EState.Exited;
				TimeAccumulator = 0f;
				if (OnExit != null) {
					OnExit ();
					OnExit = null;
				}
			}
			mr.material.SetFloat("_Progress", 1f - f);
			break;
		default:
			break;
		}
	}

	public void SetNextSector(int nextSector) {
		dmc.Clear();
		dmc.Offset = new Vector3(0f, 0.02f, 0f);


		foreach (var cellState in MapHelper.inst.AllCells()) {

			// Only -10 adds quads; any other value leaves the mesh empty after Clear.
			if(nextSector == -10) {
				var A = KTTransform.CornerToWorld(cellState.coord);
				
				var B = KTTransform.CornerToWorld(cellState.coord + new Coord2(1, 0));
				var C = KTTransform.CornerToWorld(cellState.coord + new Coord2(1, 1));
				var D = KTTransform.CornerToWorld(cellState.coord + new Coord2(0, 1));
				
				var As = (C - A) * 0.1f;
				var Ds = (D - B) * 0.1f;
				dmc.AddUV(0f, 0f);
				dmc.AddUV(1f, 0f);
				dmc.AddUV(1f, 1f);
				dmc.AddUV(0f, 1f);
				
				dmc.Add(A + As);
				dmc.Add(B + Ds);
				dmc.Add(C - As);
				dmc.Add(D - Ds);
				
				dmc.CommitQuadCCW((Color32)Color.white, 0f, 1f);
			}
		}
		
		dmc.CreateMesh(mf.mesh);
	}
}
