/*
 * A server message reports its MessageTypes kind and fills itself from data through Parse.
 */
using System;

namespace BestHTTP.SignalR.Messages
{
    public interface IServerMessage
    {
        MessageTypes Type { get; }

        void Parse(object data);
    }
}
