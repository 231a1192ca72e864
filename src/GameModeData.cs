/// <summary>
/// The options a game mode is played with, as the float array a match carries.
/// </summary>
public interface GameModeData
{
	void Set(float[] options);
	void SetToDefaults();
	float[] GetOptions();
}
