using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// The dedicated match server as a user starts it: the master stand-in, then the game with -server
/// pointed at it. The master starts its match on the server, which plays it, reports the stats,
/// is terminated and idles; when the master goes, the server quits.
/// </summary>
public class ServerTests
{
	/// <summary>A port free on 127.0.0.1 now (other runs of these tests may be going on beside).</summary>
	internal static int FreePort()
	{
		var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	static string Server(string folder, int masterPort)
	{
		return HostRun.RunIn(folder, "-server -masterAddr=127.0.0.1 -masterPort=" + masterPort + " -instanceId=1");
	}

	[Fact]
	public void ABotsMatchEndsWithItsStatsAtTheMasterAReplayAndTheServerIdle()
	{
		string mode = "Deathmatch", map = "Map1", stat = "Kills 1";
		string folder = Directory.CreateTempSubdirectory("server").FullName;
		int port = FreePort();
		using (MasterRun master = MasterRun.Master("-port=" + port + " -mode=Deathmatch -options=45,1 -map=Map1 -matchPort=" + FreePort() + " -rounds=1"))
		{
			string output = Server(folder, port);

			Assert.Contains("[master] match server 1 is idle", master.Output);
			Assert.Contains("heartbeat Match1: {\"Running\":true,\"NumHumanPlayers\":0}", master.Output);
			Assert.Contains("mode " + mode + ", map " + map, master.Output);
			Assert.Contains(stat, master.Output);
			Assert.Equal(6, master.Output.Split('\n').Count(l => l.Contains(", bot): place ")));
			Assert.Contains("[master] terminating the match on match server 1", master.Output);
			Assert.Contains("[host] scene Empty loaded", output.Substring(output.IndexOf("[host] scene Game loaded")));

			JObject replay = JObject.Parse(File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "PersistentData", "Replays"), "*-Match_Match1.lsr").Single()));
			Assert.Equal(map, (string)replay["matchInfo"]["map"]);
			Assert.Equal(6, ((JArray)replay["matchInfo"]["players"]).Count);
			Assert.Contains(((JArray)replay["messages"]).Select(m => (int)m["matchId"]), id => id == 5);

