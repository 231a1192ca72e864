/*
 * Plays a one-shot shader sweep on a UI Graphic. PlayEffect gives the graphic this component's own
 * copy of a base material and tweens a shader float from _animateStart to _animateEnd over
 * _animateDuration. When the tween finishes, ResetEffect writes the start values back and takes
 * the material off the graphic again.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SchlingEffectAnimator : MonoBehaviour
{
    [HardcodedAssetReference(typeof(Material))]
    private static readonly AssetManagerRef _schlingMaterialBase = new AssetManagerRef("Schling_Text");

    [SerializeField]
    private Graphic _graphicToSchling;

    [SerializeField] private float _animateStart = 3.5f;
    [SerializeField] private float _animateEnd = 1.0f;
    [SerializeField] private float _animateDuration = .5f;

    [SerializeField] private bool _invertSlope = true;
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private float _width = 3.65f;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float _coreGlowRatio = .5f;

    private Material _schlingMaterial;
    private float _progress;
    
    private Tweener _tweener;

    private void BuildMaterial()
    {
        // The material is built once per component as a copy, so property changes never touch the
        // shared base material.
        if (_schlingMaterial == null)
        {
            var masterMat = AssetManager.Load<Material>(_schlingMaterialBase);
            _schlingMaterial = new Material(masterMat);
            _schlingMaterial.name = gameObject.name + "_Schling";
        }
    }

    public void ResetEffect()
    {
        BuildMaterial();
        _schlingMaterial.SetFloat("_SchlingAnimator", _animateStart);
        _schlingMaterial.SetFloat("_InvertShlingSlope", _invertSlope ? 1.0f : 0.0f);
        _schlingMaterial.SetColor("_SchlingColor", _color);
        _schlingMaterial.SetFloat("_SchlingWidth", _width);
        _schlingMaterial.SetFloat("_CoreGlowRatio", _coreGlowRatio);
        
        _graphicToSchling.material = null;

        if (_tweener != null)
        {
            // Kill(false) stops the tween without completing it, so its OnComplete does not call
            // ResetEffect again.
            _tweener.Kill(false);
            _tweener = null;
        }
    }

    public void PlayEffect()
    {
        ResetEffect();

        _graphicToSchling.material = _schlingMaterial;
        _progress = 0.0f;
        _tweener = DOTween.To(() => _progress, UpdateProgress, 1.0f, _animateDuration).OnComplete(ResetEffect);
    }

    private void UpdateProgress(float newProgress)
    {
        _progress = newProgress;
        // Linear interpolation: with the defaults 3.5 and 1.0, progress 0.5 gives -2.5 * 0.5 + 3.5
        // = 2.25.
        float currentValue = (_animateEnd - _animateStart) * _progress + _animateStart;
        _schlingMaterial.SetFloat("_SchlingAnimator", currentValue);
    }
}
