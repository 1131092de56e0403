/*
 * Reads and writes string values under the local-machine and current-user registry roots, turning
 * every failure into an empty result or a silent no-op.
 */
using System;
using Microsoft.Win32;

namespace GarriRix
{
    public class RegistryAdapter
    {
        public RegistryAdapter()
        {
            
        }

        public static RegistryKey LocalMachine = Registry.LocalMachine;
        public static RegistryKey CurrentUser = Registry.CurrentUser;

        public static string Read(RegistryKey rootCategory, string path, string keyName)
        {
            string result = "";

            try
            {
                // The key is opened for reading only. A missing value yields "".
                RegistryKey reg = rootCategory.OpenSubKey(path, false);

                if (reg == null)
                {
                    return "";
                }

                // A value of another type is turned into its string form.
                result = Convert.ToString(reg.GetValue(keyName));
                reg.Close();
            }
            catch (Exception ex)
            {
                // Any exception, such as denied access, also yields "".
                return "";
            }

            if (result == null) result = "";
            return result;
        }

        public static void Write(RegistryKey rootCategory, string path, string keyName, string value)
        {
            try
            {
                // Creates any missing keys along the path, then stores the value as a string; any
                // failure is swallowed.
                RegistryKey reg = rootCategory.CreateSubKey(path);

                reg.SetValue(keyName, value);
                reg.Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
