using UnityEngine;

public static class SetupAudioSession {

	/// <summary>
	/// The body is empty, so calling this does nothing.
	/// </summary>
	public static void Init() {
    }
}
