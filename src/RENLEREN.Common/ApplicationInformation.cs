/*
 * Exposes the assembly that contains this class, its version and its build time. Each value is
 * read on first use and then cached in a static field. CompileDate takes the linker timestamp from
 * that assembly file's PE header.
 */
using System;
using System.IO;
using System.Reflection;

namespace RENLEREN.Common
{
    /// <summary>Provides information about a assembly</summary>
    [Obsolete("Use a classe 'AssemblyInformation'.")]
    public static class ApplicationInformation {
        private static Assembly executingAssembly;
        private static Version executingAssemblyVersion;
        private static DateTime? compileDate;

        public static Assembly ExecutingAssembly {
            get { return executingAssembly ?? (executingAssembly = Assembly.GetExecutingAssembly()); }
        }

        public static Version ExecutingAssemblyVersion {
            get { return executingAssemblyVersion ?? (executingAssemblyVersion = ExecutingAssembly.GetName().Version); }
        }

        public static DateTime CompileDate {
            get {
                if (!compileDate.HasValue){
                    compileDate = RetrieveLinkerTimestamp(ExecutingAssembly.Location);
                }

                return compileDate.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Reads the first 2048 bytes of the file. The 32-bit value at offset 60 gives the PE
        /// header's position, and the linker timestamp sits 8 bytes past it, counted in seconds
        /// since 1970 UTC.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp(string filePath) {
            const int PeHeaderOffset = 60;
            const int LinkerTimestampOffset = 8;
            var buffer = new byte[2048];
            FileStream stream = null;

            try {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                stream.Read(buffer, 0, buffer.Length);
            } finally {
                if (stream != null) {
                    stream.Close();
                }
            }

            var offset = BitConverter.ToInt32(buffer, PeHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + LinkerTimestampOffset);
            var dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Only the whole-hour part of the local UTC offset is added; for example, a UTC-03:30
            // zone shifts the time by 3 hours.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }
    }
}
