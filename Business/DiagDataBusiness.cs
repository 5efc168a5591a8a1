using System;
using System.Collections.Generic;
using System.IO;
using WindowsRegistry;

namespace Business
{
    public class DiagDataBusiness
    {
        private static string PARAMETER_LORRILIA_PROTOCOL_FORMAT = "--LORRILIA";
        private static string LORRILIA_REG_KEY_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LORRILIA.exe";

        /// <summary>
        /// Roda o cli do diagnóstico (como o DiagBusiness) e devolve um registro por linha "Index:::UID"
        /// (a lista de discos de "-L -D")
        /// </summary>
        public static List<Dictionary<string, string>> DiagData(string args)
        {
            // Returns an empty list when the output has no line with at least two fields.
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            string outData = Util.RunApplicationAndGetOutput(GetCLIPath(), PARAMETER_LORRILIA_PROTOCOL_FORMAT + " " + args);

            foreach (string line in outData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first two fields are kept. For example, "0:::ABC" gives Index "0" and
                // UID "ABC".
                string[] param = line.Split(new string[] { ":::" }, StringSplitOptions.None);
                if (param.Length < 2)
                    continue;

                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Index"] = param[0];
                properties["UID"] = param[1];
                // The "DIV" entry closes each record, matching the record dictionaries built
                // elsewhere.
                properties["DIV"] = "DIV";
                results.Add(properties);
            }

            return results;
        }

        // O mesmo caminho do DiagBusiness: <Path de App Paths\LORRILIA.exe>\App\ldiag\x64|x86\cli.exe
        private static string GetCLIPath()
        {
            string lorriliaPath = RegistryClass64.GetRegKey64(RegistryClass64.HKEY_LOCAL_MACHINE, LORRILIA_REG_KEY_PATH, "Path");
            if (lorriliaPath == "" || lorriliaPath == null)
            {
                lorriliaPath = RegistryClass64.GetRegKey32(RegistryClass64.HKEY_LOCAL_MACHINE, LORRILIA_REG_KEY_PATH, "Path");
            }
            return Path.Combine(lorriliaPath, "App\\ldiag\\" + (InitialValuesBusiness.Is64BitOperatingSystem ? "x64" : "x86") + "\\cli.exe");
        }
    }
}
