/*
 * Fills one kill feed entry: the killer and killed names go into localized format strings under
 * the parameters killer and killed, and the localTeam flag picks the killer text colour and which
 * of the two backgrounds is shown.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class GameKillFeedMessage : PoolObject
{
    #region Fields
    // -- constants -- //
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef killedFormat = new ProtoDataRef("GameMode_GKFM_KilledMessage");
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    private static readonly ProtoDataRef killerFormat = new ProtoDataRef("GameMode_GKFM_KillerMessage");
    // -- delegates / events -- //
    // -- statics -- //
    // -- singletons -- //
    // -- inspector fields -- //
    [SerializeField]
    private Label _killerText;
    [SerializeField]
    private Label _killedText;
    [SerializeField]
    private Image _localBackground;
    [SerializeField]
    private Image _otherBackground;
    [SerializeField]
    private Color _localColor;
    [SerializeField]
    private Color _otherColor;

    // -- private fields -- //
    #endregion // Fields

    #region Init
    #endregion // Init

    #region Callbacks
    #endregion // Callbacks

    #region Interface
    public virtual void Setup(string killedName, string killerName, bool localTeam, string deathInfo)
    {
        _killerText.Set(killerFormat, "killer", killerName);
        _killedText.Set(killedFormat, "killed", killedName);
        _killerText.color = localTeam ? _localColor : _otherColor;
        // Exactly one of the two backgrounds is active for either value of localTeam.
        _localBackground.gameObject.SetActive(localTeam);
        _otherBackground.gameObject.SetActive(!localTeam);
    }
    #endregion // Interface
}
