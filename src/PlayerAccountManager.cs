/*
 * Caches player accounts by player id, fetches them through queued RPCs and exposes the local
 * player's account as Account. Loading the local player's account also initializes inventory and
 * feeds logging and level analytics. The name and icon setters send an RPC and update the cached
 * account; the name changes only when the call succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class PlayerAccountManager : ClientMetagameNetworkManager.SubManager<PlayerAccountManager>
{
	public PlayerAccount Account {
		get {
			PlayerAccount account = null;
			// Returns null while playerId is unset or while its account is not loaded yet.
			if( !String.IsNullOrEmpty( playerId ) )
			{
				_accounts.TryGetValue( playerId, out account );
			}
			return account;
		}
	}

	public static string PlayerName
	{
		get 
		{ 
			if( PlayerAccountManager.inst != null && PlayerAccountManager.inst.Account != null )
				return PlayerAccountManager.inst.Account.playerName;

			Debug.LogError("Playername not available");
			return string.Empty;  
		}
	}

	protected override void OnInit()
	{

	}
	
	public List<string> UnlockedHeroes()
	{
		List<string> r = new List<string>();
		List<string> heroes = AvailableLoadoutHelper.AllAvailableHeroIds();
		for (int i = 0; i < heroes.Count; ++i)
		{
			// Account must be loaded before this call. A hero counts as unlocked when GetHero
			// returns non-null.
			if (Account.GetHero(heroes[i]) != null)
			{
				r.Add(heroes[i]);
			}
		}
		return r;
	}

	public void SetPlayerName( string playerName )
	{		
		this.QueueRpc<bool>( 
			ClientRpcMethods.SetPlayerName( playerName ),			
			false,
			(result) => 
			{						
				// Set the local account to save us from refreshing (it should always be what we just set)
				Account.playerName = playerName;
				LogManager.PlayerName = playerName;
			}
		);
	}

	public void SetPlayerProfileIcon( string playerProfileIcon )
	{
		this.QueueRpc<bool>( 
			ClientRpcMethods.SetPlayerIcon( playerProfileIcon ), 
			false,
			(result) => 
			{

			}
		);		
		// The icon is set locally at once, without waiting for the RPC, whose callback is empty.
		Account.playerProfileIcon = playerProfileIcon;		
	}	

	public void RefreshPlayerAccount( System.Action<PlayerAccount> onRefresh )
	{
		GetPlayerAccountData( playerId, true, onRefresh );
	}
	public void RefreshPlayerAccount()
	{
		GetPlayerAccountData( playerId, true, null );
	}
	
	public void GetPlayerAccountData( string accountName, bool forceRefresh, System.Action<PlayerAccount> action )
	{
		// A cached account is handed back synchronously unless forceRefresh is set. Otherwise
		// LoadPlayerAccount caches the RPC result before the callback reads it back from
		// _accounts.
		if( _accounts.ContainsKey( accountName ) == true && forceRefresh == false )
		{
			if( action != null )
			{
				action( _accounts[ accountName ] );
			}

		}
		else
		{
			this.QueueRpc<PlayerAccount>( 
				ClientRpcMethods.GetPlayerAccountData( accountName ), 
				false, 
				(PlayerAccount pa) => 
				{
					LoadPlayerAccount( pa );
					if( action != null )
					{
						action( _accounts[ accountName ] );						
					}
					NotifyDataUpdated();
				},
				(string errorMessage) =>
				{
					// On failure the action is not called, but listeners are still notified.
					Debug.LogError("Failed to get player account data for player : " + accountName);
					NotifyDataUpdated();
				}
			);

		}   			
	}

	
	private void LoadPlayerAccount( PlayerAccount account )
	{

		_accounts[ account.playerId ] = account;
				
		// Only the local player's account triggers inventory init and logging metadata.
		if( account.playerId == this.playerId )
		{			
			InventoryHelper.Init();
            LogManager.AddMetadata("Hero", account.selectedHeroId);
            SetLevelAnalytics(account.accountLevel);
			LogManager.PlayerId = playerId;
			if( account.playerName != null )
			{
				LogManager.PlayerName = account.playerName;
			}
		}
	}

	public static void SetLevelAnalytics(int level)
	{
		LogManager.AddMetadata("Level", level.ToString());
		if (Application.isMobilePlatform && GeneratedBuildData.Production )
		{
			// Each level gets its own PlayerPrefs flag, for example fb_level_sent_5, so the
			// Facebook event is logged at most once per level on this device.
			string key = string.Format("fb_level_sent_{0}", level);
			if (PlayerPrefs.GetInt(key, 0) == 0)
			{
				PlayerPrefs.SetInt(key, 1);
				Dictionary<string, object> parameters = new Dictionary<string, object>
				{
					{ AppEventParameterName.Level, level }
				};
				FB.LogAppEvent(AppEventName.AchievedLevel, null, parameters);
			}
		}
	}

	private Dictionary<string, PlayerAccount> _accounts = new Dictionary<string, PlayerAccount>();
}
