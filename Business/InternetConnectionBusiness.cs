using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Business
{
    /// <summary>
    /// Conexão com a internet: os adaptadores de rede conectados e a configuração IP de cada um
    /// </summary>
    public static class InternetConnectionBusiness
    {
        /// <summary>
        /// Only adapters with this status are listed, so unconnected adapters never appear.
        /// </summary>
        private static int NET_CONNECTION_STATUS_CONNECTED = 2;

        public static List<Dictionary<string, string>> GetDataInternetConnection()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionStatus = " + NET_CONNECTION_STATUS_CONNECTED);
            foreach (ManagementObject adapter in searcher.Get())
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                item["Name"] = Util.GetValue(adapter["Name"]);
                item["NetConnectionID"] = Util.GetValue(adapter["NetConnectionID"]);
                item["MACAddress"] = Util.GetValue(adapter["MACAddress"]);
                item["Speed"] = Util.GetValue(adapter["Speed"]);
                // The defaults keep every key present when no configuration matches.
                // IsConnectedToInternet reads these keys directly.
                item["IPAddress"] = string.Empty;
                item["DefaultIPGateway"] = string.Empty;
                item["DNSServerSearchOrder"] = string.Empty;
                item["DHCPEnabled"] = string.Empty;

                // Adapter and configuration are joined by their shared Index.
                ManagementObjectSearcher configSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Index = " + Util.GetValueInt(adapter["Index"]));
                foreach (ManagementObject config in configSearcher.Get())
                {
                    // If several configurations matched, the last one would win.
                    item["IPAddress"] = Util.GetValue(config["IPAddress"]);
                    item["DefaultIPGateway"] = Util.GetValue(config["DefaultIPGateway"]);
                    item["DNSServerSearchOrder"] = Util.GetValue(config["DNSServerSearchOrder"]);
                    item["DHCPEnabled"] = Util.GetValue(config["DHCPEnabled"]);
                }
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }

        /// <summary>
        /// Conectado quando algum adaptador conectado tem gateway padrão e servidor DNS (nenhum endereço é contatado)
        /// </summary>
        public static List<Dictionary<string, string>> IsConnectedToInternet()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> item = new Dictionary<string, string>();

            // Any stops at the first qualifying adapter. With no connected adapter the result is
            // False.
            bool connected = GetDataInternetConnection().Any(adapter => adapter["DefaultIPGateway"] != string.Empty && adapter["DNSServerSearchOrder"] != string.Empty);
            item["IsConnected"] = connected.ToString();
            item["DIV"] = "DIV";
            results.Add(item);
            return results;
        }
    }
}
