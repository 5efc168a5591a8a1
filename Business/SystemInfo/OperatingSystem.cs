using EventViewer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using WindowsRegistry;

namespace Business.SystemInfo
{
    public class OperatingSystem
    {
        /// <summary>
        /// return all information about the operating system 
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetOperatingSystem()
        {
            List<Dictionary<string, string>> lstInformationOS = new List<Dictionary<string, string>>();

            string wmiCommand = "SELECT * FROM Win32_OperatingSystem";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", wmiCommand);
            ManagementObjectCollection managementObjectCollection = searcher.Get();
            foreach (ManagementObject queryObj in managementObjectCollection)
            {
                Dictionary<string, string> infoOS = new Dictionary<string, string>();
                infoOS["Name"] = Util.GetValue(queryObj["Caption"]);
                infoOS["ServicePack"] = System.Environment.OSVersion.ServicePack;
                infoOS["BuildNumber"] = Util.GetValue((queryObj["BuildNumber"]));
                infoOS["DirectXVersion"] = GetDirectXVersion();
                infoOS["WindowsDirectory"] = Util.GetValue((queryObj["WindowsDirectory"]));
                infoOS["SystemDirectory"] = Util.GetValue((queryObj["SystemDirectory"]));
                infoOS["SystemName"] = Util.GetValue((queryObj["CSName"]));
                infoOS["UserName"] = WindowsIdentity.GetCurrent().Name;
                GetInformationWindowsExperienceIndex(infoOS);
                try
                {
                    infoOS["AutomaticUpdates"] = GetAutomaticUpdate();
                    infoOS["Lastchecked"] = GetLastCheckUpdate();
                    infoOS["SystemRestoreEnabled"] = ConfHistoryRestorePointBusiness.GetListStartLastLOG().Count() > 0 ? "True" : "False";
                }
                catch { }
                infoOS["DIV"] = "DIV";
                lstInformationOS.Add(infoOS);
            }

            return lstInformationOS;
        }//getOperatingSystem

        private static string GetDirectXVersion()
        {
            System.OperatingSystem osVersion = System.Environment.OSVersion;

            String directXVer = string.Empty;

            try
            {
                if (osVersion.Version.Major >= 6)
                {
                    if (osVersion.Version.Major > 6 || osVersion.Version.Minor >= 1)
                        directXVer = "11";
                    else
                        directXVer = "10";
                }
            }
            catch { }

            return directXVer;
        }//getDirectXVersion

        /// <summary>
        /// Get information regarding the Windows Experience
        /// </summary>
        /// <param name="properties"> Current dictionary, add new properties </param>
        private static void GetInformationWindowsExperienceIndex(Dictionary<string, string> properties)
        {
            try
            {
                string wmiCommand = "SELECT * FROM Win32_WinSAT";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", wmiCommand);
                ManagementObjectCollection managementObjectCollection = searcher.Get();
                foreach (ManagementObject queryObj in managementObjectCollection)
                {

                    properties["BaseScore"] = Util.GetValue(queryObj["WinSPRLevel"]);
                    properties["ProcessorSubscore"] = Util.GetValue(queryObj["CPUScore"]);
                    properties["MemoryRAMSubscore"] = Util.GetValue(queryObj["MemoryScore"]);
                    properties["GraphicsAeroSubscore"] = Util.GetValue(queryObj["GraphicsScore"]);
                    properties["GamingGraphicsSubscore"] = Util.GetValue(queryObj["D3DScore"]);
                    properties["PrimaryDiskSubscore"] = Util.GetValue(queryObj["DiskScore"]);
                    properties["AssessmentState"] = ((OperatingSystem.EAssessmentState)Util.GetValueInt(queryObj["WinSATAssessmentState"])).ToString().Replace("_", " ");
                    properties["AssessmentDate"] = GetAssessmentDate();
                }
            }
            catch { }

        }//getInformationWindowsExperienceIndex

        /// <summary>
        /// Get Assessment Date
        /// </summary>
        /// <returns></returns>
        private static string GetAssessmentDate()
        {
            DirectoryInfo dir = new DirectoryInfo(@"C:\Windows\Performance\WinSAT\DataStore");
            return dir.LastWriteTime.ToString("MM/dd/yyyy HH:mm", new CultureInfo("en-US"));

        }//getAssessmentDate

        private enum EAssessmentState
        {
            State_Unknown,
            Valid,
            Incoherent_With_Hardware,
            No_Assessment_Available,
            Invalid
        }

        private static string GetAutomaticUpdate()
        {
            string automaticUpdates = string.Empty;

            string pathAutomaticUpdates = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\";
            using Microsoft.Win32.RegistryKey registryEntriesConf = RegistryClass.GetRegistry(pathAutomaticUpdates);

            if (registryEntriesConf == null || registryEntriesConf.GetValue("AUOptions") == null)
                return "False";

            switch (registryEntriesConf.GetValue("AUOptions").ToString())
            {
                case "1":
                case "2":
                case "3":
                    {
                        automaticUpdates = "False";
                        break;
                    }
                case "4":
                    {
                        automaticUpdates = "True";
                        break;
                    }
            }
            return automaticUpdates;
        }

        private static string GetLastCheckUpdate()
        {
            string channel = "Microsoft-Windows-WindowsUpdateClient/Operational"; //Channel To loging Event Windows Update
            string xPahtQuery = "<QueryList>" +
                                "  <Query Id=\"0\" Path=\"{0}\">" +
                                "    <Select Path=\"{0}\">" +
                                "        *[System[ " +
                                "         TimeCreated[timediff(@SystemTime) &gt;= 0] and EventID=40]]" +
                                "    </Select>" +
                                "  </Query>" +
                                "</QueryList>";
            using System.Diagnostics.Eventing.Reader.EventLogReader eventReader = EventQuery.getEvent(channel, string.Format(xPahtQuery, channel));
            DateTime dateAux = DateTime.MinValue;
            System.Diagnostics.Eventing.Reader.EventRecord eventInstance = eventReader.ReadEvent();
            while (eventInstance != null)
            {
                dateAux = Convert.ToDateTime(eventInstance.TimeCreated.ToString());
                eventInstance = eventReader.ReadEvent();
            }
            return dateAux.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US"));
        }
    }
}
