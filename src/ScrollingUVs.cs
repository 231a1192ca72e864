/*
 * Scrolls one material's texture offset on each late tick by uvAnimationRate per second; the
 * default (1, 0) moves one full texture width each second.
 */
using UnityEngine;

public class ScrollingUVs : Spawnable
{
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
    public string textureName = "_MainTex";
    public int materialIndex = 0;

    Vector2 uvOffset = Vector2.zero;

    [SerializeField]
    private Renderer myRenderer;

    public override void OnCreate()
    {
        base.OnCreate();

        LateTick += OnLateTick;
    }

    void OnLateTick(float deltaTime)
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);
        if (myRenderer.enabled)
        {
            myRenderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }

    /// <summary>
    /// In the editor, fills in myRenderer from this object when it is unset.
    /// </summary>
    void OnDrawGizmos()
    {
        if (myRenderer == null)
            myRenderer = GetComponent<Renderer>();
    }
}
