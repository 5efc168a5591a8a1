using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Microsoft.Win32;
using WindowsRegistry;


namespace Business
{
    public static class FingerPrintBusiness
    {
        public static bool HaveFingerPrinter()
        {
            StringBuilder wmiSQL = new StringBuilder();
            wmiSQL.Append("SELECT DeviceId FROM Win32_PnPEntity WHERE Name like '%Finger%'");
            using ManagementObjectSearcher searcherWMI = new ManagementObjectSearcher("root\\CIMV2", wmiSQL.ToString());
            using ManagementObjectCollection moc = searcherWMI.Get();
            foreach (ManagementObject mo in moc)
            {
                // Returns on the first match without reading the object.
                return true;
            }
            return false;
        }


        /// <summary>
        /// Recupera os Fingerprints e avisa se tem algum problema
        /// </summary>
        /// <returns>0 - Nome Do dispositivo "FingerPrint" <br/>1 - Descricao<br/>2 - Situacao </returns>
        public static List<Dictionary<string, string>> GetFingerPrint()
        {
            Dictionary<string, string> SoftwareInstaled = FingerPrintBusiness.TestSoftwareInstall();

            // TestSoftwareInstall adds "isSoftwareInstall" on every return path, so this indexer
            // will not throw.
            bool isSoftInstaled = SoftwareInstaled["isSoftwareInstall"].ToUpper() == "TRUE";
            List<Dictionary<string, string>> lisFingerPrint = new List<Dictionary<string, string>>();
            Dictionary<string, string> fingerPrint = new Dictionary<string, string>();
            string status = "Status";

            StringBuilder wmiSQL = new StringBuilder();
            // Devices in Error state are checked first. Signed drivers are queried only when none
            // exist.
            wmiSQL.Append("SELECT Manufacturer, DeviceId, Status, Description, Name FROM Win32_PnPEntity WHERE Status = 'Error' and Name like '%Finger%'");
            using ManagementObjectSearcher searcherWMI = new ManagementObjectSearcher("root\\CIMV2", wmiSQL.ToString());
            using ManagementObjectCollection moc = searcherWMI.Get();
            if (moc.Count == 0)
            {
                wmiSQL = new StringBuilder();
                wmiSQL.Append("SELECT * FROM Win32_PnPSignedDriver Where DeviceName like '%Finger%'");
                using ManagementObjectSearcher searcherDriverWMI = new ManagementObjectSearcher("root\\CIMV2", wmiSQL.ToString());
                using ManagementObjectCollection deviceCollection = searcherDriverWMI.Get();
                // Every record built below has the same keys: Name, Description, Status,
                // IsSoftwareInstaled, PathSoftware, CanLaunch, Software, DIV.
                if (deviceCollection.Count > 0)
                {
                    string deviceClass = string.Empty;
                    foreach (ManagementObject o in deviceCollection)
                    {
                        deviceClass = string.Empty;

                        if (o["DeviceClass"] != null)
                            deviceClass = Util.GetValue(o["DeviceClass"]) ;
                        if (o["DeviceName"] != null)
                            fingerPrint.Add("Name", Util.GetValue(o["DeviceName"]));
                        else
                            fingerPrint.Add("Name", string.Empty);
                        if (o["Description"] != null)
                            fingerPrint.Add("Description", Util.GetValue(o["Description"]));
                        else
                            fingerPrint.Add("Description", string.Empty);
                        // A driver entry without DeviceClass is reported as FAILED DRIVER.
                        if (!string.IsNullOrEmpty(deviceClass))
                        {
                            fingerPrint.Add(status, "OK");
                        }
                        else
                        {
                            fingerPrint.Add(status, "FAILED DRIVER");
                        }
                        fingerPrint.Add("IsSoftwareInstaled", isSoftInstaled.ToString());

                        if (SoftwareInstaled.ContainsKey("PathSoftware"))
                            fingerPrint.Add("PathSoftware", SoftwareInstaled["PathSoftware"]);
                        else
                            fingerPrint.Add("PathSoftware", string.Empty);

                        if (SoftwareInstaled.ContainsKey("CanLaunch"))
                            fingerPrint.Add("CanLaunch", SoftwareInstaled["CanLaunch"]);
                        else
                            fingerPrint.Add("CanLaunch", string.Empty);

                        if (SoftwareInstaled.ContainsKey("Software"))
                            fingerPrint.Add("Software", SoftwareInstaled["Software"]);
                        else
                            fingerPrint.Add("Software", string.Empty);
                        fingerPrint.Add("DIV", "DIV");

                        lisFingerPrint.Add(fingerPrint);

                        // A fresh dictionary is needed per record, because the list holds the
                        // reference and a second Add of the same key would throw.
                        fingerPrint = new Dictionary<string, string>();
                    }
                }
                else
                {
                    // With no error device and no driver, a single NOT INSTALLED record is
                    // returned.
                    fingerPrint.Add("Name", string.Empty);
                    fingerPrint.Add("Description", string.Empty);
                    fingerPrint.Add(status, "NOT INSTALLED");
                    fingerPrint.Add("IsSoftwareInstaled", isSoftInstaled.ToString());
                    fingerPrint.Add("PathSoftware", string.Empty);
                    fingerPrint.Add("CanLaunch", string.Empty);
                    fingerPrint.Add("Software", string.Empty);
                    fingerPrint.Add("DIV", "DIV");
                    lisFingerPrint.Add(fingerPrint);
                }
            }
            else
            {
                foreach (ManagementObject o in moc)
                {
                    if (o["Name"] != null)
                        fingerPrint.Add("Name", Util.GetValue(o["Name"]));
                    else
                        fingerPrint.Add("Name", string.Empty);
                    if (o["Description"] != null)
                        fingerPrint.Add("Description", Util.GetValue(o["Description"]));
                    else
                        fingerPrint.Add("Description", string.Empty);

                    // Any device matched by the Error query is reported as DISABLED, with empty
                    // software fields.
                    fingerPrint.Add(status, "DISABLED");
                    fingerPrint.Add("IsSoftwareInstaled", isSoftInstaled.ToString());
                    fingerPrint.Add("PathSoftware", string.Empty);
                    fingerPrint.Add("CanLaunch", string.Empty);
                    fingerPrint.Add("Software", string.Empty);
                    fingerPrint.Add("DIV", "DIV");
                    lisFingerPrint.Add(fingerPrint);

                    fingerPrint = new Dictionary<string, string>();
                }
            }
            return lisFingerPrint;
        }

