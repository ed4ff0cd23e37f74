using System;
using System.Diagnostics;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RENLEREN.Tests
{
    /// <summary>
    /// The PostgreSQL that .ci/run starts on this machine (127.0.0.1:55432, role and database "renleren").
    /// </summary>
    public static class TestPostgres
    {
        public const string Host = "127.0.0.1";
        public const int Port = 55432;
        public const string User = "renleren";
        public const string Password = "renleren";
        public const string Database = "renleren";

        /// <summary>
        /// Runs when the test assembly loads. The test host has no entry assembly, which RENLEREN.Logging and Ambiente take for an
        /// ASP.NET application; asking System.Web then swaps Mono's configuration for the web one and the test's
        /// App.config is lost. The tests run as the programs do.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RunAsAProgram()
        {
            // Each entry is "type, assembly:field". Type.GetType returns null when that assembly
            // is absent, and the entry is then skipped.
            foreach (string field in new[] { "RENLEREN.Logging.EnvironmentHelper, RENLEREN.Logging:_isWebApplication", "RENLEREN.Common.Ambiente, RENLEREN.Common:_isAspNetApp" })
            {
                Type type = Type.GetType(field.Split(':')[0]);
                if (type != null)
                    type.GetField(field.Split(':')[1], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, (bool?)false);
            }
        }

        public static string ConnectionString(string database = Database)
        {
            // Without pooling, each connection really closes when it is disposed.
            return string.Format("Server={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", Host, Port, database, User, Password);
        }

        /// <summary>Runs psql on a database; returns its output, throws with its error text when it fails.</summary>
        public static string Psql(string database, string sql = null, string file = null)
        {
            // ON_ERROR_STOP makes psql exit non-zero at the first error. -qAt prints bare rows
            // with "|" between columns, as the asserts expect. Double quotes in sql are escaped to
            // keep it one argument.
            var info = new ProcessStartInfo("psql", string.Format("-h {0} -p {1} -U {2} -d {3} -v ON_ERROR_STOP=1 -qAt {4}",
                Host, Port, User, database, file != null ? "-f \"" + file + "\"" : "-c \"" + sql.Replace("\"", "\\\"") + "\""))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Given through the environment so psql never prompts for it.
            info.EnvironmentVariables["PGPASSWORD"] = Password;
            using (var p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("psql failed: " + error);
                // Trim drops the final newline; a query with no rows gives "".
                return output.Trim();
            }
        }

        /// <summary>Creates a new empty database and returns its name.</summary>
        public static string NewDatabase(string prefix)
        {
            // A GUID in "N" form is lower-case hex, so the unquoted name keeps its case. prefix
            // must be a valid lower-case identifier.
            string name = prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Psql(Database, "CREATE DATABASE " + name);
            return name;
        }

        /// <summary>A file of this repository, by its path from the repository's root.</summary>
        public static string RepositoryFile(string relativePath)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder; the tests must run from somewhere below the folder
            // holding RENLEREN.sln.
            while (!File.Exists(Path.Combine(dir.FullName, "RENLEREN.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, relativePath);
        }

        public static string NewTempDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "renleren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler finds this attribute by its full name, so declaring it here makes
    /// [ModuleInitializer] work on a framework without the type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
