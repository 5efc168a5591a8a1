using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using Entity.Attribute;

using Entity;
using Business;
using RenvoVel;
using TaskSchdlr;

using WindowWrapperClass;

namespace RenvoVel
{
    /*Classe Responsável por fazer as Instrospecçoes nos objetos do WMI (Windows Management Instrumentation)*/
    public static class WMIController
    {
        private static Dictionary<string, string> properties = new Dictionary<string, string>();
        /// <summary>
        /// These names are used both in the WMI queries and as result keys, so renaming one changes
        /// the output format.
        /// </summary>
        private static string SERIAL_NUMBER = "SerialNumber";
        private static string SMBIOS_BIOS_VERSION = "SMBIOSBIOSVersion";
        private static string WMI_ROOT_PATH = "root\\CIMV2";
        private static string LORRILIA_HARDWARE_SCAN = "LORRILIAHardwareScan";
        private static string ENABLED = "Enabled";
        /// <summary>
        /// Compared case-sensitively against a task's Enabled value in CheckHWScheduleEnabled.
        /// </summary>
        private static string TRUE = "True";
        private static string FALSE = "false";
        private static string RESULT = "Result";
        private static string DIV = "DIV";
        public static string ENUM_OUT_OF_RANGE = "Enum Out of Range";
        /// <summary>
        /// This key marks a failed call in every result list. Callers check ContainsKey(ERRO), as
        /// AddAlert does with RunAlert.
        /// </summary>
        public static string ERRO = "ERRO";
        public static string LDIAG_PROCESS_NAME = "ldiag_storage_x86";
        public static string INDEX = "Index";
        public static string UID = "UID";
        public static string MACHINE_TYPE_EXTENSION = "MachineTypeExtension";
        public static string IDEAPAD = "IdeaPad";
        public static string CLI = "cli";
        public static string LORRILIA_SERVICE_DIAG = "LORRILIAServiceDiag";
        /// <summary>
        /// Only whether this key exists is checked, in IsInstalledPM. Its value is never read.
        /// </summary>
        public static string KEY_WINDOWS_REGISTRY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe";

        #region MonitorSystemInfo

        /// <summary>
        /// Wrapper pattern used throughout this class: return the business list as it is. On any
        /// exception, return a list whose only element is one dictionary with ERRO set to message,
        /// " - " and stack trace.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoAntivirus()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                // results is replaced only on success, so in the catch it is still the empty list
                // and the ERRO row is its only element.
                results = Business.SystemInfo.Antivirus.GetAntivirus();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Same error contract as GetSystemInfoAntivirus.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoFirewall()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Firewall.GetFirewall();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }


        /// <summary>
        /// Same error contract. The call is to CdRomDrive.GetDiskDrive.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoCdRomDrive()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.CdRomDrive.GetDiskDrive();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Same error contract over Display.GetDisplay.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMonitor()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Display.GetDisplay();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoHardDrive()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.HardDrives.GetHardDrive();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoInstalledPrograms()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.InstalledPrograms.GetInstalledPrograms();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoKeyboard()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Keyboard.GetKeyboard();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }


        /// <summary>
        /// Reads input devices through a 32-bit helper run by Util.RunCmd32. Its text output is
        /// parsed back into rows: each line is key:value, and a line whose key is DIV closes the
        /// current row.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoInputDevices()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                string saida = Util.RunCmd32("WMI WMIController ", "GetSystemInfoInputDevices32");

                // Splitting on both '\n' and '\r' turns every CRLF into an extra empty line. The
                // length check below skips those.
                char[] delimitador = { '\n', '\r' };
                char[] delimitadorCampos = { ':' };
                string[] linhas = saida.Split(delimitador);
                string[] campos;

