using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using WindowsRegistry;

namespace Business
{
    /// <summary>
    /// Backup: o Backup do Windows, o Rescue and Recovery (RnR) e o OneKey Recovery (OKR) da Evritra
    /// </summary>
    public static class BackupBusiness
    {
        private static string RNR = "RnR";
        private static string OKR = "OKR";
        private static string OKR_EXE = "OneKeyRecovery.exe";
        // existe quando um backup agendado foi configurado (Backup e Restauração do Windows 7)
        private static string KEY_WINDOWS_BACKUP_SCHEDULE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\ScheduleParams";
        private static string CHANNEL_BACKUP = "Microsoft-Windows-Backup";
        private static int EVENT_BACKUP_SUCCESS = 4;   // The backup operation has finished successfully
        private static int EVENT_BACKUP_FAILED = 5;    // The backup operation ... has failed

        public static Dictionary<string, string> GetWindowsBackupInformation()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Two queries are used. The last success gives LastBackup, and the last success or
            // failure gives LastBackupResult, so a failure after a success shows "Failed" next to
            // the older success date.
            EventRecord lastSuccess = SoftwareUpdateBusiness.GetLastEvent(CHANNEL_BACKUP, "*[System[EventID=" + EVENT_BACKUP_SUCCESS + "]]");
            EventRecord lastResult = SoftwareUpdateBusiness.GetLastEvent(CHANNEL_BACKUP, "*[System[EventID=" + EVENT_BACKUP_SUCCESS + " or EventID=" + EVENT_BACKUP_FAILED + "]]");

            properties["Name"] = "Windows Backup";
            // Only the presence of the key is tested; its values are not read.
            properties["Configured"] = (RegistryClass.GetRegistry(KEY_WINDOWS_BACKUP_SCHEDULE) != null).ToString();
            properties["LastBackup"] = SoftwareUpdateBusiness.FormatDate(lastSuccess);
            // Empty when the channel has neither event.
            properties["LastBackupResult"] = lastResult == null ? string.Empty : (lastResult.Id == EVENT_BACKUP_SUCCESS ? "Success" : "Failed");
            properties["DIV"] = "DIV";
            return properties;
        }

        public static Dictionary<string, string> GetRnRInformation()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string path = EvritraRegistry.InstallPath(RNR);

            properties["Name"] = "Rescue and Recovery";
            // "True" for any install path other than string.Empty.
            properties["Installed"] = (path != string.Empty).ToString();
            properties["Path"] = path;
            properties["Version"] = EvritraRegistry.Version(RNR);
            properties["DIV"] = "DIV";
            return properties;
        }

        public static List<Dictionary<string, string>> GetBackupData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            // The alert checks "Configured" on the Windows Backup entry and "Installed" on the RnR
            // entry; neither entry has the other key.
            results.Add(GetWindowsBackupInformation());
            results.Add(GetRnRInformation());
            return results;
        }

        /// <summary>
        /// Abre o OneKey Recovery instalado; "Run" diz se foi aberto
        /// </summary>
        public static Dictionary<string, string> RunOKR()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string folder = EvritraRegistry.InstallPath(OKR);

            if (folder == string.Empty)
            {
                // "Run" is lowercase "true" or "false", unlike the "True" and "False" of the other
                // methods. "Path" is set only when a folder was found.
                properties["Run"] = "false";
            }
            else
            {
                string path = Path.Combine(folder, OKR_EXE);
                Util.RunApplication(path, string.Empty, false);
                properties["Run"] = "true";
                properties["Path"] = path;
            }
            properties["DIV"] = "DIV";
            return properties;
        }
    }
}
