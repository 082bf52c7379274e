/*
 * Reads an HTTP response's rate-limit headers into a RateLimit: the allowed count, the count
 * remaining and the reset time.
 */
using System;
using System.Linq;
using System.Net.Http;

public class RateLimit
{
    public int Limit { get; set; }

    public int Remaining { get; set; }

    public DateTimeOffset Reset { get; set; }

    /// <summary>
    /// Reads the Ratelimit-Limit, Ratelimit-Remaining and Ratelimit-Reset (Unix seconds) headers; null when absent.
    /// </summary>
    public static RateLimit ParseRateLimit(HttpResponseMessage response)
    {
        string limit = Header(response, "Ratelimit-Limit");
        string remaining = Header(response, "Ratelimit-Remaining");
        string reset = Header(response, "Ratelimit-Reset");
        // All three values must parse, or the result is null. For example, Limit "800", Remaining
        // "799" and Reset "1700000000" give a Reset of 2023-11-14 22:13:20 UTC.
        if (!int.TryParse(limit, out int limitValue) || !int.TryParse(remaining, out int remainingValue)
            || !long.TryParse(reset, out long resetValue))
        {
            return null;
        }
        return new RateLimit
        {
            Limit = limitValue,
            Remaining = remainingValue,
            Reset = DateTimeOffset.FromUnixTimeSeconds(resetValue)
        };
    }

    private static string Header(HttpResponseMessage response, string name)
    {
        // Gives null for a null response or an absent header. Only the first value of a repeated
        // header is used.
        return response?.Headers.TryGetValues(name, out var values) == true ? values.FirstOrDefault() : null;
    }
}
