/// <summary>Finds a UI element of the game screen (the tutorial points at it).</summary>
public interface IUIElementFinder
{
	UIGameElement GetElement();
}
