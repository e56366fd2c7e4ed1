using System.Collections.Generic;

using BestHTTP.JSON;
using BestHTTP.SignalR.Hubs;

namespace BestHTTP.SignalR.JsonEncoders
{
    /// <summary>
    /// Pluggable JSON layer for SignalR. DecodeMessage must return string keys, so a top-level JSON
    /// array has no direct representation.
    /// </summary>
    public interface IJsonEncoder
    {
        /// <summary>
        /// It's called whenever the library wants to encode an object.
        /// LitJson and MiniJSON plugins supports only int, long, double, bool, string as "native" types. Other types doesn't serialized to the right one by default.
        /// </summary>
        /// <param name="obj">The object that has to be serialized.</param>
        /// <returns>The serialized object</returns>
        string Encode(object obj);

        /// <summary>
        /// It's called whenever the library wants to decode a json string into a dictionary.
        /// </summary>
        /// <param name="json">The json string that has to be decoded.</param>
        /// <returns>Dictionary representation of the json</returns>
        IDictionary<string, object> DecodeMessage(string json);
    }
}
