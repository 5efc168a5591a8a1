using System;
using System.Collections.Generic;
using System.Diagnostics;
using Business;
using PerformanceMonitor;

namespace RenvoVel
{
    /*Ações disparadas pelo front-end: alerta de memória, janelas e programas do Windows*/
    public static class Actions
    {
        public static List<Dictionary<string, string>> CreateAlertMemory()
        {
            Alerts alerts = new Alerts();
            // Uses the 90% committed-memory threshold and starts the alert at once.
            return alerts.AddAlert(MemoryPerformanceBusiness.AlertMemoryName, Alerts.AlertMaxMemory90, MemoryPerformanceBusiness.SampleIntervalAlert, true);
        }

        public static List<Dictionary<string, string>> RunDeviceManeger()
        {
            return Run("mmc", "devmgmt.msc");
        }

        public static List<Dictionary<string, string>> ShowProperties(string path)
        {
            // Double quotes are removed so the path cannot end the quoted argument early. null
            // becomes an empty path.
            return Run("rundll32.exe", "shell32.dll,SHObjectProperties 2 \"" + (path ?? string.Empty).Replace("\"", "") + "\"");
        }

        public static List<Dictionary<string, string>> ShowTM()
        {
            return Run("OpenPerformanceTaskManager.exe", string.Empty);
        }

        public static List<Dictionary<string, string>> RunDiag(string param)
        {
            new DiagBusiness().RunDiag(param);

            return Result("true");
        }

        // Inicia o programa sem esperar e informa se ele foi iniciado.
        private static List<Dictionary<string, string>> Run(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            // The file name is started directly, without shell file associations.
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);

            return Result("true");
        }

        /// <summary>
        /// Builds the single-row success shape: ReturnValue plus the DIV terminator.
        /// </summary>
        private static List<Dictionary<string, string>> Result(string value)
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            result.Add("ReturnValue", value);
            result.Add("DIV", "DIV");
            results.Add(result);
            return results;
        }
    }
}
