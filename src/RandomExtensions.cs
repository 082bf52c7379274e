using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

static class RandomExtensions
{
    static Random rng;

    static RandomExtensions()
    {
        DateTime dt = DateTime.UtcNow;
        rng = new Random(dt.Millisecond); // Unless you need it to be different each time, in which case you'd want to use something else here that's more suitable.
    }

    /// <summary>
    /// Shuffle this IList's elements in place
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = Helper.Random.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Return random element from this IEnumerable
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T RandomElement<T>(this IEnumerable<T> items)
    {
        int currentCount = items.Count();
        if (currentCount <= 0)
            throw new ArgumentException(nameof(items));
        int num = rng.Next(currentCount);
        return items.Skip(num).First();
    }
}
