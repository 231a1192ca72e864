/*
 * Tracks tutorial progress: the current sequence and phase, finished sequences, whether the
 * tutorial event shows, and chests already granted. The copy constructor appends into the
 * field-initialized lists, so a copy never shares list instances with its source. FromJson
 * deserializes and then copies.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[PlayerAccountData(false)]
public class TutorialState
{
	[HardcodedProtoDataReference(typeof(ProtoTutorialSequence))]
	public static readonly ProtoDataRef IntroTutorial = new ProtoDataRef("IntroTutorial");

	public int							currentPhase;
	public string						currentSequence = string.Empty;
	[ServerFieldInit("new List<string>()")]
	public List<string>					finishedSequences = new List<string>();
	[ServerFieldInit("true")]
	public bool							showTutorialEvent = true;
	[ServerFieldInit("new List<string>()")]
	public List<string>					grantedTutorialChests = new List<string>();

	public TutorialState()
	{
	}

	public TutorialState(TutorialState fromState)
	{
		currentSequence = fromState.currentSequence;
		currentPhase = fromState.currentPhase;
		finishedSequences.AddRange(fromState.finishedSequences);
		showTutorialEvent = fromState.showTutorialEvent;
		grantedTutorialChests.AddRange(fromState.grantedTutorialChests);
	}

	/// <summary>
	/// The JSON text is deserialized into a temporary instance that is then copied, because a class
	/// constructor cannot assign this.
	/// </summary>
	public TutorialState(string json) : this(FromJson(json))
	{
	}

	/// <summary>
	/// grantedTutorialChests is left untouched, so chests already granted stay recorded after a
	/// reset.
	/// </summary>
	public void Reset()
	{
		currentSequence = IntroTutorial.Id;
		currentPhase = 0;
		finishedSequences.Clear();
		showTutorialEvent = true;
	}

	public string ToJson()
	{
		return JsonConvert.SerializeObject(this);
	}

	public static TutorialState FromJson(string json)
	{
		return new TutorialState(JsonConvert.DeserializeObject<TutorialState>(json));
	}

}
