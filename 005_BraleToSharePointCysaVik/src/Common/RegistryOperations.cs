/*
 * Reads the Internet Explorer version string from the local machine registry and reports whether
 * its major version is at least 7. The public check calls a private reader that opens a key under
 * HKEY_LOCAL_MACHINE and returns the named value as a string, or null when the key is missing.
 */
using System;
using System.Security.Permissions;
using Microsoft;
using Microsoft.Win32;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BraleTo.SharePoint.CysaVik.Common
{
    public class RegistryOperations
    {
        private static string _StrRegistryPath = @"SOFTWARE\BraleTo\1OrgChart\Version1";
        private static string StrIEregistryPath = @"SOFTWARE\Microsoft\Internet Explorer";
        private static string StrVersion = "Version";
        public static bool IsRequiredIEVersion()
        {
            string _StrIEVersion = ReadRegistry(StrIEregistryPath, StrVersion);
            int _IIeversion = 0;
            if (string.IsNullOrEmpty(_StrIEVersion))
            { return false; }
            // Only the first character is parsed, so "8.0.7600" gives 8; a non-digit leaves the
            // value at 0 and the check fails.
            Int32.TryParse(_StrIEVersion.Substring(0, 1), out _IIeversion);
            if (_IIeversion >= 7)
            { return true; }
            else
            { return false; }

        }
        private static string ReadRegistry(string StrBase, string StrKey)
        {
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(StrBase);
            if (rKey == null) { return null; }  // "No Data found at given source"
            // The cast makes an absent value come back as null, which the caller treats as false.
            return (string)rKey.GetValue(StrKey);

        }
    }
}
