using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// A program of the build run as a user runs it, alongside others: the master stand-in
/// (MasterServer.dll, on the build data's port) or a game client (Host.dll, in its own folder, so
/// with its own account). Lines go to its standard input while it runs; WaitFor waits for what it prints.
/// </summary>
public sealed class MasterRun : IDisposable
{
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();

	internal MasterRun(string dll, string arguments)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + arguments)
		{
			WorkingDirectory = Directory.CreateTempSubdirectory("run").FullName,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		process = new Process { StartInfo = info };
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	/// <summary>The master stand-in, once it listens.</summary>
	public static MasterRun Master(string arguments = "")
	{
		var master = new MasterRun("MasterServer.dll", arguments);
		master.WaitFor("[master] listening");
		return master;
	}

	/// <summary>A game client, once its main menu is up.</summary>
	public static MasterRun Client(string arguments = "")
	{
		var client = new MasterRun("Host.dll", arguments);
		client.WaitFor("[host] scene MainMenu loaded", 60);
		return client;
	}

	public string Output
	{
		get { lock (output) return output.ToString(); }
	}

	public void Send(string line)
	{
		process.StandardInput.WriteLine(line);
	}

	/// <summary>
	/// Waits until the output holds the text (counting from the start), false after the seconds.
	/// </summary>
	public bool WaitFor(string text, int seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!Output.Contains(text))
		{
			if (DateTime.UtcNow > end || process.HasExited) return false;
			Thread.Sleep(100);
		}
		return true;
	}

	/// <summary>Sends dump and returns what it printed (the output after the line sent).</summary>
	public string Dump()
	{
		int start = Output.Length;
		Send("dump");
		Thread.Sleep(1500);
		return Output.Substring(start);
	}

	public void Dispose()
	{
		try
		{
			Send("quit");
			if (!process.WaitForExit(5000)) process.Kill(true);
		}
		catch (Exception) { }
		process.Dispose();
	}
}
