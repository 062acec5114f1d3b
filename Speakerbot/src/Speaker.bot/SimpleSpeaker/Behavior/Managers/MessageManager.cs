/*
 * Filters chat message text using the shared settings: it drops or rejects listed bad words, cuts
 * emote ranges out of the text, and counts words against a limit. ContainsBlockedWord and
 * StripEmotes rewrite the message through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class PageLoader
{
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool ContainsBlockedWord(ref string b)
	{
		// When the filter is off or the word list is empty, b stays unchanged and the result is
		// false.
		if (settings.BadWordFilter != ProfanityFilterMode.None)
		{
			if (settings.badWords.Count > 0)
			{
				List<string> list = new List<string>();
				string[] array = b.Split(new char[1] { ' ' });
				foreach (string text in array)
				{
					// Only whole space-separated tokens are matched, so a word with attached
					// punctuation is kept.
					if (settings.badWords.Contains(text))
					{
						// YeetAll blocks the whole message on the first listed word; other modes
						// drop listed words and rejoin the rest.
						if (settings.BadWordFilter == ProfanityFilterMode.YeetAll)
						{
							return true;
						}
					}
					else
					{
						list.Add(text);
					}
				}
				b = string.Join(Strings._185a744dfba8480f2c682639763276ab9b4faa4b8c65aee12d0d9c72d9a31fc0, list);
			}
		}
		return false;
	}

	private void RemoveMatchingEmotes(ref List<BannedTerm> b, string x)
	{
		// Matches are collected first, because removing from b while the query enumerates it would
		// throw.
		List<BannedTerm> list = (from emote in b
			where emote.Name == x
			select emote).ToList();
		foreach (BannedTerm current in list)
		{
			b.Remove(current);
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void StripEmotes(List<BannedTerm> b, List<FilterRule2> x, ref string y)
	{
		List<BannedTerm> list = new List<BannedTerm>();
		// Copying leaves the caller's list untouched by the removals below.
		list.AddRange(b);
		if (!settings.IgnoreTwitchEmotes)
		{
			RemoveMatchingEmotes(ref list, "");
		}
		if (!settings.Ignore7TvEmotes)
		{
			RemoveMatchingEmotes(ref list, "");
		}
		if (!settings.IgnoreFfzEmotes)
		{
			RemoveMatchingEmotes(ref list, Strings._db2cc8e5071cf64c00e4a86d9cc7a32ef8e7b89889ce5b31e1c8f9ebb772c54d);
		}
		if (!settings.IgnoreBttvEmotes)
		{
			RemoveMatchingEmotes(ref list, Strings._75a888179afb13cd27f552a03f5174402f3001d7530a914ca0c194974031ec4b);
		}
		if (settings.IgnoreCheerEmotes)
		{
			list.AddRange(x);
		}
		// Removing from the highest start backward keeps the offsets of earlier emotes valid.
		List<BannedTerm> list2 = list.OrderByDescending((BannedTerm emote) => emote.start).ToList();
		if (settings.AllowFirstEmote && list2.Count > 0)
		{
			// After the descending sort, Last is the emote that starts earliest in the message.
			BannedTerm item = list2.Last();
			list2.Remove(item);
		}
		if (list2.Count == 0)
		{
			return;
		}
		if (settings.allowedEmotes.Count > 0)
		{
			list2 = list2.Where(_fNYDCLkcaoGbdKILcbeHY9JkefBB).ToList();
		}
		foreach (BannedTerm emote in list2)
		{
			// end is inclusive, and one following character is also removed when present: in
			// "hello Kappa world", start 6 and end 10 give length 6, removing "Kappa ".
			int length = emote.end - emote.start + 1;
			if (emote.end + 1 < y.Length)
			{
				length++;
			}
			y = y.Remove(emote.start, length).TrimEnd();
		}
	}

	private bool ExceedsWordLimit(string b, out int x)
	{
		x = 0;
		if (settings.MaxWords <= 0)
		{
			return false;
		}
		// Consecutive spaces produce empty pieces, and these count as words too.
		x = b.Split(new char[1] { ' ' }).Length;
		return x > settings.MaxWords;
	}
}
