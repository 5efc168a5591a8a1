using System.Collections.Generic;
using System.Management;
using Entity;

namespace Business
{
    /// <summary>
    /// Each method returns rows of string pairs closed by a DIV entry. Errors come back as a row
    /// with an ERRO entry instead of being thrown, except in GetLogicalDisks.
    /// </summary>
    public class HardDriveBusiness
    {
        private static string WMI_ROOT_PATH = @"root\CIMV2";
        private static string ERRO = "ERRO";
        private static string DIV = "DIV";

        /// <summary>
        /// Espaço total e usado (bytes) somados sobre os discos locais (DriveType 3)
        /// </summary>
        public static List<Dictionary<string, string>> GetTotalUsedSpace()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                // The sums are decimal so that adding the 64-bit byte counts of many disks cannot
                // overflow.
                decimal totalSpace = 0;
                decimal usedSpace = 0;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT Size, FreeSpace FROM Win32_LogicalDisk WHERE DriveType = 3");

                foreach (ManagementObject mo in searcher.Get())
                {
                    totalSpace += Util.GetValueDecimal(mo["Size"]);
                    // Used space is Size minus FreeSpace for each disk. For example, a 500 GB disk
                    // with 120 GB free adds 380 GB.
                    usedSpace += Util.GetValueDecimal(mo["Size"]) - Util.GetValueDecimal(mo["FreeSpace"]);
                }

