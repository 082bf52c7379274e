/*
 * Lazily yields a seed and each later value from a step function, stopping when a condition fails
 * or, in the non-null form, at the first null.
 */
using System.Collections.Generic;

namespace System.Linq
{
    public static class IterateExtensions
    {
        public static IEnumerable<T> Iterate<T>(this T start, Func<T, T> getNextSeedNodeFunc, Func<T, bool> whileCondition)
        {
            // The condition is tested before each yield, so a start that fails it gives an empty
            // sequence.
            for (var seed = start; whileCondition(seed); seed = getNextSeedNodeFunc(seed))
            {
                yield return seed;
            }
        }

        public static IEnumerable<T> IterateNonNull<T>(this T start, Func<T, T> getNextSeedNodeFunc) where T : class
        {
            return Iterate<T>(start, getNextSeedNodeFunc, m => m != null);
        }
    }
}
