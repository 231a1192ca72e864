// Unorganized miscellaneous constants and switches
public static class MiscConsts {

    public static readonly bool kVerboseResolverLogging = false;
    public static readonly bool kVeryVerboseResolverLogging = false;

    // Controller and action messages can either be shared among all teammates
    // or transmitted to only the player's hero on the server
    // This switch toggles that behavior
    public static readonly bool kTransmitPlayerControlToAllies = false;

	public static readonly bool kVerboseAudioLogging = false;
    public static readonly bool kVerboseInteractionLogging = false;

    /// <summary>
    /// Continual reporting is off and final reporting is on. DoAnyNetworkReporting is true if
    /// either flag is set.
    /// </summary>
    public static readonly bool kDoNetworkReporting_Continual = false;
    public static readonly bool kDoNetworkReporting_Final = true;

    /// <summary>
    /// With the current values this is true because of kDoNetworkReporting_Final. Turning both
    /// flags off makes it false.
    /// </summary>
    public static bool DoAnyNetworkReporting {
        get {
            return kDoNetworkReporting_Continual || kDoNetworkReporting_Final;
        }
    }

    public static readonly bool kDoFauxProjectiles = true;

    // Toggle whether clients can modify the pos/dir of existing timelines when
    // the server overrides it (may cause minor discrepancies)
    public static readonly bool kClientsProjectServerCharacterUpdates = true;
}
