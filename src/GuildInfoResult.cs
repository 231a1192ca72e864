/// <summary>
/// Used exclusively as an RPC result from the server.  This comtains the result of a request for GuildInfo.
/// </summary>
public class GuildInfoResult 
{
    public GuildInfo guildInfo;
    /// <summary>
    /// Server error text for this request, sent alongside the payload.
    /// </summary>
    public string errorString;
}
