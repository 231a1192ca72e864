using UnityEngine;

/// <summary>
/// Container class for generated build data
/// This file is a skeleton, version and settings are overwritten when the build runs
/// Inherits from ScriptableObject and is loaded through ProjectSingleton
/// Because this data is generated, we don't want to check it into source control
/// because we don't want constantly overwriting branches with moving targets.
/// </summary>
public class GeneratedBuildData : ScriptableObject
{
	//we would normally call it _instancePath, but unity renames .NET variables so instancePath would break.
	private const string INSTANCE_PATH = "Assets/scripts/Common/Build/Resources";

	/// <summary>
	/// Every settings-backed property below dereferences this, so a build data asset with no
	/// settings assigned throws on first access.
	/// </summary>
	[SerializeField] private BuildSettingsData settings;
	/// <summary>
	/// These defaults are what a skeleton asset reports until the build overwrites the values.
	/// </summary>
	[SerializeField] private string baseVersion = "0.0";
	[SerializeField] private string buildNumber = "0";
	[SerializeField] private string buildSecret = "{\"Key\":\"\",\"IV\":\"\"}";
	[SerializeField] private byte[] buildSecretKey = new byte[0];
	[SerializeField] private string gitHash = "Unknown";
	[SerializeField] private string buildTime = "Unknown";
	[SerializeField] private string buildName = "Unknown";

	public GeneratedBuildData()
	{
	}

	static GeneratedBuildData Instance
	{
		// Loaded by type name through Resources, so the asset must be named GeneratedBuildData and
		// sit in a Resources folder; the path argument itself is not used for loading.
		get { return ProjectSingleton<GeneratedBuildData>.GetInstance(INSTANCE_PATH); }
	}

	public static string BaseVersion => Instance.baseVersion;

	public static string BuildNumber => Instance.buildNumber;

	public static string BuildSecret => Instance.buildSecret;

	public static byte[] BuildSecretKey => Instance.buildSecretKey;

	public static string BuildEnvTag => Instance.settings.buildEnvTag; // This should match the value of BuildEnvUtil.buildEnvOverride

	public static string GitHash => Instance.gitHash;

	public static string BuildTime => Instance.buildTime;

	public static string BuildName => Instance.buildName;

	public static string SettingsName => Instance.settings.name;

	public static string BundleID =>
		Instance.settings.bundleID;

	public static bool Production =>
		Instance.settings.production;

	public static bool DebugFeatures =>
		Instance.settings.debugFeatures;

	public static bool AutomatedTesting =>
		Instance.settings.automatedTesting;

	public static string ServerUrl =>
		Instance.settings.serverUrl;

	public static int ServerPort =>
		Instance.settings.serverPort;

	public static bool ValidateCertificate =>
		Instance.settings.validateCertificate;

	public static string HockeyAppApiToken =>
		Instance.settings.hockeyAppApiToken;

	public static string HockeyAppID_iOS =>
		Instance.settings.hockeyAppID_iOS;

	public static string HockeyAppID_Android =>
		Instance.settings.hockeyAppID_Android;

	public static string AndroidIABKey =>
		Instance.settings.androidIABKey;

	public static int MinServerPort =>
		Instance.settings.minServerPort;

	public static int MaxServerPort =>
		Instance.settings.maxServerPort;

	public static bool LogglyPrints =>
		Instance.settings.logglyPrints;

	/// <summary>
	/// Empty on any platform other than Android or iOS, including the editor.
	/// </summary>
	public static string AdjustToken
	{
		get
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return Instance.settings.adjustTokenAndroid;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return Instance.settings.adjustTokenIOS;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Same platform rule as AdjustToken: empty string off Android and iOS.
	/// </summary>
	public static string AdjustOpenEvent
	{
		get
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return Instance.settings.adjustOpenEventAndroid;
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return Instance.settings.adjustOpenEventIOS;
			}
			return string.Empty;
		}
	}
}
