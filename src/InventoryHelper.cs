using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local player's inventory as the screens change it: a grant is added to the account at
/// once and shown as a doober flying to its counter; costs are removed all or nothing.
/// </summary>
public static class InventoryHelper
{
	private static PlayerAccount account;

	/// <summary>
	/// Takes the local player's account, once it is loaded (PlayerAccountManager).
	/// </summary>
	public static void Init()
	{
		account = ClientMetagameNetworkManager.SubManager<PlayerAccountManager>.inst.Account;
	}

	public static void Add( DooberOptions options, DooberFactory.DooberQueueTrigger trigger = DooberFactory.DooberQueueTrigger.Immediate )
	{
		if( account != null && !string.IsNullOrEmpty( options.currencyId ) )
		{
			account.AddToInventory( options.currencyId, options.totalValue );
		}
		DooberFactory.SpawnDoobers( options, trigger );
	}

	public static int Count( ProtoDataRef item )
	{
		int count = 0;
		if( account != null )
		{
			account.inventory.TryGetValue( item.Id, out count );
		}
		return count;
	}

	public static bool RemoveFromInventory( Dictionary<string, int> costs )
	{
		return account != null && account.RemoveFromInventory( costs );
	}
}
