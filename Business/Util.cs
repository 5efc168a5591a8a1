using System;
using System.Diagnostics;
using System.Globalization;

namespace Business
{
    /*Ajudantes das classes Business e dos controllers (Util.X): leitura dos valores do WMI/registro e execução de programas*/
    public static partial class Util
    {
        // Valor do WMI/registro como texto ("" quando nulo; arrays separados por vírgula).
        public static string GetValue(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is Array && !(value is byte[]))
            {
                var items = new System.Collections.Generic.List<string>();
                foreach (object item in (Array)value)
                    items.Add(GetValue(item));
                return string.Join(",", items);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static float GetValueFloat(object value)
        {
            float result;
            return float.TryParse(GetValue(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static decimal GetValueDecimal(object value)
        {
            decimal result;
            return decimal.TryParse(GetValue(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static int GetValueInt(object value)
        {
            int result;
            return int.TryParse(GetValue(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static double ConvertBytesToMegabytes(double bytes)
        {
            return (bytes / 1024f) / 1024f;
        }

        // Executa o programa e devolve a sua saída padrão.
        public static string RunApplicationAndGetOutput(string path, string args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(path, args);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // Executa o programa; espera o fim quando wait.
        public static void RunApplication(string path, string args, bool wait)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(path, args);
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo))
            {
                if (wait)
                    process.WaitForExit();
            }
        }
    }
}
