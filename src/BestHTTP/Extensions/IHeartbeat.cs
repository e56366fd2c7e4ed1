using System;
using UnityEngine;

namespace BestHTTP.Extensions
{
    /// <summary>
    /// Classes that want to get notified by the Heartbeat manager should implement it.
    /// </summary>
    public interface IHeartbeat
    {
        /// <summary>
        /// It's a callback that the the Heartbeat manager will call if this instance is registered.
        /// </summary>
        void OnHeartbeatUpdate(TimeSpan dif);
    }
}
