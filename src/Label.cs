using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Custom UI label. Used for displaying localized strings.
/// </summary> 
[ExecuteInEditMode]
public class Label : Text
{
    public delegate void LabelUpdatedHandler();

    /// <summary>
    /// Raised after each mesh rebuild, so listeners see the text once it has been laid out.
    /// </summary>
    public event LabelUpdatedHandler LabelUpdated;

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef xOfYFormat = new ProtoDataRef("UI_Global_XofY");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
	public static readonly ProtoDataRef stringFormat = new ProtoDataRef("UI_Global_String");

    [OptionalProtoDataField]
    [RequiredProtoDataType(typeof(ProtoLocalizedString))]
    [SerializeField]
    ProtoDataRef dataRef;

    [SerializeField]
    string overrideLocale = string.Empty;

    //------------------------------
    #region SPECIAL TIME SUPPORT

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef daysHoursRef = new ProtoDataRef("UI_DAYS_HOURS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef hoursRef = new ProtoDataRef("UI_HOURS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef minutesRef = new ProtoDataRef("UI_MINUTES");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef minutesSecondsRef = new ProtoDataRef("UI_MINUTES_SECONDS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef hoursMinutesRef = new ProtoDataRef("UI_HOURS_MINUTES");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef minutesColonSecondsRef = new ProtoDataRef("UI_MINUTES_COLON_SECONDS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static ProtoDataRef timeAgo = new ProtoDataRef("UI_CHAT_TIME");
    #endregion

    #region OLD PLAYER LAST ONLINE TIMESPAN
    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineMinutesFormat = new ProtoDataRef("UI_LASTONLINE_MINUTES");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineHourFormat = new ProtoDataRef("UI_LASTONLINE_HOUR");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineHoursFormat = new ProtoDataRef("UI_LASTONLINE_HOURS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineDayFormat = new ProtoDataRef("UI_LASTONLINE_DAY");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineDaysFormat = new ProtoDataRef("UI_LASTONLINE_DAYS");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineMonthFormat = new ProtoDataRef("UI_LASTONLINE_MONTH");

    [HardcodedProtoDataReference(typeof(ProtoLocalizedString))]
    static readonly ProtoDataRef lastOnlineMonthsFormat = new ProtoDataRef("UI_LASTONLINE_MONTHS");
    #endregion
    
    /// <summary>
    /// Last type of update done to the text.
    /// </summary>
    enum LastSetType
    {
        String,
        Integer,
        TimeSpan,
        TimeSpan2,
        TimeSpan3,
        TimeSpanLastOnline,
        XofY,
        None
    }
    
    /// <summary>
    /// Together with the cached values below, lets typed setters skip rewriting an unchanged value.
    /// The string setters and Clear overwrite it, so the next typed set always writes.
    /// </summary>
    LastSetType lastType = LastSetType.None;

    /// <summary>
    /// Shared by Integer and XofY; lastType tells which one stored it.
    /// </summary>
    int lastSetInt;
    int lastSetInt2;
    /// <summary>
    /// Shared by all the time setters; lastType tells which one stored it.
    /// </summary>
    TimeSpan lastSetTime;

    /// <summary>
    /// val property. Use instead of .text, which this class overrides to prevent
    /// bad usage.
    /// </summary>
    public string val
    {
        get
        {
            return base.text;
        }
    }

    /// <summary>
    /// text property. DO NOT USE THIS, USE val INSTEAD
    /// </summary>
    [Obsolete("Direct setting of label text not allowed, use Set() instead", true)]
    public new string text
    {
        // Shadows Text.text and stores nothing that is rendered; the shown text lives in
        // base.text.
        get;
        set;
    }

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        base.OnPopulateMesh(toFill);

        if (LabelUpdated != null)
        {
            LabelUpdated();
        }
    }

    /// <summary>
    /// Sets the locale to be the same as any overriden locale - otherwises returns
    /// system locale.
    /// </summary>
    /// <value>The locale.</value>
    string locale
    {
        get
        {
            // Empty or null means the global locale.
            if (!string.IsNullOrEmpty(overrideLocale))
            {
                return overrideLocale;
            }

            return ProtoLocalizedString.GetLocale();
        }
    }

	public static Dictionary<string, object> SReplace(string replaceValue)
	{
		return new Dictionary<string, object>{ {"string", replaceValue} };
	}

    /// <summary>
    /// Called to do the first localization of text. Typically using this since
    /// initial text can be unloaded in the first initialization step of the ProtoManager
    /// </summary>
    public void InitialLocalize()
    {
        // A serialized dataRef wins. Otherwise the label is cleared only if code hasn't set it
        // yet, so text set earlier isn't wiped.
        if (dataRef.HasValue)
        {
            Set(dataRef);
        }
        else
        {
            if (lastType == LastSetType.None)
            {
                Clear();
            }
        }
    }

    /// <summary>
    /// Sets the number on the text. DON'T USE FOR SCORE ETC.. just for short... stuff
    /// </summary>
    /// <param name="num">Number.</param>
    public void SetNum(int num)
    {
        // Same int already shown: no text rebuild, but the type is still recorded.
        if (lastType != LastSetType.Integer || lastSetInt != num)
        {
            Set_Internal(num.ToString());
        }

        lastType = LastSetType.Integer;
        lastSetInt = num;
    }
	
    /// <summary>
    /// Sets from a string ref.
    /// </summary>
    /// <param name="stringRef">String reference.</param>
    public void Set(ProtoDataRef stringRef)
    {
		ProtoLocalizedString pls = stringRef.Data <ProtoLocalizedString> ();
		if (pls != null) {
			Set (pls);
		} else {
			// A missing string shows its id in the label so the gap is visible.
			Set_Internal (string.Format ("Fail : '{0}'", stringRef.Id));
		}
    }

    /// <summary>
    /// Sets from string ref with replacements
    /// </summary>
    /// <param name="stringRef">String reference.</param>
    /// <param name="keysAndValues">Alternating replacement keys and values.</param>
    public void Set(ProtoDataRef stringRef, params object[] keysAndValues)
    {
        // Compile replacements 
        Dictionary<string, object> replacements = new Dictionary<string, object>();
        // An odd count or a non-string key logs an error but still sets the text with whatever
        // pairs were collected; an odd count collects none.
        bool fail = true;
		// If the inserted keys and values is not an even number abort
		if (keysAndValues.Length % 2 == 0)
        {
            fail = false;
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                // If the replacement key is incompatible, abort
                string key = keysAndValues[i] as string;
                object value = keysAndValues[i + 1] as object;

                if (key == null)
                {
                    fail = true;
                }
                else
                {
                    // A duplicate key makes Dictionary.Add throw.
                    replacements.Add(key, value);
                }
            }
        }

        if (fail)
        {
            Debug.LogError("Failed to localize string ' " + stringRef.Id + " ' due to replacements not having an even number of "
                + "elements. Replacements: " + string.Join(",", new List<object>(keysAndValues).ToStringList().ToArray()));
        }

        Set(stringRef, replacements);
    }

    /// <summary>
    /// Sets from string ref with replacements
    /// </summary>
    /// <param name="stringRef">String reference.</param>
    /// <param name="replacements">Replacement dictionary.</param>
    public void Set(ProtoDataRef stringRef, Dictionary<string, object> replacements)
    {
        ProtoLocalizedString pls = stringRef.Data<ProtoLocalizedString>();
        // With no localized string the text and lastType stay unchanged, unlike the
        // single-argument overload.
        if (pls != null)
        {
            // Null replacements fall back to the plain value.
            if (replacements == null)
            {
                Set(pls);
            }
            else
            {
                Set(pls, replacements);
            }
        }
    }

	/// <summary>
	/// Sets from string ref with custom locale.
	/// </summary>
	/// <param name="stringRef">String reference.</param>
	/// <param name="locale">Locale to use.</param>
	public void SetCustomLocale(ProtoDataRef stringRef, string locale)
	{
		ProtoLocalizedString pls = stringRef.Data<ProtoLocalizedString>();
		// The explicit locale bypasses overrideLocale.
		Set_Internal(pls.GetValue(locale));

		lastType = LastSetType.String;
	}

    /// <summary>
    /// Set from a protolocalizedstring.
    /// </summary>
    /// <param name="pls">Pls.</param>
    private void Set(ProtoLocalizedString pls)
    {
        Set_Internal(pls.GetValue(locale));
        lastType = LastSetType.String;
    }

    /// <summary>
    /// Set from a protolocalizedstring, but with replacements.
    /// </summary>
    /// <param name="pls">Pls.</param>
    /// <param name="replacements">Replacement dictionary.</param>
    private void Set(ProtoLocalizedString pls, Dictionary<string, object> replacements)
    {
        Set_Internal(pls.GetValueWithReplacements(locale, replacements));
        lastType = LastSetType.String;
    }

    /// <summary>
    /// Sets text to exactly the string passed in.
    /// </summary>
    /// <param name="exactText">Exact text.</param>
    public void SetExact(string exactText)
    {
        Set_Internal(exactText);
        lastType = LastSetType.String;
    }

    /// <summary>
    /// Sets text to exactly the string passed in. Used for debug strings.
    /// </summary>
    /// <param name="exactText">Exact text.</param>
    public void SetDebug(string exactText)
    {
        Set_Internal(exactText);
        lastType = LastSetType.String;
    }

	/// <summary>
	/// Format ladder, e.g. 1d 5h gives days/hours (1, 5); 3h 0m 0s gives hours (3); 0h 4m 7s gives
	/// minutes/seconds (4, 7); 2h 15m gives hours/minutes (2, 15).
	/// </summary>
	public static string GetTimerStringHelper(TimeSpan timeSpan) {
		if (timeSpan.Days > 0)
		{
			return string.Format(daysHoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Days, timeSpan.Hours);
		}
		else if (timeSpan.Hours > 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)
		{
			return string.Format(hoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours);
		}
		else if (timeSpan.Hours == 0)
		{
			return string.Format(minutesSecondsRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Minutes, timeSpan.Seconds);
		}

		return string.Format(hoursMinutesRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours, timeSpan.Minutes);
	}
    /// <summary>
    /// Sets to automatically adapt to displaying the timespan in a special stringified way.
    /// </summary>
    /// <param name="timeSpan">Timer span.</param>
    public void SetTime(TimeSpan timeSpan)
	{
		// Only whole components are compared, so changes below one second don't rebuild the text.
		if (lastType != LastSetType.TimeSpan 
            || lastSetTime.Seconds != timeSpan.Seconds
            || lastSetTime.Minutes != timeSpan.Minutes
            || lastSetTime.Hours != timeSpan.Hours
            || lastSetTime.Days != timeSpan.Days)
        {
			if (timeSpan.Days > 0)
            {
				Set_Internal(string.Format(daysHoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Days, timeSpan.Hours));
			}
            else if (timeSpan.Hours > 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)
            {
				Set_Internal(string.Format(hoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours));
			}
            else if (timeSpan.Hours == 0)
            {
				Set_Internal(string.Format(minutesSecondsRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Minutes, timeSpan.Seconds));
			}
            else
            {
				Set_Internal(string.Format(hoursMinutesRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours, timeSpan.Minutes));
			}
		}

        lastType = LastSetType.TimeSpan;
        lastSetTime = timeSpan;
	}

    /// <summary>
    /// Sets to automatically adapt to displaying the timespan in a special stringified way.
    /// </summary>
    /// <param name="timeSpan">Timer span.</param>
    public void SetTime2(TimeSpan timeSpan)
    {
        if (lastType != LastSetType.TimeSpan2 
            || lastSetTime.Seconds != timeSpan.Seconds
            || lastSetTime.Minutes != timeSpan.Minutes
            || lastSetTime.Hours != timeSpan.Hours
            || lastSetTime.Days != timeSpan.Days)
        {
            // Hours and days are dropped: 1h 2m 3s shows as 2 and 3.
            Set_Internal(string.Format(minutesColonSecondsRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Minutes, timeSpan.Seconds));
        }

        lastType = LastSetType.TimeSpan2;
        lastSetTime = timeSpan;
    }

    /// <summary>
    /// Sets to automatically adapt to displaying the timespan in a special stringified way.
    /// </summary>
    /// <param name="timeSpan">Timer span.</param>
    public void SetTime3(TimeSpan timeSpan)
    {

        // Seconds aren't compared, so the text updates at most once per minute of change.
        if (lastType != LastSetType.TimeSpan3 
            || lastSetTime.Minutes != timeSpan.Minutes
            || lastSetTime.Hours != timeSpan.Hours
            || lastSetTime.Days != timeSpan.Days)
        {
            // Under one minute shows empty text, yet the type and time are still recorded.
            if (timeSpan < TimeSpan.FromMinutes(1))
            {
                Set_Internal(string.Empty);
            }
            else
            {
                string timeString = string.Empty;

                if (timeSpan.Days > 0)
                {
                    timeString = string.Format(daysHoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Days, timeSpan.Hours);
                }
                else if (timeSpan.Hours > 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)
                {
                    timeString = string.Format(hoursRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours);
                }
                else if (timeSpan.Hours == 0)
                {
                    timeString = string.Format(minutesRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Minutes);
                }
                else
                {
                    timeString = string.Format(hoursMinutesRef.Data<ProtoLocalizedString>().GetValue(), timeSpan.Hours, timeSpan.Minutes);
                }


                // The chosen duration is inserted into the timeAgo string under "time".
                Set(timeAgo, "time", timeString);
            }
        }

        lastType = LastSetType.TimeSpan3;
        lastSetTime = timeSpan;
    }

    /// <summary>
    /// Sets to automatically adapt to displaying PlayerSocialInfo LastTimeOnline in a 
    /// special stringified way.
    /// </summary>
    /// <param name="timeSpan">Timer span.</param>
    public void SetTimeLastOnline(TimeSpan timeSpan)
    {
        // E.g. 75 days gives the months format with 75/30 = 2; 45 days the single-month format;
        // 10.5 days gives "10"; 1.5 days the single-day format; 5.9 hours gives "5".
        if (lastType != LastSetType.TimeSpanLastOnline
            || lastSetTime.Minutes != timeSpan.Minutes
            || lastSetTime.Hours != timeSpan.Hours
            || lastSetTime.Days != timeSpan.Days)
        {
            string num = string.Empty;
            ProtoDataRef dataRef;
            if (timeSpan.TotalDays > 61)
            {
                dataRef = lastOnlineMonthsFormat;
                // Integer division, so 89 days still reads as 2 months.
                num = ((int)timeSpan.TotalDays / 30).ToString();
            }
            else if (timeSpan.TotalDays > 30)
            {
                dataRef = lastOnlineMonthFormat;
            }
            else if (timeSpan.TotalDays >= 2)
            {
                dataRef = lastOnlineDaysFormat;
                num = ((int)timeSpan.TotalDays).ToString();
            }
            else if (timeSpan.TotalDays >= 1)
            {
                dataRef = lastOnlineDayFormat;
            }
            else if (timeSpan.TotalHours >= 2)
            {
                dataRef = lastOnlineHoursFormat;
                num = ((int)timeSpan.TotalHours).ToString();
            }
            else if (timeSpan.TotalHours >= 1)
            {
                dataRef = lastOnlineHourFormat;
            }
            else
            {
                // Under one hour, num stays empty, so "time" is replaced with an empty string.
                dataRef = lastOnlineMinutesFormat;
            }

            Set(dataRef, "time", num);
        }

        lastType = LastSetType.TimeSpanLastOnline;
        lastSetTime = timeSpan;
    }

    /// <summary>
    /// Sets the text to be a pre-configured format with both of these numbers.
    /// </summary>
    /// <param name="num1">Num1.</param>
    /// <param name="num2">Num2.</param>
    public void SetXOfY(int num1, int num2)
    {
        // Rebuilds only when either number changes.
        if (lastType != LastSetType.XofY || lastSetInt != num1 || lastSetInt2 != num2)
        {
            Set(xOfYFormat, "x", num1.ToString(), "y", num2.ToString());
        }

        lastType = LastSetType.XofY;
        lastSetInt = num1;
        lastSetInt2 = num2;
    }

    /// <summary>
    /// This is just here to let us intercept changes to the text field.
    /// </summary>
    /// <param name="text">Text.</param>
    void Set_Internal(string text)
    {
        // Every setter except Clear writes through here.
        base.text = text;
    }

    /// <summary>
    /// Clears the label.
    /// </summary>
    public void Clear()
    {
        // Resets lastType so the next typed setter always writes, even for a value equal to the
        // cached one.
        base.text = string.Empty;
        lastType = LastSetType.None;
    }

    public void ClearIfUnset()
	{
		// Leaves any text that was already set by a setter.
		if (lastType == LastSetType.None) 
		{
			Clear ();
		}
	}
}
