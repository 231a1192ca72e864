/*
 * Spawns a HeroPlate bound to each character view and keeps the live plates in a list for lookup
 * and removal.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroPlateMgr : KTSingletonSpawned<HeroPlateMgr>
{
	[SerializeField]
	[PrepopulateComponentInParent]
	private PoolObject poolObject;

	[SerializeField]
	[PrepopulateComponent]
	private Preview preview;

	List<HeroPlate> AllOverlayUIs = new List<HeroPlate>();

	/// <summary>
	/// When spawning completes, tells the loading manager that the overlay manager is live.
	/// </summary>
	public override void OnCreate ()
	{
		base.OnCreate();

		SpawnDone += delegate
		{
			KTSingleton<GameLoadingManager>.inst.TriggerEvent( GameLoadingManager.Event.ProOverlayUIMgrLive );
		};
	}

	public void CreateOverlayUIForPlayer( CharacterView characterView )
	{
		poolObject.SpawnChild<HeroPlate>( preview, delegate(HeroPlate heroPlate) {
			heroPlate.Bind(characterView);
			AllOverlayUIs.Add(heroPlate);
		});
	}

	public void DestroyOverlayUIForPlayer( CharacterView characterView )
	{
		// Despawns only the first plate bound to the view. The list itself changes only through
		// UnRegister.
		foreach( HeroPlate plate in AllOverlayUIs )
		{
			if( plate.View == characterView )
			{
				plate.Despawn();
				break;
			}
		}
	}

	public void UnRegister(HeroPlate proOverlayUI)
	{
		AllOverlayUIs.Remove( proOverlayUI );
	}
}
