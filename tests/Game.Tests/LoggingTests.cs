/*
 * Checks how Debug routes an error and how the host keeps its log files. An error reaches the
 * engine log when the filter controller passes it, and Debug.logCallback when the controller
 * blocks it. The default filter table has one entry per filter type. The host's files in Logs are
 * named by the next free number, and the oldest is pruned past a thousand; the last two tests see
 * this through a real host process started by HostRun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LoggingTests
{
	/// <summary>
	/// CheckFilter returns whatever the test sets in print, so flipping print moves the next error
	/// from the console to the callback.
	/// </summary>
	class Filter : Debug.iDebugController
	{
		public bool print;
		public bool CheckFilter(Enum filter, out Color color)
		{
			color = Color.white;
			return print;
		}
	}

	[Fact]
	public void ErrorGoesToTheConsoleOrElseToTheLogCallback()
	{
		var onConsole = new List<string>();
		var handed = new List<string>();
		Application.LogCallback engine = (message, stack, type) => onConsole.Add(message);
		Debug.LogCallback callback = (filter, stack, message) => handed.Add(filter + " " + message);
		var filter = new Filter { print = true };
		// filterInstance is static and shared, so the finally block below puts it back to null.
		Debug.filterInstance = filter;
		Application.logMessageReceivedThreaded += engine;
		Debug.logCallback += callback;
		try
		{
			Debug.LogError("printed error");
			filter.print = false;
			Debug.LogError("kept off error");
		}
		finally
		{
			Debug.filterInstance = null;
			Application.logMessageReceivedThreaded -= engine;
			Debug.logCallback -= callback;
		}
		Assert.Contains("printed error", onConsole);
		Assert.DoesNotContain("kept off error", onConsole);
		// The callback entry is the filter followed by the message, so the blocked error arrives
		// tagged logError.
		Assert.Contains("logError kept off error", handed);
		Assert.DoesNotContain("logError printed error", handed);
	}

	[Fact]
	public void DefaultFiltersHaveAnEntryPerFilterType()
	{
		// Ordering the keys and comparing them with every enum value proves exactly one entry per
		// filter type, with none missing and no extras.
		Assert.Equal(Enum.GetValues<LogFilterType>(), LogFilterCollection.filtersDict.Keys.OrderBy(k => k));
	}

	[Fact]
	public void BootLinesAndAnInputThreadLineReachTheLogFile()
	{
		string folder = Directory.CreateTempSubdirectory("host").FullName;
		// HostRun waits a second on each blank line, which gives the host time to boot before the
		// text line arrives; quit then ends it.
		string output = HostRun.RunIn(folder, "-server", "", "", "log from the input thread", "", "quit");
		Assert.Contains("[host] scene ServerBoot loaded", output);
		// Single proves that a fresh Logs folder holds exactly one file and that its number is
		// 000.
		string text = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Logs"), "log_000#*.txt").Single());
		Assert.Contains("[white] [host] scene ServerBoot loaded", text);
		Assert.Contains("[white] from the input thread", text);
	}

	[Fact]
	public void NextLogFileFollowsTheHighestAndTheOldestBeyondAThousandGo()
	{
		string folder = Directory.CreateTempSubdirectory("host").FullName;
		string logs = Directory.CreateDirectory(Path.Combine(folder, "Logs")).FullName;
		// Files 000 through 1000 make 1001; the host must write 1001 after the highest and delete
		// only the oldest, 000.
		for (int i = 0; i <= 1000; i++)
		{
			File.WriteAllText(Path.Combine(logs, string.Format("log_{0:000}#1.txt", i)), "");
		}
		HostRun.RunIn(folder, "-server", "", "quit");
		Assert.False(File.Exists(Path.Combine(logs, "log_000#1.txt")));
		Assert.True(File.Exists(Path.Combine(logs, "log_001#1.txt")));
		Assert.Contains("[host] scene ServerBoot loaded", File.ReadAllText(Directory.GetFiles(logs, "log_1001#*.txt").Single()));
	}
}
