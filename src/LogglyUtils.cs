/// <summary>
/// Cuts a string to at most 100 characters; null or empty returns unchanged.
/// </summary>
public static class LogglyUtils
{
    public static string GetLogglyFilterableString(string stringIn)
    {
        if (!string.IsNullOrEmpty(stringIn))
        {
            stringIn = stringIn.Substring(0, SharedMath.Min(stringIn.Length, 100));
        }

        return stringIn;
    }
}
