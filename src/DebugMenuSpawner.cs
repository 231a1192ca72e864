/*
 * Spawns the debug dialog once per gesture of three or more touches, only when debug features are
 * enabled.
 */
using UnityEngine;

public class DebugMenuSpawner : MonoBehaviour
{
	bool touching;

	public void Update()
	{
		if( GeneratedBuildData.DebugFeatures )
		{
			if( Input.touches.Length >= 3 )
			{
				if( !touching )
				{
					touching = true;
					DialogDebug.Spawn();
				}
			}
			else
			{
				touching = false;
			}
		}
	}
}
