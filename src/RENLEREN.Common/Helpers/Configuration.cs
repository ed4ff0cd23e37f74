/*
 * Static helpers that open .NET configuration files and edit data-provider and runtime settings.
 * Three methods return a System.Configuration.Configuration: one for a web.config path, one for an
 * app config path, and one for the running application, chosen by Ambiente.IsAspNetApp.
 * RegisterDbProviderFactoriesInLocalConfig merges provider rows from an XML file into the
 * in-memory system.data section. SetLoadFromRemoteSources and RegisterDbProvidersInMachineConfig
 * rewrite machine.config on disk in both the Framework and Framework64 folders.
 */
using RENLEREN.Common.Data;
using RENLEREN.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web.Configuration;
using System.Xml.Linq;

namespace RENLEREN.Common.Helpers
{
    public class Configuration
    {
        /// <summary>
        /// Maps the file's directory as the virtual root "/" with the file's own name as its config
        /// file, so a file of any name can be opened as web configuration.
        /// </summary>
        public static System.Configuration.Configuration OpenWebConfigFile(string configPath)
        {
            var configInfo = new FileInfo(configPath);
            var virtualDir = new VirtualDirectoryMapping(configInfo.DirectoryName, true, configInfo.Name);

            var mappedFileInfo = new WebConfigurationFileMap();
            mappedFileInfo.VirtualDirectories.Add("/", virtualDir);

            try
            {
                return WebConfigurationManager.OpenMappedWebConfiguration(mappedFileInfo, "/");
            }
            catch (ArgumentOutOfRangeException)
            {
                // When the plain open throws ArgumentOutOfRangeException, it is retried with
                // Ambiente.IISAppName as the site name.
                return WebConfigurationManager.OpenMappedWebConfiguration(mappedFileInfo, "/", Ambiente.IISAppName);
            }
        }

        public static System.Configuration.Configuration OpenAppConfigFile(string configPath)
        {
            string filePath;
            // OpenExeConfiguration expects the executable path and adds ".config" itself, so a
            // trailing ".config" (checked case-insensitively) is cut at the last dot first; for
            // example, "App.exe.config" becomes "App.exe".
            if (configPath.ToLower().EndsWith(".config"))
            {
                filePath = configPath.SubstringBeforeLast(".");
            }
            else
            {
                filePath = configPath;
            }

            return ConfigurationManager.OpenExeConfiguration(filePath);
        }

