using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public static class QueryStringBuilder
{
    public static string ToQueryString(this IDictionary<string, string> b)
    {
        return string.Join("&", b.Select(a => a.Key + "=" + WebUtility.UrlEncode(a.Value)));
    }
}
