using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial sequences and whether each runs.
/// </summary>
[Serializable]
public class ProtoAvailableTutorialList : ProtoData
{
	[Serializable]
	public class TutorialSequence
	{
		public ProtoDataRef sequenceData;
		public bool enabled;
	}

	public TutorialSequence[] tutorialSequences = new TutorialSequence[0];
}
