/*
 * Records a player's experiment bucket and when they joined it.
 */
using System;
using Newtonsoft.Json;

[PlayerAccountData(true)]
public class PlayerAccountExperiment
{
	public DateTime		joined;
	public string		experimentId;
	public ExperimentBucket bucket;
	
	public PlayerAccountExperiment()
	{
	}


}
