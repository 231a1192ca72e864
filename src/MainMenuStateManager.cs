using System;
using UnityEngine;

/// <summary>
/// Holds the main menu's state (MainMenu scene). Screens set it; StateChanged tells the rest.
/// </summary>
public class MainMenuStateManager : KTSingleton<MainMenuStateManager>
{
	public static class State
	{
		public const EMainMenuState Main = EMainMenuState.Main;
		public const EMainMenuState ChestOpen = EMainMenuState.ChestOpen;
		public const EMainMenuState ConnectingToGame = EMainMenuState.ConnectingToGame;
	}

	public EMainMenuState MainMenuState { get; private set; }

	public event Action<EMainMenuState> StateChanged;

	/// <summary>
	/// The main menu is ready once its scene started: the load screen MetagameManager raised for the
	/// transition is taken away.
	/// </summary>
	void Start()
	{
		LoadScreen.FadeOut();
	}

	public void SetState( EMainMenuState state )
	{
		if( MainMenuState == state )
		{
			return;
		}
		MainMenuState = state;
		if( StateChanged != null )
		{
			StateChanged( state );
		}
	}
}
