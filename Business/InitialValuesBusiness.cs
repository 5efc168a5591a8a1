using System;
using System.Collections.Generic;
using System.Management;

namespace Business
{
    /*Valores iniciais da máquina: fabricante, modelo e família (MachineTypeExtension) pelo WMI*/
    public static class InitialValuesBusiness
    {
        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static List<Dictionary<string, string>> InitValues()
        {
            List<Dictionary<string, string>> lstValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The keys are preset so they exist even when WMI returns no product.
            values["Manufacturer"] = string.Empty;
            values["Model"] = string.Empty;
            values["MachineType"] = string.Empty;
            values["MachineTypeExtension"] = string.Empty;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Vendor, Name, Version FROM Win32_ComputerSystemProduct");
            foreach (ManagementObject mObject in searcher.Get())
            {
                // Trimmed so a leading blank cannot make the family empty. An empty Version gives
                // an empty model and an empty family.
                string model = Util.GetValue(mObject["Version"]).Trim();
                values["Manufacturer"] = Util.GetValue(mObject["Vendor"]);
                values["Model"] = model;
                values["MachineType"] = Util.GetValue(mObject["Name"]);
                // Família: "ThinkPad Edge E420" -> ThinkPadEdge, "IdeaPad Y570" -> IdeaPad, "ThinkPad T420" -> ThinkPad
                if (model.Replace(" ", "").StartsWith("ThinkPadEdge", StringComparison.OrdinalIgnoreCase))
                    values["MachineTypeExtension"] = "ThinkPadEdge";
                else
                    values["MachineTypeExtension"] = model.Split(' ')[0];
                // Only the first product is read.
                break;
            }

            values["Is64BitOperatingSystem"] = Is64BitOperatingSystem.ToString();
            values["DIV"] = "DIV";
            lstValues.Add(values);
            return lstValues;
        }

        // Capacidade máxima de memória da placa (KB), no formato "MaxMemoryCapacity:<KB>" que GetMaxMemory lê.
        public static string GetMaxMemoryCapacity()
        {
            long maxCapacity = 0;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT MaxCapacity FROM Win32_PhysicalMemoryArray");
            foreach (ManagementObject mObject in searcher.Get())
            {
                // Sums the capacity of every memory array. For example, two arrays of 16777216 KB
                // give 33554432. The cast drops any fraction.
                maxCapacity += (long)Util.GetValueDecimal(mObject["MaxCapacity"]);
            }
            // The trailing CRLF is harmless, because GetMaxMemory splits on both characters and
            // skips empty lines.
            return "MaxMemoryCapacity:" + maxCapacity + "\r\n";
        }
    }
}
