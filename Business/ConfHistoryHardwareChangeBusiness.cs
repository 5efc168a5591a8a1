using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Business
{
    public class ConfHistoryHardwareChangeBusiness
    {

        /// <summary>
        /// Snapshot folder under the per-user local application data folder. SaveNewList always
        /// writes one fixed file name here, and GetListStartLast reads back whichever file in it
        /// has the latest write time.
        /// </summary>
        public static String PathSaveFileData { get { return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/HardwareChange/data"); } }
        /// <summary>
        /// Folder for the accumulated change log. It follows the same pattern: read the newest
        /// file, write one fixed file name.
        /// </summary>
        public static String PathSaveFileLog { get { return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA/HardwareChange/log"); } }

        /// <summary>
        /// Get List Hardware Change each day :
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByDay(string day, string month, string year)
        {
            // The day window is half-open. It runs from midnight of the given day up to, but not
            // including, the next midnight, so an entry stamped exactly at the next midnight
            // belongs to the next day. Non-numeric parts make int.Parse throw FormatException, and
            // an impossible date such as day 31 of month 4 makes the constructor throw
            // ArgumentOutOfRangeException.
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            DateTime dataParamF = dataParamI.AddDays(1);

            //Get last log
            return GetProgramHardwareChangeData(dataParamI, dataParamF);
        }//GetProgramHardwareChangeDataByDay

        /// <summary>
        /// Get List Hardware Change each Month :
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeDataByMonth(string month, string year)
        {
            // The month window runs from the first of the month up to, not including, the first of
            // the next month. AddMonths rolls month 12 into month 1 of the following year.
            DateTime dataParamI = new DateTime(int.Parse(year), int.Parse(month), 1);
            DateTime dataParamF = dataParamI.AddMonths(1);

            //Get last log
            return GetProgramHardwareChangeData(dataParamI, dataParamF);
        }//GetProgramHardwareChangeDataByMonth

        /// <summary>
        /// Get List Hardware Change:
        /// Following the last change after that we stored in our files of history of changes.
        /// </summary>
        public static List<Dictionary<string, string>> GetProgramHardwareChangeData()
        {
            // Passing MinValue for both bounds is the sentinel for a full run: take a live device
            // snapshot, compare it with the stored one and extend the log. Any other pair of dates
            // only reads and filters the stored log.
            return GetProgramHardwareChangeData(DateTime.MinValue, DateTime.MinValue);
        }//GetProgramHardwareChangeData

        /// <summary>
        /// Metodo responsável por obter registros de mudanças de hardwares com base em uma data passada por parametro
        /// </summary>
        /// <returns></returns>
        private static List<Dictionary<string, string>> GetProgramHardwareChangeData(DateTime dataParamI, DateTime dataParamF)
        {
            // Status is part of the comparison key, so a device that stays installed but changes
            // status is recorded as a change.
            string wmiCommand = "SELECT DeviceId, Manufacturer,  Status, Description, Name, Service FROM Win32_PnPEntity";
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", wmiCommand);
            using ManagementObjectCollection collection = searcher.Get();
            bool forcedData = dataParamI == DateTime.MinValue && dataParamF == DateTime.MinValue;
            return CompareListHardwareChange(collection, dataParamI, dataParamF, forcedData);
        }


        #region Private Methods

        /// <summary>
        /// Compares the live device list with the last stored snapshot, rewrites both files and
        /// returns the log as display dictionaries. On a date-filtered call the snapshot lists stay
        /// empty, so no new entries are produced and the stored log is only reread, rewritten and
        /// filtered.
        /// </summary>
        private static List<Dictionary<string, string>> CompareListHardwareChange(ManagementObjectCollection managementObjectCollection, DateTime dataParamI, DateTime dataParamF, bool forcedData)
        {
            List<HardwareChange> DifferencesList = new List<HardwareChange>();
            List<HardwareChangeLOG> listLog = new List<HardwareChangeLOG>();
            List<HardwareChange> lstCurrentHardwareChange = new List<HardwareChange>();
            List<HardwareChange> lstLastHardwareChange = new List<HardwareChange>();
            // The differences are the devices on either side that have no counterpart with the
            // same DeviceId and Status on the other side. A device whose status changed therefore
            // appears twice, once from each snapshot. Union keeps both copies because
            // HardwareChange does not override Equals and so compares by reference. The
            // differences must be taken before SaveNewList overwrites the stored snapshot.
            if (forcedData)
            {
                //Get the current hardware change 
                lstCurrentHardwareChange = GetListStartCurrent(managementObjectCollection).OrderBy(o => o.Name).ToList<HardwareChange>();
                //Get objects from the last configuration file
                lstLastHardwareChange = GetListStartLast().OrderBy(o => o.Name).ToList<HardwareChange>();
                //I will compare both lists and will seek the differences
                DifferencesList = (
                                     lstCurrentHardwareChange.Where(x => !lstLastHardwareChange.Any(x1 => x1.DeviceId == x.DeviceId && x1.Status == x.Status)).Union
                                     (lstLastHardwareChange.Where(x => !lstCurrentHardwareChange.Any(x1 => x1.DeviceId == x.DeviceId && x1.Status == x.Status)))
                                  ).ToList<HardwareChange>();

                //Se existem diferenças devemos salvar a nova lista para uso futuro (obtenção a partir da configuração armazenada) 
                SaveNewList(lstCurrentHardwareChange, lstLastHardwareChange, DifferencesList);
            }

            //obtain log data
            listLog = GetProgramHardwareChange(lstCurrentHardwareChange, lstLastHardwareChange, DifferencesList.ToList<HardwareChange>());

            //Saving the log of Hardware Change
            SaveListLog(listLog);

            //Filtra a lista de logs caso necessario
            if (!forcedData)
                listLog = listLog.Where(o => o.Date >= dataParamI && o.Date < dataParamF).ToList();

            // The full log was saved before the date filter ran, so filtering never shrinks the
            // file.
            return ProcessLOG(listLog);
        }

        /// <summary>
        /// Metodo responsável por gerar o log de mudanças do hardware
        /// </summary>
        /// <returns></returns>
        private static List<HardwareChangeLOG> GetProgramHardwareChange(List<HardwareChange> lstCurrentHardwareChange, List<HardwareChange> lstLastHardwareChange, List<HardwareChange> DifferencesList)
        {
            // Starting from the stored log makes new entries extend the history. Reading it also
            // creates the log folder that SaveListLog later writes into. Nothing is logged while
            // no stored snapshot exists, so the first full run only sets a baseline instead of
            // logging every device as added.
            List<HardwareChangeLOG> listLOG = GetListStartLastLOG();

            //Se a última lista salva em arquivo(se estiver salva) for maior que 0 iremos obter as diferenças
            if (DifferencesList != null && DifferencesList.Count > 0 && lstLastHardwareChange.Count > 0)
            {


                //Iterando as diferenças
                foreach (var item in DifferencesList)
                {
                    HardwareChange lastHardWareAux;
                    HardwareChange currentHardWareAux;
                    HardwareChangeLOG log = new HardwareChangeLOG();
                    // The description is folded into the name, so the ExistPrivatsNames filter
                    // below also matches on the description.
                    log.Name = item.Name + "(" + item.Description + ")";
                    log.DeviceId = item.DeviceId;
                    log.Status = item.Status;

                    // A device found in both snapshots is an Update, one found only in the live
                    // list is an Add, and one found only in the stored snapshot is a Remove.
                    if (lstCurrentHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId)) != null
                        && lstLastHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId)) != null
                        && DifferencesList.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId)) != null)
                    {

                        lastHardWareAux = lstLastHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId));
                        currentHardWareAux = lstCurrentHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId));
                        // Only the first entry with a matching DeviceId is taken on each side.
                        ComparePropertiesChanged(lastHardWareAux, currentHardWareAux, log);
                        log.Command = "Update";
                    }
                    else if (lstCurrentHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId)) != null)
                        log.Command = "Add";
                    else if (lstLastHardwareChange.FirstOrDefault(c => c.DeviceId.Equals(item.DeviceId)) != null)
                        log.Command = "Remove";
                    else
                        log.Command = "None";

                    log.Date = DateTime.Now;


                    // An entry is skipped when the log already holds the same DeviceId stamped in
                    // the same second. This drops the second copy of a status change, which has
                    // the same DeviceId, whenever both copies are processed within one second.
                    // Status and Command are not part of this check. Entries whose name or
                    // description contain a listed term are never logged.
                    if (!listLOG.Exists(l => l.DeviceId == log.DeviceId && l.Date.ToString("ddMMyyyyHHmmss") == log.Date.ToString("ddMMyyyyHHmmss")) && !ExistPrivatsNames(log.Name))
                    {
                        listLOG.Add(log);
                    }

                }
            }

            // Sorted newest first; this is the order written back to the file and returned to
            // callers.
            return listLOG.OrderByDescending(l => l.Date).ToList<HardwareChangeLOG>();
        }//getProgramHardwareChange  
        #endregion

        #region "get that nobody can get :)"

        /// <summary>
        /// Case-insensitive substring match against fixed terms. A match keeps the device out of
        /// the log, but it is still written to the saved snapshot.
        /// </summary>
        private static bool ExistPrivatsNames(string name)
        {
            if (name.ToUpper().Contains("GENERIC VOLUME") || name.ToUpper().Contains("USB MASS STORAGE DEVICE") || name.ToUpper().Contains("MCAFEE") || name.ToUpper().Contains("KASPERSKY") || name.ToUpper().Contains("UMBUS ENUMERATOR") || name.ToUpper().Contains("VIRUS") || name.ToUpper().Contains("STANDARD DISK DRIVES"))
                return true;

            return false;
        }
        #endregion

        #region "compare all hardware changes starting from the newest"
        /// <summary>
        /// Method responsible for comparing the changes X between hardwares
        /// </summary>
        /// <param name="originalObject"></param>
        /// <param name="changedObject"></param>
        /// <param name="log"></param>
        public static void ComparePropertiesChanged(HardwareChange originalObject, HardwareChange changedObject, HardwareChangeLOG log)
        {
            // Only string properties take part. Date is a DateTime, so both as-string casts yield
            // null and it never counts as changed. Strings compare by value. When several
            // properties differ, each one overwrites the previous, so the log keeps only the last
            // in GetProperties order, which reflection does not guarantee.
            foreach (var prop1 in originalObject.GetType().GetProperties())
            {
                var prop1Value = prop1.GetValue(originalObject, null) as string;
                var prop2Value = prop1.GetValue(changedObject, null) as string;

                if (prop1Value != prop2Value)
                {
                    log.NamePropertieChanged = prop1.Name;
                    log.NewValue = prop2Value;
                    log.OldValue = prop1Value;
                }
            }
        }//comparePropertiesChanged

        /// <summary>
        /// Method for saving file with new device settings
        /// Zero Delete
        /// Only changes
        /// </summary>
        /// <param name="lstCurrentHardwareChange"></param>
        /// <param name="lstLastHardwareChange"></param>
        /// <param name="listDiff"></param>
        private static void SaveNewList(List<HardwareChange> lstCurrentHardwareChange, List<HardwareChange> lstLastHardwareChange, List<HardwareChange> listDiff)
        {
            // The snapshot is rewritten only when something differs, so its write time marks the
            // last detected change. The whole live list replaces the file, not just the
            // differences. The data folder already exists here because GetListStartLast created it
            // earlier in the same run.
            if (listDiff.Count > 0)
            {
                //Get current object not contained in old config
                List<HardwareChange> listAux = lstCurrentHardwareChange.Except(lstLastHardwareChange).ToList();

                XmlSerializer s = new XmlSerializer(lstCurrentHardwareChange.GetType());
                StringBuilder builder = new StringBuilder();
                StringWriter writer = new StringWriter(builder);
                s.Serialize(writer, lstCurrentHardwareChange);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(builder.ToString());
                xmlDoc.Save(Path.Combine(PathSaveFileData, "dataHardwareChange.fit"));
            }

        }//saveNewList

        /// <summary>
        /// Returning lstCurrentHardwareChange stored
        /// </summary>
        /// <returns></returns>
        private static List<HardwareChange> GetListStartLast()
        {
            // Create the path if you do not exist
            if (!System.IO.Directory.Exists(PathSaveFileData))
            {
                System.IO.Directory.CreateDirectory(PathSaveFileData);
            }
            List<HardwareChange> listAux = new List<HardwareChange>();
            DirectoryInfo directory = new DirectoryInfo(PathSaveFileData);
            FileInfo newestFile = ConfHistoryHardwareChangeBusiness.GetNewestFile(directory);
            if (newestFile != null)
            {

                XmlDocument xmldoc = new XmlDocument();
                // With no resolver set, DTDs or external entities referenced by the file are not
                // fetched.
                xmldoc.XmlResolver = null;
                xmldoc.Load(newestFile.FullName);

                XmlNodeReader reader = new XmlNodeReader(xmldoc.DocumentElement);
                XmlSerializer s = new XmlSerializer(listAux.GetType());
                // The file must hold an XmlSerializer list of HardwareChange; any other content
                // makes Deserialize throw InvalidOperationException.
                return (List<HardwareChange>)s.Deserialize(reader);
            }
            else
            {
                // With no stored snapshot an empty list is returned, which
                // GetProgramHardwareChange treats as a first run.
                return listAux;
            }
        }//GetHardwareChangeLastStored

        /// <summary>
        /// Returning the stored hardware change log
        /// </summary>
        /// <returns></returns>
        private static List<HardwareChangeLOG> GetListStartLastLOG()
        {

            // Create the path if you do not exist
            if (!System.IO.Directory.Exists(PathSaveFileLog))
            {
                System.IO.Directory.CreateDirectory(PathSaveFileLog);
            }
            List<HardwareChangeLOG> listAux = new List<HardwareChangeLOG>();
            DirectoryInfo directory = new DirectoryInfo(PathSaveFileLog);
            FileInfo newestFile = ConfHistoryHardwareChangeBusiness.GetNewestFile(directory);
            if (newestFile != null)
            {

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(newestFile.FullName);

                XmlNodeReader reader = new XmlNodeReader(xmldoc.DocumentElement);
                XmlSerializer s = new XmlSerializer(listAux.GetType());
                return (List<HardwareChangeLOG>)s.Deserialize(reader);
            }
            else
            {
                return listAux;
            }
        }//GetHardwareChangeLOGLastStored

        private static void SaveListLog(List<HardwareChangeLOG> listlog)
        {
            // An empty log is never written, so an existing file is not replaced by an empty one.
            if (listlog.Count > 0)
            {
                XmlSerializer s = new XmlSerializer(listlog.GetType());
                StringBuilder builder = new StringBuilder();
                StringWriter writer = new StringWriter(builder);
                s.Serialize(writer, listlog);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(builder.ToString());
                xmlDoc.Save(Path.Combine(PathSaveFileLog, "logHardwareChange.fit"));
            }
        }//saveListLog

        private static List<Dictionary<string, string>> ProcessLOG(List<HardwareChangeLOG> listlog)
        {
            List<Dictionary<string, string>> newListLog = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            foreach (HardwareChangeLOG log in listlog)
            {
                if (log != null)
                {
                    properties = new Dictionary<string, string>();

                    properties["Name"] = log.Name;
                    properties["Command"] = log.Command;
                    // Month comes first, and "/" in a custom format becomes the current culture's
                    // date separator, so this text varies by culture. The time of day is dropped.
                    properties["Date"] = log.Date.ToString("MM/dd/yyyy");
                    // IsUSB is computed from DeviceId here rather than read from the file.
                    properties["IsUSB"] = log.IsUSB.ToString();
                    properties["Type"] = "Hardware";
                    properties["Status"] = "information";
                    // Add would throw on a duplicate key, which cannot happen on this fresh
                    // dictionary.
                    properties.Add("DIV", "DIV");
                    newListLog.Add(properties);
                }
            }

            return newListLog;
        }//processLOG
        #endregion

        #region get hardware start current

        /// <summary>
        /// Method for recovering those files that were last modified
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            // The search only proceeds when the folder has files directly in it. A folder holding
            // files only in subfolders returns null. Otherwise subfolders are searched too, the
            // latest LastWriteTime wins, and null results from empty subfolders rank lowest. Any
            // file newer than the saved one, whatever its name, is the one read back.
            FileInfo[] fis = directory.GetFiles();
            if (fis.Length > 0)
                return fis.Union(directory.GetDirectories().Select(d => GetNewestFile(d))).OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime)).FirstOrDefault();
            else
                return null;
        }//GetNewestFile
        /// <summary>
        /// MMethod for recovering current devices (detailed)
        /// </summary>
        /// <param name="managementObjectCollection"></param>
        /// <returns></returns>
        private static List<HardwareChange> GetListStartCurrent(ManagementObjectCollection managementObjectCollection)
        {
            List<HardwareChange> lstHardwareChange = new List<HardwareChange>();
            HardwareChange hardwareChange;
            foreach (ManagementObject queryObj in managementObjectCollection)
            {
                if (queryObj != null)
                {
                    hardwareChange = new HardwareChange();
                    hardwareChange.Name = Util.GetValue(queryObj["Name"]);
                    hardwareChange.DeviceId = Util.GetValue(queryObj["DeviceId"]);
                    hardwareChange.Description = Util.GetValue(queryObj["Description"]);
                    hardwareChange.Manufacturer = Util.GetValue(queryObj["Manufacturer"]);
                    hardwareChange.Status = Util.GetValue(queryObj["Status"]);
                    hardwareChange.Service = Util.GetValue(queryObj["Service"]);
                    // Every device in one snapshot is stamped with the read time. Date plays no
                    // part in the comparison.
                    hardwareChange.Date = DateTime.Now;

                    // Devices whose name reads back as "Null" or empty are left out, so they never
                    // show up as added or removed.
                    if (hardwareChange.Name != "Null" && hardwareChange.Name != string.Empty)
                        lstHardwareChange.Add(hardwareChange);
                }
            }
            return lstHardwareChange;
        }//GetListStartCurrent
        #endregion


    }

    /// <summary>
    /// XmlSerializer writes the public read/write properties and needs a public parameterless
    /// constructor, which the implicit one provides.
    /// </summary>
    [Serializable]
    public class HardwareChange
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceId { get; set; }
        public string Status { get; set; }
        public string Service { get; set; }
        public DateTime Date { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
    [Serializable]
    public class HardwareChangeLOG
    {
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string Command { get; set; }
        public string Status { get; set; }
        public DateTime Date { get; set; }
        public string NamePropertieChanged { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
        /// <summary>
        /// This property is get-only, so XmlSerializer does not store it; it is recomputed from
        /// DeviceId on every read. It is true when "USB" occurs anywhere in DeviceId, ignoring
        /// case.
        /// </summary>
        public bool IsUSB
        {
            get
            {
                if (this.DeviceId.ToUpper().IndexOf("USB") > -1)
                    return true;
                else
                    return false;
            }
        }
        public override string ToString()
        {
            return this.Name + " - " + this.Command;
        }
    }
}
