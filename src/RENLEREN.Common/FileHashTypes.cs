namespace RENLEREN.Common
{
    /// <summary>
    /// Determines what kind of hashing type should be used in the function RENLEREN.Common.IO.Path.FilesAreEquals
    /// </summary>
    public enum FileHashTypes
    {
        /// <summary>
        /// Use System.Security.Cryptography.Md5Cng
        /// </summary>
        MD5,

        /// <summary>
        /// Use System.Security.Cryptography.SHA1Cng
        /// </summary>
        SHA1,

        /// <summary>
        /// Use System.Security.Cryptography.SHA256Cng
        /// </summary>
        SHA256,
    }

}
