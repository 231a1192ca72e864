/*
 * Moves a marker over a grid cell and makes it bob by a time curve. It also shows wall pieces
 * toward neighbouring wall cells. BeActive sets the base position and start time, places the
 * marker at once, and then checks the four orthogonal neighbours in coordsToTest order. The walls
 * and shields lists are indexed in that same order, so each needs at least four entries. Every
 * tick, OnTick adds the curve height and an eased energy offset to the base position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Doinker : KTSingletonSpawned<Doinker>
{
	public float TimeStart;
	public Vector3 posBase;
	public Vector3 offset = new Vector3(0, 0, 0);
	public KTCurve TimeToHeight = new KTCurve();
	float energyHeightOffset;
	float energyHeightOffsetTarget;
	public List<GameObject> shields = new List<GameObject>();
	public List<GameObject> walls = new List<GameObject>();
	/// <summary>
	/// Right, up, left and down offsets. Index x here matches walls[x], shields[x] and
	/// shieldEnables[x].
	/// </summary>
	List<Coord2> coordsToTest = new List<Coord2> { new Coord2(1, 0), new Coord2(0, 1), new Coord2(-1, 0), new Coord2(0, -1) };
	bool[] shieldEnables = new bool[4];

	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	public void BeActive(Coord2 coord)
	{
		transform.rotation = KTTransform.GroundOverlayRot;
		gameObject.SetActive(true);
		posBase = KTTransform.CoordToWorld(coord) + offset;
		TimeStart = Time.time;
		OnTick(Time.deltaTime);

		for (int x = 0; x < coordsToTest.Count; x++)
		{
			Coord2 tmp = coord + coordsToTest[x];
			if (MapHelper.inst.IsValid(tmp))
			{
				// A null cell state counts as not a wall.
				CellState cs = MapHelper.inst.GetCellState(tmp);
				shieldEnables[x] = false;

				bool isWall = cs != null && cs.state == CellState.State.Wall;
				walls[x].SetActive(isWall);
			}
			else
			{
				walls[x].SetActive(false);
			}
		}
		for (int x = 0; x < shieldEnables.Length; x++)
		{
			shields[x].SetActive(shieldEnables[x]);
		}
	}

	public void BeInactive()
	{
		gameObject.SetActive(false);
	}

	public void OnTick(float deltaTime)
	{
		// Each tick closes 10% of the remaining gap, so the easing speed depends on the tick rate.
		energyHeightOffset = Mathf.Lerp(energyHeightOffset, energyHeightOffsetTarget, .1f);

		// The curve is evaluated at seconds since BeActive, giving the bob height above posBase.
		Vector3 tgt = posBase + new Vector3(0, energyHeightOffset + TimeToHeight.Eval(Time.time - TimeStart), 0);

		transform.position = tgt;
	}

	public void SetLowEnergy()
	{
		energyHeightOffset = 0f;
	}

	public void SetHighEnergy()
	{
	}
}
