using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The countries a guild can name.
/// </summary>
[Serializable]
public class ProtoCountryInfoTuning : ProtoData
{
	[Serializable]
	public class CountryInfo
	{
		public string countryCode;
		public ProtoDataRef name;

		public string GetLocalizedCountryName()
		{
			return name.Data<ProtoLocalizedString>().GetValue();
		}
	}

	public List<CountryInfo> countries = new List<CountryInfo>();

	/// <summary>
	/// Null for an unknown code.
	/// </summary>
	public CountryInfo GetCountryInfoById(string countryCode)
	{
		return countries.Find(c => c.countryCode == countryCode);
	}
}
