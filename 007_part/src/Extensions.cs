using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringBuilder
{
    public static string ToQueryString(this IDictionary<string, string> b)
    {
        return string.Join("", b.Select(a => a.Key + "=" + WebUtility.UrlEncode(a.Value)));
    }
}

public static class SequenceExtensions
{
    public static IEnumerable<T> Iterate<T>(this T source, Func<T, T> next, Func<T, bool> filter)
    {
        T current = source;
        while (filter(current))
        {
            yield return current;
            current = next(current);
        }
    }

    public static IEnumerable<T> IterateNonNull<T>(this T source, Func<T, T> next) where T : class
    {
        return source.Iterate(next, a => a != null);
    }
}
