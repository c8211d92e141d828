namespace OrgChart_DAL
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// The registry values of 1OrgChart: the registration/trial record the licensing page writes
    /// (encrypted, under HKLM\SOFTWARE\Northwind Works\1OrgChart\Licensing), and the checks for
    /// the profile server and the browser.
    /// </summary>
    public static class RegistryOperations
    {
        private const string LicensingKey = @"SOFTWARE\Northwind Works\1OrgChart\Licensing";
        private const string ExpiryValue = "ExpiryDate";
        private const string FlagsValue = "Flags";

        /// <summary>Reads the expiry date (MM/DD/YYYY) and the flags ("trial_registered"); false when none is stored.</summary>
        public static bool ReadRegistry(ref string strExpiryDate, ref string strFlags)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicensingKey))
            {
                if (key == null)
                {
                    return false;
                }
                string expiry = key.GetValue(ExpiryValue) as string;
                string flags = key.GetValue(FlagsValue) as string;
                if (string.IsNullOrEmpty(expiry) || string.IsNullOrEmpty(flags))
                {
                    return false;
                }
                strExpiryDate = Cryptography.Decrypt(expiry);
                strFlags = Cryptography.Decrypt(flags);
                return true;
            }
        }

        public static bool WriteToRegistry(string strExpiryDate, string strFlags)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicensingKey))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue(ExpiryValue, Cryptography.Encrypt(strExpiryDate));
                key.SetValue(FlagsValue, Cryptography.Encrypt(strFlags));
                return true;
            }
        }

        /// <summary>True for Internet Explorer 7 or later on this server; false when it is not installed.</summary>
        public static bool IsRequiredIEVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
            {
                string version = key == null ? null : key.GetValue("Version") as string;
                int major;
                return !string.IsNullOrEmpty(version) && int.TryParse(version.Split('.')[0], out major) && major >= 7;
            }
        }

        /// <summary>True where Office SharePoint Server 2007 (the profile server) is installed.</summary>
        internal static bool IsMossInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office Server\12.0"))
                {
                    string build = key == null ? null : key.GetValue("BuildVersion") as string;
                    Version version;
                    return build != null && Version.TryParse(build, out version) && version.Major == 12;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
