namespace BestHTTP.Forms
{
    /// <summary>
    /// How fields will be written in the final data stream.
    /// </summary>
    public enum HTTPFormUsage
    {
        /// <summary>
        /// The plugin will select the appropriate form type. 
        ///  If contains binary data, then it will use multipart, if not, it will use url encoded form data upload.
        /// </summary>
        Automatic,

        /// <summary>
        /// <para>If any field contains binary data, the HTTPRequest will object when sending to it.</para>
        /// <para>More information: https://fetch.spec.whatwg.org/#concept-body-mime-type </para>
        /// </summary>
        UrlEncoded,

        /// <summary>
        /// <para>Sending binary data. More information: http://www.w3.org/TR/html5/forms.html#multipart-form-data </para>
        /// </summary>
        Multipart,

        /// <summary>
        /// <para>Specific to Unity Engine. If any field contains binary data, then WWWForm will be used else the Url Encoded version.</para>
        /// </summary>
        Unity
    }
}
