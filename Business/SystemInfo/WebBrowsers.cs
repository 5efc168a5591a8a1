using System.Collections.Generic;
using Microsoft.Win32;
using WindowsRegistry;

namespace Business.SystemInfo
{
    public class WebBrowsers
    {
        // Navegadores registrados no Windows; o valor padrão da chave nomeia o navegador padrão
        private static string START_MENU_INTERNET = @"SOFTWARE\Clients\StartMenuInternet";

        public static List<Dictionary<string, string>> GetWebBrowsers()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            using RegistryKey key = RegistryClass.GetRegistry(START_MENU_INTERNET);
            if (key == null)
                return registers;

            string defaultBrowser = Util.GetValue(key.GetValue(""));

            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using RegistryKey browser = key.OpenSubKey(subKeyName);
                using RegistryKey command = browser.OpenSubKey(@"shell\open\command");

                Dictionary<string, string> item = new Dictionary<string, string>();
                item["Name"] = Util.GetValue(browser.GetValue(""));
                if (item["Name"] == "")
                    item["Name"] = subKeyName;
                // o comando é "caminho do exe" [argumentos]
                string path = (command == null) ? "" : Util.GetValue(command.GetValue(""));
                item["Path"] = path.StartsWith("\"") ? path.Split('"')[1] : path;
                item["IsDefault"] = (string.Compare(subKeyName, defaultBrowser, true) == 0).ToString();
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
