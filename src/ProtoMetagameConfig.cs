/// <summary>
/// The metagame experiments (PlayerAccountExperiment) and what their buckets stand for.
/// </summary>
public static class ProtoMetagameConfig
{
	/// <summary>
	/// "noExtraFlips": whether the chest rewards dialog pads the granted drops with extra cards to
	/// flip. The control bucket keeps the standard flips.
	/// </summary>
	public static class NoExtraFlip
	{
		public const ExperimentBucket StandardServerFlips = ExperimentBucket.Control;
	}
}
