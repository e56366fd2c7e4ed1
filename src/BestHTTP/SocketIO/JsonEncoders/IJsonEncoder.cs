using System.Collections.Generic;

using BestHTTP.JSON;

namespace BestHTTP.SocketIO.JsonEncoders
{
    public interface IJsonEncoder
    {
        /// <summary>
        /// It's called whenever the library wants to decode a json string into a List of objects.
        /// </summary>
        /// <param name="json">The json string that has to be decoded.</param>
        /// <returns>List representation of the json</returns>
        List<object> Decode(string json);

        /// <summary>
        /// Takes the same List&lt;object&gt; form that Decode produces.
        /// </summary>
        string Encode(List<object> obj);
    }
}
