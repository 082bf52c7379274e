/*
 * Exception that only forwards a message to the base class.
 */
using System;

public class ApiMessageException : Exception
{
    public ApiMessageException(string message) : base(message)
    {
    }
}
