/// <summary>
/// Game data that a chest can drop (a hero, a skin, a currency): the picture its card shows.
/// </summary>
public interface IProtoChestDrop
{
	AssetManagerRef chestDropIcon { get; }
}
