/*
 * Shared EventArgs base, so every level response type can be raised as event data.
 */
using System;

#pragma warning disable 1591

public class ResponseBase : EventArgs
{
    public ResponseBase()
    {
    }
}
