namespace RENLEREN.Common
{
    /// <summary>
    /// Lists the possible content types in a request
    /// </summary>
    public enum ContentTypes
    {
        /// <summary>
        /// Content is XML
        /// </summary>
        ApplicationXml,

        /// <summary>
        /// Content JSON
        /// </summary>
        ApplicationJson,
    }

}
