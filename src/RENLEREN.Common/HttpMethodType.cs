namespace RENLEREN.Common
{

    /// <summary>
    /// Lists the possible HTTP methods supported
    /// </summary>
    public enum HttpMethodType
    {
        /// <summary>
        /// Http POST
        /// </summary>
        POST,

        /// <summary>
        /// Http GET
        /// </summary>
        GET,
    }

}
