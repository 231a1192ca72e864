/// <summary>
/// Card rarity. Metagame tables indexed by rarity hold one entry per value, None first.
/// </summary>
public enum Rarity
{
	None,
	Common,
	Rare,
	Epic,
	Legendary,
}
