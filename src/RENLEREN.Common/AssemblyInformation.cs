using System;
using System.IO;
using System.Reflection;

namespace RENLEREN.Common
{
    /// <summary>Provides information about a assembly</summary>
    public class AssemblyInformation {
        private readonly Assembly _assembly;
        /// <summary>
        /// Null until CompileDate is first read; after that it holds the parsed timestamp for this
        /// instance.
        /// </summary>
        private DateTime? _compileDate;

        /// <summary>Initializes a new instance of the <see cref="AssemblyInformation"/> class.</summary>
        public AssemblyInformation():this(Ambiente.GetApplicationAssembly()) {}

        /// <summary>Initializes a new instance of the <see cref="AssemblyInformation"/> class.</summary>
        /// <param name="assembly">The assembly containing the information.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="assembly"/> is <c>null</c>.</exception>
        public AssemblyInformation(Assembly assembly){
            // Rejecting null here lets CompileDate use _assembly.Location without a check of its
            // own.
            if (assembly == null){
                throw new ArgumentNullException("assembly");
            }
            this._assembly = assembly;
        }
        
        /// <summary>Gets the compile date.</summary>
        public DateTime CompileDate {
            get {
                if (!this._compileDate.HasValue){
                    this._compileDate = this.RetrieveLinkerTimestamp(this._assembly.Location);
                }
                return this._compileDate.GetValueOrDefault();
            }
        }

        /// <summary>Gets the last linked timestamp of the provided file.</summary>
        private DateTime RetrieveLinkerTimestamp(string filePath) {
            const int peHeaderOffset = 60;
            const int linkerTimestampOffset = 8;
            // Only the first 2048 bytes are read, so the header position plus 12 must fall inside
            // them or BitConverter throws.
            var buffer = new byte[2048];
            FileStream stream = null;
            try {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                stream.Read(buffer, 0, buffer.Length);
            } finally {
                if (stream != null){
                    stream.Close();
                }
            }
            var offset = BitConverter.ToInt32(buffer, peHeaderOffset);
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + linkerTimestampOffset);
            // The stored value counts seconds from the 1970 epoch, e.g. 86400 yields one day after
            // it, before the local offset is added.
            var compileDate = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(secondsSince1970);
            return compileDate.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(compileDate).Hours);
        }
    }
}
