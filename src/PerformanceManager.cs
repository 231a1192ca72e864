/*
 * Sets the frame rate once per run. Init runs Refresh only on its first call. AI-controlled runs
 * target 4 frames per second. Other runs use 30 or 60 from TestWrapper, and any other value logs
 * an error and leaves the rate unchanged.
 */
using UnityEngine;

public static class PerformanceManager{
	static bool initted;

	public static void Init()
	{
		if (!initted)
		{
			initted = true;
			Refresh();
		}
	}

	static void Refresh()
	{
		RefreshFrameRate();
	}

	static void RefreshFrameRate()
	{
		if (CommandLineManager.Instance.aiControlled)
		{
			Application.targetFrameRate = 4;
			// Allows a single frame to count for up to 60 seconds of game time, so the low frame
			// rate does not slow the simulation.
			Time.maximumDeltaTime = 60;
			return;
		}

		switch (TestWrapper.FrameRate)
		{
			case TestWrapper.enumFrameRate.thirty:
				Application.targetFrameRate = 30;
				break;
			case TestWrapper.enumFrameRate.sixty:
				Application.targetFrameRate = 60;
				break;
			default:
				Debug.LogError("unexpected FrameRate " + TestWrapper.FrameRate);
				break;
		}
	}
}
