using EventViewer;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using WindowsRegistry;

namespace Business
{
    /// <summary>
    /// Atualizações de software: Windows Update e o System Update da Evritra (TVSU)
    /// </summary>
    public static class SoftwareUpdateBusiness
    {
        private static string TVSU = "TVSU";
        private static string TVSU_EXE = "tvsu.exe";
        private static string KEY_AUTO_UPDATE = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
        private static string KEY_RESULTS_INSTALL = KEY_AUTO_UPDATE + @"\Results\Install";
        private static string CHANNEL_WINDOWS_UPDATE = "Microsoft-Windows-WindowsUpdateClient/Operational";
        private static string QUERY_LAST_CHECK = "*[System[EventID=40]]"; // mesmo evento que OperatingSystem.GetLastCheckUpdate lê

        public static Dictionary<string, string> GetWindowsUpdateInformation()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            RegistryKey autoUpdate = RegistryClass.GetRegistry(KEY_AUTO_UPDATE);
            RegistryKey install = RegistryClass.GetRegistry(KEY_RESULTS_INSTALL);
            // If the key is missing, AUOptions is empty and AutomaticUpdates comes out false.
            string auOptions = autoUpdate == null ? string.Empty : Convert.ToString(autoUpdate.GetValue("AUOptions"));

            properties["Name"] = "Windows Update";
            properties["AUOptions"] = auOptions;
            properties["AutomaticUpdates"] = (auOptions == "4").ToString(); // 4: baixar e instalar automaticamente
            // Holds the creation time of the newest event 40 in the Windows Update client log. It
            // is empty when there is no such event.
            properties["LastChecked"] = FormatDate(GetLastEvent(CHANNEL_WINDOWS_UPDATE, QUERY_LAST_CHECK));
            // LastSuccessTime is passed through as stored, without date formatting.
            properties["LastInstalled"] = install == null ? string.Empty : Convert.ToString(install.GetValue("LastSuccessTime"));
            properties["DIV"] = "DIV";
            return properties;
        }

        public static Dictionary<string, string> GetTVSUInformation()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string path = PathTVSU();

            properties["Name"] = "System Update";
            properties["Installed"] = (path != string.Empty).ToString();
            properties["Path"] = path;
            properties["Version"] = EvritraRegistry.Version(TVSU);
            properties["DIV"] = "DIV";
            return properties;
        }

        /// <summary>
        /// Always returns two rows: Windows Update first, then System Update.
        /// </summary>
        public static List<Dictionary<string, string>> GetSUData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            results.Add(GetWindowsUpdateInformation());
            results.Add(GetTVSUInformation());
            return results;
        }

        /// <summary>
        /// Caminho do tvsu.exe (o que a tarefa TVSUSoftwareUpdate executa); vazio se o System Update não está instalado
        /// </summary>
        public static string PathTVSU()
        {
            string folder = EvritraRegistry.InstallPath(TVSU);
            return folder == string.Empty ? string.Empty : Path.Combine(folder, TVSU_EXE);
        }

        // O evento mais recente do canal que atende a consulta; null se não há nenhum ou o canal não existe
        internal static EventRecord GetLastEvent(string channel, string query)
        {
            EventRecord last = null;
            // An EventLogException while opening or reading the channel is swallowed. The method
            // then returns the newest record kept so far, or null.
            try
            {
                using EventLogReader reader = EventQuery.getEvent(channel, query);
                for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    // Only the newest record is kept, and passed-over records are disposed at
                    // once. When two records have equal times, the one read later wins.
                    if (last == null || record.TimeCreated >= last.TimeCreated)
                    {
                        last?.Dispose();
                        last = record;
                    }
                    else
                        record.Dispose();
                }
            }
            catch (EventLogException) { }

            // The caller owns the returned record.
            return last;
        }

        internal static string FormatDate(EventRecord record)
        {
            // Uses month/day/year with 24-hour time in en-US, so the text does not depend on the
            // machine's locale. The record is not disposed here.
            return record == null ? string.Empty : record.TimeCreated.Value.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US"));
        }
    }
}
