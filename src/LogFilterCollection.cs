/*
 * Stores per-filter logging settings in a Unity asset and exposes them as a lookup keyed by filter
 * type. The default asset is loaded once through ProjectSingleton. The dictionary is built from
 * the asset's list on first read.
 */
using UnityEngine;
using System;

[Serializable]
public class LogFilterInfo
{
    public LogFilterType filter;
    public bool callstackPrint;
    public bool unityPrint;
    public bool crashlyticsPrint;
    public bool crashlyticsException;
    public bool logglyPrint;
    /// <summary>
    /// The other bool options default to false; file output defaults to on, with a gray color and a
    /// throttle count of 10.
    /// </summary>
    public bool filePrint = true;
    public Color color = Color.gray;
    public int throttleCount = 10;
}

public class LogFilterCollection : ScriptableObject
{
    private static LogFilterCollection _defaultFilters;
    public static LogFilterCollection defaultFilters
    {
        get
        {
            // Unity's overloaded == also treats a destroyed asset as null, so the asset is
            // reloaded in that case.
            if (_defaultFilters == null)
            {
                _defaultFilters = ProjectSingleton<LogFilterCollection>.GetAtPath(
                    "Assets/scripts/Common/Settings/Resources", "LogFiltersDefault", true);
            }
            return _defaultFilters;
        }
    }

    [SerializeField]
    public  System.Collections.Generic.List<LogFilterInfo> filters = new System.Collections.Generic.List<LogFilterInfo>();

    private static System.Collections.Generic.Dictionary<LogFilterType, LogFilterInfo> _filtersDict = null;
    public static System.Collections.Generic.Dictionary<LogFilterType, LogFilterInfo> filtersDict
    {
        get
        {
            if (_filtersDict == null)
            {
                _filtersDict = new System.Collections.Generic.Dictionary<LogFilterType,LogFilterInfo>();
                for (int i = 0; i < defaultFilters.filters.Count; i++)
                {
                    LogFilterInfo lfi = defaultFilters.filters[i];
                    // A later entry with the same filter overwrites an earlier one. The dictionary
                    // is cached, so list changes after the first read are not seen.
                    _filtersDict[lfi.filter] = lfi;
                }
            }
            return _filtersDict;
        }
    }
}
