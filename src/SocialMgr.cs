/*
 * Signs the player into the social service on Android and iPhone, then binds that account to the
 * game server once the game is online. Success and failure are saved across sessions in
 * PlayerPrefs and, together with the static declined flag, decide whether an automatic attempt
 * runs; a forced attempt ignores them. connectRoutine allows only one attempt at a time. The
 * settings button toggles the connection and relabels itself through a one-shot callback that
 * fires when connected changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

public class SocialMgr : MonoBehaviour {

    public static SocialMgr Instance;

    /// <summary>
    /// The callback runs only on a real change and is then cleared, so each SettingsButton press
    /// updates the label at most once.
    /// </summary>
    public bool connected {
        get {
            return _connected;
        }
        set {
            if( _connected != value ) {
                _connected = value;

                if( connectionChangedCallback != null ) {
                    connectionChangedCallback();
                    connectionChangedCallback = null;
                }
            }
        }
    }

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef ConnectString = new ProtoDataRef("UI_Connect");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef DisconnectString = new ProtoDataRef("UI_Disconnect");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef GameCenterHeading = new ProtoDataRef("UI_GamecenterFailedHeading");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef GameCenterInfo = new ProtoDataRef("UI_GamecenterFailedInfo");

    private Action connectionChangedCallback;

    private bool _connected;
    /// <summary>
    /// PlayerPrefs keys for the saved outcome of earlier sign-in attempts.
    /// </summary>
    private static string SucceededKey = "SocialSuccess";  
    private static string FailedKey = "SocialFailed";  
    public static bool declined = false;                                                                                         
    private Coroutine connectRoutine;                    

    /// <summary>
    /// Stored as 1 or 0; a missing key reads as false.
    /// </summary>
    private static bool Succeeded  {
        get {
            return PlayerPrefs.GetInt( SucceededKey, 0 ) == 1; 
        }
        set {
            PlayerPrefs.SetInt( SucceededKey, value ? 1 : 0 ); 
        }
    }

    private static bool Failed {
        get {
            return PlayerPrefs.GetInt( FailedKey, 0 ) == 1; 
        }
        set {
            PlayerPrefs.SetInt( FailedKey, value ? 1 : 0 ); 
        }
    }

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// With Succeeded false and Failed true, automatic attempts are skipped until a forced attempt
    /// succeeds and sets Succeeded again.
    /// </summary>
    public void Disconnect() {

        Succeeded = false;
        Failed = true;
        connected = false;
    }

    public ProtoDataRef GetLabel() {

        return connected ? DisconnectString : ConnectString;
    }
    /// <summary>
    /// Does nothing under automated testing, and nothing while an attempt is already running.
    /// </summary>
    public void ConnectToSocial(bool force = false)  {

        if( GeneratedBuildData.AutomatedTesting ) {
            return;
        }

        if( connectRoutine == null ) {
            connectRoutine = StartCoroutine( ConnectToSocialCoroutine( force ) );
        }
    }

    private IEnumerator ConnectToSocialCoroutine( bool force ) {
        // One frame first, so ConnectToSocial has stored connectRoutine before the end clears it.
        yield return 0;

        // Other platforms skip straight to clearing connectRoutine.
        if( Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ) {

            // On first launch both flags are false, so an attempt runs; after a failure with no
            // earlier success it runs only when forced; declined blocks only automatic attempts.
            if( ( ( Succeeded || !Failed ) && declined == false ) || force ) {
                //sign in with play services
                GooglePlayGames.PlayGamesPlatform.Activate();

                bool done = false;
                bool bind = false;
                // The result arrives through the callback, so the done flag is polled each frame
                // below.
                Social.localUser.Authenticate((bool success, string errorString) => {
                    if( success ) {
                        done = true;
                        bind = true;
                        Succeeded = true;
                    } else {
                        done = true;
                        Failed = true;

                        // The failure dialog appears only for forced attempts on iPhone.
                        if( Application.platform == RuntimePlatform.IPhonePlayer && force ) {
                            DialogButtonOne.Spawn( GameCenterHeading, GameCenterInfo );
                        }
                    }
                });

                while( !done ) {
                    yield return 0;
                }

                if( bind ) {
                    yield return StartCoroutine( WaitForOnlineThenBindAccount() );
                }
            }
        }

        // Cleared on every path, so the next ConnectToSocial call can start a new attempt.
        connectRoutine = null;
    }

    /// <summary>
    /// The callback is set before toggling, so the label follows the change; connecting from here
    /// is always forced.
    /// </summary>
    public void SettingsButton( ElementSettingsButton esb ) {

        connectionChangedCallback = () => {
            esb.SetButtonLabel( GetLabel() );
        };

        if( !connected ) {
            ConnectToSocial(true);
        }
        else {
            Disconnect();
        }
    }

    /// <summary>
    /// Binds the social user id as a GooglePlay account only after the network manager reports it
    /// is online.
    /// </summary>
    private IEnumerator WaitForOnlineThenBindAccount() {
        // Wait until we are actually talking to the server
        while( !ClientMetagameNetworkManager.inst.Online ) {
            yield return 0;
        }

        AccountBindType bindType = AccountBindType.GooglePlay;

        yield return StartCoroutine( ClientMetagameNetworkManager.inst.BindPlayerAccount( Social.localUser.id, bindType ) );
    }
}
