using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the top-level scene flow. Each State loads the scene at its own index in SceneForState,
/// behind the load screen.
/// </summary>
public class MetagameManager : KTSingleton<MetagameManager>
{
	/// <summary>
	/// The order of these values must match SceneForState, because the enum value is used as an
	/// index into it.
	/// </summary>
	public enum State
	{
		Boot,
		Prepare,
		MainMenu,
		Game,
		ServerIdle,
		Transition
	}

	public StateEvents<State> StateEntered = new StateEvents<State>();
	public StateEvents<State> StateExited = new StateEvents<State>();

	private State _MetagameState;
	public State MetagameState
	{
		get { return _MetagameState; }
		// Every state change is also recorded in log metadata under "Scene", so logs show which
		// state they came from.
		private set
		{
			LogManager.AddMetadata("Scene", value.ToString());
			_MetagameState = value;
		}
	}

	public override void Awake()
	{
		base.Awake();
		MetagameState = State.Boot;
	}

	// synchronous
	public void TransitionToPrepare()
	{
		TransitionToState(State.Prepare);
	}

	// asynchronous -- may briefly load the "Transition" scene between states
	public void TransitionToMainMenu()
	{
		// The tutorial sequence is begun even when the transition below is refused or skipped.
		ClientMetagameNetworkManager.SubManager<TutorialSequenceManager>.inst.Begin();
		if(MetagameState == State.ServerIdle)
		{
			UnityEngine.Debug.LogError("Trying to transition to the main menu on the server!");
		}
		else if(MetagameState != State.MainMenu)
		{
			TransitionToState(State.MainMenu);
		}
	}

	public void TransitionToGame()
	{
		// Only a second Game request is rejected here. Any other current state, including
		// ServerIdle, may move to Game.
		if(MetagameState == State.Game)
		{
			UnityEngine.Debug.LogError("Trying to transition to Game from invalid state : "+MetagameState.ToString()+" !");
		}
		else
		{
			// The menu state manager may not exist, for example during boot, so it is only told
			// about the connection if present.
			if(KTSingleton<MainMenuStateManager>.inst != null)
			{
				KTSingleton<MainMenuStateManager>.inst.SetState(MainMenuStateManager.State.ConnectingToGame);
			}

			TransitionToState(State.Game);
		}
	}

	/// <summary>
	/// MetagameState changes at once, but the scene swap is queued. If a transition is already
	/// running, it picks up the queued entry when it finishes.
	/// </summary>
	private void TransitionToState(State nextState)
	{
		State previousState = MetagameState;
		MetagameState = nextState;

		_stateTransitionQueue.Enqueue(MetagameState);
		if (!_transitioning)
		{
			StartCoroutine(ExecuteStateTransition(previousState));
		}
	}

	Queue<State> _stateTransitionQueue = new Queue<State>();
	bool _transitioning;

