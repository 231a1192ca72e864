/*
 * Routes log messages from Unity's log events and the Debug callbacks through a per-filter table
 * in LogFilterCollection, which decides where each one goes: an appended text log file,
 * Crashlytics breadcrumbs or custom exceptions, and a throttled form post to Loggly. Messages
 * raised off the main thread are queued in deferredLogs and replayed later by
 * LogManagerHeartbeat.Update. Update also drives an optional frame-timing histogram, which is
 * mailed as a report or kept in a string in the editor. Init installs the hooks before the first
 * scene loads, and the log file name is chosen lazily, once, from the numbered files already in
 * the log folder.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Fabric.Crashlytics;

public static class LogManager
{
	/// <summary>
	/// Installed as Debug.filterInstance, so the Debug layer asks it whether a message with a given
	/// filter should print to Unity and in which color.
	/// </summary>
	private class DebugController : Debug.iDebugController
	{
        public DebugController() {}
		/// <summary>
		/// A null filter counts as LogColor.white. A filter with no entry in filtersDict still
		/// prints, in white; otherwise the table's color and unityPrint flag decide.
		/// </summary>
		public bool CheckFilter(Enum filter, out Color color)
		{
			color = Color.white;

            if (filter == null)
            {
                filter = LogColor.white;
            }
			LogColor colorFilter = (LogColor)(filter);
			bool bLog = true;
			LogFilterInfo LogInfo = null;
			if (LogFilterCollection.filtersDict.TryGetValue(colorFilter, out LogInfo))
			{
				color = LogInfo.color;
				return LogInfo.unityPrint;
			}

			return bLog;
		}
    }
    private static bool initialized = false;

    private static Dictionary<string, string> metadataDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Crashlytics gets every key, even with a null value. Only non-null values are kept locally,
    /// where they later become extra fields on each Loggly post.
    /// </summary>
    public static void AddMetadata(string key, string value)
    {
        Crashlytics.SetKeyValue(key, value);
        if (value != null)
        {
            metadataDictionary[key] = value;
        }
        else
        {
            Debug.LogError("null metadata " + key);
        }
    }
    /// <summary>
    /// Reads the "Level" metadata set through AddMetadata, falling back to "1" when that key has
    /// never been given a non-null value.
    /// </summary>
    public static string AccountLevel
    {
        get
        {
            string ret = string.Empty;
            if (metadataDictionary.TryGetValue("Level", out ret))
            {
                return ret;
            }
            return "1";
        }
    }

    /// <summary>
    /// Substrings that suppress matching exceptions, errors and asserts in
    /// HandleErrorsAndExceptions. Warnings are never checked against this list.
    /// </summary>
    public static readonly string[] IgnoreErrorStrings =
    {
         "DialogDebug",
         "Before using the library you should call Init() and do not forget to call Shutdown() afterwards",
         "ClientDisconnected due to error: Timeout",
         "Failed to send internal buffer channel:",
         "Send Error: WrongConnection channel:",
         "host id {0} out of bound or host has been already removed",
         "host id {0} invoked wrong io operation and will be deleted",
         "Transform has SetIsDispatchInterested present when destroying the hierarchy. Systems must deregister themselves in Deactivate.",
         "Transform has SetIsHierarchyDispatchInterested present when destroying the hierarchy. Systems must deregister themselves in Deactivate.",
         "Send Error: NoResources channel:"
    };

    /// <summary>
    /// Unity runs this before the first scene loads. The initialized flag stops a second call from
    /// subscribing the handlers twice, which would log each message twice.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;


        Debug.filterInstance = new DebugController();
        // The threaded event can fire from any thread, so its messages reach Log, which defers
        // them when they are not on the main thread.
        Application.logMessageReceivedThreaded += HandleErrorsAndExceptions;
        Debug.logCallback += Log;
        Debug.logFormatCallback += LogFormat;
    }

    public static bool ContainsIgnoreString(string message)
    {
        for (int i = 0; i < IgnoreErrorStrings.Length; ++i)
        {
            if (message.Contains(IgnoreErrorStrings[i]))
            {
                return true;
            }
        }
        return false;
    }

    static int mainThreadID = 1;
    /// <summary>
    /// Log treats only the thread whose managed id equals mainThreadID as allowed to write to the
    /// file, Crashlytics and Loggly directly.
    /// </summary>
    public static bool IsMainThread()
    {
        int CurrentThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        return mainThreadID == CurrentThreadID;
    }

    /// <summary>
    /// Snapshot of a Log call made off the main thread. The message is turned into a string at
    /// capture time, with null becoming empty.
    /// </summary>
    public class DeferredLog
    {
        public Enum filter;
        public string stackTraceIn;
        public string message;
        public DeferredLog(Enum filter, string stackTraceIn, object message)
        {
            this.filter = filter;
            this.stackTraceIn = stackTraceIn;
            if (message != null)
                this.message = message.ToString();
            else
                this.message = string.Empty;
        }
    }

    /// <summary>
    /// Shared between threads, and always guarded by locking the list itself, both here when adding
    /// and in LogManagerHeartbeat when draining.
    /// </summary>
    public static List<DeferredLog> deferredLogs = new List<DeferredLog>();

    public class MemoryLogEntry
    {
        public string message;
        public LogFilterInfo logInfo;
        public string stackTrace;
        public MemoryLogEntry(string message, LogFilterInfo logInfo, string stackTrace)
        {
            this.message = message;
            this.logInfo = logInfo;
            this.stackTrace = stackTrace;
        }
    }


        //Callback if unity logs an exception
        static void HandleErrorsAndExceptions(string message, string stackTraceString, LogType type)
	{

        // Exceptions, errors and asserts are mapped to their own filters, and warnings to
        // logKTMedium. Plain LogType.Log messages are not forwarded from this event.
        if (type == LogType.Exception)
        {
                if (!ContainsIgnoreString(message))
                {
                    Log(LogColor.logException, stackTraceString, message);
		    }
		}
		else if (type == LogType.Error || type == LogType.Assert)
		{
            if (!ContainsIgnoreString(message))
            {
                Log(LogColor.logError, stackTraceString, message);
		    }
		}
		else if (type == LogType.Warning)
		{
			Log(LogColor.logKTMedium, stackTraceString, message);
		}
	}

	/// <summary>
	/// Closes the shared writer so the file can be read in full. The next PrintToFile reopens it in
	/// append mode, so logging carries on in the same file.
	/// </summary>
	public static string GetLogString()
	{
		if (sw != null)
		{
			sw.Close();
		}
		sw = null;
		StringBuilder builder = new StringBuilder();
		using (FileStream fs = File.OpenRead(LogFilename))
		{
			byte[] buffer = new byte[1024];
			UTF8Encoding temp = new UTF8Encoding(true);
			int bytesRead;
			// The file is decoded 1024 bytes at a time, and each decoded chunk is percent-escaped
			// before it is appended.
			while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
			{
				builder.Append(Uri.EscapeDataString(temp.GetString(buffer, 0, bytesRead)));
			}
		}

		return builder.ToString();
	}


    //Message logging
    public static void Log(Enum filter, string stackTraceIn, object message)
	{
		try
		{
            // Off the main thread nothing is written. The call is queued and replayed by
            // LogManagerHeartbeat, which calls Log again with the same arguments.
            if (IsMainThread())
            {
                LogColor ColorFilter = LogColor.white;
                if (filter != null)
                {
                    ColorFilter = (LogColor)filter;
                }

                LogFilterInfo Info = null;
                // A filter with no table entry is dropped silently. Each flag on the entry enables
                // one sink on its own, so a single message can reach several sinks.
                if (LogFilterCollection.filtersDict.TryGetValue(ColorFilter, out Info))
                {
                    string stackTrace = string.Empty;

                    // The stack trace is cleaned only when asked for. Otherwise it stays empty in
                    // the file line, the Crashlytics exception and the Loggly post.
                    if (Info.callstackPrint)
                    {
                        stackTrace = GetCleanStackTrace(stackTraceIn);
                    }

                    if (Info.filePrint)
                    {
                        PrintToFile(string.Format("[{0}] {1} {2}", ColorFilter.ToString(), message.ToString(), stackTrace));
                    }
                    if (Info.crashlyticsPrint)
                    {
                        Crashlytics.Log(message.ToString());
                    }
                    if (Info.crashlyticsException)
                    {
                        Crashlytics.RecordCustomException(ColorFilter.ToString(), message.ToString(), stackTrace);
                        Crashlytics.Log(ColorFilter.ToString() + message + "\n" + (string.IsNullOrEmpty(stackTrace) ? string.Empty : stackTrace));
                    }

                    // Loggly posting needs both the filter's flag and the build-wide
                    // GeneratedBuildData.LogglyPrints switch.
                    if (Info.logglyPrint && GeneratedBuildData.LogglyPrints)
                    {
                        LogglyLog(message.ToString(), stackTrace, Info);
                    }
                }
            }
            else
            {
                lock (deferredLogs)
                {
                    deferredLogs.Add(new DeferredLog(filter, stackTraceIn, message));
                }
            }
		}
		catch (Exception e)
		{
            PrintToFile(string.Format("[{0}] {1} {2}", "Exception during LogManager.Log", Convert.ToString(message), string.Empty));
            PrintToFile(string.Format("[{0}] {1} {2}", "Exception", e.Message, e.StackTrace));
        }
		
	}

	/// <summary>
	/// Formats first and then takes the normal Log path, so format errors from string.Format end up
	/// in Log's catch only if they happen inside Log.
	/// </summary>
	static void LogFormat(Enum filter, string callStackIn, string format, params object[] args)
	{
		Log(filter, callStackIn, string.Format(format, args));
	}

    const string PlayerIdKey = "PLAYER_ID";
    /// <summary>
    /// Stored in PlayerPrefs so the value survives restarts. An unset id reads as an empty string
    /// in every Loggly post.
    /// </summary>
    public static string PlayerId
    {
        get
        {
            return PlayerPrefs.GetString(PlayerIdKey, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(PlayerIdKey, value);
        }
    }

    const string PlayerNameKey = "PLAYER_NAME";
    public static string PlayerName
    {
        get
        {
            return PlayerPrefs.GetString(PlayerNameKey, string.Empty);
        }
        set
        {
            PlayerPrefs.SetString(PlayerNameKey, value);
        }
    }
    /// <summary>
    /// Number of Loggly posts attempted per filter since the last ClearThrottling, used to enforce
    /// throttleCount.
    /// </summary>
    static Dictionary<LogColor, int> errorCounts = new Dictionary<LogColor, int>();

    public static void ClearThrottling()
    {
        errorCounts.Clear();
    }

    public static void LogglyLog(string logString, string stackTrace, LogFilterInfo type)
	{
        // With throttleCount 3, the first three messages for a filter are sent and every later one
        // is dropped until ClearThrottling. A throttleCount of zero or less disables throttling.
        if (type.throttleCount > 0)
        {
            if (!errorCounts.ContainsKey(type.filter))
            {
                errorCounts[type.filter] = 1;
            }
            else
            {
                ++errorCounts[type.filter];
                if (errorCounts[type.filter] > type.throttleCount)
                {
                    return;
                }
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("FilterType", type.filter.ToString());
        string MessageLong = logString;
        // Message and Stack_Trace carry the versions returned by GetLogglyFilterableString, while
        // the Long fields keep the raw text.
        logString = LogglyUtils.GetLogglyFilterableString(logString);
        form.AddField("Message", logString);
        form.AddField("MessageLong", MessageLong);
        string StackTraceLong = stackTrace;
        stackTrace = LogglyUtils.GetLogglyFilterableString(stackTrace);
        form.AddField("Stack_Trace", stackTrace);
        form.AddField("Stack_Trace_Long", StackTraceLong);
        form.AddField("PlayerName", PlayerName);
        form.AddField("PlayerId", PlayerId);
        form.AddField("Device_Model", SystemInfo.deviceModel);
        form.AddField("BaseVersion", GeneratedBuildData.BaseVersion);
        form.AddField("BuildNumber", GeneratedBuildData.BuildNumber);
        form.AddField("BuildEnvTag", GeneratedBuildData.BuildEnvTag);
        form.AddField("GitHash", GeneratedBuildData.GitHash);
        form.AddField("BuildTime", GeneratedBuildData.BuildTime);
        form.AddField("Production", GeneratedBuildData.Production.ToString());
        form.AddField("Platform", Application.platform.ToString());
        form.AddField("Mode", KTNetworkManager.Mode.ToString());
        form.AddField("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        // Time since startup, truncated to whole seconds. For example, 3725.8 seconds becomes
        // "01:02:05".
        System.TimeSpan time = new System.TimeSpan(0, 0, Mathf.FloorToInt(Time.realtimeSinceStartup));
        form.AddField("TimeRunning", time.ToString());

        foreach (var pair in metadataDictionary)
		{
            form.AddField(pair.Key, pair.Value);
        }
        form.AddField("MatchID", MetagameNetworkManager.inst.ActiveMatchId);

        // The post runs as a coroutine on the MetagameNetworkManager instance, so sending depends
        // on that object existing and being active.
        MetagameNetworkManager.inst.StartCoroutine(SendData(form));

	}

    /// <summary>
    /// Waits for the request to finish. A send error goes only to the local log file, not back
    /// through Log.
    /// </summary>
    public static IEnumerator SendData(WWWForm form)
    {
        var sendLog = new WWW("http://logs-01.loggly.com/inputs/YOUR_LOGGLY_TOKEN/tag/Unity3D", form);
        yield return sendLog;
        if (!string.IsNullOrEmpty(sendLog.error))
        {
            PrintToFile(string.Format("error sending to loggly:{0}", sendLog.error));
        }
    }

	public static string GetCleanStackTrace(string stackTraceIn)
    {
		string stackTrace = stackTraceIn;
        // With no trace supplied, the current stack is captured here, so the trace includes the
        // logging call frames that the filter below removes.
        if (string.IsNullOrEmpty(stackTrace))
		{
			stackTrace = StackTraceUtility.ExtractStackTrace();
        }

        StringBuilder builder = new StringBuilder();
        using (StringReader sr = new StringReader(stackTrace))
        {
            string line = sr.ReadLine();
            while (line != null)
            {
                bool foundIgnoreString = false;
                // A line is dropped if it contains any entry of ignoreStrings, which strips
                // LogManager and Unity logging frames and leaves the caller's frames.
                for (int i = 0; i < ignoreStrings.Length; ++i)
                {
                    if (line.Contains(ignoreStrings[i]))
                    {
                        foundIgnoreString = true;
                        break;
                    }
                }
                if (!foundIgnoreString)
                {
                    builder.AppendLine(line);
                }
                line = sr.ReadLine();
            }
        }

        string retVal = builder.ToString();
        return retVal;
	}
	static string[] ignoreStrings =
	{
		"LogManager.",
		"LogManager:",
		"UnityEngine.Application.CallLogCallback",
		"UnityEngine.Application:CallLogCallback",
		"UnityEngine.DebugLogHandler.",
		"UnityEngine.DebugLogHandler:",
		"UnityEngine.Logger.",
		"UnityEngine.Logger:",
		"Debug:Log",
		"Debug.Log"
	};

	public static string LogFilename
	{
		get
		{
			// Computed once per process and cached. Mobile players write under persistentDataPath,
			// while the editor and desktop builds use the relative "Logs" folder.
			if (string.IsNullOrEmpty(_LogFilename))
			{
				string logPath = editorLogLocation;
				if (Application.isMobilePlatform && !Application.isEditor)
				{
					logPath = Application.persistentDataPath;
				}

				_LogFilename = GetNextLogFile(logPath);
			}
			return _LogFilename;
		}
	}
	private static string _LogFilename = string.Empty;

    private static string GetNextLogFile(string logFolder)
    {
        if (!Directory.Exists(logFolder))
        {
            Directory.CreateDirectory(logFolder);
        }

        DirectoryInfo dirInfo = new DirectoryInfo(logFolder);
        FileInfo[] files = dirInfo.GetFiles();

        SortedList indexedMatches = new SortedList();

        for (int i = 0; i < files.Length; ++i)
        {
            FileInfo fi = files[i];
            try
            {
                // For "log_007#4321.txt" the number group is "007", which becomes 7. Names that
                // are not numeric, and a second file with an index already seen, throw and are
                // skipped by the empty catch.
                var match = Regex.Match(fi.Name, LogFilenamePattern);
                if (match.Success)
                {
                    int t = Convert.ToInt32(match.Groups["number"].Value);
                    indexedMatches.Add(t, fi);
                }
            }
            catch
            {
            }
        }

        const int maxLogs = 1000;

        // SortedList orders files by index ascending, so with 1003 matches the files at positions
        // 2, 1 and 0, the three lowest indices, are deleted.
        int fileCountToDelete = indexedMatches.Count - maxLogs;

        IList keyList = indexedMatches.GetValueList();
        while (fileCountToDelete > 0)
        {
            FileInfo fileToDelete = keyList[fileCountToDelete - 1] as FileInfo;
            fileToDelete.Delete();

            --fileCountToDelete;
        }

        // The new index is one past the highest existing index, counted before deletion. An empty
        // folder starts at 0.
        int logNumber = 0;
        if (indexedMatches.Count > 0)
        {
            logNumber = (int)indexedMatches.GetKey(indexedMatches.Count - 1) + 1;
        }

        int pid = System.Diagnostics.Process.GetCurrentProcess().Id;

        return GetFileName(logNumber, logFolder, pid);
    }

	/// <summary>
	/// For index 8, folder "Logs" and pid 4321 the result is "Logs/log_008#4321.txt". Indices above
	/// 999 simply print more digits.
	/// </summary>
	const string LogFilenameFormat = "{0}/log_{1:000}#{2}.txt";
	const string LogFilenamePattern = @"^log_(?<number>.*?)(#(?<pid>.*?))?\.txt$";

	public const string osxLogLocation = "Build/OSX/Logs";
	public const string serverLogLocationBase = "/Server/bin/Debug/netcoreapp2.0/Logs";
	public const string serverLogLocation = "../" + serverLogLocationBase;
	public const string editorLogLocation = "Logs";

	static string GetFileName(int logNumber, string logFolder,int pid)
    {
		return string.Format(LogFilenameFormat, logFolder, logNumber, pid);
    }


	private static UnityEngine.Application.LogCallback _LogCallback;
	private static Debug.LogCallback _DebugLogCallback;
	private static Debug.LogFormatCallback _DebugLogFormatCallback;

    static StreamWriter sw = null;

    private static void PrintToFile(string message)
    {
        if (sw == null)
        {
            // Opened lazily in append mode. AutoFlush pushes every line to disk at once, so the
            // file stays complete if the process dies.
            sw = new StreamWriter(LogFilename, true);
            sw.AutoFlush = true;
        }
        sw.WriteLine(message);
    }

#region FrameLogging instrumentation
    /// <summary>
    /// Pushes a prefix that will be added to frame logging once
    /// a frame logging task finishes.
    ///
    /// Multiple prefixes concat together so they can be
    /// pushed & popped at different levels (e.g. battle vs wtf)
    /// </summary>
    public static void PushFrameLoggingPrefix(string str)
    {
        // Created on first push. Later pushes concatenate onto it, and the whole text is copied
        // into the report when a logging period ends.
        if (FrameLoggingPrefix == null)
        {
            FrameLoggingPrefix = new StringBuilder();
        }
        FrameLoggingPrefix.Append(str);
    }

    public static StringBuilder FrameLoggingPrefix = null;

    static List<uint> frameLog = null;
    static double frameLogTTL = -1;
    public static string frameLogString = null;
    /// <summary>
    /// Starts a frame-by-frame logging of how long various code sections
    /// take to run.  Frame timing is aggregated per-frame and then
    /// reported at the end of a specified duration.
    /// </summary>
    public static void StartFrameLogging(double duration)
    {
        // Ignored while a session is running. A new session clears the buckets and timeLast, so
        // the first tick only records a starting time.
        if(frameLog == null)
        {
            frameLog = new List<uint>();
            frameLogTTL = duration;

            // Reset tracking
            timeLast = -1;
            for (int i = 0; i < frameBuckets.Length; ++i)
                frameBuckets[i] = 0;
        }
    }

    public static void StopFrameLogging()
    {
        //-- Just lets frame periods finish
        //   so there can be a log generated.
        frameLogTTL = -1;
    }

    /// <summary>
    /// Histogram of frame lengths. Bucket 0 holds frames of 20 ms or less, each bucket after it
    /// spans 5 ms, and bucket 9 collects every frame of 60 ms or more.
    /// </summary>
    public static long[] frameBuckets = new long[10];
    public static double timeLast = -1.0;
    public static void TickFrameLogging()
    {
        if(frameLog != null)
        {
            double timeCurr = UnityEngine.Network.time;
            // The first tick only records the time, because there is no previous tick to measure a
            // delta against.
            if(timeLast <= 0)
            {
                timeLast = timeCurr;
                return;
            }
            var timeDelta = timeCurr - timeLast;
            timeLast = timeCurr;

            //-- ms over target delta1 ms in buckets of delta2 ms
            double bucket = ((timeDelta * 1000.0) - 15.0) / 5.0;
            int iBucket = (int)bucket;
            if(iBucket < 0)
                iBucket = 0;
            if(iBucket >= frameBuckets.Length)
                iBucket = frameBuckets.Length - 1;

            frameBuckets[iBucket]++;

            frameLogTTL -= timeDelta;

            // Per-frame milliseconds are recorded only while time remains. The tick that uses up
            // the duration, or any tick after StopFrameLogging, builds the report instead.
            if(frameLogTTL > 0)
            {
                uint dt = (uint)(timeDelta * 1000);
                frameLog.Add(dt);
            } else
            {
                var To = "perf-reports@studio.example";
                var Subject = Uri.EscapeDataString("FPS Report");

                long totalFrames = 0;
                StringBuilder logStr = new StringBuilder();
                for(int i = 0; i < frameBuckets.Length; ++i)
                {
                    logStr.Append(frameBuckets[i]);
                    logStr.Append('\n');
                    totalFrames += frameBuckets[i];
                }
                logStr.Append("----------\n");

                for(int i = 0; i < frameBuckets.Length; ++i)
                {
                    // totalFrames is at least 1 here, because the current frame was counted into a
                    // bucket before the report was built.
                    logStr.Append((double)frameBuckets[i] / (double)totalFrames);
                    logStr.Append('\n');
                }
                logStr.Append("----------\n");

                if(FrameLoggingPrefix != null)
                {
                    logStr.Append(FrameLoggingPrefix.ToString());
                    logStr.Append("----------\n");
                }

                for(int i = 0; i < frameLog.Count; ++i)
                {
                    logStr.Append(frameLog[i].ToString());
                    logStr.Append('\n');
                }

                string BodyStr = logStr.ToString();
                if(Application.isEditor)
                {
                    frameLogString = BodyStr;
                }
                else
                {
                    Application.OpenURL("mailto:" + To + "?subject=" + Subject + "&body=" + BodyStr);
                }

                // Clear global state
                frameLog = null;
            }
        }
    }
#endregion
}

/// <summary>
/// Needs to live on an active GameObject. Its Update is where queued off-thread messages get
/// written and where frame timing advances, once per frame.
/// </summary>
public class LogManagerHeartbeat : MonoBehaviour
{
	void Update()
	{
		// The lock keeps other threads from adding while the list is replayed and cleared. Replay
		// runs on the main thread, so Log handles each entry directly instead of queueing it
		// again.
		lock (LogManager.deferredLogs)
		{
			for (int i = 0; i < LogManager.deferredLogs.Count; ++i)
			{
				LogManager.DeferredLog log = LogManager.deferredLogs[i];

				LogManager.Log(log.filter, log.stackTraceIn, log.message);
			}
			LogManager.deferredLogs.Clear();
		}
		LogManager.TickFrameLogging();
	}
}
