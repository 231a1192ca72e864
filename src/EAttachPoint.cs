/// <summary>
/// Attachment slot identifiers, with NULL first, so it is the default value.
/// </summary>
public enum EAttachPoint
{
	NULL,
	MountRight,
	MountLeft,
	Heart,
	Knob,
	Head,
	LowerLeftArm,
	LowerRightArm,
	rCleatFront,
	rCleatBack,
	lCleatFront,
	lCleatBack,
	AttachPoint_1_Spawner,
}
