/*
 * Cleans chat text before use: FilterBadWords drops or rejects flagged words, BuildEmoteTagList
 * cuts selected emote spans out of the message, and ExceedsMaxWords with GetLimitMessage checks
 * the length limit. All behaviour comes from the shared settings object, and the two text methods
 * rewrite the message in place through ref.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public partial class ChatCommandHandler
{
    #region Private Methods
    [MethodImpl(MethodImplOptions.NoInlining)]
    bool FilterBadWords(ref string chatmsg)
    {
        // Returns true only in YeetAll mode, meaning the whole message should be rejected;
        // otherwise flagged words are dropped and false is returned, even if something was
        // removed.
        if (settings.BadWordFilter != ProfanityFilterMode.Disabled && settings.badWords.Count > 0)
        {
            string[] words = SplitText(chatmsg, new char[] { ' ' });
            List<string> filteredstr = new List<string>();
            for (int index = 0; index < words.Length; ++index)
            {
                var word = new StringValueMatcher { ExpectedValue = words[index] };
                if (!settings.badWords.Any(word.MatchesValue))
                    filteredstr.Add(word.ExpectedValue);
                else if (settings.BadWordFilter == ProfanityFilterMode.YeetAll)
                    return true;
            }

            // Words that did not match are rejoined into the message that is passed back to the
            // caller.
            chatmsg = JoinText(Module.s<string>(-152683456), filteredstr);
        }

        return false;
    }

    void RemoveMatchingEmotes(ref List<CacheItem> emotes, string name)
    {
        var rm = new CommandPrefixMatcher { Prefix = name };
        // ToList copies the matches first, because removing items from the list while Where is
        // still enumerating it would throw.
        foreach (var emote in emotes.Where(rm.HasPrefix).ToList())
        {
            emotes.Remove(emote);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void BuildEmoteTagList(List<CacheItem> messageEmotes, List<CompletedItem> cheerEmotes, ref string chatmsg)
    {
        List<CacheItem> emotes = new List<CacheItem>();
        emotes.AddRange(messageEmotes);

        if (!settings.IgnoreTwitchEmotes)
        {
            // When a source is not ignored, its entries leave the removal list, so their text
            // stays in the message.
            RemoveMatchingEmotes(ref emotes, Module.s<string>(1365434250));
        }

        if (!settings.Ignore7TvEmotes)
        {
            RemoveMatchingEmotes(ref emotes, Module.t<string>(-1161891567));
        }

        if (!settings.IgnoreFfzEmotes)
        {
            RemoveMatchingEmotes(ref emotes, Module.r<string>(1572408106));
        }

        if (!settings.IgnoreBttvEmotes)
        {
            RemoveMatchingEmotes(ref emotes, Module.r<string>(-273862736));
        }

        if (settings.IgnoreCheerEmotes)
        {
            emotes.AddRange(cheerEmotes);
        }

        var orderedEmotes = emotes.OrderByDescending<CacheItem, int>(DelegateCache.Instance.GetTokenCount).ToList();

        if (settings.AllowFirstEmote && orderedEmotes.Count > 0)
        {
            // The list is sorted by descending key, so the last entry has the smallest key and is
            // the one kept.
            var emote = orderedEmotes.Last();
            orderedEmotes.Remove(emote);
        }

        if (orderedEmotes.Count == 0)
            return;

        if (settings.allowedEmotes.Count > 0)
        {
            orderedEmotes = orderedEmotes.Where(IsNotExcluded).ToList();
        }

        foreach (var emote in orderedEmotes)
        {
            // The span is inclusive. For example, with weight 4 and priority 8 the length is 5,
            // and it becomes 6 when a character follows the span.
            int length = GetItemPriority(emote) - GetItemWeight(emote) + 1;
            if (GetItemPriority(emote) + 1 < GetStringLength(chatmsg))
                length++;

            chatmsg = TrimTrailing(RemoveRange(chatmsg, GetItemWeight(emote), length), Array.Empty<char>());
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    string GetLimitMessage()
    {
        return settings.MaxType == MaxType.Characters ? Module.s<string>(-1540519731) : Module.t<string>(346014115);
    }

    bool ExceedsMaxWords(string message, out int messageLength)
    {
        messageLength = 0;
        if (settings.MaxWords <= 0)
            return false;
        // A message split on spaces counts empty pieces too, so "a  b" counts as 3 words.
        messageLength = settings.MaxType == MaxType.Characters ? message.Length : message.Split(' ').Length;
        return messageLength > settings.MaxWords;
    }

    #endregion

}
