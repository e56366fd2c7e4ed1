/*
 * Lists the kinds of server message that an IServerMessage reports through its Type property.
 */
using System;

using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR
{
    public enum MessageTypes
    {
        KeepAlive,
        Data,
        Multiple,
        Result,
        Failure,
        MethodCall,
        Progress
    }
}
