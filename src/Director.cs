using UnityEngine;

/// <summary>
/// Advances projectiles along their flight, on the server each step and on clients to predict
/// where a projectile is by now.
/// </summary>
public static class Director
{
	/// <summary>
	/// Moves the projectile dtime along its flight. At the end of its flight it stops at B and
	/// waits out its fuse; a pickup stays there. With ricochet, a projectile that bounces off
	/// terrain turns away from the walls it touches.
	/// </summary>
	public static void Predict_Projectile(ProjectileState ps, float dtime, bool ricochet)
	{
		ProtoProjectile data = ps.Data;
		float flightLeft = ps.IsPickup ? ps.timeLeft : ps.timeLeft - data.fuseTime;
		float flight = Mathf.Clamp(flightLeft, 0.0f, dtime);

		ps.pos = ps.pos + ps.vel * flight;
		ps.timeLeft -= dtime;

		if (ricochet && data.HasProperty(ProtoProjectile.Properties.RicochetOffTerrain))
		{
			GameVec pos2, vel2;
			Combat.DoRicochet(ps.pos, ps.vel, ps.radius, GameStateManager.inst.MapHelper.ConsumesProjectilesGrid, out pos2, out vel2);
			ps.pos = pos2;
			ps.vel = vel2;
		}

		if (flightLeft <= dtime)
		{
			ps.vel = GameVec.zero;
			if (ps.IsPickup)
			{
				ps.timeLeft = 0.0f;
			}
		}
	}
}
