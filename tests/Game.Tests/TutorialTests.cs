using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The tutorial: its phases and steps, the sequence runner and its saved progress.</summary>
[Collection("Engine")]
public class TutorialTests
{
	/// <summary>
	/// A phase starts its steps in order, one at a time: a later step whose condition already holds
	/// waits for the one before it, which finishes only when its own condition holds.
	/// </summary>
	[Fact]
	public void APhaseRunsItsStepsInOrderAndEachFinishesOnItsCondition()
	{
		MatchTests.Setup("Deathmatch", "TDMOLD_M1");
		var go = new GameObject("Phase");
		Scenes.BuildTutorialPhase(go, "{\"steps\": [{\"m_Script\": \"TSWaitForEnemyDeath\", \"_matchId\": 3}, {\"m_Script\": \"TSWaitForEnemyDeath\", \"_matchId\": 4}]}");
		var phase = go.GetComponent<TutorialPhase>();
		TSWaitForEnemyDeath[] steps = go.GetComponents<TSWaitForEnemyDeath>();

		GameStateManager.inst.GetHeroState(4).hp = new StatScalar(0);
		for (int i = 0; i < 5; i++) phase.UpdatePhase();
		Assert.False(steps[0].Finished);
		Assert.False(steps[1].Started);

		GameStateManager.inst.GetHeroState(3).hp = new StatScalar(0);
		for (int i = 0; i < 3; i++) phase.UpdatePhase();
		Assert.True(steps[0].Finished && steps[1].Finished);
		Assert.True(phase.Finished);
		UnityEngine.Object.DestroyImmediate(go);
	}

	/// <summary>
	/// A new account starts the first sequence whose prerequisites are met (IntroTutorial, though
	/// listed second): its name dialog refuses an empty name and closes on a name. The finished
	/// sequence is saved on the master, so the next start goes on with the next sequence.
	/// </summary>
	[Fact]
	public void ANewAccountEntersItsNameAndTheNextStartResumesAfterTheFinishedSequence()
	{
		const string dialog = "DialogCanvas/Dialogs/DialogNameEnter(Clone)";
		using (MasterRun master = MasterRun.Master())
		{
			string folder = Directory.CreateTempSubdirectory("tutorial").FullName;
			string first = RunClient(folder, "type " + dialog + "/inputFieldName", "tap " + dialog + "/buttonConfirm", "", "dump",
				"type " + dialog + "/inputFieldName Ann", "tap " + dialog + "/buttonConfirm", "", "", "dump");
			string[] dumps = first.Split("[host] scene MainMenu\n");
			Assert.Contains("TutorialPhase_EnterName [TutorialPhase, TSEnterPlayerName]", dumps[1]);
			Assert.Contains("DialogNameEnter(Clone)", dumps[1]);
			Assert.DoesNotContain("DialogNameEnter(Clone)", dumps[2]);
			Assert.Contains("TutorialPhase_MatchIntro", dumps[2]);

			string next = RunClient(folder, "dump");
			Assert.DoesNotContain("DialogNameEnter(Clone)", next);
			Assert.Contains("TutorialPhase_MatchIntro [TutorialPhase, TSHandleTutorialMatchIntro]", next);
		}
	}

	/// <summary>
	/// Runs a client in the folder (so with the account its earlier runs made there): once its main
	/// menu is up, sends the lines (a blank one waits a second), then quits; returns what it printed.
	/// </summary>
	static string RunClient(string folder, params string[] lines)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
		{
			WorkingDirectory = folder,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		var output = new StringBuilder();
		using (Process client = Process.Start(info))
		{
			client.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
			client.BeginOutputReadLine();
			for (int i = 0; i < 600 && !Printed(output).Contains("[host] scene MainMenu loaded"); i++) Thread.Sleep(100);
			Thread.Sleep(1000);
			foreach (string line in lines)
			{
				if (line.Length == 0) Thread.Sleep(1000);
				else client.StandardInput.WriteLine(line);
			}
			Thread.Sleep(1000);
			client.StandardInput.WriteLine("quit");
			if (!client.WaitForExit(30000)) client.Kill(true);
			client.WaitForExit();
		}
		return Printed(output);
	}

	static string Printed(StringBuilder output)
	{
		lock (output) return output.ToString();
	}
}
