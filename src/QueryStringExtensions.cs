/*
 * Builds a URL query string from a string dictionary, joining key=value pairs with ampersands.
 */
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;

public static class QueryStringExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToQueryString (this IDictionary<string, string> parameters)
	{
		return string.Join("&", parameters.Select(pair =>
		{
			// Only the value is URL-encoded; the key is inserted unchanged.
			return pair.Key + "=" + WebUtility.UrlEncode(pair.Value);
		}));
	}
}
