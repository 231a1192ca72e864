using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>Starts the game as a user does (the start, Host.dll) with options and input lines; returns what it printed.</summary>
public static class HostRun
{
	public static string Run(string arguments, params string[] input)
	{
		return RunIn(Directory.CreateTempSubdirectory("host").FullName, arguments, input);
	}

	/// <summary>Runs in the given working folder. A blank input line waits a second (the game ignores it).</summary>
	public static string RunIn(string folder, string arguments, params string[] input)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + arguments)
		{
			WorkingDirectory = folder,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		using (Process process = Process.Start(info))
		{
			var output = process.StandardOutput.ReadToEndAsync();
			var error = process.StandardError.ReadToEndAsync();
			foreach (string line in input)
			{
				process.StandardInput.WriteLine(line);
				if (line.Length == 0) Thread.Sleep(1000);
			}
			if (!process.WaitForExit(60000))
			{
				process.Kill(true);
				throw new TimeoutException("the game did not quit: " + output.Result);
			}
			return output.Result + error.Result;
		}
	}
}
