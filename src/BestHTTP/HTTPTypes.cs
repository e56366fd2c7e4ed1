/*
 * Declares the HTTP verbs a request can use, stored in one byte, the callback signatures for
 * redirects, progress and completion, and the internal protocol kinds.
 */
using System;

namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    /// <summary>
    /// The handler returns a bool about following the redirect to redirectUri.
    /// </summary>
    public delegate bool OnBeforeRedirectionDelegate(HTTPRequest originalRequest, HTTPResponse response, Uri redirectUri);
    /// <summary>
    /// Download progress counts are int, while upload progress uses long.
    /// </summary>
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

    internal enum SupportedProtocols
    {
        HTTP,
        WebSocket
    }
}