                Boolean primeiro = true;
                for (int z = 0; z < linhas.Length; z++)
                {
                    // Splits only at the first colon, so "Time:10:30" gives "Time" and "10:30".
                    // The Replace below then removes the remaining colon, giving "1030".
                    campos = linhas[z].Split(delimitadorCampos, 2);
                    // Fields after the last DIV line are never added, so a trailing unterminated
                    // row is dropped.
                    if (campos[0] == "DIV")
                    {
                        properties.Add("DIV", "DIV");
                        results.Add(properties);
                        properties = new Dictionary<string, string>();
                    }
                    else if (primeiro && campos[0].Replace("\r", "").Length > 0)
                    {
                        // A non-empty line with no colon makes campos[1] throw. The catch then
                        // appends ERRO after the rows already parsed.
                        properties.Add(campos[0], campos[1].Replace("\r", "").Replace(":", ""));
                    }
                    if (linhas[z].IndexOf("GetSystemInfoInputDevices32") >= 0)
                    {
                        primeiro = true;
                    }

                }
                return results;

            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Named in the RunCmd32 call above. The parser there expects key:value lines separated by
        /// DIV.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoInputDevices32()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.InputDevices.GetInputDevices();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Same error contract over Memory.GetMemory.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMemory()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Memory.GetMemory();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoMotherboard()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Motherboard.GetMotherboard();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Same error contract over Mouse.GetMouse.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoMouse()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Mouse.GetMouse();
                return results;
            }                        
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoNetworkCard()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.NetworkCard.GetNetworkCard();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }


        /// <summary>
        /// Same error contract over Processors.GetProcessors.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoProcessors()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Processors.GetProcessors();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoSoundCard()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.SoundCard.GetSoundCard();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }



        /// <summary>
        /// Same error contract over StartupPrograms.GetStartupPrograms.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoStartupPrograms()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.StartupPrograms.GetStartupPrograms();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoVideoCard()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.VideoCard.GetVideoCard();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoWebBrowsers()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.WebBrowsers.GetWebBrowsers();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoPrinters()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Printers.GetPrinters();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }


        public static List<Dictionary<string, string>> GetSystemInfoFingerPrint()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.FingerPrint.GetFingerPrint();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }


        /// <summary>
        /// Same error contract over SystemInfo.Battery. It is separate from the GetBatteryData path
        /// below.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemInfoBattery()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.Battery.GetBattery();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSystemInfoOperatingSystem()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.SystemInfo.OperatingSystem.GetOperatingSystem();
                return results;
            }
            catch (Exception er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        #endregion

        /// <summary>
        /// Returns one dictionary with the serial number and SMBIOS BIOS version, with no DIV
        /// entry. Only ManagementException becomes ERRO; any other exception reaches the caller.
        /// </summary>
        public static List<Dictionary<string, string>> Win32_BIOS()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                using ManagementObjectSearcher searcher = 
                        new ManagementObjectSearcher(WMI_ROOT_PATH,
                            "SELECT " + SERIAL_NUMBER + ", " + SMBIOS_BIOS_VERSION + " FROM Win32_BIOS");
                using ManagementObjectCollection collection = searcher.Get();

                // Fields from every returned instance go into the same dictionary.
                foreach (System.Management.ManagementObject mo in collection)
                {
                    properties.Add(SERIAL_NUMBER, Util.GetValue(mo[SERIAL_NUMBER]));
                    properties.Add(SMBIOS_BIOS_VERSION, Util.GetValue(mo[SMBIOS_BIOS_VERSION]));
                }

                results.Add(properties);
                properties = new Dictionary<string, string>();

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
        /// Not wrapped in try, so exceptions from GetTaskInformation reach the caller.
        /// </summary>
        public static List<Dictionary<string, string>> CheckHWScheduleEnabled()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            Dictionary<string, string> Item = new Dictionary<string, string>();

            int taskEnabled = 0;

            Dictionary<string, string> propertiesTask =  TaskSchdlr.Task.GetTaskInformation(TaskSchdlr.Task.PATH_FOLDER, LORRILIA_HARDWARE_SCAN);
            // Result is "1" only when Enabled is exactly "True". A missing task, a null dictionary
            // or any other value gives "0".
            if(propertiesTask != null && propertiesTask.ContainsKey(ENABLED) && propertiesTask[ENABLED] == TRUE)
            {
                taskEnabled = 1;
            }

            Item.Add(RESULT, Convert.ToString(taskEnabled));
            result.Add(Item);
            return result;
        }

        [UACMethod]
        public static void CreateHWSchedule(string frequency, string startDateTime)
        {
            // Convert.ToInt32 gives 0 for null and throws FormatException for non-numeric text.
            // Casting an int to an enum never fails, so the range check below is what rejects bad
            // values.
            ScheduleFrequency hwScanFrequency = (ScheduleFrequency)Convert.ToInt32(frequency);

            // Values outside None..EveryMinute throw an exception with the ENUM_OUT_OF_RANGE
            // message.
            if (hwScanFrequency >= ScheduleFrequency.None && hwScanFrequency <= ScheduleFrequency.EveryMinute)
                TaskSchdlr.Task.CreateHWSchedule(hwScanFrequency, startDateTime);

            else throw new Exception(ENUM_OUT_OF_RANGE);
        }

        public static void CreateTVSUSchedule(string frequency, string startDateTime)
        {
            ScheduleFrequency tvsuFrequency = (ScheduleFrequency)Convert.ToInt32(frequency);
            // The path is read before validation, so its exceptions come before the range check.
            string pathTVSU = Business.SoftwareUpdateBusiness.PathTVSU();
            if (tvsuFrequency >= ScheduleFrequency.None && tvsuFrequency <= ScheduleFrequency.EveryMinute)
                TaskSchdlr.Task.CreateTVSUSchedule(tvsuFrequency, startDateTime, pathTVSU);
            else throw new Exception(ENUM_OUT_OF_RANGE);

        }

        /// <summary>
        /// This pass-through and the next three catch nothing, so exceptions reach the caller.
        /// </summary>
        public static void CreateHardwareScanTaskCreatorTask()
        {
            TaskSchdlr.Task.AddTaskToCreateDefaultHardwareScanTask();
        }

        public static void CreateEmptyXMLStatus()
        {
            Business.SimpleTapBusiness.CreateSimpleTapXML();
        }

        public static void CreateFirstHWSchedule()
        {
            TaskSchdlr.Task.CreateFirstHWSchedule();
        }

        public static void CreateFirstTVSUSchedule()
        {
            string pathTVSU = Business.SoftwareUpdateBusiness.PathTVSU();
            TaskSchdlr.Task.CreateFirstTVSUSchedule(pathTVSU);
        }

        /// <summary>
        /// Same error contract over InitialValuesBusiness.InitValues.
        /// </summary>
        public static List<Dictionary<string, string>> InitValues()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                results = Business.InitialValuesBusiness.InitValues();
                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }

        }

        /// <summary>
        /// Success returns an empty list. Only a failure adds an element, the ERRO row.
        /// </summary>
        public static List<Dictionary<string, string>> CreateSimpleTapXML()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                Business.SimpleTapBusiness.CreateSimpleTapXML();

            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
            }
            return results;

        }

        /// <summary>
        /// Result holds bool.ToString, so it is "True" or "False".
        /// </summary>
        public static List<Dictionary<string, string>> FocusWindow(string NameWindow)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            try
            {
                bool foco = WindowWrapperClass.NativeMethods.FocusWindow(NameWindow);
                properties.Add(RESULT, foco.ToString());
                results.Add(properties);
                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Pass-through with no error wrapping.
        /// </summary>
        public static List<Dictionary<string, string>> GetTotalUsedSpace()
        {
            return Business.HardDriveBusiness.GetTotalUsedSpace();
        }
        /// <summary>
        /// Returns null, not a list, if either of the two WaitProcess calls for the diag process
        /// returns true. The diag rows are fetched before that check in every case.
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskDrives()
        {

            List<Dictionary<string, string>> diagDisks = GetDiskDrives_Diag();
            List<DiskDiag> diskDiags = new List<DiskDiag>();

            if (!WindowWrapperClass.NativeMethods.WaitProcess(LDIAG_PROCESS_NAME) && !WindowWrapperClass.NativeMethods.WaitProcess(LDIAG_PROCESS_NAME))
            {
                foreach (Dictionary<string, string> row in diagDisks)
                {
                    DiskDiag diskDiag = new DiskDiag();

                    // Only Index and UID are copied. Any other key, ERRO included, is ignored, so
                    // a failed diag call gives a DiskDiag with neither set.
                    foreach (KeyValuePair<string, string> keyValuePair in row)
                    {
                        if (keyValuePair.Key == INDEX)
                            diskDiag.Index = keyValuePair.Value;
                        else if (keyValuePair.Key == UID)
                            diskDiag.Uid = keyValuePair.Value;
                    }

                    diskDiags.Add(diskDiag);
                }

                return Business.HardDriveBusiness.GetDiskDrives(diskDiags);
            }
            else
            {
                return null;
            }
        }

        public static List<Dictionary<string, string>> GetDiskPartitions()
        {
            return Business.HardDriveBusiness.GetDiskPartitions();
        }

        public static List<Dictionary<string, string>> GetLogicalDiskToPartitions()
        {
            return Business.HardDriveBusiness.GetLogicalDiskToPartitions();
        }
        /// <summary>
        /// Returns only volumes whose SystemVolume is 'True', one dictionary each, ending with DIV.
        /// Only ManagementException is caught.
        /// </summary>
        public static List<Dictionary<string, string>> GetSystemVolumes()
        {

            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {

                using ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(WMI_ROOT_PATH,
                            "SELECT Caption,BootVolume,DeviceID,DriveType,FileSystem,FreeSpace,Capacity,Label,SystemVolume FROM Win32_Volume  where SystemVolume='True'");
                using ManagementObjectCollection collection = searcher.Get();

                foreach (System.Management.ManagementObject mo in collection)
                {
                    properties.Add("Caption", Util.GetValue(mo["Caption"]));
                    properties.Add("BootVolume", Util.GetValue(mo["BootVolume"]));
                    // DeviceID is not the raw WMI value. HardDriveBusiness.GetDeviceID derives it
                    // from the caption and the raw ID.
                    properties.Add("DeviceID", Business.HardDriveBusiness.GetDeviceID(Util.GetValue(mo["Caption"]), Util.GetValue(mo["DeviceID"])));
                    properties.Add("DriveType", Util.GetValue(mo["DriveType"]));
                    properties.Add("FileSystem", Util.GetValue(mo["FileSystem"]));
                    properties.Add("FreeSpace", Util.GetValue(mo["FreeSpace"]));
                    properties.Add("Capacity", Util.GetValue(mo["Capacity"]));
                    properties.Add("Label", Util.GetValue(mo["Label"]));
                    properties.Add("SystemVolume", Util.GetValue(mo["SystemVolume"]));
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

        public static List<Dictionary<string, string>> GetLogicalDisks()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results = Business.HardDriveBusiness.GetLogicalDisks();
                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// One row per memory module, each ending with DIV. Only ManagementException is caught.
        /// </summary>
        public static List<Dictionary<string, string>> GetPhysicalMemories()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {

                using ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(WMI_ROOT_PATH,
                            "SELECT BankLabel, Capacity, Manufacturer, MemoryType, Speed FROM Win32_PhysicalMemory");
                using ManagementObjectCollection collection = searcher.Get();

                foreach (System.Management.ManagementObject mo in collection)
                {
                    properties.Add("BankLabel", Util.GetValue(mo["BankLabel"]));
                    properties.Add("Capacity", Util.GetValue(mo["Capacity"])); // (bytes)
                    properties.Add("Manufacturer", Util.GetValue(mo["Manufacturer"]));
                    properties.Add("MemoryType", Util.GetValue(mo["MemoryType"]));
                    properties.Add("Speed", Util.GetValue(mo["Speed"]));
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
        /// MaxCapacity is in kilobytes, unlike the byte Capacity per module above, and 0 means
        /// unknown. For example, a 16 GB maximum reads 16777216.
        /// </summary>
        public static List<Dictionary<string, string>> GetPhysicalMemoryArrays()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {

                using ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(WMI_ROOT_PATH,
                            "SELECT MaxCapacity, MemoryDevices FROM Win32_PhysicalMemoryArray");
                using ManagementObjectCollection collection = searcher.Get();

                foreach (System.Management.ManagementObject mo in collection)
                {
                    properties.Add("MaxCapacity", Util.GetValue(mo["MaxCapacity"]));
                    properties.Add("MemoryDevices", Util.GetValue(mo["MemoryDevices"]));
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
        /// Returns a bare dictionary, not a list, unlike the other calls here.
        /// </summary>
        public static Dictionary<string, string> GetWindowsBackupInformation()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                result = Business.BackupBusiness.GetWindowsBackupInformation();
                return result;
            }
            catch (Exception er)
            {
                // result is still the fresh dictionary when the business call throws, so it holds
                // only ERRO.
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                return result;
            }
        }

        /// <summary>
        /// The single dictionary is wrapped in a one-element list to match the common result shape.
        /// </summary>
        public static List<Dictionary<string, string>> GetRnRInformation()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                result = Business.BackupBusiness.GetRnRInformation();
                results.Add(result);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetBackupData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.BackupBusiness.GetBackupData();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetWindowsUpdateInformation()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                result = Business.SoftwareUpdateBusiness.GetWindowsUpdateInformation();
                results.Add(result);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// When MachineTypeExtension equals IDEAPAD, the list holds one empty dictionary.
        /// InitValues must return at least one row with that key; otherwise the exception ends as
        /// an ERRO row.
        /// </summary>
        public static List<Dictionary<string, string>> GetTVSUInformation()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            List<Dictionary<string, string>> ListInitValues = new List<Dictionary<string, string>>();

            try
            {
                ListInitValues = Business.InitialValuesBusiness.InitValues();
                if (ListInitValues[0][MACHINE_TYPE_EXTENSION] != IDEAPAD)
                {
                   result = Business.SoftwareUpdateBusiness.GetTVSUInformation();
                }    
                 results.Add(result);
               
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetLogicalMoreFreeSpace()
        {
            return Business.HardDriveBusiness.GetLogicalMoreFreeSpace();
        }

        public static List<Dictionary<string, string>> GetSUData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.SoftwareUpdateBusiness.GetSUData();
                return results;
            }
            catch (Exception er)
            {
                // On failure only ERRO is recorded; no partial results are returned.
                result.Add(ERRO, er.Message + " - " + er.StackTrace + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }
        /// <summary>
        /// IDEAPAD models are read directly. All others go through the 32-bit helper
        /// GetBatteryData32, and its text is parsed the same way as in GetSystemInfoInputDevices.
        /// </summary>
        public static List<Dictionary<string, string>> GetBatteryData()
        {
            
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> ListInitValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                ListInitValues = Business.InitialValuesBusiness.InitValues();

                if (ListInitValues[0][MACHINE_TYPE_EXTENSION] == IDEAPAD)
                {
                    results = Business.BatteryBusiness.GetBatteryDataIdea();
                }

                else
                {
                    string saida = Util.RunCmd32("WMI WMIController ", "GetBatteryData32");

                    char[] delimitador = { '\n','\r' };
                    char[] delimitadorCampos = { ':' };
                    // As above: CRLF gives empty entries that are skipped, and a DIV line closes a
                    // row.
                    string[] linhas = saida.Split(delimitador);
                    string[] campos;

                    Boolean primeiro = true;
                    for (int z = 0; z < linhas.Length; z++)
                    {
                        campos = linhas[z].Split(delimitadorCampos, 2);
                        if (campos[0] == "DIV")
                        {
                            result.Add("DIV", "DIV");
                            results.Add(result);
                            result = new Dictionary<string, string>();
                        }
                        else if (primeiro && campos[0].Replace("\r", "").Length > 0)
                        {
                            // Colons inside a value are removed. A line with no colon throws, so
                            // parsing ends in the ERRO branch.
                            result.Add(campos[0], campos[1].Replace("\r", "").Replace(":", ""));
                        }
                        if (linhas[z].IndexOf("GetBatteryData32") >= 0)
                        {
                            primeiro = true;
                        }

                    }

                }
                // Runs on the result of either branch before returning.
                Business.BatteryBusiness.WorkarroundPathSoftware(results);
                return results;
            }
            catch (Exception er)
            {
                // A failure during parsing puts ERRO into the row being built. Rows already
                // completed stay ahead of it.
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Writes each command to a hidden cmd through stdin and returns everything it wrote to
        /// stdout. stderr is not redirected, so it is not captured.
        /// </summary>
        private static string RunCmd(params string[] commands)
        {
            string output = string.Empty;

            ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("cmd");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;

            start.CreateNoWindow = true;
            using (Process p = Process.Start(start))
            {
                StreamWriter sw = p.StandardInput;
                StreamReader sr = p.StandardOutput;


                foreach (string cmd in commands)
                {
                    sw.WriteLine(cmd);
                }
                // Closing stdin lets cmd reach end of input and exit. Without it, ReadToEnd would
                // wait forever.
                sw.Close();
                output = sr.ReadToEnd();
            }

            return output;
        }

        /// <summary>
        /// Output read by the GetBatteryData parser. It uses BatteryBusiness.IsInstalledPM, not the
        /// private method below.
        /// </summary>
        public static List<Dictionary<string, string>> GetBatteryData32()
        {
            
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            List<Dictionary<string, string>> ListInitValues = new List<Dictionary<string, string>>();

            try
            {
                ListInitValues = Business.InitialValuesBusiness.InitValues();

                if (ListInitValues[0][MACHINE_TYPE_EXTENSION] == IDEAPAD)
                {
                    results = Business.BatteryBusiness.GetBatteryDataIdea();
                }
                
                else if (!Business.BatteryBusiness.IsInstalledPM())
                {
                    // Placeholder row for when IsInstalledPM is false. ID "-1" marks it, the flags
                    // are FALSE and the other fields are empty. It still ends in DIV so the parser
                    // closes it as a row.
                    result.Add("BatterySoftwareInstaled", FALSE);
                    result.Add("ID", "-1");
                    result.Add("BarCodingNumber", string.Empty);
                    result.Add("BatteryNo", string.Empty);
                    result.Add("Condition", string.Empty);
                    result.Add("DesignCapacity", string.Empty);
                    result.Add("FullChargeCapacity", string.Empty);
                    result.Add("DeviceName", string.Empty);
                    result.Add("AtualCharge", string.Empty);
                    result.Add("Capacity", string.Empty);
                    result.Add("Warranty", string.Empty);
                    result.Add("ValidWarranty", FALSE);
                    result.Add("OriginalBattery", FALSE);
                    result.Add(DIV, DIV);
                    results.Add(result);
                }
                   
                else
                {
                    results = Business.BatteryBusiness.GetBatteryData();
                }
                    return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Counts as installed as soon as the App Paths key exists.
        /// </summary>
        private static bool IsInstalledPM()
        {
            return WindowsRegistry.RegistryClass.GetRegistry(KEY_WINDOWS_REGISTRY_PATH) != null;
        }

        public static List<Dictionary<string, string>> GetAntivirusesData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.AntiVirusBusiness.GetAntivirusesData();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetFireWallData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.FirewallBusiness.GetFireWallData();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// AddAlert already reports its own failures as ERRO rows. This catch sees only what
        /// escapes it.
        /// </summary>
        public static List<Dictionary<string, string>> CreateAlertMemory()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Actions.CreateAlertMemory();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetPrintersShared()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.PrinterFolderSharedBusiness.GetPrintersShared();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetFoldersShared()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                results = Business.PrinterFolderSharedBusiness.GetFoldersShared();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Removes the share with the given name through PrinterFolderSharedBusiness.RemoveShare.
        /// </summary>
        public static List<Dictionary<string, string>> RemoveShared(string ShareName)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.PrinterFolderSharedBusiness.RemoveShare(ShareName);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Builds a UNC path from the local machine name. Machine PC01 with share HP gives
        /// \\PC01\HP, and a null share gives \\PC01\.
        /// </summary>
        public static List<Dictionary<string, string>> PropertiesPrint(string ShareName)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.PrinterFolderSharedBusiness.PropertiesPrint(@"\\" + Environment.MachineName + @"\" + ShareName);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// If mmc cannot be started, Process.Start throws and the exception is returned here as
        /// ERRO.
        /// </summary>
        public static List<Dictionary<string, string>> RunDeviceManeger()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Actions.RunDeviceManeger();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetDeviceManager()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ManagerDeviceBusiness.GetDeviceManager();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetFingerPrint()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.FingerPrintBusiness.GetFingerPrint();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> TestSoftwareInstall()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                result = Business.FingerPrintBusiness.TestSoftwareInstall();
                results.Add(result);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// The value is "True" or "False", followed by a DIV entry.
        /// </summary>
        public static List<Dictionary<string, string>> HaveFingerPrinter()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                result.Add("HaveFingerPrinter", Business.FingerPrintBusiness.HaveFingerPrinter().ToString());
                result.Add(DIV, DIV);
                results.Add(result);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Quotes are removed in Actions.ShowProperties, not here.
        /// </summary>
        public static List<Dictionary<string, string>> ShowProperties(string PathShare)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Actions.ShowProperties(PathShare);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// "true" only means the helper was started. It does not wait for the Performance tab to be
        /// selected.
        /// </summary>
        public static List<Dictionary<string, string>> ShowTM()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Actions.ShowTM();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }
        /// <summary>
        /// Returns "true" whenever DiagBusiness.RunDiag returns without throwing.
        /// </summary>
        public static List<Dictionary<string, string>> RunDiag(string param)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Actions.RunDiag(param);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetMemoryData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.MemoryPerformanceBusiness.GetEventAlertsMemory();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }


        /// <summary>
        /// Month and year are passed through as unparsed strings. Any validation happens in the
        /// business layer.
        /// </summary>
        public static List<Dictionary<string, string>> GetConfHistoryData(string Mes, string Ano)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryBusiness.GetConfHistoryData(Mes, Ano);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }
        /// <summary>
        /// Not wrapped, so exceptions reach the caller.
        /// </summary>
        public static void GetConfHistoryForcedData()
        {
            Business.ConfHistoryBusiness.GetConfHistoryForcedData();
        }

        /// <summary>
        /// Day, month and year strings are passed through unchanged.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByDay(string Day, string Mes, string Ano)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByDay(Day, Mes, Ano);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByMonth(string Mes, string Ano)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByMonth(Mes, Ano);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetPasswordData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.SecurityBusiness.GetPasswordData();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetDataInternetConnection()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.InternetConnectionBusiness.GetDataInternetConnection();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> IsConnectedToInternet()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.InternetConnectionBusiness.IsConnectedToInternet();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetProgramInitServiceDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByDay(day, month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetProgramInitServiceDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByMonth(month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetProgramStartupDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryStartupBusiness.GetProgramStartupDataByDay(day, month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }


        public static List<Dictionary<string, string>> GetProgramStartupDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryStartupBusiness.GetProgramStartupDataByMonth(month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetSoftwareChangesData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByDay(day, month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }
        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByMonth(month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetRestorePointDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryRestorePointBusiness.GetRestorePointDataByDay(day, month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetRestorePointDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryRestorePointBusiness.GetRestorePointDataByMonth(month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetCriticalEventsDataByDay(string day, string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryCriticalEvents.GetCriticalEventsDataByDay(day, month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetCriticalEventsDataByMonth(string month, string year)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.ConfHistoryCriticalEvents.GetCriticalEventsDataByMonth(month, year);
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        /// <summary>
        /// Pass-through with no error wrapping.
        /// </summary>
        public static List<Dictionary<string, string>> GetCPUs()
        {
            return Business.ProcessorBusiness.GetCPU();
        }

        /// <summary>
        /// "-L -D" is passed to DiagData as given. GetDiskDrives reads only Index and UID from the
        /// rows returned.
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskDrives_Diag()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            Dictionary<string, string> property = new Dictionary<string, string>();

            try
            {
                result = Business.DiagDataBusiness.DiagData("-L -D");
                return result;
            }
            catch (Exception er)
            {
                property.Add(ERRO, er.Message + " - " + er.StackTrace);
                result.Add(property);
                return result;
            }
        }

        /// <summary>
        /// The event and both eVar values are passed through unchanged.
        /// </summary>
        public static List<Dictionary<string, string>> SaveClickData(string strEvent, string eVar4, string eVar5)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            Dictionary<string, string> property = new Dictionary<string, string>();

            try
            {
                result = Business.ClickData.SaveClickData(strEvent, eVar4, eVar5);
                return result;
            }
            catch (Exception er)
            {
                property.Add(ERRO, er.Message + " - " + er.StackTrace);
                result.Add(property);
                return result;
            }
        }

        public static List<Dictionary<string, string>> GetRecoveryMediaPath()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                results = Business.RecoveryMediaBusiness.getRecoveryMediaPath();
                return results;
            }
            catch (Exception er)
            {
                result.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(result);
                return results;
            }
        }

        public static List<Dictionary<string, string>> GetMaxMemory()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                result = Business.MemoryPerformanceBusiness.GetMaxMemory();
                return result;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                result.Add(properties);
                return result;
            }
        }

        /// <summary>
        /// The single dictionary from RunOKR is wrapped in a one-element list.
        /// </summary>
        public static List<Dictionary<string, string>> RunOKR()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                results.Add(Business.BackupBusiness.RunOKR());

                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// The value is bool.ToString of the removal result. Exceptions become ERRO rows, so
        /// callers see no exceptions.
        /// </summary>
        public static List<Dictionary<string, string>> RemoveTask(string TaskName, string Folder)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                properties.Add("RemoveTask", TaskSchdlr.Task.RemoveTask(TaskName, Folder).ToString());
                results.Add(properties);
                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        [UACMethod]
        public static List<Dictionary<string, string>> RemoveHardwareScanTask()
        {
            return RemoveTask(LORRILIA_HARDWARE_SCAN, TaskSchdlr.Task.PATH_FOLDER);
        }

        /// <summary>
        /// Each RemoveTask reports its own failure, so a failed removal does not stop the others.
        /// Their results are discarded.
        /// </summary>
        private static void RemoveHardwareScanInitTasks()
        {
            RemoveTask(TaskSchdlr.Task.TASK_3_REBOOTS_COUNT, TaskSchdlr.Task.PATH_FOLDER);
            RemoveTask(TaskSchdlr.Task.TASK_72_HOURS, TaskSchdlr.Task.PATH_FOLDER);
            RemoveTask(TaskSchdlr.Task.TASK_FIRST_HW_SCAN, TaskSchdlr.Task.PATH_FOLDER);
        }

        public static List<Dictionary<string, string>> RemoveTVSUTask()
        {
            // The task name is a literal here, not a shared constant.
            return RemoveTask("TVSUSoftwareUpdate", TaskSchdlr.Task.PATH_FOLDER);
        }

        public static List<Dictionary<string, string>> isTaskRunning(string TaskName, string Folder)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                properties.Add("isTaskRunning", TaskSchdlr.Task.isTaskRunning(TaskName, Folder).ToString());
                results.Add(properties);
                return results;
            }
            catch (Exception er)
            {
                properties.Add(ERRO, er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }

        /// <summary>
        /// Order matters: the app-data folder is removed before the tasks are registered. Nothing
        /// is caught, so an exception skips the steps after it.
        /// </summary>
        public static void Initialize()
        {
            Util.RemoveLORRILIAAppDataFolder();
            CreateHardwareScanTaskCreatorTask();
            TaskSchdlr.Task.CreateRebootTask();
            TaskSchdlr.Task.Create3DaysTask();
        }

        public static void RemoveUpdateStatusTasks()
        {
            TaskSchdlr.Task.RemoveUpdateStatusTasks();
        }

        /// <summary>
        /// A static method, not a finalizer, so it runs only when called. Each removal catches its
        /// own errors, so all three are attempted.
        /// </summary>
        public static void Finalize()
        {
            RemoveHardwareScanTask();
            RemoveHardwareScanInitTasks();
            RemoveTVSUTask();
        }

        public static void HWScanReschedule(string currentSchedule, string frequency)
        {
            // Parsed with the invariant culture, so the day and month order does not follow the
            // machine's locale.
            TaskSchdlr.Task.HWScanReschedule(Convert.ToDateTime(currentSchedule, CultureInfo.InvariantCulture), Convert.ToInt32(frequency));
        }

        public static List<Dictionary<string, string>> GetWarranty()
        {
            return Business.WarrantyBusiness.GetWarrantyData();
        }

        public static List<Dictionary<string, string>> GetProductRegistrationData()
        {
           return Business.ProductRegistrationBusiness.GetProductRegistrationData();
        }

        public static void RunProductRegistrationTool()
        {
            Business.ProductRegistrationBusiness.RunRegistrationTool();
        }

        public static void KillWindiagProcesses()
        {
            KillWindiagProcess(LORRILIA_SERVICE_DIAG);
        }

        /// <summary>
        /// Kills every match, then checks again after 250 ms and repeats until none is listed. An
        /// exception from Kill ends the loop.
        /// </summary>
        private static void KillWindiagProcess(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);

            foreach (Process windiagProcess in processes)
            {
                windiagProcess.Kill();
            }

            // Kill does not wait for the process to end. The pause lets killed processes go before
            // the list is read again.
            System.Threading.Thread.Sleep(250);

            processes = Process.GetProcessesByName(processName);

            if (processes.Length > 0)
            {
                KillWindiagProcess(processName);
            }
        }
    }
}
