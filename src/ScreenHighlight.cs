/*
 * Drives two overlay images: a border that pulses in the colour of an active layer, and a full
 * image that flashes once. DoBorderLoop and StopBorderLoop switch layers on and off. OnTick,
 * hooked to Tick in OnCreate, recomputes the border's alpha each frame from elapsed time.
 */
using DG.Tweening;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.UI;


public class ScreenHighlight : KTSingletonSpawned<ScreenHighlight>
{
	public static bool isDebugDisabled = false;

	public const int Border_UltButton = 1;

	[SerializeField] 
	private Image BorderImage;

	[SerializeField]
	private Image FullImage;

	private Tweener borderPulseTweener;

	private const float kBorderEngageTime = 0.3f;
	
	private Color myColor;

	public BorderPulseLayer[] Layers;

	private bool isTransitioning;
	private bool isActiveLast;

	private Sequence fullTweener;

	public override void OnCreate()
	{
		base.OnCreate();
		Tick += OnTick;

		Layers = new BorderPulseLayer[2];
		for(int i = 0; i < Layers.Length; i++)
		{
			Layers[i] = new BorderPulseLayer();
		}
	}

	public void DoBorderLoop(int layer, float energyLow, float energyHigh, float pulseTime, Color color)
	{
		BorderPulseLayer myLayer = Layers[layer];
		// An active layer restarts only when the colour changes, so a repeat call with the same
		// colour keeps the current phase and ignores new energy or timing values.
		if( (!myLayer.isActive) || (color != myLayer.color))
		{
			myLayer.isActive = true;
			myLayer.energyLow = energyLow;
			myLayer.energyHigh = energyHigh;

			myLayer.pulseTime = pulseTime;
			// Angular rate that gives one cosine cycle per pulseTime: with pulseTime 2 the rate is
			// pi, and the cosine goes from 1 at 0 s to -1 at 1 s.
			myLayer.pulseCoef = (2 * Mathf.PI) / (myLayer.pulseTime);

			myLayer.color = color;
			myLayer.timeOffset = Time.time;

		}
	}

	public void StopBorderLoop(int layer)
	{
		if(Layers[layer].isActive)
		{
			Layers[layer].isActive = false;
		}
	}


	public class BorderPulseLayer
	{
		public bool isActive;
		public float energyLow;
		public float energyHigh;
		public float pulseTime;
		public float pulseCoef;

		public Color color;
		public float timeOffset;	
	}



	public void OnTick(float dtime)
	{

		bool anyActive = false;
		for(int i = Layers.Length - 1; i >= 0; i--)
		{
			BorderPulseLayer layer = Layers[i];
			if(layer.isActive)
			{
				anyActive = true;
			}
		}

		if(isDebugDisabled)
		{
			anyActive = false;
		}

		if(anyActive != isActiveLast)
		{
			isActiveLast = anyActive;
			isTransitioning = true;
		}



		// Walks from the highest layer down and stops at the first active one, so layer 1's colour
		// wins over layer 0.
		for(int i = Layers.Length - 1; i >= 0; i--)
		{
			BorderPulseLayer layer = Layers[i];
			if(layer.isActive)
			{
				float timeDelta = Time.time - layer.timeOffset;
				float coef = timeDelta * layer.pulseCoef;

				float cosineVal = Mathf.Cos(coef);

				// The cosine, between -1 and 1, is passed with the layer's low and high energies,
				// and the result becomes the border alpha.
				float energyValue = MathUtils.Transform(cosineVal, -1, 1, layer.energyLow, layer.energyHigh);

				Color colorTemp = layer.color;
				colorTemp.a = energyValue;

				BorderImage.color = colorTemp;

				break;
			}
		}

		BorderImage.enabled = anyActive;
	}

	public void DoFullPulse(Color color, float peakBright, float pulseTime, System.Action onFinished)
	{
		// With the debug flag set, nothing is shown and onFinished is never called.
		if(isDebugDisabled)
		{
			return;
		}
		FullImage.enabled = true;
		FullImage.color = new Color(color.r, color.g, color.b, 0);

		if(fullTweener != null)
		{
			fullTweener.Pause();
		}

		fullTweener = DOTween.Sequence();

		// The image fades up and then down, each over pulseTime, so the flash lasts twice
		// pulseTime before the image is disabled.
		fullTweener.Append(FullImage.DOFade(peakBright, pulseTime));
		fullTweener.Append(FullImage.DOFade(0, pulseTime));
		fullTweener.OnComplete(() => {
			FullImage.enabled = false;
			if(onFinished != null)
			{
				onFinished();
			}
		});
	}

}
