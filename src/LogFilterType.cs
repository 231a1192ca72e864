/// <summary>
/// The log filters: each has its entry (LogFilterInfo) in the LogFiltersDefault asset. white is
/// used for lines logged without a filter, logError/logException/logKTMedium for the engine's
/// errors and asserts, exceptions and warnings.
/// </summary>
public enum LogFilterType
{
	white,
	logError,
	logException,
	logKTMedium,
}
