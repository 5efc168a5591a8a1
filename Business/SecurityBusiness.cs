using System.Collections.Generic;
using System.Management;

namespace Business
{
    /// <summary>
    /// Senhas: as contas de usuário locais e se cada uma exige senha (HasPassword: o PasswordRequired do WMI)
    /// </summary>
    public static class SecurityBusiness
    {
        public static List<Dictionary<string, string>> GetPasswordData()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            // The WMI filter keeps only local accounts and leaves domain accounts out.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_UserAccount WHERE LocalAccount = True");
            foreach (ManagementObject mObject in searcher.Get())
            {
                // Each account gives one row, in the order WMI returns them. With no matching
                // account the list is empty.
                Dictionary<string, string> item = new Dictionary<string, string>();
                item["Name"] = Util.GetValue(mObject["Name"]);
                item["FullName"] = Util.GetValue(mObject["FullName"]);
                item["Disabled"] = Util.GetValue(mObject["Disabled"]);
                item["HasPassword"] = Util.GetValue(mObject["PasswordRequired"]);
                item["PasswordExpires"] = Util.GetValue(mObject["PasswordExpires"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
