/*
 * Checks the build values GeneratedBuildData reads, and how ProjectSingleton.GetAtPath treats a
 * missing asset depending on its last argument.
 */
using UnityEngine;
using Xunit;

public class BuildDataTests
{
	[Fact]
	public void BuildDataIsReadFromResources()
	{
		Assert.Equal("0.0", GeneratedBuildData.BaseVersion);
		Assert.Equal("0", GeneratedBuildData.BuildNumber);
		Assert.Equal("local", GeneratedBuildData.BuildEnvTag);
		Assert.Equal("127.0.0.1", GeneratedBuildData.ServerUrl);
		// Only that the key is not empty is asserted, not its value.
		Assert.NotEmpty(GeneratedBuildData.BuildSecretKey);
		Assert.False(GeneratedBuildData.LogglyPrints);
		Assert.Equal("BuildSettingsData", GeneratedBuildData.SettingsName);
		Assert.Equal(string.Empty, GeneratedBuildData.AdjustToken);
	}

	[Fact]
	public void MissingSingletonAssetIsNullOrAnInMemoryPlaceholder()
	{
		Assert.Null(ProjectSingleton<BuildSettingsData>.GetAtPath("", "NoSuchSettings", true));
		// With false, a missing asset gives an in-memory placeholder with debugFeatures on, and
		// asking again returns that same instance.
		BuildSettingsData placeholder = ProjectSingleton<BuildSettingsData>.GetAtPath("", "NoSuchDebugSettings", false);
		Assert.NotNull(placeholder);
		Assert.True(placeholder.debugFeatures);
		Assert.Same(placeholder, ProjectSingleton<BuildSettingsData>.GetAtPath("", "NoSuchDebugSettings", false));
	}
}
