using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public static class SequenceExtensions
{
	public static IEnumerable<T> Iterate<T> (this T seed, Func<T, T> next, Func<T, bool> predicate)
	{
		// The predicate is tested before each yield, so a seed that fails it produces an empty
		// sequence.
		for (var current = seed; predicate (current); current = next (current))
			yield return current;
	}

	public static IEnumerable<T> IterateNonNull<T> (this T seed, Func<T, T> next) where T : class
	{
		// Stops at the first null, so a null seed yields nothing.
		return seed.Iterate (next, item => item != null);
	}
}
