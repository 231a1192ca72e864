using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

[Serializable]
[PlayerAccountData(true, false)]
public class MetaEvent
{
	/// <summary>
	/// Indexed by order, so order must be 0 to 4. Any other value throws in ShouldDisplay.
	/// </summary>
	[JsonIgnore]
	public static readonly TimeSpan[] orderChecks = new TimeSpan[]{	new TimeSpan(24, 0, 0),	// 1 day lead for single map events
																		new TimeSpan(24, 0, 0),	// 1 day lead for multi-map events
																		new TimeSpan(24, 0, 0),	// 1 day lead for modifier events
																		new TimeSpan(96, 0, 0),	// awesomie multi-day lead for the featured
																		new TimeSpan(24, 0, 0)	// 1 day lead for drafts
	};

	public string		eventId;
	public string[]		mapIds;
	public GameModeWithOptions	mode;
	public GameModifier[] modifiers;
	public int			order;			// 0 = single map event, 1 = multi-map event, 2 = game mode event, 3 = featured
	public int			maxCoins;
	public string		startTime;
	public string		endTime;

	/// <summary>
	/// Tick 0 marks "not yet parsed", so a string that parses to DateTime.MinValue is parsed again
	/// on every read.
	/// </summary>
	private DateTime	_parsedStartTime = new DateTime(0);
	private DateTime	_parsedEndTime = new DateTime(0);
	

	public MetaEvent()
	{
	}

	public override string ToString()
	{
		return string.Format("[MetaEvent | eventId : {0} | mapIds : {1} | modeId : {2} | order : {3} | maxCoins : {4} | modifiers : {5} | startTime : {6} | endTime : {7}]", eventId, string.Join(",", mapIds), mode.modeId, order, maxCoins, modifiers != null && modifiers.Length > 0 ? modifiers.StringJoin(",") : "None", startTime, endTime);
	}

	[JsonIgnore]
	public DateTime StartTime
	{
		get 
		{
			// DateTime.Parse throws on a null or malformed startTime and reads the string with the
			// current culture.
			if (_parsedStartTime.Ticks == 0L)
				_parsedStartTime = DateTime.Parse(startTime);
			return _parsedStartTime;
		}	
	}

	[JsonIgnore]
	public bool HasStarted
	{
		get { return StartTime <= SharedMath.Now; }
	}

	[JsonIgnore]
	public DateTime EndTime
	{
		get 
		{
			if (_parsedEndTime.Ticks == 0L)
				_parsedEndTime = DateTime.Parse(endTime);
			return _parsedEndTime;
		}	
	}

	[JsonIgnore]
	public bool HasEnded
	{
		// Strict less-than keeps the event active at exactly EndTime, and HasStarted is already
		// true at exactly StartTime.
		get { return EndTime < SharedMath.Now; }
	}

	[JsonIgnore]
	public bool IsActive
	{
		get { return HasStarted && !HasEnded; }
	}

	// Given the order of the event, determines whether or not it is time for the player
	// to be notified that an upcoming event is going to occur. Events are prioritized in 
	// the following order so that each type of event gets enough revenue loop time for monetization
	// 0 : Maps, 1 : Multi Maps, 2 : Game Mode, 3 : Featured (special meta events)
	// reference also Event.joined, which allows the player to start the event without having seen an advance notice
	[JsonIgnore]
	public bool ShouldDisplay
	{
		get 
		{ 
			// Example: an order 3 event starting at noon shows from noon four days earlier, and an
			// order 0 event from noon the day before. Either stops showing once the event has
			// ended.
			DateTime displayTime = this.StartTime - orderChecks[this.order];
			return displayTime < SharedMath.Now && !HasEnded;
		}
	}

	public List<string> FilterAllowedCharacters(PlayerAccount pa)
	{
		// A null modifiers array is treated as no modifiers. The static method itself needs a
		// non-null array.
		return FilterAllowedCharacterSelection(pa, this.modifiers ?? new GameModifier[0]);
	}
	
	public static List<string> FilterAllowedCharacterSelection(PlayerAccount pa, GameModifier[] modifiers)
	{
		List<string> allowedSelection = new List<string>(pa.heroes.Select(pah => pah.heroId));

		// Drops owned heroes that are hidden or have no availability entry.
		allowedSelection.RemoveAll(heroId =>
		{
			ProtoAvailableHeroList.HeroAvailability availability = AvailableLoadoutHelper.GetHeroAvailability(heroId);

			// If we find a hero which is owned by the player but doesn't have an availability info associated,
			// this hero should be removed from the list of allowed selection
			// Example : This case will happen for features that follow a player when they launch their character
			// on a tablet after purchasing a character on their phones (like Item Sellers)
			if (availability != null)
			{
				return !availability.ShowInList;
			}
			else
			{
				Log.Error("Hero is owned by player but has no availability info : {0}", heroId);
				return true;
			}
		});


		// Modifiers apply in array order, and Mirror or Random replace the whole list, so the last
		// such modifier wins. Explosive and Hyper leave the list unchanged; unknown modifiers are
		// logged and ignored.
		for (int i = 0; i < modifiers.Length; i++)
		{
			GameModifier modifier = modifiers[i];

			// See GetRandomCharacters in MatchmakingServerComponent.cs for a similar case statement
			// for handling the different special game modifiers.
			switch (modifier.id)
			{
				case "Mod_Explosive":
				case "Mod_Hyper":
					break;
				case "Mod_Mirror":
					// The param is the first in the list of legal mirror character ids
					// Currently only supports a list of 1
					allowedSelection.Clear();
					allowedSelection.Add(modifier.param);
					break;
				case "Mod_Random":
					allowedSelection.Clear();
					// Randomly pick one after we select the game mode since which modes allow random picks is defined on the server
					allowedSelection.Add(ProtoAvailableHeroList.RandomHero.Id);
					break;
				default:
					Log.Error("Failed to filter character list for modifier : {0}", modifier.id);
					break;
			}
		}

		return allowedSelection;
	}
}