        public static System.Configuration.Configuration GetConfigFile()
        {
            if (Ambiente.IsAspNetApp)
            {
                // Web apps read Web.Config from the parent of the bin directory.
                return Helpers.Configuration.OpenWebConfigFile(Path.Combine(Ambiente.BinDirectory.FullName, "..", "Web.Config"));
            }
            else
            {
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
        }

        public static void RegisterDbProviderFactoriesInLocalConfig()
        {
            // Defaults to DbProviders.xml in the application directory.
            RegisterDbProviderFactoriesInLocalConfig(Path.Combine(Ambiente.AppDirectory, "DbProviders.xml"));
        }

        public static void RegisterDbProviderFactoriesInLocalConfig(string dbProvidersFileName)
        {
            if (!File.Exists(dbProvidersFileName)) {
                LogManager.Current.AddEntry(LogEntryType.Warning, string.Format("Não foi possível registrar os DB Providers - Arquivo {0} não encontrado", dbProvidersFileName));
                return;
            }

            DataSet ds = new DataSet();
            // ReadXml turns repeated add elements into rows of a table named "add", which the loop
            // below reads by the columns overwrite, name, invariant, description and type.
            ds.ReadXml(dbProvidersFileName, XmlReadMode.Auto);

            DataTable providersDataTable = ds.Tables["add"];

            foreach (DataRow row in providersDataTable.Rows)
            {
                bool overwrite = Convert.ToBoolean(row["overwrite"]);
                var name = row["name"].ToString();
                var invariantName = row["invariant"].ToString();
                var description = row["description"].ToString();
                var type = row["type"].ToString();

                try
                {
                    // Only the in-memory system.data section of the running configuration is
                    // changed, and no file is written; its first table holds the registered
                    // factories.
                    var dataSetSection = ConfigurationManager.GetSection("system.data") as System.Data.DataSet;
                    if (dataSetSection != null && dataSetSection.Tables.Count > 0) {
                        var table = dataSetSection.Tables[0];

                        DataRow providerRow = null;
                        bool rowExiste = false;

                        // Rows are matched by name. With overwrite, the existing row is removed
                        // and then replaced; without it, the existing row is kept and nothing is
                        // added.
                        for (int j = 0; j < table.Rows.Count; j++) {
                            var existingRow = table.Rows[j];
                            if (existingRow["name"].ToString() == name) {
                                if (overwrite) {
                                    providerRow = existingRow;
                                    break;
                                }
                                else {
                                    rowExiste = true;
                                    break;
                                }
                            }
                        }

                        if (providerRow != null) {
                            table.Rows.Remove(providerRow);
                        }

                        if (!rowExiste) {
                            // Values go in the table's column order (name, description, invariant,
                            // type), which differs from the order the XML columns were read above.
                            table.Rows.Add(new object[] {
                              name, description, invariantName, type
                            });
                        }
                    }
                }
                catch (ConstraintException) { } // Ignora o exceção de linha duplicada
            }
        }

        public static void SetLoadFromRemoteSources(bool enabled)
        {
            List<string> configFiles = new List<string>();

            // Targets the running runtime's machine.config and the one in its sibling bitness
            // folder, found by swapping Framework64 and Framework in the path. For example,
            // ...\Framework64\<version>\Config\machine.config also yields
            // ...\Framework\<version>\Config\machine.config.
            var fileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"Config\machine.config");
            if (fileName.Contains("Framework64"))
            {
                configFiles.Add(fileName);
                configFiles.Add(fileName.Replace("Framework64", "Framework"));
            }
            else
            {
                configFiles.Add(fileName);
                configFiles.Add(fileName.Replace("Framework", "Framework64"));
            }

            foreach (var filePath in configFiles)
            {
                var xdoc = XDocument.Load(filePath);

                var runtime = xdoc.Element(XName.Get("configuration")).Element(XName.Get("runtime"));
                // Files without a runtime element are left untouched and not saved. Otherwise
                // loadFromRemoteSources is created if absent and its enabled attribute is set.
                if (runtime != null)
                {

                    if (runtime.Element(XName.Get("loadFromRemoteSources")) == null)
                    {
                        runtime.Add(new XElement(XName.Get("loadFromRemoteSources")));
                    }

                    runtime.Element(XName.Get("loadFromRemoteSources")).SetAttributeValue(XName.Get("enabled"), enabled);
                    xdoc.Save(filePath);
                }
            }
        }

        /// <summary>
        /// Appends an add element under configuration/system.data/DbProviderFactories in both
        /// machine.config files, unless one with the same invariant name is already listed.
        /// </summary>
        public static void RegisterDbProvidersInMachineConfig(string name, string invariantName, string description, string type)
        {
            List<string> configFiles = new List<string>();

            var fileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"Config\machine.config");
            if (fileName.Contains("Framework64"))
            {
                configFiles.Add(fileName);
                configFiles.Add(fileName.Replace("Framework64", "Framework"));
            }
            else
            {
                configFiles.Add(fileName);
                configFiles.Add(fileName.Replace("Framework", "Framework64"));
            }

            foreach (var filePath in configFiles)
            {
                // Missing files are skipped.
                if (File.Exists(filePath))
                {
                    // A timestamped copy is made before any change, even when the provider turns
                    // out to exist already. With overwrite false, File.Copy throws if a copy with
                    // the same second-resolution name already exists.
                    var bkpFilePath = filePath + "." + DateTime.Now.ToString("yyyyMMddHHmmss");

                    File.Copy(filePath, bkpFilePath, false);

                    var invariantNames = new List<string>();

                    XDocument xdoc = XDocument.Load(filePath);

                    var providers = xdoc.Element(XName.Get("configuration")).Element(XName.Get("system.data")).Element(XName.Get("DbProviderFactories"));

                    foreach (var provider in providers.Elements())
                    {
                        invariantNames.Add(provider.Attribute(XName.Get("invariant")).Value);
                    }

                    // Duplicates are detected by invariant name only, not by name or type.
                    if (invariantNames.Contains(invariantName))
                    {
                        continue;
                    }

                    providers.Add(
                        new XElement(XName.Get("add"),
                            new XAttribute(XName.Get("name"), name),
                            new XAttribute(XName.Get("invariant"), invariantName),
                            new XAttribute(XName.Get("description"), description),
                            new XAttribute(XName.Get("type"), type)));

                    xdoc.Save(filePath);
                }
            }
        }
    }
}
