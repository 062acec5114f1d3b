/*
 * Lazily yields a chain of values, each one made from the previous value by a selector, for as
 * long as a predicate holds.
 */
using System.Collections.Generic;

public static class IterationExtensions
{
	public static IEnumerable<T> Generate<T>(this T source, System.Func<T,T> selector, System.Func<T, bool> predicate)
	{
		// The source is tested first, so a source that fails the predicate yields nothing.
		for (var current = source; predicate(current); current = selector(current))
		{
			yield return current; 
		}
	}
	
	public static IEnumerable<T> GenerateNonNull<T>(this T source, System.Func<T,T> selector) where T : class
	{
		return source.Generate(selector, x => x != null);
	}
}
