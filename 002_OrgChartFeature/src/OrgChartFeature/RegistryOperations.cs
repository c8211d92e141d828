using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Web;

namespace OrgChartFeature
{
    /// <summary>
    /// Reads and writes under HKEY_LOCAL_MACHINE, so writing needs rights to that hive.
    /// </summary>
    public class RegistryOperations
    {
        //Reading registry and return the central administration url.
        public static string ReadRegistry()
        {
            try
            {
                LogException.WriteLog("In Registry", "ReadRegistry");
                RegistryKey LocalMachineRegKeyValue = Registry.LocalMachine;
                RegistryKey HKLMSubKey = LocalMachineRegKeyValue;
                RegistryKey MSSubKey = HKLMSubKey.OpenSubKey(GeneralConstants.StrRegistryPathForWSS);
                if (MSSubKey == null)
                    return null;

                // Returns null when the value is absent or is not a string. Failures opening the
                // key, such as security errors, reach the outer rethrow.
                try
                {
                    return (string)MSSubKey.GetValue("CentralAdministrationURL");
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch 
            {
                throw;
            }
        }

        //Writing to registry.
        public static bool WriteToRegistry(string StrWebApplicatioUrl, string StrConfigValue)
        {
            //Initializing retunr value.
            Boolean blnReturnVal = false;

            //Creating Reg Key that is to be created.
            string RegKeyValue = GeneralConstants.StrRegistryPath;
            try
            {
                RegistryKey SubKeyObj;
                LogException.WriteLog("In Registry", "WriteToRegistry");
                //Open the key and check if its empty or not.
                SubKeyObj = Registry.LocalMachine.OpenSubKey(RegKeyValue, true);
                if (SubKeyObj != null)
                {
                    // An existing value is never overwritten, yet the method still returns true.
                    // So true means a value exists, not that this call wrote it.
                    if (SubKeyObj.GetValue(StrWebApplicatioUrl) == null)
                    {
                        //It is empty then create a row and then add the corresponding value.
                        StrConfigValue = Cryptograpgy.Encrypt(StrConfigValue);
                        SubKeyObj.SetValue(StrWebApplicatioUrl, StrConfigValue);
                        SubKeyObj.Close();
                    }
                    blnReturnVal = true;
                }
                else 
                {
                    //Create the key, if it is not there
                    SubKeyObj = Registry.LocalMachine.CreateSubKey(RegKeyValue);
                    if (SubKeyObj != null)
                    {
                        if (SubKeyObj.GetValue(StrWebApplicatioUrl) == null)
                        {
                            //It is empty then create a row and then add the corresponding value.
                            StrConfigValue = Cryptograpgy.Encrypt(StrConfigValue);
                            SubKeyObj.SetValue(StrWebApplicatioUrl, StrConfigValue);
                            SubKeyObj.Close();
                        }
                        blnReturnVal = true;
                    }
                }
                LogException.WriteLog("Out Registry", "WriteToRegistry");
            }
            catch
            {
                throw;
            }
            return blnReturnVal;
        }

        //Returns the count of the key values for the app id
        public static int GetRegistryKeyValuesCount(string StrProgramFilesFolderPath)
        {
            // -1 means the config key does not exist. 0 means it exists but has no values.
            int IntKeyCount = -1;
            try
            {
                string RegKeyValue = GeneralConstants.StrRegistryPath;
                LogException.WriteLog("In Registry", "GetRegistryKeyValuesCount");
                RegistryKey SubKeyObj;
                //Open registry app id and get the count of keyvalues
                SubKeyObj = Registry.LocalMachine.OpenSubKey(RegKeyValue, true);
                if (SubKeyObj != null)
                {
                    IntKeyCount = SubKeyObj.ValueCount;
                    SubKeyObj.Close();
                }
                LogException.WriteLog("Out Registry", "GetRegistryKeyValuesCount");
            }
            catch
            {
                throw;
            }
            return IntKeyCount;
        }        
    }
}
