using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A projectile or pickup in flight: fired by srcMatchId from A toward B. It moves at vel until
/// its flight ends, waits out its fuse at the end point, then finishes. A pickup lands at B and
/// stays until grabbed.
/// </summary>
[Serializable]
public class ProjectileState : ICloneable
{
	public int id;
	public string protoId;
	public string abilityId;
	public int srcMatchId;
	public int team;
	public int actionHandle;
	public int projectileHandle;
	public int collisionId;

	public GameVec A;
	public GameVec B;
	public GameVec pos;
	public GameVec vel;
	public float timeLeft;
	public bool HasFinished;

	/// <summary>
	/// The characters this projectile already hit; each is hit once.
	/// </summary>
	public List<int> hitIds = new List<int>();

	[NonSerialized]
	public bool hasImpactedSomething;

	[NonSerialized]
	public bool isLocalProjectile;

	public ProtoProjectile Data
	{
		get
		{
			return ProtoDatabase.Get<ProtoProjectile>(protoId);
		}
	}

	public bool IsPickup
	{
		get
		{
			return Data.type == ProtoProjectile.Type.Pickup;
		}
	}

	/// <summary>
	/// Past its flight and waiting at the end point for its fuse.
	/// </summary>
	public bool isFuse
	{
		get
		{
			return !IsPickup && timeLeft <= Data.fuseTime;
		}
	}

	/// <summary>
	/// At rest at the end of its flight: waiting out its fuse, or a pickup that has landed.
	/// </summary>
	public bool isRestitution
	{
		get
		{
			return IsPickup ? pos == B : isFuse;
		}
	}

	public float radius
	{
		get
		{
			return Data.radius;
		}
	}

	public float radiusSoft
	{
		get
		{
			return Data.RadiusSoft;
		}
	}

	/// <summary>
	/// Wire order: id, protoId, abilityId, srcMatchId, team, the three handles, A, B, pos, vel,
	/// timeLeft, HasFinished. Read consumes the same order.
	/// </summary>
	public void Write(BinaryWriter writer)
	{
		writer.Write(id);
		writer.Write(protoId);
		writer.Write(abilityId ?? string.Empty);
		writer.Write(srcMatchId);
		writer.Write(team);
		writer.Write(actionHandle);
		writer.Write(projectileHandle);
		writer.Write(collisionId);
		A.Write(writer);
		B.Write(writer);
		pos.Write(writer);
		vel.Write(writer);
		writer.Write(timeLeft);
		writer.Write(HasFinished);
	}

	public static ProjectileState Read(BinaryReader reader)
	{
		ProjectileState ps = new ProjectileState();
		ps.id = reader.ReadInt32();
		ps.protoId = reader.ReadString();
		ps.abilityId = reader.ReadString();
		ps.srcMatchId = reader.ReadInt32();
		ps.team = reader.ReadInt32();
		ps.actionHandle = reader.ReadInt32();
		ps.projectileHandle = reader.ReadInt32();
		ps.collisionId = reader.ReadInt32();
		ps.A.Read(reader);
		ps.B.Read(reader);
		ps.pos.Read(reader);
		ps.vel.Read(reader);
		ps.timeLeft = reader.ReadSingle();
		ps.HasFinished = reader.ReadBoolean();
		return ps;
	}

	public override bool Equals(object obj)
	{
		ProjectileState rhs = obj as ProjectileState;
		return rhs != null && id == rhs.id && protoId == rhs.protoId && srcMatchId == rhs.srcMatchId && team == rhs.team &&
			actionHandle == rhs.actionHandle && projectileHandle == rhs.projectileHandle && collisionId == rhs.collisionId &&
			A == rhs.A && B == rhs.B && pos == rhs.pos && vel == rhs.vel && timeLeft == rhs.timeLeft && HasFinished == rhs.HasFinished;
	}

	public override int GetHashCode()
	{
		return id;
	}

	public object Clone()
	{
		ProjectileState ps = (ProjectileState)MemberwiseClone();
		ps.hitIds = new List<int>(hitIds);
		return ps;
	}
}
