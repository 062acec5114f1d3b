/*
 * Helpers of SpeechEventHandler that clean message text in place through ref parameters, driven by
 * the shared settings object. Banned words are dropped word by word, or the whole message is
 * flagged under YeetAll. Emote spans are cut out of the text by their character indices. A word
 * count is checked against a configured maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable All

public partial class SpeechEventHandler
{
    private bool FilterBannedWords(ref string replaced)
    {
        // Returns true only in YeetAll mode on a match; the caller gets that flag and the text is
        // left unchanged.
        if (settings.BadWordFilter != SpamFilterMode.Disabled)
        {
            if (settings.BadWords.Count > 0)
            {
                List<string> newMessage = new List<string>();
                string[] secondWords = replaced.Split(' ');
                foreach (string anotherWord in secondWords)
                {
                    // Matches whole space-separated tokens ignoring case, so "BAD," is not matched
                    // by "bad".
                    if (settings.BadWords.Any(badWord => string.Equals(anotherWord, badWord, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (settings.BadWordFilter == SpamFilterMode.YeetAll)
                        {
                            return true;
                        }

                        continue;
                    }

                    newMessage.Add(anotherWord);
                }

                replaced = string.Join(" ", newMessage);
                return false;
            }
        }

        return false;
    }

    private void RemoveEmotesByCode(ref List<ViewerSummary> emotes, string code)
    {
        // ToList snapshots the matches first, because removing from the list while enumerating the
        // Where query would throw.
        foreach (var emote in emotes.Where(candidate => candidate.Code == code).ToList())
        {
            emotes.Remove(emote);
        }
    }
    
    private void BuildEmoteList(List<ViewerSummary> speakerEmotes, List<CensorRule> embeds, ref string replaced)
    {
        List<ViewerSummary> combinedEmoteList = new List<ViewerSummary>();
        combinedEmoteList.AddRange(speakerEmotes);
        if (!settings.IgnoreTwitchEmotes)
        {
            RemoveEmotesByCode(ref combinedEmoteList, "HYPE");
        }
        if (!settings.Ignore7TvEmotes)
        {
            RemoveEmotesByCode(ref combinedEmoteList, "TRUMP");
        }
        if (!settings.IgnoreFfzEmotes)
        {
            RemoveEmotesByCode(ref combinedEmoteList, "BATKE");
        }
        if (!settings.IgnoreBttvEmotes)
        {
            RemoveEmotesByCode(ref combinedEmoteList, "DAYNIGHT");
        }
        if (settings.IgnoreCheerEmotes)
        {
            combinedEmoteList.AddRange(embeds);
        }
        // Highest StartIndex first, so cutting a later span never shifts the indices of spans
        // still waiting.
        List<ViewerSummary> emotesToRemove = combinedEmoteList.OrderByDescending(c => c.StartIndex).ToList();
        if (settings.AllowFirstEmote && emotesToRemove.Count > 0)
        {
            // In descending order the last entry has the lowest StartIndex, so the earliest emote
            // in the message is kept.
            ViewerSummary selectedEmote = emotesToRemove.Last();
            emotesToRemove.Remove(selectedEmote);
        }
        if (emotesToRemove.Count == 0)
        {
            return;
        }
        if (settings.AllowedEmotes.Count > 0)
        {
            emotesToRemove = emotesToRemove.Where(IsAllowed).ToList();
        }
        foreach (ViewerSummary emote in emotesToRemove)
        {
            // EndIndex is inclusive, and one more character, the following space, is taken unless
            // the emote ends the text: "hi Kappa there", 3..7, length 6, leaves "hi there".
            int length = emote.EndIndex - emote.StartIndex + 1;
            if (emote.EndIndex + 1 < replaced.Length)
            {
                length++;
            }
            replaced = replaced.Remove(emote.StartIndex, length).Trim();
        }
    }

    private bool ExceedsWordLimit(string replaced, out int wordCount)
    {
        wordCount = 0;
        if (settings.MaxWords > 0)
        {
            // Splitting on single spaces counts empty entries, so doubled spaces raise the count;
            // a MaxWords of zero or below disables the check and leaves wordCount at 0.
            wordCount = replaced.Split(' ').Length;
            return wordCount > settings.MaxWords;
        }
    
        return false;
    }
}
