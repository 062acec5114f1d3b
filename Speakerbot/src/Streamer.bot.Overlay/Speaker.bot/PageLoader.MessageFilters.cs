/*
 * Cleans a chat message according to the shared settings: whole words on the bad-word list are
 * removed or cause rejection, emote text is cut out of the message string, and the word count is
 * checked against a limit.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Forms;
using Serilog;

public partial class PageLoader
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool TryFilterBadWords(ref string b)
	{
		// Only exact, case-insensitive whole tokens split on single spaces match, so a listed word
		// with punctuation attached is kept. In YeetAll mode the method returns true before b is
		// rewritten.
		if (settings.BadWordFilter != ProfanityFilterMode.Disabled && settings.badWords.Count > 0)
		{
			List<string> x = new List<string>();
			string[] y = b.Split(new char[1] { ' ' });
			for (int i = 0; i < y.Length; i++)
			{
				string text = y[i];
				if (settings.badWords.Any(word => string.Equals(word, text, StringComparison.OrdinalIgnoreCase)))
				{
					if (settings.BadWordFilter == ProfanityFilterMode.YeetAll)
					{
						return true;
					}
				}
				else
				{
					x.Add(text);
				}
			}
			b = JoinStrings(Module.p<string>(158401576), x);
		}
		return false;
	}

	private void RemoveMatchingTokens(ref List<ChatToken> b, string x)
	{
		PhraseMatcher phraseMatcher = new PhraseMatcher();
		phraseMatcher.Prefix = x;
		// ToList takes a snapshot first, so removing from b does not change the sequence being
		// enumerated.
		using (List<ChatToken>.Enumerator enumerator = b.Where(phraseMatcher.MatchesPrefix).ToList().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ChatToken current = enumerator.Current;
				b.Remove(current);
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ApplyEmoteFilters(List<ChatToken> b, List<EmoteDefinition> x, ref string y)
	{
		List<ChatToken> list = new List<ChatToken>();
		list.AddRange(b);
		// Turning off a provider's ignore flag drops its tokens from the removal list, which
		// leaves their text in the message.
		if (!settings.IgnoreTwitchEmotes)
		{
			RemoveMatchingTokens(ref list, Module.t<string>(-984355406));
		}
		if (!settings.Ignore7TvEmotes)
		{
			RemoveMatchingTokens(ref list, Module.p<string>(354775710));
		}
		if (!settings.IgnoreFfzEmotes)
		{
			RemoveMatchingTokens(ref list, Module.t<string>(255940356));
		}
		if (!settings.IgnoreBttvEmotes)
		{
			RemoveMatchingTokens(ref list, Module.r<string>(1252264304));
		}
		if (settings.IgnoreCheerEmotes)
		{
			list.AddRange(x);
		}
		// Removing later spans first keeps the start indices of earlier emotes valid. After the
		// descending sort, Last is the earliest emote, and AllowFirstEmote keeps it.
		List<ChatToken> list2 = list.OrderByDescending((ChatToken token) => GetEmoteStartIndex(token)).ToList();
		if (settings.AllowFirstEmote && list2.Count > 0)
		{
			list2.Remove(list2.Last());
		}
		if (list2.Count == 0)
		{
			return;
		}
		if (settings.allowedEmotes.Count > 0)
		{
			list2 = list2.Where(IsEmoteNotAllowed).ToList();
		}
		foreach (ChatToken item in list2)
		{
			// For start 4 and end 7, num is 4. It becomes 5 if a character follows, which also
			// removes the separator after the emote.
			int num = GetEmoteEndIndex(item) - GetEmoteStartIndex(item) + 1;
			if (GetEmoteEndIndex(item) + 1 < y.Length)
			{
				num++;
			}
			y = TrimTrailing(RemoveRange(y, GetEmoteStartIndex(item), num), new char[0]);
		}
	}

	private bool ExceedsMaxWords(string b, out int x)
	{
		x = 0;
		// A MaxWords of 0 or less disables the check and leaves x at 0. Consecutive spaces count
		// as extra words, so "a  b" counts 3.
		if (settings.MaxWords > 0)
		{
			x = b.Split(new char[1] { ' ' }).Length;
			return x > settings.MaxWords;
		}
		return false;
	}
}
