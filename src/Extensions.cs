/*
 * Builds URL query strings from string dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringBuilder
{
    public static string ToQueryString(this IDictionary<string, string> parameters)
    {
        // Only values are URL-encoded; keys pass through as given.
        return string.Join("&", parameters.Select(pair => pair.Key + "=" + WebUtility.UrlEncode(pair.Value)));
    }
}
