using IxneLixInternal;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ServerBootTests
{
	[Fact]
	public void ServerBootCapsTheFrameRateAndRegistersTheAppVersion()
	{
		EnginePlayer.Reset();
		Scenes.Register();
		EnginePlayer.Start("ServerBoot");

		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal(1f, Time.maximumDeltaTime);
		Assert.Equal("0.0.0-local", IxneLixUtils.AppVersion);
		// The server SDK is disabled everywhere but on the Linux player.
		Assert.Equal(Application.platform == RuntimePlatform.LinuxPlayer, IxneLixServer.Enabled);
		EnginePlayer.Reset();
	}
}
