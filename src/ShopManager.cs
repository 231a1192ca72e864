/*
 * Collects free gifts and bounty crates using the shop data of the cached player account. Each
 * collect changes local state right away, queues an RPC and opens the chest reward dialog. The RPC
 * result then brings the local copy in line with the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShopManager : ClientMetagameNetworkManager.SubManager<ShopManager>
{
	public PlayerAccountShopGift NextGift
    {
        get
        {
            // currentGiftIndex steps through currentGifts. Once it reaches the count, no gift is
            // left and null is returned.
            if (playerAccount.shop.currentGifts.Count > playerAccount.shop.currentGiftIndex)
                return playerAccount.shop.currentGifts[playerAccount.shop.currentGiftIndex];
            return null;
        }
    }

    public ProtoChest BountyChest
    {
       get
        {
            var bounty = PlayerAccount.ChestBounty.Data<ProtoChestSharedData>();
            return ProtoSingleton<ProtoAvailableChestList>.inst.GetChestWithLevel(bounty, playerAccount.accountLevel);

        }
    }

	public void CollectFreeGift()
    {
		// Read before the index advances, because NextGift then refers to the following gift. A
		// gift must be available when this is called.
		var nextGift = NextGift;

		playerAccount.AddToInventory(nextGift.reward, nextGift.amount);
        playerAccount.shop.currentGiftIndex++;
        if (NextGift != null)
        {
            // The next gift's timer starts now: a minutesToCollect of 30 puts the timestamp 30
            // minutes ahead.
            playerAccount.shop.nextGiftTimestamp = SharedMath.Now + TimeSpan.FromMinutes(NextGift.minutesToCollect);
        }
        this.QueueRpc<PlayerAccountShopCollection>(ClientRpcMethods.CollectFreeGift(), true, (PlayerAccountShopCollection rpcResult) =>
        {
            // The server's gift data replaces the local list only when its refresh timestamp is
            // newer; otherwise the locally advanced index stays.
            if (playerAccount.shop.giftRefreshTimestamp < rpcResult.giftRefreshTimestamp)
            {
                playerAccount.shop.currentGifts.Clear();
                playerAccount.shop.currentGifts.AddRange(rpcResult.currentGifts);
                playerAccount.shop.currentGiftIndex = rpcResult.currentGiftIndex;
                playerAccount.shop.nextGiftTimestamp = rpcResult.nextGiftTimestamp;
                playerAccount.shop.giftRefreshTimestamp = rpcResult.giftRefreshTimestamp;
            }

        }
        );
		if( nextGift.reward.StartsWith( "Chest" ) )
		{
			DialogChestRewards.OpenInventoryChest( nextGift.reward );
		}
	}

	public void CollectBountyCrate()
    {
		// Progress is reset locally first, and the server reply then overwrites these fields.
		playerAccount.shop.bountyCrateProgress = -1;
		playerAccount.shop.bountyCrateFirstWinAvailable = false;
		var bountyChest = BountyChest;
        playerAccount.AddToInventory(bountyChest.id, 1);
        this.QueueRpc<PlayerAccountShopCollection>(ClientRpcMethods.CollectBountyCrate(), true, (PlayerAccountShopCollection rpcResult) =>
        {
            playerAccount.shop.bountyCrateProgress = rpcResult.bountyCrateProgress;
            playerAccount.shop.bountyCrateFirstWinAvailable = rpcResult.bountyCrateFirstWinAvailable;
            playerAccount.shop.bountyCrateRefreshTimestamp = rpcResult.bountyCrateRefreshTimestamp;
     
        }
        );
        DialogChestRewards.OpenInventoryChest(bountyChest.id);
    }

}
