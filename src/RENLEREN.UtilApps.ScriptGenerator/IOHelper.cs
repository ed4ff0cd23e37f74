/*
 * Lists the files of a directory lazily. At each level the entries are sorted
 * ordinal-case-insensitively, and a subdirectory's files are yielded where the subdirectory falls
 * in that order. For example, a.sql, B\x.sql, c.sql yields a.sql, B\x.sql, c.sql. Without
 * allDirectories, subdirectories are skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RENLEREN.UtilApps.ScriptGenerator
{
    internal static class IOHelper
    {
        //Foi inserida essa rotina aqui para permitir a ve de subdiretórios do nosso projeto
        //Canonial implementation of the EnumerateFiles.
        public static IEnumerable<string> EnumerateFiles(string directory,
            bool allDirectories)
        {
            foreach (var filename in Directory.EnumerateFileSystemEntries(directory).OrderBy(x => x, System.StringComparer.OrdinalIgnoreCase))
            {
                var attributes = File.GetAttributes(filename);
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    if (allDirectories)
                    {
                        foreach (var item in EnumerateFiles(filename, true))
                        {
                            yield return item;
                        }
                    }
                }
                else
                {
                    yield return filename;
                }
            }
        }
    }
}
