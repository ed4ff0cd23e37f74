/*
 * Holds one entry parsed from an FTP LIST line: the raw text, flags for its kind, its name and its
 * relative path.
 */
namespace RENLEREN.Common
{
    public class FtpDirectoryList
    {
        public string RawLine { get; internal set; }
        public bool IsDirectory { get; internal set; }
        public bool IsSymbolicLink { get; internal set; }
        public bool IsNormalFile { get; internal set; }
        public string Name { get; internal set; }
        public string RelativePath { get; set; }
    }
}
