/*
 * Marks an FMOD listener slot as present while this spawnable is active. The slot is set after
 * EnforceLibraryOrder when spawning starts, and cleared when despawn finishes; ListenerNumber must
 * index HasListener.
 */
using UnityEngine;

namespace FMODUnity
{
    public class StudioListenerSpawnable : Spawnable
    {
        public int ListenerNumber;

        public override void OnCreate()
        {
            base.OnCreate();
            SpawnStart += OnSpawnStart;
            DespawnDone += OnDespawnDone;
        }

        private void OnSpawnStart()
        {
            RuntimeUtils.EnforceLibraryOrder();
            RuntimeManager.HasListener[ListenerNumber] = true;
        }

        private void OnDespawnDone()
        {
            RuntimeManager.HasListener[ListenerNumber] = false;
        }
    }
}
