/*
 * Tells whether an entry is a file (0) or a directory (1).
 */
namespace RENLEREN.Common
{

    public enum EntryFileType
    {
        File,
        Directory
    }
}
