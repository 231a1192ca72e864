using System.Collections.Generic;
using Newtonsoft.Json;


[PlayerAccountData(true)]
public class PlayerAccountExperimentCollection
{
	public Dictionary<string, PlayerAccountExperiment> experiments;

	public PlayerAccountExperimentCollection()
	{
	}


	/// <summary>
	/// Only the Variation bucket counts, so Control or an absent entry gives false. experiments
	/// must be non-null.
	/// </summary>
	public bool Active(string experimentId)
	{
		PlayerAccountExperiment experiment;
		if (experiments.TryGetValue(experimentId, out experiment))
		{
			return experiment.bucket == ExperimentBucket.Variation;
		}

		// We may have gotten this player before this experiment was started on the server.
		return false;
	}

}
