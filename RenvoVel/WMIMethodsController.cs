using System;
using System.Management;
using System.Collections.Generic;
using Business;

namespace RenvoVel
{
    /// <summary>
    /// Objeto que manipula os métodos do Windows Management Instrumentation - WMI
    /// </summary>
    public static class WMIMethodsController
    {
        /// <summary>
        /// Executa o DefragAnalysis nos volumes que não são de sistema
        /// </summary>
        /// <returns>Lista de dicionário com os volumes para os quais o DefragAnalysis não recomenda a defragmentação de arquivos</returns>
        public static List<Dictionary<string, string>> DefragAnalyzeVolumes()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                using ManagementObjectSearcher managementSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Caption,BootVolume,DeviceID,DriveType,FileSystem,FreeSpace,Capacity,Label,SystemVolume FROM Win32_Volume where SystemVolume='False'");
                using ManagementObjectCollection volumes = managementSearcher.Get();

                foreach (ManagementObject volume in volumes)
                {
                    dict.Add("Caption", Util.GetValue(volume["Caption"]));
                    dict.Add("BootVolume", Util.GetValue(volume["BootVolume"]));
                    dict.Add("DeviceID", Util.GetValue(volume["DeviceID"]));
                    dict.Add("DriveType", Util.GetValue(volume["DriveType"]));
                    dict.Add("FileSystem", Util.GetValue(volume["FileSystem"]));
                    dict.Add("FreeSpace", Util.GetValue(volume["FreeSpace"]));
                    dict.Add("Capacity", Util.GetValue(volume["Capacity"]));
                    dict.Add("Label", Util.GetValue(volume["Label"]));
                    dict.Add("SystemVolume", Util.GetValue(volume["SystemVolume"]));

                    // A fixed "DIV" entry is added to every volume dictionary after its nine
                    // properties.
                    dict.Add("DIV", "DIV");

                    string deviceId = Util.GetValue(volume["DeviceID"]);

                    // A volume without a DeviceID is never analysed and is left out of the result.
                    if (deviceId != string.Empty)
                    {
                        // DefragAnalyzer always returns exactly one dictionary, holding either the
                        // result or an ERRO entry, so index 0 exists.
                        Dictionary<string, string> defrag = DefragAnalyzer(deviceId)[0];

                        // Check ERRO first. An error dictionary has no DefragRecommended key, so
                        // indexing it would throw KeyNotFoundException.
                        if (!defrag.ContainsKey("ERRO") && defrag["DefragRecommended"] == "False")
                        {
                            list.Add(dict);
                        }
                    }

                    // A new dictionary is needed for each volume, even one that was not added.
                    // Reusing it would make the next Add throw on a duplicate key.
                    dict = new Dictionary<string, string>();
                    volume.Dispose();
                }

                return list;
            }
            catch (ManagementException ex)
            {
                // Only ManagementException is caught. The error entry is added to the current
                // dictionary, which may already hold some fields of the failing volume, and
                // volumes already accepted stay in the list.
                dict.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                list.Add(dict);

                return list;
            }
        }

        /// <summary>
        /// Executa o DefragAnalysis no volume informado
        /// </summary>
        /// <returns>Dicionário identificando se a defragmentação é recomendada para o volume</returns>
        public static List<Dictionary<string, string>> DefragAnalyzer(string VolumeId)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                // The DeviceID goes inside a quoted object-path key, so backslashes are doubled
                // and quotes escaped. For example, \\?\ becomes \\\\?\\.
                string escapedVolumeId = (VolumeId ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                using ManagementObject classInstance = new ManagementObject("root\\CIMV2", "Win32_Volume.DeviceID='" + escapedVolumeId + "'", null);
                using ManagementBaseObject outParams = classInstance.InvokeMethod("DefragAnalysis", null, null);

                dict.Add("DefragRecommended", Util.GetValue(outParams["DefragRecommended"]));
                dict.Add("ReturnValue", Util.GetValue(outParams["ReturnValue"]));

                list.Add(dict);
                dict = new Dictionary<string, string>();

                return list;
            }
            catch (ManagementException ex)
            {
                dict.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                list.Add(dict);

                return list;
            }
        }

        /// <summary>
        /// Executa o netplwiz para a configuração das senhas das contas de usuário
        /// </summary>
        /// <returns>Listar de dicionário identificando se a User Account executou com sucesso</returns>
        public static List<Dictionary<string, string>> UserAccountPassword()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                list = ExecuteEXE("netplwiz.exe");

                return list;
            }
            catch (ManagementException ex)
            {
                dict.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                list.Add(dict);

                return list;
            }
        }


        private static List<Dictionary<string, string>> ExecuteEXE(string strEXE)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                object[] args = new object[1];
                args[0] = strEXE;
                // EnablePrivileges turns on the privileges of the current token for this WMI call.
                var connOptions = new ConnectionOptions { EnablePrivileges = true };
                ManagementScope scope = new ManagementScope(@"\\.\root\cimv2", connOptions);
                ManagementClass classInstance = new ManagementClass(scope, new ManagementPath("Win32_Process"), new ObjectGetOptions());
                object returnValue = classInstance.InvokeMethod("Create", args);

                // Win32_Process.Create returns 0 when the process starts. Any other code, or a
                // null result, gives "false". This does not report the outcome of the program
                // itself.
                dict.Add("Run", Util.GetValue(returnValue) == "0" ? "true" : "false");

                list.Add(dict);

                return list;
            }
            catch (ManagementException ex)
            {
                dict.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                list.Add(dict);

                return list;
            }
        }
    }
}
