using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Created on first access on a GameObject that persists across scene loads, so a replay loaded in
/// the menu is still present in the game scene.
/// </summary>
public class ReplayPlaybackManager : MonoBehaviour
{
	static ReplayPlaybackManager _inst = null;
	public static ReplayPlaybackManager inst
	{
		get
		{
			if(_inst == null)
			{
				GameObject go = KTUtils.AddChild(null, "ReplayPlaybackManager");
				_inst = go.AddComponent<ReplayPlaybackManager>();
				go.AddComponent<DontDestroyOnLoad>();
			}
			return _inst;
		}
	}

    ReplayData _replay;

	bool _running;
	int _currentMessage;

	/// <summary>
	/// Playback only starts if a replay is loaded. The return value says whether playback is marked
	/// running.
	/// </summary>
	public static bool RunReplay()
	{
		if(_inst != null && _inst._replay != null)
		{
			_inst.StartReplay();
		}
		return ReplayRunning;
	}

	public static void ClearReplay()
	{
		if(_inst != null)
		{
			_inst.FinishReplay();
		}
	}

	/// <summary>
	/// Returns null when no replay is loaded.
	/// </summary>
	public static MatchInfo SetupMatch()
	{
		MatchInfo mi = null;
		if(_inst != null && _inst._replay != null)
		{
			mi = _inst.GetMatchInfo();
		}
        return mi;
	}

	public static bool ReplayRunning { get { return _inst != null && _inst._running; } }

    #region Requesting the Replay

    public void LoadReplay(string path) {

        // Replays may only be loaded from MainMenu. The file must exist and end in ".lsr".
        if(KTSingleton<MetagameManager>.inst.MetagameState != MetagameManager.State.MainMenu)
        {
            Debug.LogError("Need to be in Main Menu Metagame State to load replays!");
            return;
        }

        if (!File.Exists(path)) {
			Debug.LogErrorFormat("No file exists at path : {0}", path);
            return;
        }

        FileInfo file = new FileInfo(path);

        // The comparison is case-sensitive, so ".LSR" is rejected.
        if(file.Extension != ".lsr")
        {
            Debug.LogErrorFormat("Replay file needs extension ' {0} ' at path : {1}", ".lsr", path);
            return;
        }

        string json = file.OpenText().ReadToEnd();
        // JSON text of "null" yields null here, while malformed JSON throws from JsonConvert.
        _replay = JsonConvert.DeserializeObject<ReplayData>(json);

        if(_replay == null)
        {
			Debug.LogErrorFormat("Failed to parse replay file at path : {0}", path);
            ClearReplay();
            return;
        }

        // Marked running before the match manager is told to start the replay.
        _running = true;
        ClientMetagameNetworkManager.SubManager<ActiveMatchManager>.inst.StartReplay();
    }

    MatchInfo GetMatchInfo() {

        MatchInfo mi = new MatchInfo(_replay.matchInfo);

        return mi;
    }

	#endregion Requesting the Replay

	#region Processing Messages

	/// <summary>
	/// The match server of the standalone replay match is starting: every recorded hero joins at its
	/// recorded match id, team and hero, in recorded order (the start positions' order), and the
	/// recording drives them from the first message. The Active phase starts from the recorded
	/// random state, as ReplayRecorder took it then.
	/// </summary>
	void StartReplay() {
		_running = true;
		_currentMessage = 0;
		ReplayMatchInfo recordedMatch = _replay.matchInfo;
		GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] += () => Random.state = recordedMatch.randomState;

		MatchInfo match = MetagameNetworkManager.inst.ActiveMatch;
		for (int i = 0; match != null && i < match.players.Count && i < _replay.matchInfo.players.Length; ++i)
		{
			ReplayPlayerInfo recorded = _replay.matchInfo.players[i];
			match.players[i].id = recorded.matchId;
			match.players[i].team = recorded.team;
			match.players[i].hero = recorded.hero;
			// Every recorded hero is seated by its own id; none is filled in as a bot.
			match.players[i].hero.aiDifficulty = AIManager.EDifficultyLevel.Count;
		}
	}

	/// <summary>
	/// From the Active phase on, each frame before the match steps: the recording, not the bots,
	/// steers every hero.
	/// </summary>
	void Update()
	{
		if (!_running || GameStateManager.inst == null || GameStateManager.inst.GameState == null
			|| GameStateManager.inst.CurrentGamePhase < GameStateManager.GamePhase.Active)
		{
			return;
		}

		foreach (HeroState hero in GameStateManager.inst.GameState.heroStates)
		{
			hero.isAiControlled = false;
		}
		UpdateRecordingMessages();
	}

	/// <summary>
	/// Called repeatedly during a match. Leaving the Active phase ends playback.
	/// </summary>
	public void UpdateRecordingMessages()
	{
		if(GameStateManager.inst.CurrentGamePhase == GameStateManager.GamePhase.Active)
		{
			float time = GameStateManager.inst.PhaseTime;

			// process all message that have finished
			// so that our player is in the state they were in at the current time
			if(_currentMessage < _replay.messages.Count)
			{
				ReplayMessage rm = _replay.messages[_currentMessage];
				// Messages must be sorted by gameTime. Every message earlier than the phase time
				// runs in list order. Example: times 0.5, 1.0, 2.0 at phase time 1.2 run the first
				// two and leave the index at 2.
				while(rm.gameTime < time)
				{
					ExecuteReplayMessage(rm);

					++_currentMessage;
					if(_currentMessage >= _replay.messages.Count)
					{
						break;
					}
					rm = _replay.messages[_currentMessage];
				}
			}
		}
		else
		{
			FinishReplay();
		}
	}

	void ExecuteReplayMessage(ReplayMessage rm)
	{
		CharacterState cs = GameStateManager.inst.GetCharacterState(rm.matchId);
		// The flags are tested independently, so one message can apply both a move change and
		// actions.
		if((rm.type & ReplayMessage.Type.MoveControlChange) != 0)
		{
			cs.Control.MoveControl = rm.moveControl;
		}
		if((rm.type & ReplayMessage.Type.Action) != 0)
		{
			// Actions are appended to the character's existing queue rather than replacing it.
			cs.Control.ActionQueue.AddRange(rm.actionMessageQueue);
		}
	}

	void FinishReplay()
	{
		// After this, SetupMatch returns null and ReplayRunning is false.
		_replay = null;
		_running = false;
	}

    #endregion Processing Messages

}
