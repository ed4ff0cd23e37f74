using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace RENLEREN.Common
{
    /// <summary>
    /// Rotinas de permissões do sistema de arquivos (ACL do Windows).
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// Concede os direitos informados a todos os usuários (Everyone) no diretório e no que ele contém.
        /// </summary>
        public static void SetDirectorySecurityForEveryone(string directoryPath, FileSystemRights rights)
        {
            var directory = new DirectoryInfo(directoryPath);
            DirectorySecurity security = directory.GetAccessControl();
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // The inheritance flags make the rule apply to subfolders and files inside the
            // directory, including ones created later. AddAccessRule merges with existing rules
            // rather than replacing them.
            security.AddAccessRule(new FileSystemAccessRule(everyone, rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            // Nothing changes on disk until the modified descriptor is written back here.
            directory.SetAccessControl(security);
        }
    }
}