        /// <summary>
        /// Testa se o Software esta Instalado
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> TestSoftwareInstall()
        {
            List<Dictionary<string, string>> lstInitValues = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> lstdevice = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicInfo = new Dictionary<string, string>();

            bool bInstallSW = false;
            string strRegKey;
            string strPath = string.Empty;

            // InitValues must return at least one entry, or the [0] index throws.
            lstInitValues = InitialValuesBusiness.InitValues();

            // On this machine type the first key wins and returns early. The path is TBA_HOME
            // joined directly to Appname with no separator added, and CanLaunch is set only when
            // Appname is nonempty.
            if (lstInitValues[0]["MachineTypeExtension"] == "ThinkPadEdge")
            {
                strRegKey = @"SOFTWARE\Authentec\TrueSuite";

                RegistryKey regFPKey = WindowsRegistry.RegistryClass.GetRegistry(strRegKey);

                if (regFPKey != null)
                {
                    strPath = Util.GetValue(regFPKey.GetValue("TBA_HOME"));
                    bInstallSW = true;
                    String app = Util.GetValue(regFPKey.GetValue("Appname"));

                    if ((app != null)&&(app!=string.Empty))
                        dicInfo.Add("CanLaunch", "true");
                    dicInfo.Add("isSoftwareInstall", bInstallSW.ToString());
                    dicInfo.Add("PathSoftware", strPath + app);
                    dicInfo.Add("Software", "TrueSuite");
                    return dicInfo;
                }
            }
            // The Wow6432Node App Paths key is tried first, then the native one. A found key
            // counts as installed even if its Path is empty.
            strRegKey =@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\ctlcntrv.exe";
            RegistryKey regKey = WindowsRegistry.RegistryClass.GetRegistry(strRegKey);
            if (regKey==null)
            {
               strRegKey =@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ctlcntrv.exe";
               regKey= WindowsRegistry.RegistryClass.GetRegistry(strRegKey);
            }

            if (regKey != null)
            {
                strPath = Util.GetValue(regKey.GetValue("Path"));
                bInstallSW = true;
            }

            if (!bInstallSW)
            {
                strRegKey = @"SOFTWARE\IBM\UVM\Independent Devices";
                regKey = WindowsRegistry.RegistryClass.GetRegistry(strRegKey);
                if (regKey != null)
                {
                    strPath = Util.GetValue(regKey.GetValue("Fingerprint"));
                    // The stored value names a DLL in the install folder. Swapping the file name
                    // points the path at the executable in the same folder.
                    strPath = strPath.Replace("pscssint.dll", "ctlcntrv.exe");
                    bInstallSW = (regKey.GetValue("Fingerprint") != null);
                }
                else
                    bInstallSW = false;
            }

            //Testa o Software se foi instalado pela segunda vez
            if (!bInstallSW)
            {
                strRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Control Panel\Cpls";
                regKey = WindowsRegistry.RegistryClass.GetRegistry(strRegKey);
                if (regKey != null)
                {
                    strPath = Util.GetValue(regKey.GetValue("ProtectorSuiteInfoPanel"));
                    if (strPath == "")
                    {
                        bInstallSW = false;
                    }
                    else
                    {
                        // The control panel path is turned into the executable path the same way.
                        strPath = strPath.Replace("infopnl.cpl", "ctlcntrv.exe");
                        bInstallSW = (regKey.GetValue("ProtectorSuiteInfoPanel") != null);
                    }
                }
                else
                    bInstallSW = false;
            }

            // A nonempty folder path gets a trailing separator and the executable name. For
            // example, "C:\P" becomes "C:\P\ctlcntrv.exe". An empty path stays empty.
            if ((strPath.ToLower().IndexOf("ctlcntrv.exe") < 0) && (strPath.Length > 0))
            {
                if (strPath.Substring(strPath.Length - 1) != "\\")
                    strPath = strPath + "\\";
                strPath = strPath + "ctlcntrv.exe";
            }
            dicInfo.Add("isSoftwareInstall", bInstallSW.ToString());
            dicInfo.Add("PathSoftware", strPath);
            dicInfo.Add("Software", "Fingerprint");

            return dicInfo;
        }

