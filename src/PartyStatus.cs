/// <summary>
/// Where a party member is: on the party screen, picking a hero, ready, elsewhere in the menus,
/// in a match, or offline.
/// </summary>
public enum PartyStatus
{
	PartyScreen,
	CharacterSelect,
	Ready,
	OtherScreen,
	Battle,
	Offline,
}
