/*
 * Sets up the server process at startup: caps the frame rate at 60 and a single frame step at one
 * second, disables the IxneLix server outside Linux players, and registers the build version
 * string.
 */
using UnityEngine;
using IxneLixInternal;

public class BootManagerServer : MonoBehaviour
{
	const int SERVER_FRAME_RATE = 60;
	const float MAX_DELTA_TIME = 1f;

	void Awake()
	{
		UnityEngine.Application.targetFrameRate = SERVER_FRAME_RATE;
		UnityEngine.Time.maximumDeltaTime = MAX_DELTA_TIME;

		if( Application.platform != RuntimePlatform.LinuxPlayer ) {
			IxneLixServer.Disable();
		}
		IxneLixUtils.SetAppVersion( string.Format( "{0}.{1}-{2}", 
			GeneratedBuildData.BaseVersion, 
			GeneratedBuildData.BuildNumber, 
			GeneratedBuildData.BuildEnvTag ) );
	}
}
