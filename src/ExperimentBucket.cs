/// <summary>
/// Which arm of an experiment a player is in: Control keeps the standard behaviour, Variation gets
/// the tested one.
/// </summary>
public enum ExperimentBucket
{
	Control,
	Variation,
}
