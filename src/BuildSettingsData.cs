using UnityEngine;

public class BuildSettingsData : ScriptableObject
{
	public string bundleID;
	public string bundleIDAndroid;
	public string splashScreen;
	public bool production;
	/// <summary>
	/// Defaults to true, so a newly created settings asset has debug features on until cleared.
	/// </summary>
	public bool debugFeatures = true;
	public bool automatedTesting = false;
	public string serverUrl;
	public int serverPort;
	/// <summary>
	/// When false, certificate validation against the server is meant to be skipped; keep this true
	/// for production settings.
	/// </summary>
	public bool validateCertificate; // turn this off if you are testing something against a misconfigured or non-https server

	[Display("HockeyApp API Token")] public string hockeyAppApiToken;

	[Display("HockeyApp AppID iOS")] public string hockeyAppID_iOS;

	[Display("HockeyApp AppID Android")] public string hockeyAppID_Android;

	public string androidIABKey;

	/// <summary>
	/// Read at runtime through GeneratedBuildData.BuildEnvTag.
	/// </summary>
	public string buildEnvTag; // This should match the value of BuildEnvUtil.buildEnvOverride

	/// <summary>
	/// Expected to hold minServerPort &lt;= maxServerPort; nothing here checks it.
	/// </summary>
	public int minServerPort; // The min/max port range that local multiserver will use
	public int maxServerPort; // The min/max port range that local multiserver will use
	public bool logglyPrints; // set to true if you Debug.Log() will print on the loggle server
	/// <summary>
	/// Example: "DEBUG,LOGGING" for two defines.
	/// </summary>
	public string buildDefines; // comma-separated, no spaces, preprocessor defines.
	public string adjustTokenIOS;
	public string adjustTokenAndroid;
	public string adjustOpenEventIOS;
	public string adjustOpenEventAndroid;
}