			string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Logs"), "log_000#*.txt").Single());
			Assert.Contains("[white] [host] scene Game loaded", log);
		}
	}

	/// <summary>A UNET frame to the match server: [length][message id][payload]; the bind message carries the player's token.</summary>
	static TcpClient Bind(int port, string token)
	{
		var tcp = new TcpClient();
		for (int i = 0; !tcp.Connected; i++)
		{
			try { tcp.Connect("127.0.0.1", port); }
			catch (SocketException) when (i < 100) { Thread.Sleep(200); }
		}
		byte[] name = Encoding.UTF8.GetBytes(token);
		var frame = new MemoryStream();
		var w = new BinaryWriter(frame);
		w.Write(name.Length + 3);
		w.Write(KTNetworkManager.BindPlayerMessageId);
		w.Write((byte)name.Length);
		w.Write(name);
		tcp.GetStream().Write(frame.ToArray());
		return tcp;
	}

	/// <summary>Reads the server's frames until one has the message id given (true; Owner: the connection owns its player) or the server closes it (false).</summary>
	static bool ReadUntil(TcpClient tcp, short wanted)
	{
		var reader = new BinaryReader(tcp.GetStream());
		tcp.ReceiveTimeout = 30000;
		try
		{
			while (true)
			{
				int length = reader.ReadInt32();
				short msgType = reader.ReadInt16();
				reader.ReadBytes(length - 2);
				if (msgType == wanted) return true;
			}
		}
		catch (EndOfStreamException)
		{
			return false;
		}
	}

	[Fact]
	public void AnAbsentPlayerAndALeaverArePlayedByBotsAndAWrongTokenIsTurnedAway()
	{
		string folder = Directory.CreateTempSubdirectory("server").FullName;
		int port = FreePort(), matchPort = FreePort();
		using (MasterRun master = MasterRun.Master("-port=" + port + " -mode=Deathmatch -options=20,2 -map=Map1 -matchPort=" + matchPort + " -players=p1,ghost -rounds=1"))
		{
			Task<string> server = Task.Run(() => Server(folder, port));
			Assert.True(master.WaitFor("[master] starting Match1"));

			using (TcpClient intruder = Bind(matchPort, "nobody"))
			{
				Assert.False(ReadUntil(intruder, MsgType.Owner));
			}
			using (TcpClient p1 = Bind(matchPort, "p1"))
			{
				Assert.True(ReadUntil(p1, MsgType.Owner));
			}
			Assert.True(master.WaitFor("[master] player p1 left the match on match server 1"));

			string output = server.Result;
			Assert.Contains("Player with token ' nobody ' attempted to connect with invalid token", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Logs")).Single()));
			Assert.Contains("p1 (Sniper, human): place ", master.Output);
			Assert.Contains("ghost (Sniper, human): place ", master.Output);
			Assert.Contains("[master] terminating the match", master.Output);
			Assert.Contains("[host] scene Empty loaded", output.Substring(output.IndexOf("[host] scene Game loaded")));
		}
	}

	/// <summary>
	/// A player who binds in the countdown, when a bot already steers its hero, and sends nothing is
	/// kicked as idle (PlayerProxy's disconnect message) after the tuning's DisconnectTime, here
	/// lowered in the data of a copy of the build: the bot's last move does not carry on.
	/// </summary>
	[Fact]
	public void AnIdlePlayerWhoTakesItsHeroFromABotIsKicked()
	{
		string build = Directory.CreateTempSubdirectory("build").FullName;
		foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(build, Path.GetRelativePath(AppContext.BaseDirectory, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		string tuning = Path.Combine(build, "Resources", "ProtoGameTuningLibrary.json");
		File.WriteAllText(tuning, File.ReadAllText(tuning).Replace("\"DisconnectTime\": 120", "\"DisconnectTime\": 1"));
		int port = FreePort(), matchPort = FreePort();
		using (MasterRun master = MasterRun.Master("-port=" + port + " -mode=Deathmatch -options=20,100 -map=Map1 -matchPort=" + matchPort + " -players=p1 -rounds=1"))
		using (var server = new MasterRun(Path.Combine(build, "Host.dll"), "-server -masterAddr=127.0.0.1 -masterPort=" + port))
		{
			Assert.True(master.WaitFor("[master] starting Match1"));
			Thread.Sleep(1500);
			using (TcpClient p1 = Bind(matchPort, "p1"))
			{
				Assert.True(ReadUntil(p1, PlayerProxy.DisconnectMsgId));
			}
		}
	}

	/// <summary>
	/// BlastAndGrab in one process, as the server's managers run it (statistics by player): a gem
	/// lands within its travel range, a hero on a landed gem carries it, a killed carrier drops its
	/// gems, and a team leading with GemsToWin wins once the win countdown is over.
	/// </summary>
	[Fact]
	public void BlastAndGrabGemsAreCarriedDroppedOnDeathAndALeadWins()
	{
		Resolver resolver = MatchTests.Setup("BlastAndGrab", "Map_BlastAndGrab1", AIManager.EDifficultyLevel.Normal, 1, 1, 1);
		MatchStatsTracker stats = resolver.gameObject.AddComponent<MatchStatsTracker>();
		PlayerManager players = new GameObject("PlayerManager").AddComponent<PlayerManager>();
		GameStateManager gsm = GameStateManager.inst;
		foreach (HeroState hs in gsm.GameState.heroStates)
		{
			Player player = new GameObject("Player", typeof(NetworkIdentity), typeof(PlayerProxy), typeof(Player)).GetComponent<Player>();
			player.Networkid = hs.matchId;
			player.Networkteam = hs.team;
			players.Register(player);
		}
		var mode = (BlastAndGrabModeState)gsm.GameState.gameModeState;
		MatchTests.Run(resolver, 9);
		// A gem lands at most the top of its travel range (2.4) from where it starts.
		Assert.All(gsm.GameState.projectiles.FindAll(p => p.IsPickup), p => Assert.True(GameVec.Distance(p.A, p.B) <= 2.41f));

		HeroState carrier = gsm.GetHeroState(0), enemy = gsm.GetHeroState(3);
		carrier.pos = gsm.GameState.projectiles.Find(p => p.IsPickup && p.vel == GameVec.zero).pos;
		MatchTests.Run(resolver, 0.05f);
		int carried = mode.playerScores[0];
		Assert.True(carried >= 1);
		Assert.Equal(carried, stats.GetMatchStats().players[0].GetInt(MatchStatType.BGOrbsCollected));

		int gems = gsm.GameState.projectiles.Count(p => p.IsPickup);
		resolver.DamageCharacter(carrier, enemy, 100000);
		Assert.Equal(0, mode.playerScores[0]);
		Assert.Equal(gems + carried, gsm.GameState.projectiles.Count(p => p.IsPickup));

		MatchTests.Run(resolver, 300);
		Assert.True(resolver.gameConcluded);
		Assert.Equal(mode.teamGems[0] > mode.teamGems[1] ? 0 : 1, stats.GetMatchStats().result);
	}
}
