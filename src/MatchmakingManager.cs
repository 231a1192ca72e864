using System;
using UnityEngine;

/// <summary>
/// The player's place in the master's matchmaking: entering it for an event with the selected
/// hero, leaving it, and the master's word that the player is in or out (NotifyEnteredMatchMaking,
/// NotifyLeftMatchMaking). The match itself comes through ConnectToGame. Also knows the player's
/// country (from the login's location), which guilds and local leaderboards use.
/// </summary>
public class MatchmakingManager : ClientMetagameNetworkManager.SubManager<MatchmakingManager>
{
	/// <summary>
	/// The country code guilds use when the player's country is unknown.
	/// </summary>
	public const string UnknownCountryCode = "00";

	public bool IsInMatchmaking { get; private set; }
	public string MatchmakingEventId { get; private set; }

	public event Action MatchmakingChanged;

	private string countryCode = UnknownCountryCode;

	protected override void OnInit()
	{
	}

	/// <summary>
	/// The login answer's RpcLoginResult.location.
	/// </summary>
	public void SetLocation(Location location)
	{
		countryCode = location != null && !string.IsNullOrEmpty(location.country_code) ? location.country_code : UnknownCountryCode;
	}

	/// <summary>
	/// The player's country among those guilds may name, else the unknown one.
	/// </summary>
	public ProtoCountryInfoTuning.CountryInfo CurrentCountryInfo
	{
		get
		{
			ProtoCountryInfoTuning countries = ProtoSingleton<ProtoCountryInfoTuning>.inst;
			return countries.GetCountryInfoById(countryCode) ?? countries.GetCountryInfoById(UnknownCountryCode);
		}
	}

	/// <summary>
	/// Asks the master for a match of the event with the player's selected hero.
	/// </summary>
	public void EnterMatchmaking(MetaEvent metaEvent)
	{
		if (metaEvent == null || IsInMatchmaking)
			return;
		MatchmakingEventId = metaEvent.eventId;
		QueueRpc<bool>(ClientRpcMethods.EnterMatchmaking(metaEvent.eventId, playerAccount.selectedHeroId), true, null, (string error) =>
		{
			Debug.LogError("EnterMatchmaking failed: " + error);
			NotifyLeftMatchMaking();
		});
	}

	public void LeaveMatchmaking()
	{
		if (!IsInMatchmaking)
			return;
		QueueRpc<bool>(ClientRpcMethods.LeaveMatchmaking(), true, null, null);
	}

	public void NotifyEnteredMatchMaking()
	{
		IsInMatchmaking = true;
		if (MatchmakingChanged != null)
			MatchmakingChanged();
		NotifyDataUpdated();
	}

	public void NotifyLeftMatchMaking()
	{
		IsInMatchmaking = false;
		MatchmakingEventId = null;
		if (MatchmakingChanged != null)
			MatchmakingChanged();
		NotifyDataUpdated();
	}
}
