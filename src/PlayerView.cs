/// <summary>
/// The view of a player's hero: a CharacterView bound to the player's match id.
/// </summary>
public class PlayerView : CharacterView
{
	public Player player { get; private set; }

	public HeroState heroState
	{
		get
		{
			return characterState as HeroState;
		}
	}

	public void Bind(Player player)
	{
		this.player = player;
		Bind(player.id);
	}
}