                // With no local disk, both totals are 0 and the row is still returned.
                properties.Add("TotalSpace", totalSpace.ToString());
                properties.Add("TotalUsedSpace", usedSpace.ToString());
                properties.Add(DIV, DIV);
                results.Add(properties);
                return results;
            }
            catch (ManagementException er)
            {
                // Only ManagementException is turned into an ERRO row. Any other exception reaches
                // the caller.
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Discos físicos, cada um com o UID que o diagnóstico dá ao disco de mesmo Index
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskDrives(List<DiskDiag> diskDiags)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_DiskDrive");

                foreach (ManagementObject mo in searcher.Get())
                {
                    string index = Util.GetValue(mo["Index"]);
                    // The match is on Index as a string, and the first match wins. With no match
                    // the UID is empty.
                    DiskDiag diskDiag = diskDiags.Find(d => d.Index == index);

                    properties.Add("Index", index);
                    properties.Add("UID", diskDiag == null ? "" : diskDiag.Uid);
                    properties.Add("Caption", Util.GetValue(mo["Caption"]));
                    properties.Add("DeviceID", Util.GetValue(mo["DeviceID"]));
                    properties.Add("InterfaceType", Util.GetValue(mo["InterfaceType"]));
                    properties.Add("MediaType", Util.GetValue(mo["MediaType"]));
                    properties.Add("SerialNumber", Util.GetValue(mo["SerialNumber"]));
                    properties.Add("Partitions", Util.GetValue(mo["Partitions"]));
                    properties.Add("Size", Util.GetValue(mo["Size"]));
                    properties.Add("Status", Util.GetValue(mo["Status"]));
                    properties.Add(DIV, DIV);
                    results.Add(properties);
                    // Each disk needs a fresh dictionary, because reusing one would make Add throw
                    // on a repeated key. After a failure the ERRO row also lands in a new
                    // dictionary, after the rows already read.
                    properties = new Dictionary<string, string>();
                }
                return results;
            }
            catch (ManagementException er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// One row per partition. DiskIndex refers to the Index reported by GetDiskDrives.
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskPartitions()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_DiskPartition");

                foreach (ManagementObject mo in searcher.Get())
                {
                    properties.Add("DeviceID", Util.GetValue(mo["DeviceID"]));
                    properties.Add("DiskIndex", Util.GetValue(mo["DiskIndex"]));
                    properties.Add("Index", Util.GetValue(mo["Index"]));
                    properties.Add("Type", Util.GetValue(mo["Type"]));
                    properties.Add("Size", Util.GetValue(mo["Size"]));
                    properties.Add("BootPartition", Util.GetValue(mo["BootPartition"]));
                    properties.Add("PrimaryPartition", Util.GetValue(mo["PrimaryPartition"]));
                    properties.Add(DIV, DIV);
                    results.Add(properties);
                    properties = new Dictionary<string, string>();
                }
                return results;
            }
            catch (ManagementException er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Liga cada partição (Antecedent) à unidade lógica que ela contém (Dependent)
        /// </summary>
        public static List<Dictionary<string, string>> GetLogicalDiskToPartitions()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_LogicalDiskToPartition");

                foreach (ManagementObject mo in searcher.Get())
                {
                    // Antecedent and Dependent are WMI object paths. Only the key value is kept,
                    // so it can be matched against DeviceID from the other queries.
                    properties.Add("Partition", GetKeyValue(Util.GetValue(mo["Antecedent"])));
                    properties.Add("LogicalDisk", GetKeyValue(Util.GetValue(mo["Dependent"])));
                    properties.Add(DIV, DIV);
                    results.Add(properties);
                    properties = new Dictionary<string, string>();
                }
                return results;
            }
            catch (ManagementException er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        // \\PC\root\cimv2:Win32_DiskPartition.DeviceID="Disk #0, Partition #1" -> Disk #0, Partition #1
        private static string GetKeyValue(string objectPath)
        {
            // Only the first =" counts, and trailing quotes are trimmed. A path without =" is
            // returned unchanged. For example, Win32_LogicalDisk.DeviceID="C:" gives C:.
            int start = objectPath.IndexOf("=\"");
            return (start < 0) ? objectPath : objectPath.Substring(start + 2).TrimEnd('"');
        }

        /// <summary>
        /// Volume montado numa letra (Caption "C:\") -> DeviceID da unidade lógica ("C:"); senão o DeviceID do volume
        /// </summary>
        public static string GetDeviceID(string caption, string deviceId)
        {
            // The caption must be exactly a letter, a colon and a backslash. "C:\" gives "C:",
            // while "D:\Mount\" or null falls back to deviceId.
            if (caption != null && caption.Length == 3 && caption[1] == ':' && caption[2] == '\\')
                return caption.Substring(0, 2);

            return deviceId;
        }

        /// <summary>
        /// Has no catch, so a ManagementException reaches the caller. Lists every drive type, not
        /// only local disks.
        /// </summary>
        public static List<Dictionary<string, string>> GetLogicalDisks()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT * FROM Win32_LogicalDisk");

            foreach (ManagementObject mo in searcher.Get())
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("DeviceID", Util.GetValue(mo["DeviceID"]));
                properties.Add("VolumeName", Util.GetValue(mo["VolumeName"]));
                properties.Add("DriveType", Util.GetValue(mo["DriveType"]));
                properties.Add("FileSystem", Util.GetValue(mo["FileSystem"]));
                properties.Add("FreeSpace", Util.GetValue(mo["FreeSpace"]));
                properties.Add("Size", Util.GetValue(mo["Size"]));
                properties.Add(DIV, DIV);
                results.Add(properties);
            }
            return results;
        }

        /// <summary>
        /// O disco local com mais espaço livre
        /// </summary>
        public static List<Dictionary<string, string>> GetLogicalMoreFreeSpace()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                ManagementObject moreFreeSpace = null;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(WMI_ROOT_PATH, "SELECT DeviceID, FreeSpace, Size FROM Win32_LogicalDisk WHERE DriveType = 3");

                foreach (ManagementObject mo in searcher.Get())
                {
                    // The strict comparison keeps the first disk when free space ties.
                    if (moreFreeSpace == null || Util.GetValueDecimal(mo["FreeSpace"]) > Util.GetValueDecimal(moreFreeSpace["FreeSpace"]))
                        moreFreeSpace = mo;
                }

                // With no local disk the list comes back empty, without even a DIV row.
                if (moreFreeSpace != null)
                {
                    properties.Add("DeviceID", Util.GetValue(moreFreeSpace["DeviceID"]));
                    properties.Add("FreeSpace", Util.GetValue(moreFreeSpace["FreeSpace"]));
                    properties.Add("Size", Util.GetValue(moreFreeSpace["Size"]));
                    properties.Add(DIV, DIV);
                    results.Add(properties);
                }
                return results;
            }
            catch (ManagementException er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }
    }
}
