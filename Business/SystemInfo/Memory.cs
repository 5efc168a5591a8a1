using System;
using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Memory
    {
        private enum FormFactor
        {
            Unknown = 0,
            Other = 1,
            SIP = 2,
            DIP = 3,
            ZIP = 4,
            SOJ = 5,
            Proprietary = 6,
            SIMM = 7,
            DIMM = 8,
            TSOP = 9,
            PGA = 10,
            RIMM = 11,
            SODIMM = 12,
            SRIMM = 13,
            SMD = 14,
            SSMP = 15,
            QFP = 16,
            TQFP = 17,
            SOIC = 18,
            LCC = 19,
            PLCC = 20,
            BGA = 21,
            FPBGA = 22,
            LGA = 23
        }

        private enum TypeMemory
        {
            Unknown = 0,
            Other = 1,
            DRAM = 2,
            Synchronous_DRAM = 3,
            Cache_DRAM = 4,
            EDO = 5,
            EDRAM = 6,
            VRAM = 7,
            SRAM = 8,
            RAM = 9,
            ROM = 10,
            Flash = 11,
            EEPROM = 12,
            FEPROM = 13,
            EPROM = 14,
            CDRAM = 15,
            _3DRAM = 16,
            SDRAM = 17,
            SGRAM = 18,
            RDRAM = 19,
            DDR = 20,
            DDR_2 = 21,
        }
        
        public static List<Dictionary<string, string>> GetMemory()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();
            // Parses MaxCapacity from the first row. It throws if the value is missing or not
            // numeric.
            long maxSupportedMemory = long.Parse(MemoryPerformanceBusiness.GetMaxMemory()[0]["MaxCapacity"]);

            maxSupportedMemory /= 1024;
        
            if (!InitialValuesBusiness.Is64BitOperatingSystem)
            {
                // On a 32-bit OS the derived value is replaced by this fixed number, in the same
                // unit as the value after the division above.
                maxSupportedMemory = 4194304;
            }

            string query = "SELECT * FROM Win32_PhysicalMemory ";

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);

            // The first pass sums every module, so each row can carry the same total. The
            // collection is enumerated twice.
            double totalMemory = 0;
            using ManagementObjectCollection queryCollection = searcher.Get();
            foreach (ManagementObject mObject in queryCollection)
            {
                totalMemory += Util.ConvertBytesToMegabytes(Util.GetValueFloat(mObject["Capacity"]));
            }

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                // Codes not defined in the enums print as their number, for example 26 gives "26".
                // int.Parse throws on an empty value. Underscores become spaces, so DDR_2 gives
                // "DDR 2".
                string typeMemory = ((FormFactor)int.Parse(Util.GetValue(mObject["FormFactor"]))).ToString() + " - " + ((TypeMemory)int.Parse(Util.GetValue(mObject["MemoryType"]))).ToString().Replace("_", " ");
                // Divides Capacity by 1048576 to get MB. For example, 8589934592 gives "8192 MB "
                // followed by the type.
                item["Name"] = Util.GetValueFloat(mObject["Capacity"]) / 1048576 + " MB " + typeMemory;
                // Divides the summed value by 1024 and labels it GB. For example, 16384 gives
                // "16.00 GB".
                item["TotalPhysicalMemory"] = (totalMemory / 1024.0).ToString("n2") + " GB";
                item["MaximumSupportedMemory"] = (Util.ConvertBytesToMegabytes(maxSupportedMemory)).ToString("n2") + " GB";
                // The page file keys are the same in every row.
                GetPageFile(item);
                item["Source"] = Util.GetValue(mObject["DeviceLocator"]);
                item["MemorySize"] = Util.GetValue(mObject["Capacity"]);
                item["MemoryType"] = typeMemory;
                item["MemoryManufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["MemoryManufacturerDate"] = Util.GetValue(mObject["InstallDate"]);
                item["MemoryPartNumber"] = Util.GetValue(mObject["PartNumber"]);
                item["MemorySerialNumber"] = Util.GetValue(mObject["SerialNumber"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }

        private static void GetPageFile(Dictionary<string, string> properties)
        {
            string query = "SELECT * FROM Win32_PageFileUsage ";

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            using ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                // WMI reports these sizes in MB, so dividing by 1024 gives GB. For example, 2048
                // gives "2.00 GB".
                decimal allocatedBaseSize = Util.GetValueDecimal(mObject["AllocatedBaseSize"]) / 1024;

                properties["TotalSize"] = allocatedBaseSize.ToString("n2") + " GB";

                decimal peakUsage = Util.GetValueDecimal(mObject["PeakUsage"]) / 1024;

                // The recommended size is the allocated base size plus peak usage.
                decimal recommendedTotalSize = allocatedBaseSize + peakUsage;
                properties["RecommendedTotalSize"] = recommendedTotalSize.ToString("n2") + " GB";
                properties["PageFile"] = Util.GetValue(mObject["Caption"]);
                properties["Location"] = Util.GetValue(mObject["Caption"]);
                properties["SizePageFiles"] = allocatedBaseSize.ToString("n2") + " GB";

                // Only the first page file is used. If there is none, the page file keys are never
                // set.
                break;
            }
        }

        private static string GetMaximumSupportedMemory()
        {
            // Returns "16777216" on a 64-bit OS and "4194304" otherwise. The second matches the
            // fixed 32-bit value in GetMemory.
            if (InitialValuesBusiness.Is64BitOperatingSystem)
            {
                int maximumSupportedMemory = 1024*1024*16;
                return maximumSupportedMemory.ToString();
            }

            return (1024 * 1024 * 4).ToString();
        }
    }
}
