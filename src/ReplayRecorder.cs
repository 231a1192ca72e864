/*
 * Records a match as a replay. StartRecording creates the replay data and hooks the Active game
 * phase, whose start fills in match and player info and writes a first copy to disk. Each
 * UpdateRecording call appends per-character messages for move-direction changes and queued
 * actions. StopRecording writes the final file and drops the shared instance. The replay is saved
 * as indented JSON of fields only, under the persistent data folder, and keeps one file name per
 * replay so later saves overwrite the earlier one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

// aliases
using MsgQueue = System.Collections.Generic.List<ActionMsg>;

public class ReplayRecorder
{
    // Properties
    public static ReplayRecorder inst
    {
        get
        {
            // Created lazily on first access. StopRecording clears _inst, so the next access
            // yields a fresh recorder with an empty move-direction history.
            if (ReplayRecorder._inst == null)
            {
                ReplayRecorder._inst = new ReplayRecorder();
            }
            return ReplayRecorder._inst;
        }
    }

    public static bool ReplayRecording
    {
        // True only while an instance exists and holds replay data, which is from a successful
        // StartRecording until StopRecording.
        get { return _inst != null && _inst._replay != null; }
    }

    public void StartRecording()
    {
        if(Application.platform == RuntimePlatform.OSXEditor ||
           Application.platform == RuntimePlatform.WindowsEditor ||
           TutorialSequenceManager.Active)
        { // don't record in the editor or during the tutorial
            return;
        }

        // No new recording starts while a replay is being played back. Otherwise the replay data
        // is created now, and match info is filled in only once the Active phase begins.
        if (!ReplayPlaybackManager.ReplayRunning)
        {
            _replay = new ReplayData();
            GameStateManager.inst.PhaseStarted[GameStateManager.GamePhase.Active] += OnGameStarted;
        }
    }

    public void StopRecording()
    {
        if (Application.platform == RuntimePlatform.OSXEditor ||
            Application.platform == RuntimePlatform.WindowsEditor)
        { // don't record replays in the editor
            return;
        }

        // Only a recorder that actually started saves. Clearing _inst after the save discards this
        // instance so the next recording starts clean.
        if (_replay != null)
        {
            SaveReplay();
            _replay = null;
            _inst = null;
        }
    }

    private void OnGameStarted()
    {
        // Saving here assigns the replay's file name, so the final save in StopRecording
        // overwrites this same file.
        SetMatchInfo();
        SaveReplay();
    }

    private void SetMatchInfo()
    {
        _replay.matchInfo = new ReplayMatchInfo();
        MatchInfo matchInfo = MetagameNetworkManager.inst.ActiveMatch;
        if (matchInfo != null)
        {
            _replay.matchInfo.id = matchInfo.id;
            _replay.matchInfo.map = matchInfo.map;
            _replay.matchInfo.mode = matchInfo.mode.modeId;
        }

        int numPlayers = GameStateManager.inst.GameState.heroStates.Count;
        // One entry per hero state, in the same order as the game state's list.
        _replay.matchInfo.players = new ReplayPlayerInfo[numPlayers];
        for (int i=0; i<numPlayers; ++i)
        {
            HeroState hero = GameStateManager.inst.GameState.heroStates[i];
            ReplayPlayerInfo playerInfo = new ReplayPlayerInfo(hero);

            // attemp to set the player name from the hero id and team
            foreach(Player player in PlayerManager.inst.AllPlayers)
            {
                if(playerInfo.team == player.team &&
                   playerInfo.hero.heroId == player.heroId)
                {
                    playerInfo.playerName = player.playerName;
                }
            }

            _replay.matchInfo.players[i] = playerInfo;
        }
    }

    public void UpdateRecording()
    {
        // Emits at most one message per character per call, combining a move change and queued
        // actions through the type flags. Nothing is added for a character whose direction is
        // unchanged and whose queue is empty. Needs _replay to be set, so it only works while
        // ReplayRecording is true.
        foreach (CharacterState character in GameStateManager.inst.GameState.characterStates) {
            ReplayMessage message = null;

            GameVec moveDir = character.Control.MoveControl;
            // A character seen for the first time always records its direction. Example: a
            // character holding the same direction across ten frames produces a move message only
            // on the first of them.
            if(!_lastMoveDir.ContainsKey(character.matchId) || _lastMoveDir[character.matchId] != moveDir)
            {
                _lastMoveDir[character.matchId] = moveDir;
                message = new ReplayMessage(GameStateManager.inst.PhaseTime, character.matchId);
                message.type |= ReplayMessage.Type.MoveControlChange;
                message.moveControl = moveDir;
            }

            if (character.Control.ActionQueue.Count > 0)
            {
                if(message == null)
                {
                    message = new ReplayMessage(GameStateManager.inst.PhaseTime, character.matchId);
                }
                message.type |= ReplayMessage.Type.Action;
                // The queue is copied into a new list so that later changes to the character's
                // queue do not alter the recorded message.
                message.actionMessageQueue = new MsgQueue(character.Control.ActionQueue);
            }

            if(message != null)
            {
                _replay.messages.Add(message);
            }
        }
    }

    private void SaveReplay()
    {
        if (!Directory.Exists(REPLAYS_DIR))
        {
            DirectoryInfo info = Directory.CreateDirectory(REPLAYS_DIR);
        }

        // The name is built once per replay from the local time and the match id, as
        // <dir>/<yyyy_MM_dd-HH_mm_ss>-Match_<id>.lsr. "None" is used when match info was never
        // set, as when recording stops before the Active phase.
        if(String.IsNullOrEmpty(_replay.name))
        {
            string matchId = _replay.matchInfo != null ? _replay.matchInfo.id : "None";
            _replay.name = String.Format("{0}/{2}-Match_{1}.{3}",
                                         REPLAYS_DIR, matchId, DateTime.Now.ToString("yyyy_MM_dd-HH_mm_ss"), REPLAYS_EXT);
        }

        WriteReplayToFile(_replay);
    }

    private static void WriteReplayToFile(ReplayData replay)
    {
        string file = replay.name;

        FileStream fs = null;
        try
        {
            if (File.Exists(file))
            {
                fs = File.OpenWrite(file);
            }
            else
            {
                fs = File.Create(file);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception thrown while trying to get file :\n" + e.ToString());
        }

        // A failure to open the file is only logged, and the replay is not written.
        if (fs == null)
        {
            Debug.LogError("Failed to create replay file : " + file);
            return;
        }

        // OpenWrite keeps the old contents of an existing file, so truncating here stops a shorter
        // new JSON from leaving stale bytes at its end.
        fs.SetLength(0);

        StreamWriter streamWriter = new StreamWriter(fs);
        string jsonString = JsonConvert.SerializeObject(replay, Newtonsoft.Json.Formatting.Indented, settings);
        streamWriter.Write(jsonString);
        streamWriter.Close();

        fs.Close();
    }

    /// <summary>
    /// Ignore drops references that would loop back to an object already being serialized, instead
    /// of throwing.
    /// </summary>
    static private JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ContractResolver = ShouldSerializeContractResolver.Instance
    };

    private class ShouldSerializeContractResolver : DefaultContractResolver
    {
        public static readonly ShouldSerializeContractResolver Instance = new ShouldSerializeContractResolver();

        protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Every C# property is excluded, so only fields end up in the replay JSON.
            if (member.MemberType == MemberTypes.Property)
            {
                property.ShouldSerialize = _ =>
                    {
                        return false;
                    };
            }

            return property;
        }
    }

    // Constants
    public static readonly string REPLAYS_DIR = Path.Combine(Application.persistentDataPath, "Replays");
    public const string REPLAYS_EXT = "lsr";

    // Members
    static private ReplayRecorder _inst = null;

    private ReplayData _replay;
    /// <summary>
    /// Last recorded direction for each character, keyed by match id, so move messages are sent
    /// only when the direction changes.
    /// </summary>
    private Dictionary<int, GameVec> _lastMoveDir = new Dictionary<int, GameVec>();
}
