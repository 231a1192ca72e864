/*
 * Pooled grid cell for the Blast and Grab score display; it exposes its serialized Image so the
 * display can recolour and fade it.
 */
using UnityEngine;
using UnityEngine.UI;

[HardcodedScriptIsPrefabName]
public class BlastAndGrabGameModeDisplayScoreBar : PoolObject
{
    #region Fields
    // -- inspector fields -- //
    #region Serialized Fields
    [SerializeField]
    private Image _sprite;
    #endregion
    #endregion // Fields

    #region Interface
    public Image Sprite
    {
        get { return _sprite; }
    }
    #endregion // Interface
}
