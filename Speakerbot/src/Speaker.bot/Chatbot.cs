/*
 * Part of a chat command handler: an emote filter predicate, plus small data holders for endpoint
 * names and URLs and for countdown state.
 */
using System;

public partial class ChatCommandHandler
{
    #region Filtering

    /// <summary>
    /// True only when the item's Uid is absent from settings.allowedEmotes; any Uid listed there
    /// makes this false.
    /// </summary>
    private bool IsNotExcluded( CacheItem item ) => !settings.allowedEmotes.Contains( item.Uid );

    #endregion

    internal class EndpointSettings
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }

    public class CountdownEventArgs
    {
        public bool Enabled { get; set; }

        public int Count { get; set; }
    }
}
