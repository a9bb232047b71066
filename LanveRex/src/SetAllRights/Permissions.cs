using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using Microsoft.Win32;

namespace SetAllRights
{
    enum WindowsVersion
    {
        Unknown = 0,
        Windows98,
        WindowsME,
        WindowsNT,
        Windows2000,
        WindowsXP,
        Windows2003,
        WindowsVista,
        Windows7RC,
    }

    class Permissions
    {
        private static bool isInit = false;
        private static WindowsVersion _version;

        /// <summary>
        /// Überprüft Rechte
        /// </summary>
        /// <param name="path"></param>
        public static bool HasPermissions(String path)
        {
            if (!isInit)
            {
                _version = GetWindowsVersion();
            }

            if (_version == WindowsVersion.WindowsVista)
            {
                if (GetDirectoryPermissionsVista(System.Environment.UserName, System.Environment.UserDomainName, path) == 0)
                    return false;
                else
                    return true;
            }
            else
                return true;
        }

        private static System.Security.AccessControl.FileSystemRights GetDirectoryPermissionsVista(string user, string domainName, string folderPath)
        {
            // Initialize our return value, assuming that the directory doesn't exist, or
            // that the current user hasn't been assigned any permissions to the folder.
            FileSystemRights rights = 0;

            // Verify that the directory exists (since this isn't Perl ;-)
            if (!System.IO.Directory.Exists(folderPath))
            {
                return rights;
            }

            // Convert the passed-in username and domain name to a string that will be used for comparison purposes
            string lookupName = (domainName + "\\" + user).ToLower();

            // Get the access-control list for this directory.
            AuthorizationRuleCollection dirAC = Directory.GetAccessControl(folderPath, AccessControlSections.Access).GetAccessRules(
                true, true, typeof(System.Security.Principal.NTAccount));

            // Iterate through each rule we've been granted/denied in the access-control-list
            foreach (FileSystemAccessRule ace in dirAC)
            {
                // If this applies to us, record the access which has been allowed/denied from us.
                // Note that this code will only catch permissions assigned to the user explicitly.
                // It won't catch situations where a group is still assigned to the given directory.
                if (ace.IdentityReference.Value.ToLower() == lookupName)
                {
                    // Set our return value based on the permission we've found.
                    rights = ace.FileSystemRights;
                    break;
                }
            }

            return rights;
        }

        public static WindowsVersion GetWindowsVersion()
        {
            isInit = true;

            OperatingSystem osInfo = System.Environment.OSVersion;

            // Windows ME / 98
            if (osInfo.Platform == PlatformID.Win32Windows)
            {
                if (osInfo.Version.Minor == 90)
                    return WindowsVersion.WindowsME;
                if (osInfo.Version.Minor == 10)
                    return WindowsVersion.Windows98;
            }

            // Windows NT
            if (osInfo.Platform == PlatformID.Win32NT)
            {
                if (osInfo.Version.Major == 4)
                    return WindowsVersion.WindowsNT;
                if (osInfo.Version.Major == 5)
                {
                    if (osInfo.Version.Minor == 0)
                        return WindowsVersion.Windows2000;
                    if (osInfo.Version.Minor == 1)
                        return WindowsVersion.WindowsXP;
                    if (osInfo.Version.Minor == 2)
                        return WindowsVersion.WindowsVista;
                }
                if (osInfo.Version.Major == 6)
                {
                    if (osInfo.Version.Minor == 0)
                        return WindowsVersion.WindowsVista;
                    if (osInfo.Version.Minor == 1)
                        return WindowsVersion.Windows7RC;
                    if (osInfo.Version.Minor == 2)
                        return WindowsVersion.WindowsVista;
                }
            }
            return WindowsVersion.Unknown;
        }
    }
}
