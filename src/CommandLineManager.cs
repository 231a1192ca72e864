/*
 * Holds launch settings for the process. Defaults are set first, then each recognized command-line
 * argument overrides one of them, and the results are exposed as read-only properties. isMuted can
 * also be set later. The shared instance is built the first time Instance is read, so parsing
 * happens once, at construction.
 */
using UnityEngine;

public class CommandLineManager {
	public bool isServer { get; private set; }
	public bool isFreshPlayerAccount { get; private set; }
	public string instanceId { get; private set; }
	public string networkAddress { get; private set; }
	public int? networkPort { get; private set; }
	public string teamsInfo { get; private set; }
	public string masterAddress { get; private set; }
	public int? masterPort { get; private set; }
	public string matchId { get; private set; }
	public string playerName { get; private set; }

	bool _aiControlled = false;
	public bool _autoPartyLeader = false;
	string _heroID = System.String.Empty;
	int _clientsPerParty = 0;

	public bool aiControlled {
		get {
			return _aiControlled;
		}
	}

	public bool autoPartyLeader {
		get {
			return _autoPartyLeader;
		}
	}

	/// <summary>
	/// True when either integration-test flag, -aicontrolled or -autopartyleader, was given.
	/// </summary>
	public bool integrationTest {
		get {
			return aiControlled || autoPartyLeader;
		}
	}

    public bool isMuted { get; set; }

	public string heroID {
		get {
			return _heroID;
		}
	}

	public int clientsPerParty {
		get {
			return _clientsPerParty;
		}
	}

	private static CommandLineManager _instance = null;
	/// <summary>
	/// Created on first read; the public constructor still lets other code build separate
	/// instances, each of which re-reads the command line.
	/// </summary>
	public static CommandLineManager Instance {
		get{
			if (_instance == null) {
				_instance = new CommandLineManager ();
			}
			return _instance;
		}
	}

	public CommandLineManager() {
		// Defaults must run before parsing so that any option absent from the command line keeps
		// its default.
		SetDefaults ();
		SetFromCommandLine ();
	}

	void SetDefaults() {
		isServer = false;
		isFreshPlayerAccount = false;
		instanceId = "-1";
		networkAddress = null;
		networkPort = null;
		teamsInfo = System.String.Empty;
		masterAddress = null;
		masterPort = null;
		matchId = System.String.Empty;
        playerName = null;
		
		_aiControlled = false;
		_autoPartyLeader = false;
		_heroID = System.String.Empty;
		_clientsPerParty = 0;

        isMuted = false;
	}

	void SetFromCommandLine() {
        string[] arg = new string[0];

        // On Android no arguments are read, so every setting stays at its default.
        if (Application.platform != RuntimePlatform.Android) {
            arg = System.Environment.GetCommandLineArgs();
        }


        // Arguments are matched case-sensitively and each takes the first branch that fits. Value
        // options take everything after the prefix, so "-port=7777" gives networkPort 7777, while
        // a non-numeric port or count makes Convert.ToInt32 throw out of the constructor. A later
        // duplicate overwrites an earlier one. Prefix-matched flags such as -aicontrolled are
        // still set when extra text follows them.
        foreach (string argument in arg) {
			if( argument.Equals("-server")) isServer = true;
			else if( argument.Equals("-isFreshPlayerAccount")) isFreshPlayerAccount = true;
			else if( argument.StartsWith("-instanceId=")) instanceId = argument.Substring(12);
			else if( argument.StartsWith("-addr=")) networkAddress = argument.Substring(6);
			else if( argument.StartsWith("-port=")) networkPort = System.Convert.ToInt32(argument.Substring(6));
			else if( argument.StartsWith("-players=")) teamsInfo = argument.Substring(9);
			else if( argument.StartsWith("-masterAddr=")) masterAddress = argument.Substring(12);
			else if( argument.StartsWith("-masterPort=")) masterPort = System.Convert.ToInt32(argument.Substring(12));
			else if( argument.StartsWith("-matchId=")) matchId = argument.Substring(9);
			else if( argument.StartsWith("-playername=")) playerName = argument.Substring(12);

			//Integration Test related:
			else if( argument.StartsWith("-aicontrolled")) _aiControlled = true;
			else if( argument.StartsWith("-autopartyleader")) _autoPartyLeader = true;
			else if( argument.StartsWith("-heroid=")) _heroID = argument.Substring(8);
			else if( argument.StartsWith("-clientsPerParty=")) _clientsPerParty = System.Convert.ToInt32(argument.Substring(17));
			else if( argument.StartsWith("-muted")) isMuted = true;
		}
	}
}
