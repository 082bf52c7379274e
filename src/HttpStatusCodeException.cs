/*
 * Exception that pairs a message with the HTTP status code that caused it, exposed read-only.
 */
using System;
using System.Net;

public class HttpStatusCodeException : Exception
{
    private readonly HttpStatusCode _statusCode;
    public HttpStatusCode StatusCode
    {
        get
        {
            return _statusCode;
        }
    }

    /// <summary>
    /// The status code is fixed here, since the property has no setter.
    /// </summary>
    public HttpStatusCodeException(HttpStatusCode statusCode, string message) : base(message)
    {
        _statusCode = statusCode;
    }
}
