using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Serialization;

namespace Business
{
    /*Histórico de configuração: pontos de restauração do sistema (root\default SystemRestore)*/
    public class ConfHistoryRestorePointBusiness
    {
        /// <summary>
        /// Load picks the newest file in this folder whatever its name, so any other file written
        /// here would be read as the snapshot.
        /// </summary>
        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/RestorePoint/data");
            }
        }

        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/RestorePoint/log");
            }
        }

        /// <summary>
        /// Parts are parsed with int.Parse, so non-numeric text throws. An impossible date such as
        /// day 31 of month 2 throws from the DateTime constructor. The range is the half-open day
        /// [day, day+1).
        /// </summary>
        public static List<Dictionary<string, string>> GetRestorePointDataByDay(string day, string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            return GetRestorePointData(dataParamI, dataParamF);
        }

        /// <summary>
        /// For month "2" and year "2024" the range is [2024-02-01, 2024-03-01), so every day of the
        /// month is covered whatever its length.
        /// </summary>
        public static List<Dictionary<string, string>> GetRestorePointDataByMonth(string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            return GetRestorePointData(dataParamI, dataParamF);
        }

        /// <summary>
        /// MinValue for both bounds is the refresh mode. Live points are compared with the stored
        /// snapshot, new changes are logged, and the whole log is returned unfiltered.
        /// </summary>
        public static List<Dictionary<string, string>> GetRestorePointData()
        {
            return GetRestorePointData(DateTime.MinValue, DateTime.MinValue);
        }

        private static List<Dictionary<string, string>> GetRestorePointData(DateTime dataParamI, DateTime dataParamF)
        {
            string selectQuery = "SELECT * FROM SystemRestore";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\default", selectQuery);

            // A ranged call never produces this pair, because its upper bound is always one day or
            // one month after the lower.
            bool forcedData = (dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue);
            return CompareListRestorePoint(searcher, dataParamI, dataParamF, forcedData);
        }

        /// <summary>
        /// Outside refresh mode the system is never queried. The current and difference lists stay
        /// empty, so the stored log is only reloaded, rewritten and filtered.
        /// </summary>
        private static List<Dictionary<string, string>> CompareListRestorePoint(ManagementObjectSearcher searcher, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<RestorePoint> lstCurrent = new List<RestorePoint>();
            List<RestorePoint> lstLast = new List<RestorePoint>();
            List<RestorePoint> listDiff = new List<RestorePoint>();

            if (forcedData)
            {
                lstCurrent = GetListStartCurrent(searcher.Get()).OrderBy(o => o.SequenceNumber).ToList();
                // Loading also creates the data folder, which Save needs because it doesn't create
                // folders.
                lstLast = GetListStartLast().OrderBy(o => o.SequenceNumber).ToList();
                // Symmetric difference by SequenceNumber: stored {5, 6} and live {6, 7} give {7,
                // 5}.
                listDiff = lstCurrent.Where(x => !lstLast.Any(x1 => x1.SequenceNumber == x.SequenceNumber))
                    .Union(lstLast.Where(x => !lstCurrent.Any(x1 => x1.SequenceNumber == x.SequenceNumber))).ToList();

                // The snapshot is written before the log. If building or saving the log throws,
                // the next refresh compares against the new snapshot and won't find these
                // differences again.
                SaveNewList(lstCurrent, listDiff);
            }

            List<RestorePointLOG> lstLog = GetProgramRestorePoint(lstCurrent, listDiff);
            SaveListLog(lstLog);

            // Half-open filter: an entry at exactly midnight of the end date belongs to the next
            // range.
            if (!forcedData)
                lstLog = lstLog.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();

            return ProcessLOG(lstLog);
        }

        // Ponto novo: "Add" na data em que foi criado; ponto que sumiu: "Remove" na data de hoje.
        private static List<RestorePointLOG> GetProgramRestorePoint(List<RestorePoint> lstCurrent, List<RestorePoint> listDiff)
        {
            // Starts from the stored log, so entries accumulate across refreshes.
            List<RestorePointLOG> listLog = GetListStartLastLOG();

            // No previous snapshot is required here, so on the first refresh every existing point
            // is logged as Add at its own creation time.
            foreach (RestorePoint item in listDiff)
            {
                RestorePointLOG log = new RestorePointLOG();
                log.Description = item.Description;
                log.SequenceNumber = item.SequenceNumber;
                bool added = lstCurrent.Any(c => c.SequenceNumber == item.SequenceNumber);
                log.Command = added ? "Add" : "Remove";
                log.Date = added ? item.CreationTime : DateTime.Now;

                // A point is logged at most once per command, keyed by SequenceNumber.
                if (!listLog.Exists(l => l.SequenceNumber == log.SequenceNumber && l.Command == log.Command))
                    listLog.Add(log);
            }

            return listLog.OrderByDescending(l => l.Date).ToList();
        }

        private static void SaveNewList(List<RestorePoint> lstCurrent, List<RestorePoint> listDiff)
        {
            if (listDiff.Count > 0)
                Save(lstCurrent, Path.Combine(PathSaveFileData, "dataRestorePoint.fit"));
        }

        private static void SaveListLog(List<RestorePointLOG> listLog)
        {
            if (listLog.Count > 0)
                Save(listLog, Path.Combine(PathSaveFileLog, "logRestorePoint.fit"));
        }

        /// <summary>
        /// The target folder must already exist; the loads earlier in the same refresh create it.
        /// </summary>
        private static void Save<T>(List<T> list, string file)
        {
            XmlSerializer xs = new XmlSerializer(list.GetType());
            using (StringWriter writer = new StringWriter())
            {
                xs.Serialize(writer, list);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(writer.ToString());
                doc.Save(file);
            }
        }

        private static List<RestorePoint> GetListStartLast()
        {
            return Load<RestorePoint>(PathSaveFileData);
        }

        public static List<RestorePointLOG> GetListStartLastLOG()
        {
            return Load<RestorePointLOG>(PathSaveFileLog);
        }

        private static List<T> Load<T>(string folder)
        {
            List<T> lst = new List<T>();
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The newest file by LastWriteTime is used; if there is none, an empty list is
            // returned.
            FileInfo fi = new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
            if (fi != null)
            {
                XmlDocument doc = new XmlDocument();
                // No external DTDs or entities are resolved while loading.
                doc.XmlResolver = null;
                doc.Load(fi.FullName);
                XmlSerializer serializer = new XmlSerializer(lst.GetType());
                return (List<T>)serializer.Deserialize(new XmlNodeReader(doc.DocumentElement));
            }
            return lst;
        }

        private static List<Dictionary<string, string>> ProcessLOG(List<RestorePointLOG> listLog)
        {
            List<Dictionary<string, string>> listRestorePoint = new List<Dictionary<string, string>>();
            foreach (RestorePointLOG log in listLog)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data["Name"] = log.Description;
                data["Command"] = log.Command;
                // In a format string the slashes become the current culture's date separator, so
                // 15 March 2024 may appear as 03.15.2024.
                data["Date"] = log.Date.ToString("MM/dd/yyyy");
                data["Type"] = "RestorePoint";
                data["Status"] = "information";
                data.Add("DIV", "DIV");
                listRestorePoint.Add(data);
            }
            return listRestorePoint;
        }

        private static List<RestorePoint> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            List<RestorePoint> lstRestorePoint = new List<RestorePoint>();
            foreach (ManagementObject obj in managementObjectCollection)
            {
                DateTime creation;
                // Only the first 14 characters are parsed, so "20240315103000.000000-180" gives 15
                // March 2024 10:30:00 and the offset is ignored. PadRight keeps Substring from
                // throwing on shorter text. If parsing fails, creation stays DateTime.MinValue.
                DateTime.TryParseExact(Util.GetValue(obj["CreationTime"]).PadRight(14).Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out creation);

                RestorePoint restorePoint = new RestorePoint();
                restorePoint.Description = Util.GetValue(obj["Description"]);
                restorePoint.SequenceNumber = Util.GetValueInt(obj["SequenceNumber"]);
                restorePoint.CreationTime = creation;
                lstRestorePoint.Add(restorePoint);
            }
            return lstRestorePoint;
        }
    }

    [Serializable]
    public class RestorePoint
    {
        public string Description { get; set; }
        public int SequenceNumber { get; set; }
        public DateTime CreationTime { get; set; }
    }

    [Serializable]
    public class RestorePointLOG
    {
        public string Description { get; set; }
        public int SequenceNumber { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }
    }
}
