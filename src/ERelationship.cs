/// <summary>
/// How a character stands to the local player: itself, a team mate, an enemy, or not known yet.
/// </summary>
public enum ERelationship
{
	Neutral,
	Local,
	Friendly,
	Hostile,
}
