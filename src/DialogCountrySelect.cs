/*
 * InitInternal lists one ElementGuildTab per entry of ProtoCountryInfoTuning.countries. A tab's
 * click reports its index, and OnSelect looks that index up in the same list, passes the country
 * to the callback and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the country a guild names (ProtoCountryInfoTuning), the current one marked.
/// </summary>
[HardcodedScriptIsPrefabName]
public class DialogCountrySelect : DialogBase
{
	[SerializeField]
	private Preview listRoot = null;

	private Action<ProtoCountryInfoTuning.CountryInfo> callback;

	private void InitInternal(Action<ProtoCountryInfoTuning.CountryInfo> callback, ProtoCountryInfoTuning.CountryInfo current)
	{
		this.callback = callback;
		UnspawnChildren();
		List<ProtoCountryInfoTuning.CountryInfo> countries = ProtoSingleton<ProtoCountryInfoTuning>.inst.countries;
		for (int i = 0; i < countries.Count; ++i)
		{
			ProtoCountryInfoTuning.CountryInfo country = countries[i];
			SpawnChild<ElementGuildTab>(listRoot, (ElementGuildTab tab) =>
			{
				// The index is the country's position in the list, which OnSelect reads back.
				tab.Init(countries.IndexOf(country), OnSelect, null);
				tab.SetText(country.name);
				if (country == current)
					tab.SelectTab();
				else
					tab.DeselectTab();
			});
		}
	}

	private void OnSelect(int index)
	{
		// The callback is invoked without a null check, so Spawn needs a non-null one. It runs
		// before Close.
		callback(ProtoSingleton<ProtoCountryInfoTuning>.inst.countries[index]);
		Close();
	}

	public static void Spawn(Action<ProtoCountryInfoTuning.CountryInfo> callback, ProtoCountryInfoTuning.CountryInfo current)
	{
		DialogManager.SpawnDialog<DialogCountrySelect>(dialog => dialog.InitInternal(callback, current));
	}
}
