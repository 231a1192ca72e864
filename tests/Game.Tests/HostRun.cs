using System;
using System.Diagnostics;
using System.IO;

/// <summary>Starts the game as a user does (the start, Host.dll) with options and input lines; returns what it printed.</summary>
public static class HostRun
{
	public static string Run(string arguments, params string[] input)
	{
		string folder = Directory.CreateTempSubdirectory("host").FullName;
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
			foreach (string line in input) process.StandardInput.WriteLine(line);
			if (!process.WaitForExit(60000))
			{
				process.Kill(true);
				throw new TimeoutException("the game did not quit: " + output.Result);
			}
			return output.Result + error.Result;
		}
	}
}
