/*
 * On each tick, turns the object toward the camera rig and keeps world up as up.
 */
using UnityEngine;

public class CameraFacing : Spawnable
{
	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;
	}

	void OnTick( float dtime )
	{
		var cameraPosition = KTSingleton<GameCamera>.inst.RigC.position;
		transform.LookAt(cameraPosition, Vector3.up);
	}
}
