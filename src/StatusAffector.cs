using System;

/// <summary>
/// A status effect an ability or projectile puts on the characters it affects.
/// </summary>
[Serializable]
public class StatusAffector
{
	public ProtoDataRef effectId;
	public int stacks = 1;
}
