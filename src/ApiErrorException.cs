/*
 * Exception that carries a RateLimit error value, given directly or parsed from an HTTP response;
 * Error exposes it read-only.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;

public class ApiErrorException : Exception
{
    private readonly RateLimit _error;
    public RateLimit Error
    {
        get
        {
            return _error;
        }
    }

    public ApiErrorException(RateLimit error)
    {
        _error = error;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ApiErrorException(HttpResponseMessage response)
    {
        RateLimit error = RateLimit.ParseRateLimit(response);
        // A failed parse throws a plain Exception instead, so this constructor never finishes with
        // a null Error.
        if (error == null)
        {
            throw new Exception("Bad Request");
        }
        _error = error;
    }
}
