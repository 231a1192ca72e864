/// <summary>
/// How a hero or item appears in loadout lists. Development entries are never offered in a match.
/// </summary>
public enum LoadoutAvailability
{
	Normal,
	Hidden,
	Development,
}