        /// <summary>
        /// Recupera os Fingerprints e avisa se tem algum problema
        /// </summary>
        public static List<Dictionary<string, string>> GetAlertFingerPrint()
        {
            List<Dictionary<string, string>> Devices = new List<Dictionary<string, string>>();
            Dictionary<string, string> fingerPrint = new Dictionary<string, string>();

            StringBuilder wmiSQL = new StringBuilder();
            wmiSQL.Append("SELECT DeviceId, Status, Description, Name FROM Win32_PnPEntity WHERE Name LIKE '%Finger%'");
            using ManagementObjectSearcher searcherWMI = new ManagementObjectSearcher("root\\CIMV2", wmiSQL.ToString());
            using ManagementObjectCollection wmiList = searcherWMI.Get();

            wmiSQL = new StringBuilder();
            wmiSQL.Append("SELECT * FROM Win32_PnPSignedDriver Where DeviceName like '%Finger%'");
            using ManagementObjectSearcher searcherDriverWMI = new ManagementObjectSearcher("root\\CIMV2", wmiSQL.ToString());
            using ManagementObjectCollection driverList = searcherDriverWMI.Get();

            string deviceClass = string.Empty;
            // Only the last driver's DeviceClass is kept. It stays empty when no driver matches.
            foreach (ManagementObject o in driverList)
            {
                deviceClass = Util.GetValue(o["DeviceClass"]);
            }

            if (wmiList.Count > 0)
            {
                foreach (ManagementObject o in wmiList)
                {
                    string Status = Util.GetValue(o["Status"]);

                    // A missing driver class is reported before the Error status, so a device with
                    // both problems gets FPNotInstaled.
                    if (string.IsNullOrEmpty(deviceClass))
                    {
                        fingerPrint.Add("Type", "CRITICAL");
                        fingerPrint.Add("DeviceName", Util.GetValue(o["Name"]));
                        fingerPrint.Add("Name", "FPNotInstaled");
                        fingerPrint.Add("DIV", "DIV");
                        Devices.Add(fingerPrint);
                        fingerPrint = new Dictionary<string, string>();
                        continue;
                    }
                    else if (Status == "Error")
                    {
                        fingerPrint.Add("Type", "CRITICAL");
                        fingerPrint.Add("DeviceName", Util.GetValue(o["Name"]));
                        fingerPrint.Add("Name", "FPDisabled");
                        fingerPrint.Add("DIV", "DIV");
                        Devices.Add(fingerPrint);
                        fingerPrint = new Dictionary<string, string>();
                        continue;
                    }
                }
            }
            else
            {
                // No matching PnP device at all gives one NOCRITICAL FPNotSupported record.
                fingerPrint.Add("Type", "NOCRITICAL");
                fingerPrint.Add("DeviceName", string.Empty);
                fingerPrint.Add("Name", "FPNotSupported");
                fingerPrint.Add("DIV", "DIV");
                Devices.Add(fingerPrint);
            }

            return Devices;

        }
    }
}
