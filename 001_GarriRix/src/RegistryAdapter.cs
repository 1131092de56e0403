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
                // The key is opened for writing, so a key the caller can only read yields "". A
                // missing value makes ToString throw, which also yields "".
                RegistryKey reg = rootCategory.OpenSubKey(path, true);

                if (reg == null)
                {
                    return "";
                }

                result = reg.GetValue(keyName).ToString();
                reg.Close();
            }
            catch (Exception ex)
            {
                return "";
            }

            if (result == null) result = "";
            return result;
        }

        public static void Write(RegistryKey rootCategory, string path, string keyName, string value)
        {
            try
            {
                // Creates any missing keys along the path; every failure is silently dropped.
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
