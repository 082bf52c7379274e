using System;
using System.Net;

public class HttpStatusException : Exception
{
    private readonly HttpStatusCode _statusCode;
    public HttpStatusCode StatusCode
    {
        get
        {
            return _statusCode;
        }
    }

    public HttpStatusException(HttpStatusCode statusCode, string message) : base(message)
    {
        _statusCode = statusCode;
    }
}
