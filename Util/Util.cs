using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace Util
{
    /*Ajudantes do LORRILIAService: elevação (UAC) e codificação da saída*/
    public static class Util
    {
        // Relança o programa como administrador: runas no Windows, sudo fora dele (espera o fim; a saída vai ao mesmo console).
        public static void RunAsAdministrator(string exePath, string[] args)
        {
            string arguments = string.Join(" ", (args ?? new string[0]).Select(Quote));
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments);
            startInfo.Verb = "runas";
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                startInfo.Verb = string.Empty;
                startInfo.FileName = "sudo";
                startInfo.Arguments = "-n " + Quote(Process.GetCurrentProcess().MainModule.FileName) + " " + Quote(exePath) + " " + arguments;
                startInfo.UseShellExecute = false;
            }
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        public static bool RunningAsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string ConvertToHexadecimal(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in bytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        public static byte[] GetStringEncode(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        private static string Quote(string arg)
        {
            return "\"" + (arg ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
