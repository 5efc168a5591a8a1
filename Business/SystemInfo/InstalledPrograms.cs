using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using WindowsRegistry;

namespace Business.SystemInfo
{
    public class InstalledPrograms
    {
        // Onde o Windows guarda os programas instalados (64 e 32 bits)
        private static string[] UNINSTALL_KEYS = {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };

        public static List<Dictionary<string, string>> GetInstalledPrograms()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            // A program listed under both keys appears twice, because nothing removes duplicates.
            foreach (string uninstallKey in UNINSTALL_KEYS)
            {
                using RegistryKey key = RegistryClass.GetRegistry(uninstallKey);
                // A key that does not exist is skipped rather than treated as an error.
                if (key == null)
                    continue;

                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    using RegistryKey program = key.OpenSubKey(subKeyName);
                    // Subkeys that cannot be opened, or that have no DisplayName, give no row.
                    if (program == null || Util.GetValue(program.GetValue("DisplayName")) == "")
                        continue;

                    Dictionary<string, string> item = new Dictionary<string, string>();
                    item["Name"] = Util.GetValue(program.GetValue("DisplayName"));
                    item["Version"] = Util.GetValue(program.GetValue("DisplayVersion"));
                    item["Publisher"] = Util.GetValue(program.GetValue("Publisher"));
                    item["InstallDate"] = Util.GetValue(program.GetValue("InstallDate"));
                    item["DIV"] = "DIV";
                    registers.Add(item);
                }
            }

            // Sorts by Name with the default string comparer, which depends on the current
            // culture.
            return registers.OrderBy(item => item["Name"]).ToList();
        }
    }
}
