/*
 * Opens a file through the shell's associated program with Process.Start.
 */
namespace System.IO
{
    public static class ExtensionMethods
    {
        public static void OpenForUser(this FileInfo file)
        {
            System.Diagnostics.Process.Start(file.FullName);
        }
    }
}
