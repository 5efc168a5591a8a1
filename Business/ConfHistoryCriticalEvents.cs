using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Business
{
    public class ConfHistoryCriticalEvents
    {
        public static string PathSaveFileData
        {
            get
            {
                // Holds the last snapshot of events, read back as the baseline for the next
                // comparison.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/CriticalEvents/data");
            }
        }

        public static string PathSaveFileLog
        {
            get
            {
                // Holds the cumulative log that date queries are answered from.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/CriticalEvents/log");
            }
        }

        public static List<Dictionary<string, string>> GetCriticalEventsDataByDay(string day, string month, string year)
        {
            // Half-open range of one day. Int32.Parse and the DateTime constructor throw on
            // non-numeric or impossible dates.
            DateTime DataParamI = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day));
            DateTime DataParamF = DataParamI.AddDays(1);

            return GetCriticalEventsData(DataParamI, DataParamF);
        }

        public static List<Dictionary<string, string>> GetCriticalEventsDataByMonth(string month, string year)
        {
            DateTime DataParamI = new DateTime(Int32.Parse(year), Int32.Parse(month), 1);
            DateTime DataParamF = DataParamI.AddMonths(1);

            return GetCriticalEventsData(DataParamI, DataParamF);
        }

        public static List<Dictionary<string, string>> GetCriticalEventsData()
        {
            // MinValue for both ends is the signal for the forced path, so a date query can never
            // use that pair.
            return GetCriticalEventsData(DateTime.MinValue, DateTime.MinValue);
        }

        public static List<Dictionary<string, string>> GetCriticalEventsData(DateTime dataParamI, DateTime dataParamF)
        {
            // The query has no date filter, so every matching event is read on each call.
            string sbSelect = "SELECT * FROM Win32_NTLogEvent Where Logfile = 'Application' and (SourceName='Application Error' or SourceName='Windows Error Reporting') ";

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", sbSelect);
            using ManagementObjectCollection collection = searcher.Get();

            bool forcedData = (dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue);
            return CompareListCriticalEvents(collection, dataParamI, dataParamF, forcedData);
        }

        private static List<Dictionary<string, string>> CompareListCriticalEvents(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<CriticalEvents> lstCurrentCriticalEvents = new List<CriticalEvents>();
            List<CriticalEvents> lstLastCriticalEvents = new List<CriticalEvents>();
            List<CriticalEvents> DifferencesList = new List<CriticalEvents>();

            // Only the forced path reads the WMI results. Otherwise the three lists stay empty and
            // only the saved log is returned.
            if (forcedData)
            {
                lstCurrentCriticalEvents = GetListStartCurrent(managementObjectCollection).OrderBy(o => o.Description).ToList();
                lstLastCriticalEvents = GetListStartLast().OrderBy(o => o.Description).ToList();
                // Events are matched by Description only, so a message already in the saved
                // snapshot is not logged again when it recurs later.
                DifferencesList = lstCurrentCriticalEvents.Where(x => !lstLastCriticalEvents.Any(x1 => x1.Description == x.Description)).Union(
                                lstLastCriticalEvents.Where(x => !lstCurrentCriticalEvents.Any(x1 => x1.Description == x.Description)))
                                .ToList();

                // Runs after GetListStartLast, which creates the data folder. The snapshot is
                // rewritten only when the sets differ.
                SaveNewList(lstCurrentCriticalEvents, lstLastCriticalEvents, DifferencesList);
            }

            // Example: saved {A,B} and current {B,C} give differences {C,A}. Intersect keeps only
            // C, since CriticalEvents compares by reference and A is not a current object.
            List<CriticalEventsLOG> priorCriticalEvents = GetProgramCriticalEvents(lstCurrentCriticalEvents, lstLastCriticalEvents, DifferencesList.Intersect(lstCurrentCriticalEvents).ToList());

            // Saved on every call, before the date filter, so the file keeps the full log.
            // GetListStartLastLOG has already created its folder.
            SaveListLog(priorCriticalEvents);

            if (!forcedData)
            {
                priorCriticalEvents = priorCriticalEvents.Where(o => o.DateEvent >= dataParamI && o.DateEvent < dataParamF).ToList();
            }

            return ProcessLOG(priorCriticalEvents);
        }

        private static List<CriticalEventsLOG> GetProgramCriticalEvents(List<CriticalEvents> lstCurrentCriticalEvents, List<CriticalEvents> lstLastCriticalEvents, List<CriticalEvents> DifferencesList)
        {
            List<CriticalEventsLOG> listLog = GetListStartLastLOG();

            if (DifferencesList != null && DifferencesList.Count > 0)
            {
                foreach (CriticalEvents criticalEvents in DifferencesList.ToList())
                {
                    CriticalEventsLOG cel = new CriticalEventsLOG();
                    cel.DateEvent = criticalEvents.DateEvent;
                    cel.Description = criticalEvents.Description;
                    listLog.Add(cel);
                }
            }

            return listLog.OrderByDescending(l => l.DateEvent).ToList();
        }

        private static void SaveNewList(List<CriticalEvents> lstCurrentCriticalEvents, List<CriticalEvents> lstLastCriticalEvents, List<CriticalEvents> listDiff)
        {
            if (listDiff.Count > 0)
            {
                XmlSerializer xsSubmit = new XmlSerializer(lstCurrentCriticalEvents.GetType());
                var xml = "";

                using (var sww = new StringWriter())
                {
                    xsSubmit.Serialize(sww, lstCurrentCriticalEvents);
                    xml = sww.ToString();
                }

                XmlDocument xRes = new XmlDocument();
                xRes.LoadXml(xml);
                // Fixed file name, overwritten each time. GetNewestFile later reads whichever file
                // in the folder was written last.
                xRes.Save(Path.Combine(ConfHistoryCriticalEvents.PathSaveFileData, @"dataCriticalEvents.fit"));
            }

            return;
        }

        private static List<CriticalEvents> GetListStartLast()
        {
            List<CriticalEvents> lic = new List<CriticalEvents>();

            if (!Directory.Exists(ConfHistoryCriticalEvents.PathSaveFileData))
            {
                Directory.CreateDirectory(ConfHistoryCriticalEvents.PathSaveFileData);
            }

            DirectoryInfo rootDir = new DirectoryInfo(ConfHistoryCriticalEvents.PathSaveFileData);
            FileInfo newestFile = GetNewestFile(rootDir);

            if (newestFile != null)
            {
                XmlDocument xRes = new XmlDocument();
                xRes.XmlResolver = null;
                xRes.Load(newestFile.FullName);

                XmlNodeReader nodeReader = new XmlNodeReader(xRes.DocumentElement);
                XmlSerializer serializer = new XmlSerializer(lic.GetType());
                return (List<CriticalEvents>)serializer.Deserialize(nodeReader);
            }

            return lic;
        }

        private static List<CriticalEventsLOG> GetListStartLastLOG()
        {
            List<CriticalEventsLOG> lic = new List<CriticalEventsLOG>();

            if (!Directory.Exists(ConfHistoryCriticalEvents.PathSaveFileLog))
            {
                Directory.CreateDirectory(ConfHistoryCriticalEvents.PathSaveFileLog);
            }

            DirectoryInfo rootDir = new DirectoryInfo(ConfHistoryCriticalEvents.PathSaveFileLog);
            FileInfo newestFile = GetNewestFile(rootDir);

            if (newestFile != null)
            {
                XmlDocument xRes = new XmlDocument();
                xRes.XmlResolver = null;
                xRes.Load(newestFile.FullName);

                XmlNodeReader nodeReader = new XmlNodeReader(xRes.DocumentElement);
                XmlSerializer serializer = new XmlSerializer(lic.GetType());
                return (List<CriticalEventsLOG>)serializer.Deserialize(nodeReader);
            }

            return lic;
        }

        private static void SaveListLog(List<CriticalEventsLOG> listlog)
        {
            if (listlog.Count > 0)
            {
                XmlSerializer xsSubmit = new XmlSerializer(listlog.GetType());
                var xml = "";

                using (var sww = new StringWriter())
                {
                    xsSubmit.Serialize(sww, listlog);
                    xml = sww.ToString();
                }

                XmlDocument xRes = new XmlDocument();
                xRes.LoadXml(xml);

                xRes.Save(Path.Combine(ConfHistoryCriticalEvents.PathSaveFileLog, @"logCriticalEvents.fit"));
            }
        }
        private static List<Dictionary<string, string>> ProcessLOG(List<CriticalEventsLOG> listlog)
        {
            List<Dictionary<string, string>> ListDictionaryReturn = new List<Dictionary<string, string>>();
            Dictionary<string, string> DictReturn = new Dictionary<string, string>();

            foreach (CriticalEventsLOG o in listlog)
            {
                try
                {
                    DictReturn = new Dictionary<string, string>();
                    DictReturn["Description"] = o.Description;
                    // "/" is the current culture's date separator, so the text can differ between
                    // machines.
                    DictReturn["Date"] = o.DateEvent.ToString("MM/dd/yyyy");
                    DictReturn["Type"] = "EventCritical";
                    DictReturn["Status"] = "nonCritical";
                    DictReturn.Add("DIV", "DIV");

                    ListDictionaryReturn.Add(DictReturn);
                }
                catch (Exception e) { }
            }

            return ListDictionaryReturn;
        }

        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] listaArquivos = directory.GetFiles();
            if (listaArquivos.Length > 0)
            {
                // A folder with no files of its own returns null even if its subfolders hold
                // files; null results sort last.
                return listaArquivos.Union(directory.GetDirectories().Select(d => GetNewestFile(d))).OrderByDescending(f => f == null ? DateTime.MinValue : f.LastWriteTime).FirstOrDefault();
            }
            return null;
        }

        private static List<CriticalEvents> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            string data;
            DateTime dataConverted;

            List<CriticalEvents> lstRetorno = new List<CriticalEvents>();
            CultureInfo enUS = new CultureInfo("en-US");

            foreach (ManagementObject logEvent in managementObjectCollection)
            {
                try
                {
                    // The literal "-000" suffix must match; other offsets throw and the event is
                    // skipped. The ToString and TryParse round trip drops fractional seconds, and
                    // a failed parse leaves DateEvent at MinValue.
                    data = DateTime.ParseExact(Util.GetValue(logEvent["TimeGenerated"]), "yyyyMMddHHmmss.ffffff-000", enUS).ToString();
                    CriticalEvents ce = new CriticalEvents();
                    // Line breaks become "{BR}"; the resulting text is the key for snapshot
                    // comparison.
                    ce.Description = Util.GetValue(logEvent["Message"]).Replace("\r\n", "{BR}");

                    if (DateTime.TryParse(data, out dataConverted))
                    {
                        ce.DateEvent = dataConverted;
                    }
                    lstRetorno.Add(ce);
                }
                catch (Exception ex)
                {
                }
            }

            return lstRetorno;
        }
    }

    /// <summary>
    /// XmlSerializer writes lists of this type under the root element ArrayOfCriticalEvents, so
    /// renaming the class makes saved files unreadable.
    /// </summary>
    [Serializable]
    public class CriticalEvents
    {
        public string Description { get; set; }

        public DateTime DateEvent { get; set; }

        public override string ToString()
        {
            return this.Description;
        }
    }

    /// <summary>
    /// Same shape as CriticalEvents but a separate type, so the log file has its own root element,
    /// ArrayOfCriticalEventsLOG.
    /// </summary>
    [Serializable]
    public class CriticalEventsLOG
    {
        public string Description { get; set; }

        public DateTime DateEvent { get; set; }

        public override string ToString()
        {
            return this.Description;
        }
    }
}
