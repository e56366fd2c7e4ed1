/*
 * Bit flags that pick which statistics to query; All sets every bit of the byte.
 */
using System;

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 1,
        Cache = 2,
        Cookies = 4,

        All = 0xFF
    }
}
