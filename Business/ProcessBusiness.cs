using System;
using System.Collections.Generic;
using System.Management;

namespace Business {
    public class ProcessBusiness {
        public List<String> GetRunningProcessInformation(String processName) {
            List<String> targetProcessStartArguments = new List<String>();
            // Backslashes are escaped before quotes for the double-quoted WQL literal. Caption is
            // the image name, such as notepad.exe.
            String escapedName = (processName ?? String.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2", "SELECT CommandLine FROM  Win32_Process WHERE Caption = \"" + escapedName + "\"");
            // One entry per matching process. With no match the list is empty.
            foreach (ManagementObject queryObj in mos.Get()) {
                targetProcessStartArguments.Add(Util.GetValue(queryObj["CommandLine"]));
            }
            return targetProcessStartArguments;
        }
    }
}
