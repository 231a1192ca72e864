/*
 * Alpha helpers for UI Graphics. Setting alpha keeps each color's RGB. Fading an array inserts one
 * DOTween fade per graphic at time zero of a single Sequence, so all of them run together.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public static class GraphicExtensions
{
   public static void SetAlpha( this Graphic g, float alpha )
   {
        g.color = new Color( g.color.r, g.color.g, g.color.b, alpha );
   }
}

public static class GraphicArrayExtensions
{
    public static void SetAlpha(this Graphic[] gArray, float alpha)
    {
        foreach (Graphic g in gArray)
        {
            g.color = new Color(g.color.r, g.color.g, g.color.b, alpha);
        }
    }

    public static Sequence DOFade(this Graphic[] gArray, float endAlpha, float duration)
    {
        Sequence seq = DOTween.Sequence();
        foreach (Graphic g in gArray)
        {
            seq.Insert(0, g.DOFade(endAlpha, duration));
        }
        return seq;
    }

}
