using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Business
{
    /// <summary>
    /// Tracks installed programs by comparing them with the last stored list and logging Add,
    /// Remove and Update entries.
    /// </summary>
    public class ConfHistorySoftwareChangeBusiness
    {
        private static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/SoftwareChange/data");
            }
        }

        private static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/SoftwareChange/log");
            }
        }

        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByDay(string day, string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            return GetProgramSoftwareChangeData(dataParamI, dataParamF);
        }

        public static List<Dictionary<string, string>> GetProgramSoftwareChangeDataByMonth(string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            return GetProgramSoftwareChangeData(dataParamI, dataParamF);
        }

        public static List<Dictionary<string, string>> GetProgramSoftwareChangeData()
        {
            return GetProgramSoftwareChangeData(DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        /// Same mode rule as the restore point history. MinValue for both bounds refreshes and
        /// returns the whole log; any other pair only filters the stored log.
        /// </summary>
        private static List<Dictionary<string, string>> GetProgramSoftwareChangeData(DateTime dataParamI, DateTime dataParamF)
        {
            List<SoftwareChange> lstCurrentSoftware = new List<SoftwareChange>();
            List<SoftwareChange> lstLastSoftware = new List<SoftwareChange>();
            List<SoftwareChange> listDiff = new List<SoftwareChange>();
            bool forcedData = (dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue);

            if (forcedData)
            {
                //Programas instalados agora x última configuração armazenada
                lstCurrentSoftware = GetListStartCurrent().OrderBy(o => o.Name).ToList();
                lstLastSoftware = GetListStartLast().OrderBy(o => o.Name).ToList();
                // Keyed by Name and Version, so a version change puts both the old and the new
                // entry into the difference.
                listDiff = lstCurrentSoftware.Where(x => !lstLastSoftware.Any(x1 => x1.Name == x.Name && x1.Version == x.Version))
                    .Union(lstLastSoftware.Where(x => !lstCurrentSoftware.Any(x1 => x1.Name == x.Name && x1.Version == x.Version))).ToList();

                // Saved only on change. The folder exists because GetListStartLast created it.
                if (listDiff.Count > 0)
                    SaveXml(lstCurrentSoftware, Path.Combine(PathSaveFileData, "dataSoftwareChange.fit"));
            }

            // The stored list is already saved at this point. If logging throws, the next refresh
            // won't see these differences again.
            List<SoftwareChangeLOG> lstLog = GetProgramSoftwareChange(lstCurrentSoftware, lstLastSoftware, listDiff);

            if (lstLog.Count > 0)
                SaveXml(lstLog, Path.Combine(PathSaveFileLog, "logSoftwareChange.fit"));

            if (!forcedData)
                lstLog = lstLog.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();

            return ProcessLOG(lstLog);
        }

        private static List<SoftwareChangeLOG> GetProgramSoftwareChange(List<SoftwareChange> lstCurrentSoftware, List<SoftwareChange> lstLastSoftware, List<SoftwareChange> DifferencesList)
        {
            List<SoftwareChangeLOG> listLog = LoadXml<SoftwareChangeLOG>(PathSaveFileLog);

            // With no stored list (first refresh) nothing is logged, so the programs already
            // installed aren't all reported as Add.
            if (DifferencesList.Count > 0 && lstLastSoftware.Count > 0)
            {
                foreach (SoftwareChange item in DifferencesList)
                {
                    SoftwareChangeLOG log = new SoftwareChangeLOG();
                    log.Name = item.Name;
                    log.Version = item.Version;

                    // Classification is by Name only. Stored {A 1.0} and current {A 1.1} put both
                    // entries in the difference. Both become Update with version 1.1, and the
                    // duplicate check below drops the second.
                    bool inCurrent = lstCurrentSoftware.Any(c => c.Name == item.Name);
                    bool inLast = lstLastSoftware.Any(c => c.Name == item.Name);
                    if (inCurrent && inLast)
                    {
                        log.Command = "Update";
                        // If one name has several installed versions, the first in name-sorted
                        // order is reported.
                        log.Version = lstCurrentSoftware.First(c => c.Name == item.Name).Version;
                    }
                    else if (inCurrent)
                        log.Command = "Add";
                    else
                        log.Command = "Remove";

                    // Changes are dated when detected, not when installed.
                    log.Date = DateTime.Now;

                    // The duplicate key is Name, Command and the minute. The same change found
                    // again within the same minute is logged once; in a later minute it is logged
                    // again.
                    if (!listLog.Exists(l => l.Name == log.Name && l.Command == log.Command && l.Date.ToString("ddMMyyyyHHmm") == log.Date.ToString("ddMMyyyyHHmm")))
                        listLog.Add(log);
                }
            }

            return listLog.OrderByDescending(l => l.Date).ToList();
        }

        private static void SaveXml<T>(List<T> list, string file)
        {
            XmlSerializer xs = new XmlSerializer(list.GetType());
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                xs.Serialize(writer, list);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            doc.Save(file);
        }

        /// <summary>
        /// Lê o arquivo mais recente da pasta (cria a pasta se não existir)
        /// </summary>
        private static List<T> LoadXml<T>(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            FileInfo fi = ConfHistoryHardwareChangeBusiness.GetNewestFile(new DirectoryInfo(path));
            if (fi == null)
                return new List<T>();

            XmlDocument doc = new XmlDocument();
            // No external DTDs or entities are resolved while loading.
            doc.XmlResolver = null;
            doc.Load(fi.FullName);
            XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
            return (List<T>)serializer.Deserialize(new XmlNodeReader(doc.DocumentElement));
        }

        private static List<SoftwareChange> GetListStartLast()
        {
            return LoadXml<SoftwareChange>(PathSaveFileData);
        }

        private static List<Dictionary<string, string>> ProcessLOG(List<SoftwareChangeLOG> listlog)
        {
            List<Dictionary<string, string>> listSoftware = new List<Dictionary<string, string>>();
            foreach (SoftwareChangeLOG log in listlog)
            {
                Dictionary<string, string> dataSoftware = new Dictionary<string, string>();
                dataSoftware["Name"] = log.Name;
                dataSoftware["Version"] = log.Version;
                dataSoftware["Command"] = log.Command;
                // Action repeats Command under a second key.
                dataSoftware["Action"] = log.Command;
                dataSoftware["Date"] = log.Date.ToString("MM/dd/yyyy");
                dataSoftware["Type"] = "Software";
                dataSoftware["Status"] = "information";
                dataSoftware.Add("DIV", "DIV");
                listSoftware.Add(dataSoftware);
            }
            return listSoftware;
        }

        /// <summary>
        /// Programas instalados agora (a mesma fonte das informações do sistema)
        /// </summary>
        private static List<SoftwareChange> GetListStartCurrent()
        {
            List<SoftwareChange> listSoftware = new List<SoftwareChange>();
            foreach (Dictionary<string, string> program in SystemInfo.InstalledPrograms.GetInstalledPrograms())
            {
                SoftwareChange software = new SoftwareChange();
                // The indexer throws if a program dictionary lacks any of these keys.
                software.Name = program["Name"];
                software.Version = program["Version"];
                software.Publisher = program["Publisher"];
                // Date is not part of the comparison.
                software.Date = DateTime.Today;
                listSoftware.Add(software);
            }
            return listSoftware;
        }
    }

    [Serializable()]
    public class SoftwareChange
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Publisher { get; set; }
        public DateTime Date { get; set; }
    }

    [Serializable()]
    public class SoftwareChangeLOG
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }
    }
}
