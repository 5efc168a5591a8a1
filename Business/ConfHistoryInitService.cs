using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Business
{
    public class ConfHistoryInitServiceBusiness
    {

        #region DiretorioFit

        /// <summary>
        /// Kept separate from the hardware folders, so the newest-file lookup here sees only
        /// service files.
        /// </summary>
        public static string PathSaveFileData
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/InitialServices/data");
            }
        }
        public static string PathSaveFileLog
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"LORRILIA/InitialServices/log");
            }
        }


        #endregion
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByDay(string day,string month,string year)
        {
            // Same half-open window as the hardware day query: from midnight of the day up to, not
            // including, the next midnight. Bad parts throw, as int.Parse or the DateTime
            // constructor do.
            DateTime dataI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataF = dataI.AddDays(1);
            return GetProgramInitServiceData(dataI, dataF);
        }
        public static List<Dictionary<string, string>> GetProgramInitServiceDataByMonth(string month, string year)
        {
                DateTime dataI = new DateTime(int.Parse(year), int.Parse(month), 1);
                // From the first of the month up to, not including, the first of the next month.
                DateTime dataF = dataI.AddMonths(1);
                return GetProgramInitServiceData(dataI, dataF);
        }
        public static List<Dictionary<string, string>> GetProgramInitServiceData()
        {            
            // MinValue for both bounds selects a full run: live query, compare, save. Any other
            // pair only filters the stored log.
            return GetProgramInitServiceData(DateTime.MinValue, DateTime.MinValue);
        }
        
        public static List<Dictionary<string, string>> GetProgramInitServiceData(DateTime dataParamI, DateTime dataParamF)
        {
            // StartMode is stored in InitialServices.Command, and Caption in Description, which
            // later becomes the logged name.
            string sql = "SELECT Name, Caption, State, StartMode FROM Win32_Service";

            using ManagementObjectSearcher searcherWMI = new ManagementObjectSearcher("root\\CIMV2", sql);
            using ManagementObjectCollection collection = searcherWMI.Get();

            bool forcedData = false;
            if (dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue)
            {
                forcedData = true;
            }
            return CompareListInitService(collection,dataParamI,dataParamF,forcedData);
        }

        private static List<Dictionary<string, string>> CompareListInitService(ManagementObjectCollection managementObjectCollection,DateTime dataParamI, DateTime dataParamF,bool forcedData)                                                      
        {    
            List<InitialServices> lstCurrentInitService = new List<InitialServices>();;
            List<InitialServices> lstLastInitService = new List<InitialServices>();
            List<InitialServices> DifferencesList = new List<InitialServices>();

            // The differences are the services on either side with no counterpart matching Name,
            // State and StartMode, so a service that only starts or stops also counts. A changed
            // service appears twice, once per snapshot, because InitialServices compares by
            // reference. On a date-filtered call all three lists stay empty.
            if (forcedData)
            {
                lstCurrentInitService = GetListinitServiceCurrent(managementObjectCollection).OrderBy(o => o.Name).ToList<InitialServices>();
                lstLastInitService = GetListInitServiceLast().OrderBy(o => o.Name).ToList<InitialServices>();

                DifferencesList = lstCurrentInitService.Where(x => !lstLastInitService.Any(x1 => x1.Name == x.Name
                                                                    && x1.State == x.State
                                                                    && x1.Command == x.Command)).Union(lstLastInitService.Where(x => !lstCurrentInitService.Any(x1 => x1.Name == x.Name
                                                                    && x1.State == x.State
                                                                    && x1.Command == x.Command))).ToList<InitialServices>();

                // This must run after the differences are taken, since it replaces the snapshot
                // they were computed against. The data folder was created by
                // GetListInitServiceLast just before.
                SaveNewList(lstCurrentInitService, lstLastInitService, DifferencesList);
            }
            List<InitialServicesLOG> listLog = GetProgramInitService(lstCurrentInitService, lstLastInitService, DifferencesList.ToList<InitialServices>());

            // Saved before the date filter, so the file keeps the whole history.
            SaveListLog(listLog);

            if (!forcedData)
            {
                listLog = listLog.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList<InitialServicesLOG>();
            }

            return ProcessLOG(listLog);


            
        }

        private static List<InitialServicesLOG> GetProgramInitService(List<InitialServices> lstCurrentInitService, List<InitialServices> lstLastInitService, List<InitialServices> DifferencesList)
        {
            // The stored log comes first, so new entries extend it. Reading it also creates the
            // log folder that SaveListLog writes into. Nothing is logged until a stored snapshot
            // exists, so the first full run only sets a baseline.
            List<InitialServicesLOG> list = GetListStartLastLOG();

            if (DifferencesList != null && DifferencesList.Count() > 0 && lstLastInitService.Count() > 0)
            {
                foreach (var item in DifferencesList)
                {
                    InitialServicesLOG log = new InitialServicesLOG();
                    // Entries are named by caption, and the duplicate check below compares that
                    // name, so services that share a caption are treated as the same there.
                    log.Name = item.Description;
                    if (lstCurrentInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                    {
                        if (lstLastInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                        {
                            if (DifferencesList.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                            {
                                // For a service in both snapshots, the command comes from the live
                                // start mode. "MANUAL" in any letter case gives Add, and every
                                // other start mode gives Remove, even when only State changed.
                                if (lstCurrentInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault().Command.ToUpper() == "MANUAL")
                                    log.Command = "Add";
                                else
                                    log.Command = "Remove";
                            }
                            else
                            {
                                if (lstCurrentInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                                {
                                    log.Command = "Add";
                                }
                                else
                                {
                                    if (lstLastInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                                    {
                                        log.Command = "Remove";
                                    }
                                    else
                                    {
                                        log.Command = "None";
                                    }

                                }
                            }

                        }
                        else
                        {
                            // Present only in the live list: a newly seen service.
                            log.Command = "Add";
                        }

                    }
                    else if (lstLastInitService.Where(c => c.Name.Equals(item.Name)).FirstOrDefault() != null)
                    {
                        // Present only in the stored snapshot: a service no longer reported.
                        log.Command = "Remove";
                    }
                    else
                    {
                        log.Command = "None";
                    }
                    log.Date = DateTime.Now;

                    // An entry is skipped when the log already holds the same name and command
                    // stamped in the same minute. The second copy of a changed service gets the
                    // same name and command, so it is dropped when both copies fall in the same
                    // minute, as is a repeated change within that minute.
                    if (list.Exists(l => l.Name == log.Name
                        && l.Command == log.Command
                        && l.Date.ToString("ddMMyyyyHHmm") == log.Date.ToString("ddMMyyyyHHmm")) == false)
                        list.Add(log);
                }
            }

            return list.OrderByDescending(l => l.Date).ToList<InitialServicesLOG>();
        }

        private static void SaveNewList(List<InitialServices> lstCurrentInitService, List<InitialServices> lstLastInitService, List<InitialServices> listDiff)
        {
            // Rewritten only when something differs. The whole live list replaces the fixed file,
            // not just the differences.
            if (listDiff.Count > 0)
            {
                List<InitialServices> list = lstCurrentInitService.Except(lstLastInitService).ToList<InitialServices>();
                XmlSerializer serializer = new XmlSerializer(lstCurrentInitService.GetType());
                StringBuilder xmlListInitService = new StringBuilder();

                using (StringWriter writer = new StringWriter(xmlListInitService))
                {
                    serializer.Serialize(writer, lstCurrentInitService);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlListInitService.ToString());
                doc.Save(Path.Combine(PathSaveFileData, @"dataInitService.fit"));
            }
        }

        private static List<InitialServices> GetListInitServiceLast()
        {
            List<InitialServices> lstResult = new List<InitialServices>();

            if (!Directory.Exists(PathSaveFileData))
            {
                Directory.CreateDirectory(PathSaveFileData);
            }
            DirectoryInfo dir = new DirectoryInfo(PathSaveFileData);

            // Null when the folder has no files directly in it; the empty list returned in that
            // case marks a first run.
            FileInfo fLastUp = GetNewestFile(dir);
            if (fLastUp != null)
            {
                string fileLocationLastUpdate = fLastUp.FullName;

                XmlDocument doc = new XmlDocument();
                // With no resolver set, DTDs or external entities referenced by the file are not
                // fetched. Content that is not a serialized list of InitialServices makes
                // Deserialize throw InvalidOperationException.
                doc.XmlResolver = null;
                doc.Load(fileLocationLastUpdate);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);


                XmlSerializer ser = new XmlSerializer(lstResult.GetType());
                return (List<InitialServices>)ser.Deserialize(reader);
            }
            return lstResult;
        }

        private static List<InitialServicesLOG> GetListStartLastLOG()
        {
            List<InitialServicesLOG> lstResult = new List<InitialServicesLOG>();
            if (!Directory.Exists(PathSaveFileLog))
            {
                Directory.CreateDirectory(PathSaveFileLog);
            }
            DirectoryInfo dir = new DirectoryInfo(PathSaveFileLog);
            FileInfo fLastUp = GetNewestFile(dir);

            if (fLastUp != null)
            {
                string fileLocationLastUpdate = fLastUp.FullName;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileLocationLastUpdate);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);


                XmlSerializer ser = new XmlSerializer(lstResult.GetType());
                return (List<InitialServicesLOG>)ser.Deserialize(reader);
            }
            return lstResult;
        }

        private static void SaveListLog(List<InitialServicesLOG> listlog)
        {
            XmlSerializer serializer = new XmlSerializer(listlog.GetType());
            StringBuilder xmlListLog = new StringBuilder();

            // An empty log is never written, so an existing file is not replaced by an empty one.
            if (listlog.Count > 0)
            {
                using (StringWriter writer = new StringWriter(xmlListLog))
                {
                    serializer.Serialize(writer, listlog);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlListLog.ToString());
                doc.Save(Path.Combine(PathSaveFileLog, @"logInitService.fit"));                
            }
        }

        private static List<Dictionary<string, string>> ProcessLOG(List<InitialServicesLOG> listlog)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicLog = new Dictionary<string, string>();

            foreach (InitialServicesLOG item in listlog)
            {
                if (item != null)
                {
                    dicLog = new Dictionary<string, string>();

                    // Name and Action pass through RemoveSpecialCarac, while Command keeps the raw
                    // value.
                    dicLog["Name"] = RemoveSpecialCarac(item.Name);
                    dicLog["Command"] = item.Command;
                    dicLog["Action"] = RemoveSpecialCarac(item.Command);
                    // Month-first date using the culture's date separator; the time of day is
                    // dropped.
                    dicLog["Date"] = item.Date.ToString("MM/dd/yyyy");
                    dicLog["Type"] = "Services";
                    dicLog["Status"] = "information";
                    dicLog.Add("DIV", "DIV");

                    list.Add(dicLog);
                }
            }
            return list;
        }

        /// <summary>
        /// Each character of c is replaced by the character at the same index in s, so the strings
        /// are paired by position. An entry added to one needs its partner at the same place in the
        /// other, and s must be at least as long as c or indexing throws. texto must not be null.
        /// Trim runs on every pass, so leading and trailing white space is always removed.
        /// </summary>
        public static string RemoveSpecialCarac(string texto)
        {

            string c = "!@#$%¨*?:{}][ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
            string s = "_____________AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

            for (int i = 0; i < c.Length; i++)
            {
                texto = texto.Replace(c[i].ToString(), s[i].ToString()).Trim();
            }

            return texto;
        }

        /// <summary>
        /// Same lookup as in ConfHistoryHardwareChangeBusiness: null when the folder has no files
        /// of its own, otherwise the latest LastWriteTime across the folder and its subfolders.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            FileInfo[] files = directory.GetFiles();
            if (files.Length > 0)
            {
                return files.Union(directory.GetDirectories().Select(d => GetNewestFile(d))).OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Lê os inicializadores atuais
        /// </summary>
        /// <param name="managementObjectCollection">Lista Inicializadores</param>
        /// <returns></returns>
        private static List<InitialServices> GetListinitServiceCurrent(System.Management.ManagementObjectCollection managementObjectCollection)
        {            
            List<InitialServices> ListRes = new List<InitialServices>();
            foreach (ManagementObject mob in managementObjectCollection)
            {
                if (mob != null)
                {
                    // Unlike the hardware list, no entry is filtered out by name here.
                    InitialServices isRes = new InitialServices
                    {
                        Name = Util.GetValue(mob["Name"]),
                        Description = Util.GetValue(mob["Caption"]),
                        Command = Util.GetValue(mob["StartMode"]),
                        State = Util.GetValue(mob["State"]),
                        Date = DateTime.Now
                    };
                    ListRes.Add(isRes);
                    // The values were already copied into strings, so disposing the WMI object
                    // right after does not affect the entry.
                    mob.Dispose();
                }
            }
            return ListRes;
        }


    }

    [Serializable()]
    public class InitialServices
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Holds the WMI StartMode; Description holds the Caption.
        /// </summary>
        public string Command { get; set; }
        public string State { get; set; }
        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Name + " - " + Description;
        }
    }
    /// <summary>
    /// There is no identifier field, so entries are told apart only by Name, Command and Date.
    /// </summary>
    [Serializable()]
    public class InitialServicesLOG
    {
        public string Name { get; set; }        
        public string Command { get; set; }
        public DateTime Date { get; set; }

        public override string ToString()
        {
            return Name + " - " + Command;
        }
    }
}
