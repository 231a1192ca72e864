/// <summary>
/// Card rarity. Tables indexed by rarity hold one entry per value, in this order: None last.
/// </summary>
public enum Rarity
{
	Common,
	Rare,
	Epic,
	Legendary,
	None,
}