	IEnumerator ExecuteStateTransition(State previousState)
	{
		_transitioning = true;

		// fade screen to black and don't leave state-local assets on by default
		LoadScreen.FadeIn(-1f);
		// Waits for the fade to black to finish before StateExited fires, so exit handlers run
		// while the screen is hidden.
		while (!LoadScreen.Finished) { yield return null; }
		StateExited.Trigger(previousState);

		State nextState = _stateTransitionQueue.Dequeue();
		float offset = 0.0f;
		float multiplier = 1.0f;

		// The offset and multiplier map this transition onto the progress bar. Prepare fills 0 to
		// 0.5. MainMenu after Boot or Prepare fills 0.5 to 1, so the two look like one bar.
		// Example, MainMenu after Prepare: unload 0.7 to 0.875, load 0.9 to 1.0.
		if(nextState == State.Prepare)
		{
			multiplier = 0.5f;
		}
		else if(nextState == State.MainMenu)
		{
			if (previousState == State.Prepare || previousState == State.Boot)
			{
				offset = 0.5f;
				multiplier = 0.5f;
			}
			else
			{
				offset = 0.0f;
				multiplier = 1.0f;
			}
		}
			
		System.Diagnostics.Stopwatch stopwatchLoadingAnalytics = System.Diagnostics.Stopwatch.StartNew();

		// remove any scene-local pooled objects before we swap
		PanelMaster.UnspawnInstantly();
		PoolsManager.Instance.Reset();
		CanvasManager.Instance.Reset();

		// Load "Transition" level
		string loadingScene = SceneForState[(int)State.Transition];
		// Loading the Transition scene in Single mode destroys the previous scene's objects, so
		// their assets are unreferenced before the unload below.
		UnityEngine.SceneManagement.SceneManager.LoadScene(loadingScene, UnityEngine.SceneManagement.LoadSceneMode.Single);

		// Sanitize in case some asset refs are holding onto dead stuff
		if (PoolsManager.Instance != null) {
			// PoolsManager never destroys itself
			PoolsManager.Instance.SanitizeAll();
		}
		if (Character3dUIRoot.Instance != null)
		{
			Character3dUIRoot.Instance.Destroy();
		}
		StartCoroutine(WaitForAudioBanksUnload(() =>
		{
			// Asynchronously unload the previous scene's resources in a busy-wait loop
			AsyncOperation unloadOp = Resources.UnloadUnusedAssets();
			// The unload covers the lower part of this transition's range and the next-scene load
			// covers the upper part: 0.4 to 0.75, then 0.8 to 1.0, before scaling.
			StartCoroutine(WaitForAsyncOperation(unloadOp, 0.4f * multiplier + offset, 0.75f * multiplier + offset, () =>
			{
				// Asynchronously load the next scene in the queue and clear state
				string sceneToLoadNext = SceneForState[(int)nextState];
				AsyncOperation loadOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneToLoadNext, UnityEngine.SceneManagement.LoadSceneMode.Single);
				StartCoroutine(WaitForAsyncOperation(loadOp, 0.8f * multiplier + offset, 1.0f * multiplier + offset, () =>
				{
					// Cleared before StateEntered fires, so a transition requested by an entry
					// handler starts immediately.
					_transitioning = false;

					// StateEntered is skipped only when the current state is already Prepare and
					// this transition went elsewhere. The queued Prepare follows.
					if(MetagameState != State.Prepare || nextState == MetagameState)
					{
						// This is gross, but let's make sure we don't start preparing if we are just going to prepare again
						StateEntered.Trigger(nextState);
					}

					float totalSeconds = (float)stopwatchLoadingAnalytics.Elapsed.TotalSeconds;
					ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst._analyticsData.LogLoadTime(totalSeconds);

					// Requests made during this transition run one after another, each exiting the
					// state just entered.
					if(!_transitioning && _stateTransitionQueue.Count > 0)
					{
						StartCoroutine(ExecuteStateTransition(nextState));
					}
				})); // WaitForAsyncOperation() to load next level
			})); // WaitForAsyncOperation() for unload
		})); // WaitForAudioBankUnload()
	}

	delegate void AsyncOperationFinishedHandler();
	/// <summary>
	/// Maps the operation's progress from 0 to 1 onto minPercent to maxPercent of the load bar
	/// every frame. The handler runs once isDone is set.
	/// </summary>
	IEnumerator WaitForAsyncOperation(AsyncOperation ao, float minPercent, float maxPercent, AsyncOperationFinishedHandler handler)
	{
		while (!ao.isDone)
		{
			LoadScreen.SetLoadingProgress(Mathf.Lerp(minPercent, maxPercent, ao.progress));
			yield return null;
		}

		handler();
	}

	IEnumerator WaitForAudioBanksUnload(AsyncOperationFinishedHandler handler)
	{
		// The asset manager reset finishes before the character banks unload, and both finish
		// before the handler runs.
		yield return StartCoroutine(AssetManager.ResetToDefaultAssetManager());
		yield return StartCoroutine(GameLoadingManager.UnloadCharacterBanks());
		handler();
	}

	/// <summary>
	/// Indexed by (int)State. Prepare and ServerIdle both use "Empty".
	/// </summary>
	static readonly string[] SceneForState =
	{
		// State.Boot
		"Boot",

		// State.Prepare
		"Empty",

		// State.MainMenu
		"MainMenu",

		// State.Game
		"Game",

		// State.ServerIdle
		"Empty",

		// State.Transition
		"Transition"
	};
}
