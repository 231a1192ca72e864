using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text in each locale it is written in. A locale without its own text shows the English one.
/// </summary>
[Serializable]
public class ProtoLocalizedString : ProtoData
{
	public const string DefaultLocale = "en";

	[Serializable]
	public class LocalizedText
	{
		public string locale;
		public string text;
	}

	public List<LocalizedText> values = new List<LocalizedText>();

	/// <summary>
	/// The locale text is shown in. Only English text ships.
	/// </summary>
	public static string GetLocale()
	{
		return DefaultLocale;
	}

	public string GetValue()
	{
		return GetValue(GetLocale());
	}

	public string GetValue(string locale)
	{
		LocalizedText found = values.Find(v => v.locale == locale) ?? values.Find(v => v.locale == DefaultLocale);
		return found != null ? found.text : string.Empty;
	}

	public string GetValueWithReplacements(Dictionary<string, object> replacements)
	{
		return GetValueWithReplacements(GetLocale(), replacements);
	}

	/// <summary>
	/// Each "{key}" in the text is replaced by its value; a ProtoDataRef value by the text of the
	/// string it names.
	/// </summary>
	public string GetValueWithReplacements(string locale, Dictionary<string, object> replacements)
	{
		string value = GetValue(locale);
		foreach (KeyValuePair<string, object> replacement in replacements)
		{
			object text = replacement.Value is ProtoDataRef ? ((ProtoDataRef)replacement.Value).Data<ProtoLocalizedString>().GetValue(locale) : replacement.Value;
			value = value.Replace("{" + replacement.Key + "}", Convert.ToString(text));
		}
		return value;
	}
}
