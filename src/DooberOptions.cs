using System;
using UnityEngine;

/// <summary>
/// How a doober (a burst of icons flying from where something was earned to its counter) looks
/// and what it counts: totalValue of currencyId, in clusters of valueClusterSize per icon, each
/// told to onCollected as it arrives. The triggers run when it starts, at each icon collected
/// and when it ends; the start trigger may still move startPos and endPos.
/// </summary>
public class DooberOptions
{
	public enum Style
	{
		Straight,
		Starburst,
	}

	public delegate void Trigger(ref DooberOptions options);

	/// <summary>Where the doober's icons are collected (a currency counter).</summary>
	public class Display
	{
		public Vector3 collectPos;
	}

	public string currencyId;
	public int totalValue;
	public float valueClusterSize = 1f;
	public Vector3 startPos;
	public Vector3 endPos;
	public float startScale = 1f;
	public float endScale = 1f;
	public float collectDuration = 1f;
	public Transform parent;
	public Sprite sprite;
	public Action<int> onCollected;

	public Style style = Style.Straight;
	public float burstScale = 1f;
	public float burstSpeed = 4f;
	public float burstDelay;

	public bool showFloaterText;
	public Color floaterTextColor = Color.white;

	public Display display = new Display();

	public Trigger onStart;
	public Trigger onCollect;
	public Trigger onFinish;

	public static DooberOptions Coins(int amount, Vector3 startPos)
	{
		return CurrencyDoober(PlayerAccount.Coins, amount, startPos);
	}

	public static DooberOptions CurrencyDoober(string currencyId, int amount, Vector3 startPos)
	{
		return new DooberOptions
		{
			currencyId = currencyId,
			totalValue = amount,
			startPos = startPos,
			valueClusterSize = Mathf.Max(1f, amount / 10f),
		};
	}

	public DooberOptions SetStyle(Style style, float burstScale = 1f, float burstSpeed = 4f, float burstDelay = 0f)
	{
		this.style = style;
		this.burstScale = burstScale;
		this.burstSpeed = burstSpeed;
		this.burstDelay = burstDelay;
		return this;
	}

	public DooberOptions ShowFloaterText(Color color)
	{
		showFloaterText = true;
		floaterTextColor = color;
		return this;
	}

	public DooberOptions SetTriggers(Trigger onStart, Trigger onCollect = null, Trigger onFinish = null)
	{
		this.onStart = onStart;
		this.onCollect = onCollect;
		this.onFinish = onFinish;
		return this;
	}
}
