/*
 * Signals a server reply that cannot be parsed into the expected fields.
 */
using System;

public class MessageParsingException : Exception
{
    public MessageParsingException()
    {
    }
}
