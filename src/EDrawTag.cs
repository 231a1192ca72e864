/// <summary>
/// What an overlay shape stands for: the ability's main shape, a secondary part (a lob arc), a
/// charge path, or a range/collision radius common to every overlay.
/// </summary>
public enum EDrawTag
{
	Main,
	Secondary,
	Charge,
	CommonRadius,
}
