/*
 * A spawned effect is placed by one of the three Bind methods, which all end in Begin: it resets
 * age, builds the visual context from the serialized Parameters and plays the audio. OnTick
 * advances age on each Tick, follows the bound view if there is one, and despawns the effect once
 * Duration is reached.
 */
using UnityEngine;

namespace IXTADOR
{
	/// <summary>
	/// A pooled effect of a projectile (muzzle flash, impact, miss, fuse): placed at the
	/// projectile, the hit character or the hit cell, it plays its audio and despawns after its
	/// parameters' duration. Following a character keeps it on that character's view.
	/// </summary>
	public class ProjectileEffect : PoolObject
	{
		public VisualEffectParameters Parameters = new VisualEffectParameters();

		public VisualEffectContext Context { get; private set; }
		public ProjectileEffectDescr Descr { get; private set; }
		public int ProjectileId { get; private set; }

		float age;

		public override void OnCreate()
		{
			base.OnCreate();
			// OnCreate runs once per pooled instance, so the handler is not added again on each
			// spawn.
			Tick += OnTick;
		}

		public void BindPosition(ProjectileEffectDescr descr, ProjectileState ps)
		{
			Begin(descr, ps, KTTransform.GameToWorld(ps.pos), null);
		}

		public void BindCharacter(ProjectileEffectDescr descr, ProjectileState ps, int matchId)
		{
			CharacterState cs = GameStateManager.inst.GetCharacterState(matchId);
			Vector3 pos = cs != null ? KTTransform.GameToWorld(cs.pos) : KTTransform.GameToWorld(ps.pos);
			Transform bound = null;
			// If several views share the match id, the last one found wins; with none, the effect
			// stays at pos.
			foreach (CharacterView view in Object.FindObjectsOfType<CharacterView>())
			{
				if (view.MatchId == matchId)
				{
					bound = view.transform;
				}
			}
			Begin(descr, ps, pos, bound);
		}

		public void BindTerrain(ProjectileEffectDescr descr, ProjectileState ps, Coord2 coord)
		{
			Begin(descr, ps, KTTransform.CoordToWorld(coord), null);
		}

		public static void DoAudio(ProjectileEffectDescr descr, ProjectileState ps, Vector3 pos)
		{
			if (!string.IsNullOrEmpty(descr.AudioTrigger) && KTSingleton<AudioMgr>.inst != null)
			{
				KTSingleton<AudioMgr>.inst.MaybeTrigger(descr.AudioTrigger, pos);
			}
		}

		void Begin(ProjectileEffectDescr descr, ProjectileState ps, Vector3 pos, Transform bound)
		{
			Descr = descr;
			ProjectileId = ps.id;
			age = 0.0f;

			Context = new VisualEffectContext(Parameters);
			Context.Pos1 = new VisualEffectContext.PosBinding { Pos = pos, BoundTransform = bound };
			Context.Pos2 = Context.Pos1;
			// A zero velocity has no direction to look along, so the identity rotation is used.
			Context.Rotation = ps.vel != GameVec.zero ? KTTransform.GameToLook(ps.vel) : Quaternion.identity;
			Context.MovementMode = Parameters.MovementMode;
			Context.MoveDuration = Parameters.MoveDuration;

			transform.position = pos;
			transform.rotation = Context.Rotation;
			DoAudio(descr, ps, pos);
		}

		void OnTick(float dtime)
		{
			if (Descr == null)
			{
				return;
			}
			age += dtime;
			if (Context.Pos1.BoundTransform != null)
			{
				transform.position = Context.Pos1.BoundTransform.position + Context.Pos1.BoundOffset;
			}
			if (age >= Parameters.Duration)
			{
				// Clearing Descr makes later ticks return early, so Despawn is asked for only
				// once; Begin sets it again on the next spawn.
				Descr = null;
				Despawn();
			}
		}
	}
}
