using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Management;
using System.Xml;
using System.Xml.Serialization;


namespace Business
{
    /// <summary>
    /// Tracks startup commands by comparing them with the last stored list and logging Add and
    /// Remove entries.
    /// </summary>
    public class ConfHistoryStartupBusiness
    {
        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/StartupProgram/data");
            }
        }

        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/StartupProgram/log");
            }
        }

        public static List<Dictionary<string, string>> GetProgramStartupDataByDay(string day, string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            return GetProgramStartupData(dataParamI, dataParamF);
        }

        public static List<Dictionary<string, string>> GetProgramStartupDataByMonth(string month, string year)
        {
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            return GetProgramStartupData(dataParamI, dataParamF);
        }

        public static List<Dictionary<string, string>> GetProgramStartupData()
        {
            return GetProgramStartupData(DateTime.MinValue, DateTime.MinValue);
        }

        private static List<Dictionary<string, string>> GetProgramStartupData(DateTime dataParamI, DateTime dataParamF)
        {
            string selectQuery = "SELECT * FROM Win32_StartupCommand";
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", selectQuery);
            using ManagementObjectCollection collection = searcher.Get();

            bool forcedData = (dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue);
            // The searcher and collection are disposed when this method returns, so
            // CompareListStartup must finish enumerating before it returns.
            return CompareListStartup(collection, dataParamI, dataParamF, forcedData);
        }

        private static List<Dictionary<string, string>> CompareListStartup(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<Startup> lstCurrentStartup = new List<Startup>();
            List<Startup> lstLastStartup = new List<Startup>();
            List<Startup> listDiff = new List<Startup>();
            List<StartupLOG> lstLog = new List<StartupLOG>();

            if (forcedData)
            {
                lstCurrentStartup = (from o in GetListStartCurrent(managementObjectCollection) orderby o.Name select o).ToList();
                lstLastStartup = (from o in GetListStartLast() orderby o.Name select o).ToList();
                // Entries are matched by Command alone. A renamed entry with an unchanged command
                // is not a difference, and a changed command shows as one removal plus one
                // addition.
                listDiff = ((from x in lstCurrentStartup where (!lstLastStartup.Any(x1 => x1.Command == x.Command)) select x).Union(from x in lstLastStartup where (!lstCurrentStartup.Any(x1 => x1.Command == x.Command)) select x)).ToList();

                // Saves before logging. The folder exists because GetListStartLast created it.
                SaveNewList(lstCurrentStartup, lstLastStartup, listDiff);
            }
            // Outside refresh mode the lists are empty, so the stored log is only reloaded,
            // rewritten and filtered.
            lstLog = GetProgramStartup(lstCurrentStartup, lstLastStartup, listDiff.ToList());
            SaveListLog(lstLog);

            if (!forcedData)
                lstLog = (from o in lstLog where (o.Date >= dataParamI && o.Date<dataParamF) select o).ToList();

            

            return ProcessLOG(lstLog);
        }


        private static List<StartupLOG> GetProgramStartup(List<Startup> lstCurrentStartup, List<Startup> lstLastStartup, List<Startup> DifferencesList)
        {
            // Loading the log also creates the log folder, which SaveListLog needs.
            List<StartupLOG> listStartupLOG = GetListStartLastLOG();

            // With no stored list (first refresh) nothing is logged, so existing startup entries
            // aren't all reported as Add.
            if (DifferencesList != null && DifferencesList.Count > 0 && lstLastStartup.Count > 0)
            {
                foreach (Startup item in DifferencesList)
                {
                    StartupLOG logItem = new StartupLOG();


                    logItem.Name = item.Name;
                    // An item still in the current list is Add, otherwise Remove. Matching here is
                    // by Command, while the duplicate check below is by Name.
                    if (lstCurrentStartup.FirstOrDefault(c => c.Command == item.Command) != null)
                    {                        
                        logItem.Command = "Add";
                    }
                    else if (lstLastStartup.FirstOrDefault(c => c.Command == item.Command) != null)
                    {
                        logItem.Command = "Remove";
                    }
                    else
                    {
                        logItem.Command = "None";
                    }

                    // Changes are dated when detected.
                    logItem.Date = DateTime.Now;

                    // Duplicate key is Name, Command and the minute. Refreshes at 10:05:10 and
                    // 10:05:50 log a change once; a refresh at 10:06 logs it again.
                    if (!listStartupLOG.Exists(l => l.Name == logItem.Name && l.Command == logItem.Command && l.Date.ToString("ddMMyyyyHHmm") == logItem.Date.ToString("ddMMyyyyHHmm")))
                    {
                        listStartupLOG.Add(logItem);
                    }
                }
            }
            return (from l in listStartupLOG orderby l.Date descending select l).ToList();
        }



        /// <summary>
        /// Writes the whole current list, and only when something changed, so the newest file's
        /// write time marks the last change.
        /// </summary>
        private static void SaveNewList(List<Startup> lstCurrentStartup, List<Startup> lstLastStartup, List<Startup> listDiff)
        {
            if (listDiff.Count > 0)
            {
                var listdSet = (from l in lstCurrentStartup select l).Except(lstLastStartup);
                var ListNovos = listdSet.ToList();

                XmlSerializer xs = new XmlSerializer(lstCurrentStartup.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter writer = new StringWriter(sb);
                xs.Serialize(writer, lstCurrentStartup);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                doc.Save(Path.Combine(PathSaveFileData, "datastartup.fit"));
            }
        }
        private static List<Startup> GetListStartLast()
        {
            List<Startup> lst = new List<Startup>();
            if (!Directory.Exists(PathSaveFileData))
            {
                Directory.CreateDirectory(PathSaveFileData);            
            }

            DirectoryInfo di = new DirectoryInfo(PathSaveFileData);
            // The newest file may come from a subfolder; see GetNewestFile.
            FileInfo fi = GetNewestFile(di);
            if (fi != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fi.FullName);
                XmlNodeReader nodeReader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer serializer = new XmlSerializer(lst.GetType());
                return (List<Startup>)serializer.Deserialize(nodeReader);
            }
            return lst;
        }
        private static List<StartupLOG> GetListStartLastLOG()
        {
            List<StartupLOG> lst = new List<StartupLOG>();
            if (!Directory.Exists(PathSaveFileLog))
            {
                Directory.CreateDirectory(PathSaveFileLog);
            }

            DirectoryInfo di = new DirectoryInfo(PathSaveFileLog);
            FileInfo fi = GetNewestFile(di);
            if (fi != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fi.FullName);
                XmlNodeReader nodeReader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer serializer = new XmlSerializer(lst.GetType());
                return (List<StartupLOG>)serializer.Deserialize(nodeReader);
            }
            return lst;
        }
        private static void SaveListLog(List<StartupLOG> listlog)
        {
            if (listlog.Count > 0)
            {
                XmlSerializer xs = new XmlSerializer(listlog.GetType());
                StringBuilder sb = new StringBuilder();
                StringWriter writer = new StringWriter(sb);
                xs.Serialize(writer, listlog);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                doc.Save(Path.Combine(PathSaveFileLog, "logstartup.fit"));
            }
        }
        /// <summary>
        /// Null entries are skipped.
        /// </summary>
        private static List<Dictionary<string, string>> ProcessLOG(List<StartupLOG> listlog)
        {
            List<Dictionary<string, string>> listStartup = new List<Dictionary<string, string>>();
            Dictionary<string, string> dataStartup = new Dictionary<string, string>();
            foreach (StartupLOG log in listlog)
            {
                if (log != null)
                {
                    dataStartup = new Dictionary<string, string>();
                    dataStartup["Name"] = log.Name;
                    dataStartup["Command"] = log.Command;
                    dataStartup["Action"] = log.Command;
                    // Month first, with the current culture's date separator.
                    dataStartup["Date"] = log.Date.ToString("MM/dd/yyyy");
                    dataStartup["Type"] = "Startup";
                    dataStartup["Status"] = "information";
                    dataStartup.Add("DIV", "DIV");
                    listStartup.Add(dataStartup);
                }

            }            
            return listStartup;
        }
        /// <summary>
        /// Returns the newest file by LastWriteTime in the folder or any subfolder. A folder with
        /// no files directly in it returns null even if its subfolders hold files. Example: a.fit
        /// at 10:00 and sub/b.fit at 11:00 give b.fit; null results from subfolders sort last as
        /// DateTime.MinValue.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] files = directory.GetFiles();
            if (files.Length > 0)
            {
                return (from f in files.Union(directory.GetDirectories().Select(d => GetNewestFile(d)))
                        orderby (f == null ? DateTime.MinValue : f.LastWriteTime) descending
                        select f).FirstOrDefault();
            }
            return null;
        }

        private static List<Startup> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            List<Startup> listStartup = new List<Startup>();
            Startup dataStartup;
            foreach (ManagementObject obj in managementObjectCollection)
            {
                if (obj != null)
                {
                    dataStartup = new Startup()
                    {
                        Name = Util.GetValue(obj["Name"]),
                        Description = Util.GetValue(obj["Description"]),
                        Command = Util.GetValue(obj["Command"]),
                        Date = DateTime.Today
                    };

                    listStartup.Add(dataStartup);
                }
            }

            return listStartup;
        }
    }

    [Serializable()]
    public class Startup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Returns only Name, so two entries with different commands display alike.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    [Serializable()]
    public class StartupLOG
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public DateTime Date { get; set; }

        public override string ToString()
        {
            return this.Name + " - " + this.Command;
        }
    }
}
