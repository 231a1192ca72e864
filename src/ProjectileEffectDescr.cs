using System;

namespace IXTADOR
{
	/// <summary>
	/// One effect of a projectile record: when it plays (a set of EWhen flags), for which source,
	/// within which damage range (0 turns a bound off), the pooled prefab it spawns and the audio it
	/// plays. Without a prefab only the audio plays.
	/// </summary>
	[Serializable]
	public class ProjectileEffectDescr
	{
		[Flags]
		public enum EWhen
		{
			Muzzle = 1,
			ImpactCharacter = 2,
			ImpactTerrain = 4,
			Miss = 8,
			Fuse = 16,
		}

		public enum ESrcFilter
		{
			Any,
			NoSrcId,
			HasSrcId,
		}

		public EWhen When;
		public ESrcFilter SrcFilter;
		public AssetManagerRef Prefab = new AssetManagerRef("");
		public string AudioTrigger;
		public int MinDamage;
		public int MaxDamage;
		public bool CanTriggerMoreThanOnce;

		/// <summary>
		/// Tells this effect from the projectile's other effects in the trigger tables: a hash of
		/// what it is.
		/// </summary>
		public int DescrHandle
		{
			get
			{
				return KTHash.Combine(KTHash.Combine((int)When, (int)SrcFilter, StableHash(Prefab.HasValue ? Prefab.id : "")),
					KTHash.Combine(StableHash(AudioTrigger), MinDamage, MaxDamage));
			}
		}

		static int StableHash(string s)
		{
			int h = 17;
			if (s != null)
			{
				foreach (char c in s)
				{
					h = h * 31 + c;
				}
			}
			return h;
		}
	}
}
