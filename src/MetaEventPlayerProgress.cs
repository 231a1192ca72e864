/*
 * One player's progress in a meta event; building it from a MetaEvent copies the event id and
 * starts at zero coins with the bonus uncollected.
 */
using System;

[Serializable]
[PlayerAccountData(true, false)]
public class MetaEventPlayerProgress {
	public string eventId;
	public int coinsEarned;
	public bool bonusCollected;

	public MetaEventPlayerProgress() 
	{

	}

	public MetaEventPlayerProgress(MetaEvent me) 
	{
		this.eventId = me.eventId;
		this.coinsEarned = 0;
		this.bonusCollected = false;
	}
}
