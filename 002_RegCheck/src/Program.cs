/*
 * Copies the Media Center Ident value from the native HKLM key into its WOW6432Node counterpart.
 */
using Microsoft.Win32;

namespace RegCheck
{
    class Program
    {
        static void Main(string[] args)
        {
            var result = RegistryAdapter.Read(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center", "Ident");

            // Read yields empty when the value is absent or unreadable, so nothing is written
            // then.
            if (result != "")
                RegistryAdapter.Write(Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Media Center", "Ident", result);
        }
    }
}
