/*
 * Singleton that holds the live cell-area overlays and bounds objects for other code to reach.
 * BoundsState starts as _INVALID. The spawn and despawn handlers do nothing.
 */
using UnityEngine;

public class OverlayMgr : KTSingletonSpawned<OverlayMgr>
{
	public enum EState
	{
		/// <summary>
		/// _NUM equals 3, the count of the states before it. _INVALID marks an unset state.
		/// </summary>
		Nothing, Walk, Sprint, _NUM, _INVALID
	}
	public EState BoundsState = EState._INVALID;

	public CellAreaBounds liveSprintBounds;
	public CellAreaBounds liveMovementBounds;
	public CellAreaOverlay liveMovementArea;
	public CellAreaOverlay liveCoverArea;
	public CellAreaOverlay liveSprintArea;
	public CellAreaOverlay liveTargettableArea;
	public CellAreaOverlay liveTargettableCoverArea;

	public CellAreaBounds liveAttackBounds;
	public override void OnCreate()
	{
		base.OnCreate();
		SpawnDone += () =>
		{
		};
		DespawnStart += () =>
		{
		};
	}
}
