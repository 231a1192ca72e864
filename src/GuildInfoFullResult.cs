using System.Collections.Generic;


/// <summary>
/// Used exclusively as an RPC result from the server.  This comtains the result of a request for GuildInfoFull.
/// </summary>
public class GuildInfoFullResult
{
    public GuildInfoFull guildInfoFull;
    public string errorString;
    /// <summary>
    /// Online member ids come back beside guildInfoFull, not inside it.
    /// </summary>
    public HashSet<string> onlineMembers;
    public bool guildsDisabled;
}
