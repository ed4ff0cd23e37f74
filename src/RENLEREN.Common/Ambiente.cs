/*
 * Reports facts about the hosting process: application name and version, folders, web-site URL,
 * culture, network addresses and hardware. IsAspNetApp is worked out once and cached, and it
 * decides whether names and folders come from the web host or from the machine's and user's
 * application-data folders. AppName feeds CommonAppDataDirectory, which in turn feeds the temp
 * members. GetApplicationAssembly supplies both the fallback name and GetCurrentVersion. Several
 * getters create the folder they return. All state is static, except the session override, which
 * is kept per thread.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Enums = RENLEREN.Common.Enums;

namespace RENLEREN.Common {
    /// <summary>Provides information about a hosting environement</summary>
    public class Ambiente {
        /// <summary>
        /// Namespace the ASP.NET runtime gives to the types it compiles from pages and global.asax.
        /// GetWebApplicationAssembly climbs past these types to reach the application's own type.
        /// </summary>
        private const string AspNetNamespace = "ASP";

        /// <summary>
        /// Process-wide name, used when there is no web session. AppName also fills it with a
        /// derived name when no name was found.
        /// </summary>
        private static string _appName;
        private static string _appDirectory;
        /// <summary>
        /// Filled only through the CommonTempDirectory setter; while empty, the getter derives a
        /// path instead.
        /// </summary>
        private static string _commonTempDirectory;

        /// <summary>
        /// Null until IsAspNetApp is first read, and never reset after that, so the first detection
        /// lasts for the life of the process.
        /// </summary>
        private static bool? _isAspNetApp;

        /// <summary>
        /// Each thread sees its own override, which is null on threads that never set it;
        /// CurrentWebSession prefers it over the request's session.
        /// </summary>
        [ThreadStatic]
        private static System.Web.SessionState.HttpSessionState _session;


        /// <summary>
        /// Optional extra folder level placed between "RENLEREN" and AppName in the desktop data
        /// paths.
        /// </summary>
        public static string InstanceName { get; set; }

        /// <summary>Name of application</summary>
        public static string AppName { 
            // Reads "appFriendlyName" from the session in a web app that has one, and _appName
            // otherwise.
            get {
                string name = null;
                if (Ambiente.IsAspNetApp && Ambiente.CurrentWebSession != null) {
                    name = (string)Ambiente.CurrentWebSession["appFriendlyName"];
                } else {
                    name = Ambiente._appName;
                }

                // A blank name is replaced by the application assembly's simple name, or
                // "[Unknown]" if there is none. The result is stored in the static _appName even
                // in the web case, not in the session.
                if (string.IsNullOrWhiteSpace(name)) {
                    Assembly applicationAssembly = Ambiente.GetApplicationAssembly();
                    if (applicationAssembly != null) 
                        Ambiente._appName = applicationAssembly.GetName().Name; 
                    else Ambiente._appName = "[Unknown]"; 
                }

                // Example: the session holds no name and the application assembly is "Vendas.Web",
                // so _appName becomes "Vendas.Web" and that is returned.
                return string.IsNullOrWhiteSpace(name) ? Ambiente._appName : name;
            }
            // In a web app with a session, the name is stored per session; otherwise it is stored
            // for the whole process.
            set {
                if (Ambiente.IsAspNetApp && Ambiente.CurrentWebSession != null) {
                    Ambiente.CurrentWebSession["appFriendlyName"] = value;
                    return;
                }
                Ambiente._appName = value;
            }
        }

        /// <summary>Main assembly of application</summary>
        public static Assembly MainAssembly { get; set; }

        [Obsolete("Use a propriedade AppDirectory")]
        public static DirectoryInfo AppDirectoryInfo {
            get { return new DirectoryInfo(AppDirectory); }
        }

        /// <summary>
        /// For a web app the value always comes from the host and any value set is ignored. A
        /// desktop app uses the value set, or falls back to BinDirectory when none is set.
        /// </summary>
        public static string AppDirectory { 
            get {
                string directory = Ambiente._appDirectory;
                if (Ambiente.IsAspNetApp) {
                    // With no current request, such as at startup or on a worker thread, the
                    // host's physical application path is used.
                    if (HttpContext.Current?.Server == null)
                        directory = HostingEnvironment.ApplicationPhysicalPath;
                    else {
                        directory = HttpContext.Current.Server.MapPath("~/");
                    }
                } else if (string.IsNullOrEmpty(Ambiente._appDirectory)) directory = Ambiente.BinDirectory.FullName; 

                return directory;
            }
            set { Ambiente._appDirectory = value; }
        }

        /// <summary>
        /// Folder of the assembly that contains Ambiente, which may differ from the entry
        /// assembly's folder.
        /// </summary>
        public static DirectoryInfo BinDirectory {
            get { return new DirectoryInfo(GetAssemblyDirectory(Assembly.GetAssembly(typeof(Ambiente)))); }
        }

        /// <summary>
        /// CodeBase is a URI: the file name is stripped and Uri turns the rest into a local path. A
        /// CodeBase that does not parse as a URI falls back to Location.
        /// </summary>
        public static string GetAssemblyDirectory(Assembly assembly) {
            string path = null;
            try {
                path = new Uri(Path.GetDirectoryName(assembly.CodeBase)).LocalPath;
            } catch (UriFormatException) {
                path = new Uri(Path.GetDirectoryName(assembly.Location)).LocalPath;
            }
            return path;
        }

        /// <summary>
        /// A web app uses App_Data under AppDirectory. A desktop app uses
        /// CommonApplicationData\RENLEREN[\InstanceName]\AppName; for example, InstanceName
        /// "Filial1" and AppName "Vendas" give ...\RENLEREN\Filial1\Vendas. In both cases the
        /// folder is created if missing.
        /// </summary>
        public static string CommonAppDataDirectory {
            get {
                string directory;
                if (IsAspNetApp) {
                    directory = Path.Combine(AppDirectory, "App_Data");
                    if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                } else {
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RENLEREN");
                    if (!string.IsNullOrEmpty(InstanceName)) directory = Path.Combine(directory, InstanceName);
                    directory = Path.Combine(directory, AppName);
                    Directory.CreateDirectory(directory);
                }
                return directory;
            }
        }

        /// <summary>
        /// Same layout as the desktop branch of CommonAppDataDirectory, but under the current
        /// user's local application-data folder, and used for web apps too.
        /// </summary>
        public static string UserAppDataDirectory {
            get {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RENLEREN");
                if (!string.IsNullOrEmpty(InstanceName)) directory = Path.Combine(directory, InstanceName);
                directory = Path.Combine(directory, AppName);
                Directory.CreateDirectory(directory);
                return directory;
            }
        }

        /// <summary>
        /// Parent of AppDirectory; DirectoryInfo resolves the ".." in its FullName.
        /// </summary>
        public static DirectoryInfo VirtualDirectory {
            get { return new DirectoryInfo(Path.Combine(AppDirectoryInfo.FullName, "..")); }
        }

        /// <summary>Use CommonTempDirectory</summary>
        [Obsolete]
        public static DirectoryInfo UserTempDirectory {
            get {
                var tempDir = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("temp").ToString(), "RENLEREN" ));
                if (!tempDir.Exists)
                    tempDir = Directory.CreateDirectory(tempDir.FullName);
                return tempDir;
            }
        }

        /// <summary>
        /// When no path is set, returns the Temp subfolder of CommonAppDataDirectory and creates
        /// it. That path is not stored, so it is rebuilt on every read. A path that was set is
        /// returned as is and is not created.
        /// </summary>
        public static string CommonTempDirectory {
            get {
                if (string.IsNullOrEmpty(_commonTempDirectory)) {
                    string directory = Path.Combine(
                    CommonAppDataDirectory,
                    "Temp"
                    );
                    Directory.CreateDirectory(directory);
                    return directory;
                }

                return _commonTempDirectory;
            }
            set { _commonTempDirectory = value; }
        }

        public static string IISAppName {
            get {
                var app = UrlWebSite;
                if (app.EndsWith("/")) app = app.Remove(app.Length - 1);
                return app.SubstringAfterLast("/");
            }
        }

        public static string UrlWebSite {
            get {
                var ctx = System.Web.HttpContext.Current;
                return ctx.Request.Url.Scheme + "://" + ctx.Request.Url.Authority + ctx.Request.ApplicationPath.TrimEnd('/');
            }
        }

        /// <summary>Use CommonTempFileName</summary>
        [Obsolete]
        public static string UserTempFileName {
            get { return Path.Combine(UserTempDirectory.FullName, Path.GetRandomFileName()); }
        }

        /// <summary>
        /// Builds a random file name inside CommonTempDirectory; the folder exists afterwards, but
        /// the file itself is not created.
        /// </summary>
        public static string CommonTempFileName {
            get { return Path.Combine(CommonTempDirectory, Path.GetRandomFileName()); }
        }

        /// <summary>
        /// True when the current user's domain matches either of two fixed domain names, ignoring
        /// case.
        /// </summary>
        public static bool RunInDrateVio() {
            var domainName = Environment.UserDomainName;
            return domainName.Equals("DRATEVIO", StringComparison.InvariantCultureIgnoreCase)
                || domainName.Equals("ZENDAVAN", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Changes only the current thread's CurrentCulture, not its UI culture. An invalid name
        /// surfaces as a plain Exception whose message holds the original message and inner
        /// exception.
        /// </summary>
        public static void SetCultureInfo(string cultureInfoName) {
            try {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureInfoName);
            } catch (Exception exc) {
                throw new Exception(string.Format("Não foi possível alterar a \"CultureInfo\" para o valor {0}:\r\n{1}\t{2}",
                        cultureInfoName, exc.Message, exc.InnerException));
            }
        }

        /// <summary>
        /// True only when there is no entry assembly and at least one of these holds: a current
        /// request exists, the config file is named web.config, or a virtual application path is
        /// set. Only the first read evaluates this; later reads return the cached value.
        /// </summary>
        public static bool IsAspNetApp {
            get {
                if (_isAspNetApp == null)
                    _isAspNetApp =
                        Assembly.GetEntryAssembly() == null
                        && (HttpContext.Current != null
                            || "web.config".Equals(Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), StringComparison.OrdinalIgnoreCase)
                            || !string.IsNullOrEmpty(HttpRuntime.AppDomainAppVirtualPath));
                return _isAspNetApp.Value;

            }
        }

        #region NetworkConfig
        /// <summary>
        /// Downloads a page from an external service and returns the text between the marker "o Meu
        /// IP? " and "&lt;/title&gt;"; it needs network access.
        /// </summary>
        public static string GetMeuIP() {
            var wc = new WebClient();
            var result = wc.DownloadString("http://meuip.datahouse.com.br");
            return result.Substring(result.IndexOf("o Meu IP? ") + "o Meu IP? ".Length, result.IndexOf("</title>") - result.IndexOf("o Meu IP? ") - "o Meu IP? ".Length);
        }

        /// <summary>
        /// Resolves this machine's own host name. The loop keeps overwriting the result, so the
        /// last IPv4 address in the list is returned, or null if there is none.
        /// </summary>
        public static string GetIPAddress() {
            string ip = null;
            foreach (IPAddress address in System.Net.Dns.GetHostEntry(Dns.GetHostName()).AddressList) {
                if (address.AddressFamily == AddressFamily.InterNetwork) {
                    ip = address.ToString();
                }
            }
            return ip;
        }

        /// <summary>
        /// First entry of GetAllMACAddress, or an empty string when no interface qualifies or
        /// errors were suppressed.
        /// </summary>
        public static string GetMACAddress(bool supressExceptions = false) {
            return GetAllMACAddress(supressExceptions).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Keeps only Ethernet-type interfaces. Plain Ethernet sorts first, then interfaces that
        /// are up come before the rest. Each address is hex digits without separators. On failure
        /// it rethrows unless supressExceptions is set, in which case it returns whatever was
        /// gathered before the error.
        /// </summary>
        public static List<string> GetAllMACAddress(bool supressExceptions = false) {
            var address = new List<string>();
            try {
                foreach (var networkInterface in
                        from x in NetworkInterface.GetAllNetworkInterfaces()
                        where new[] { NetworkInterfaceType.Ethernet, NetworkInterfaceType.Ethernet3Megabit, NetworkInterfaceType.FastEthernetFx, NetworkInterfaceType.FastEthernetT }.Contains(x.NetworkInterfaceType)
                        orderby x.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? 1 : 2, x.OperationalStatus == OperationalStatus.Up ? 1 : 2
                        select x) {

                    //add MAC adress
                    address.Add(networkInterface.GetPhysicalAddress().ToString());
                }
            } catch (Exception){
                if (!supressExceptions) throw;
            }
            return address;
        }

        /// <summary>
        /// Convert.ToString turns a null MacAddress into an empty string, so the first adapter that
        /// has a MAC wins. Every object is disposed. Colons are stripped, so "00:11:22:AA:BB:CC"
        /// becomes "001122AABBCC".
        /// </summary>
        public static string GetMACAddressFromWMI() {
            var mc = new ManagementObjectSearcher("Win32_NetworkAdapterConfiguration");
            var moc = mc.Get();
            string macAddress = string.Empty;
            foreach (var mo in moc) {
                if (macAddress == string.Empty) {
                    macAddress = Convert.ToString(mo["MacAddress"]);
                }
                mo.Dispose();
            }
            macAddress = macAddress.Replace(":", "");
            return macAddress;
        }
        #endregion

        #region ApplicationConfig

        /// <summary>
        /// The AssemblyVersion of the assembly chosen by GetApplicationAssembly.
        /// </summary>
        public static Version GetCurrentVersion() {
            return GetVersionOfAssembly(GetApplicationAssembly());
        }
        public static Version GetVersionOfAssembly(Assembly assembly) {
            return assembly.GetName().Version;
        }
        /// <summary>
        /// Gives the ClickOnce deployment version when network deployed. When not deployed, or if
        /// the deployment API throws, it returns "não publicado".
        /// </summary>
        public static string GetPublishedVersion() {
            try {
                return ApplicationDeployment.IsNetworkDeployed
                    ? ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString()
                    : "não publicado";
            } catch {
                return "não publicado";
            }
        }

        /// <summary>
        /// Lookup order: MainAssembly if set. During a request, the web application's assembly
        /// replaces the entry assembly, even when that lookup returns null. The last fallback is
        /// the executing assembly, which is this library.
        /// </summary>
        public static Assembly GetApplicationAssembly() {
            if (MainAssembly != null) return MainAssembly;

            Assembly entryAssembly = Assembly.GetEntryAssembly();
            HttpContext context = HttpContext.Current;

            if (context != null) {
                entryAssembly = GetWebApplicationAssembly(context);
            }

            return (entryAssembly ?? Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Example: the instance type ASP.global_asax has base type MyApp.Global, so MyApp's
        /// assembly is returned. With no application instance it returns null.
        /// </summary>
        public static Assembly GetWebApplicationAssembly(HttpContext context) {
            object applicationInstance = context.ApplicationInstance;
            if (applicationInstance == null) {
                return null;
            }

            Type type = applicationInstance.GetType();
            while ((type != null)
                   && (type != typeof(object))
                   && (type.Namespace == AspNetNamespace)) {
                type = type.BaseType;
            }

            return type.Assembly;
        }

        /// <summary>
        /// Frames run innermost first, and Distinct keeps the first occurrence of each assembly.
        /// Frames from assemblies [A, B, A, C] give [A, B, C] and return C; frames [C, A, C] give
        /// [C, A] and return A.
        /// </summary>
        public static Assembly GetInitialAssembly() {
            var trace = new StackTrace();
            Func<StackFrame, Assembly> selector = (f) => f.GetMethod().ReflectedType.Assembly;
            return trace.GetFrames().Select(selector).Distinct().Last();
        }

        /// <summary>
        /// Null outside web apps. In a web app it returns this thread's override if set, otherwise
        /// the current request's session.
        /// </summary>
        public static System.Web.SessionState.HttpSessionState CurrentWebSession {
            get {
                if (IsAspNetApp) {
                    return _session ?? HttpContext.Current.Session;
                } else {
                    return null;
                }
            }
            set { _session = value; }
        }

        #endregion
        #region GetMachineInfo

        /// <summary>
        /// Retrieves computer information.
        /// </summary>
        public static MachineInfo GetMachineInfo(string volumeLetterFilter = null) {
            // Network values come first. Then single WMI objects for the OS, computer system,
            // processor, memory and motherboard fill sub-objects, each left at defaults when its
            // object is null. Finally logical disks are joined to their physical drives.
            var info = new MachineInfo();

            info.ComputerName = Environment.MachineName;
            info.IpAddress = GetIPAddress();
            // Exceptions are suppressed here, so an interface failure yields an empty MAC instead
            // of aborting the whole snapshot.
            info.MacAddress = GetMACAddress(true);

            // OS/Machine info
            using (var objOS = ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_OperatingSystem))
            using (var objCS = ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_ComputerSystem))
            using (var objProcessor = ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_Processor))
            using (var objMemory = ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_PhysicalMemory))
            using (var objMotherboard = ManagementObjectHelper.GetObject(Enums.Win32Object.Win32_BaseBoard)) {
                if (objCS != null) {
                    // Takes the larger of the system's total physical memory and the Capacity of
                    // the memory object, using 0 when no memory object was returned.
                    info.PhysicalMemory = Math.Max((ulong)objCS.GetPropertyValue("TotalPhysicalMemory"), objMemory == null ? 0UL : (ulong)objMemory.GetPropertyValue("Capacity"));
                    info.Domain = (string)objCS.GetPropertyValue("domain");
                }

                // OS Info
                var osInfo = Environment.OSVersion;
                // The family and service pack come from Environment.OSVersion, so they are filled
                // even when the WMI OS object is missing.
                info.OS = new OperatingSystemInfo {
                    Family = osInfo?.VersionString,
                    ServicePack = osInfo?.ServicePack
                };

                if (objOS != null) {
                    info.OS.Name = (string)objOS.GetPropertyValue("Caption");
                    info.OS.Version = (string)objOS.GetPropertyValue("Version");
                    info.OS.Directory = (string)objOS.GetPropertyValue("WindowsDirectory");
                    info.OS.Architecture = (string)objOS.GetPropertyValue("OSArchitecture");
                }

                // Motherboard Info
                info.Motherboard = new MotherboardInfo();

                if (objMotherboard != null) {
                    info.Motherboard.Manufacturer = (string)objMotherboard.GetPropertyValue("Manufacturer");
                    info.Motherboard.Name = (string)objMotherboard.GetPropertyValue("Name");
                    info.Motherboard.Model = (string)objMotherboard.GetPropertyValue("Product");
                }

                var processor = new ProcessorInfo();

                if (objProcessor != null) {
                    processor.ID = (string)objProcessor["ProcessorId"];
                    processor.Type = (ushort)objProcessor["ProcessorType"];
                    processor.Socket = (string)objProcessor["SocketDesignation"];
                    processor.Name = (string)objProcessor["Name"];
                    processor.Description = (string)objProcessor["Caption"];
                    processor.AddressWidth = objProcessor["AddressWidth"].NullSafeCast<ushort>();
                    processor.DataWidth = objProcessor["DataWidth"].NullSafeCast<ushort>();
                    processor.Architecture = objProcessor["Architecture"].NullSafeCast<ushort>();
                    processor.SpeedMHz = objProcessor["MaxClockSpeed"].NullSafeCast<uint>();
                    processor.BusSpeedMHz = objProcessor["ExtClock"].NullSafeCast<uint>();
                    // WMI reports cache sizes in kilobytes, so they are scaled to bytes: 256
                    // becomes 262144.
                    processor.L2Cache = objProcessor["L2CacheSize"].NullSafeCast<uint>() * 1024UL;
                    processor.L3Cache = objProcessor["L3CacheSize"].NullSafeCast<uint>() * 1024UL;
                    processor.Cores = objProcessor["NumberOfCores"].NullSafeCast<uint>();
                    processor.Threads = objProcessor["NumberOfLogicalProcessors"].NullSafeCast<uint>();
                }

                info.Processor = processor;
            }

            // Storage Info
            var filter = volumeLetterFilter == null ? null :
                 string.Format("DeviceId='{0}:'", volumeLetterFilter.TrimEnd(':').Replace("\\", "\\\\").Replace("'", "\\'"));

            // A letter given as "C" or "C:" becomes the WQL filter DeviceId='C:', with backslashes
            // and quotes escaped. A null filter returns all logical disks.
            var oLogicalDisks = ManagementObjectHelper.GetObjects(Enums.Win32Object.Win32_LogicalDisk, filter);
            var disks = new List<LogicalDiskInfo>();

            // One entry is added per logical disk, partition and physical drive chain. A disk with
            // no related partition, such as a network or optical drive, adds nothing. The letter
            // is stored without its colon.
            if (oLogicalDisks != null) {
                foreach (var oLogicalDisk in oLogicalDisks) {
                    //Subquery to find the Windows partition
                    foreach (ManagementObject oPartition in oLogicalDisk.GetRelated("Win32_DiskPartition")) {
                        //Subquery to find the Windows physical drive
                        foreach (ManagementObject oHardDisk in oPartition.GetRelated("Win32_DiskDrive")) {
                            disks.Add(new LogicalDiskInfo {
                                Letter = ((string)oLogicalDisk.GetPropertyValue("DeviceID")).TrimEnd(':'),
                                Size = oLogicalDisk.GetPropertyValue("Size").NullSafeCast<ulong>(),
                                FreeSpace = oLogicalDisk.GetPropertyValue("FreeSpace").NullSafeCast<ulong>(),
                                VolumeSerialNumber = oLogicalDisk.GetPropertyValue("VolumeSerialNumber").NullSafeCast<string>(),

                                HDId = oHardDisk.GetPropertyValue("DeviceID").NullSafeCast<string>(),
                                HDCaption = oHardDisk.GetPropertyValue("Caption").NullSafeCast<string>(),
                                HDSerialnumber = oHardDisk.GetPropertyValue("SerialNumber").NullSafeCast<string>(),
                                HDSize = oHardDisk.GetPropertyValue("Size").NullSafeCast<ulong>(),
                                HDSignature = oHardDisk.GetPropertyValue("Signature").NullSafeCast<uint>(),
                                HDModel = oHardDisk.GetPropertyValue("Model").NullSafeCast<string>(),
                                HDManufacturer = oHardDisk.GetPropertyValue("Manufacturer").NullSafeCast<string>(),
                            });
                        }
                    }
                }
            }

            info.LogicalDisks = disks;

            return info;
        }
        #endregion

    }
}
