// The master server stand-in (not the game's master server): a console program that speaks the
// game's framing, masking and JSON-RPC on 127.0.0.1, for the game client and the match server.
// Options: -port= (where it listens; the build data's serverPort by default), and the match it
// starts on a match server that announces itself (none without -mode=): -mode=, -options= (the mode's numbers, comma
// separated), -map=, -matchPort=, -players= (the tokens of the humans expected, comma separated;
// none: bots only), -rounds= (matches to run one after another on that server, then quit; 0: keep
// running), -grant= (what every new account starts with, Id:n comma separated: a stand-in
// setting for trying the metagame; no purchase), -modifiers= (the game modifiers of the matches it
// starts and of its events, Id or Id:param comma separated, e.g. Mod_Mirror:Sniper). A line "quit"
// on standard input stops it.
using System;
using System.Threading;

public static class Program
{
	public static int Main(string[] args)
	{
		var options = new MasterOptions(args);
		var master = new Master(options);
		var input = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					master.Stop();
				}
			}
		}) { IsBackground = true };
		input.Start();
		return master.Run() ? 0 : 1;
	}
}

/// <summary>
/// The command line: -name=value pairs.
/// </summary>
public class MasterOptions
{
	public int port = GeneratedBuildData.ServerPort;
	public string mode;
	public float[] modeOptions = new float[0];
	public string map = "Map1";
	public int matchPort = GeneratedBuildData.MinServerPort;
	public string[] players = new string[0];
	public int rounds;
	public string[] grant = new string[0];
	public GameModifier[] modifiers = new GameModifier[0];

	public MasterOptions(params string[] args)
	{
		foreach (string arg in args)
		{
			int eq = arg.IndexOf('=');
			if (!arg.StartsWith("-") || eq < 0)
			{
				throw new ArgumentException("options are -name=value: " + arg);
			}
			string value = arg.Substring(eq + 1);
			switch (arg.Substring(1, eq - 1))
			{
				case "port": port = int.Parse(value); break;
				case "mode": mode = value; break;
				case "options": modeOptions = Array.ConvertAll(Split(value), s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)); break;
				case "map": map = value; break;
				case "matchPort": matchPort = int.Parse(value); break;
				case "players": players = Split(value); break;
				case "rounds": rounds = int.Parse(value); break;
				case "grant": grant = Split(value); break;
				case "modifiers": modifiers = Array.ConvertAll(Split(value), s => new GameModifier { id = s.Split(':')[0], param = s.Contains(':') ? s.Substring(s.IndexOf(':') + 1) : string.Empty }); break;
				default: throw new ArgumentException("unknown option: " + arg);
			}
		}
	}

	static string[] Split(string value)
	{
		return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
	}
}
