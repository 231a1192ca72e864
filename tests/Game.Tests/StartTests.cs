/*
 * Starts the host with command-line options, then the commands dump and quit. The tests check its
 * output for which boot scene -server selects, and that a non-numeric master port stops the start
 * in Boot.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void ServerOptionBootsTheServerScene()
	{
		string output = HostRun.Run("-server", "dump", "quit");
		Assert.Contains("scene ServerBoot loaded", output);
		Assert.DoesNotContain("ClientBoot", output);
	}

	[Fact]
	public void WithoutServerOptionTheClientBoots()
	{
		string output = HostRun.Run("-instanceId=7", "dump", "quit");
		Assert.Contains("scene ClientBoot loaded", output);
		Assert.DoesNotContain("ServerBoot", output);
	}

	[Fact]
	public void NonNumericPortStopsTheBoot()
	{
		string output = HostRun.Run("-server -masterPort=abc", "dump", "quit");
		Assert.Contains("FormatException", output);
		Assert.Contains("[host] scene Boot", output);
		Assert.DoesNotContain("ServerBoot", output);
	}
}
