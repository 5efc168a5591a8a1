using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // os adaptadores conectados (Win32_NetworkAdapter, NetConnectionStatus 2) com a sua configuração IP.
    public class InternetConnectionTests
    {
        static string Adapter(int index, string name, string status)
        {
            return Inst("Win32_NetworkAdapter", "Index:uint32", index.ToString(), "Name", name, "NetConnectionID", name, "NetConnectionStatus:uint16", status);
        }

        [Fact]
        public void ConnectedAdaptersAndInternet()
        {
            Fresh(Adapter(1, "Ethernet", "7"), Adapter(2, "Wi-Fi", "2"),
                  Inst("Win32_NetworkAdapterConfiguration", "Index:uint32", "1", "DHCPEnabled:boolean", "true"),
                  "<instance class=\"Win32_NetworkAdapterConfiguration\"><p name=\"Index\" type=\"uint32\">2</p><p name=\"DHCPEnabled\" type=\"boolean\">true</p>" +
                  "<p name=\"IPAddress\" type=\"string[]\"><v>10.1.2.3</v><v>fe80::1</v></p><p name=\"DefaultIPGateway\" type=\"string[]\"><v>10.1.2.1</v></p>" +
                  "<p name=\"DNSServerSearchOrder\" type=\"string[]\"><v>10.1.2.1</v></p></instance>");

            var adapters = WMIController.GetDataInternetConnection();
            // Only Wi-Fi (status 2) is returned. Ethernet, at status 7, is dropped.
            Assert.Single(adapters);
            // The IPAddress array items are joined with commas, and the boolean DHCPEnabled comes
            // back as "True".
            Assert.Equal(new[] { "Wi-Fi", "10.1.2.3,fe80::1", "10.1.2.1", "True" },
                new[] { adapters[0]["NetConnectionID"], adapters[0]["IPAddress"], adapters[0]["DefaultIPGateway"], adapters[0]["DHCPEnabled"] });
            Assert.Equal("True", WMIController.IsConnectedToInternet()[0]["IsConnected"]);

            // conectado só à rede local: sem gateway padrão
            Fresh(Adapter(2, "Wi-Fi", "2"), Inst("Win32_NetworkAdapterConfiguration", "Index:uint32", "2", "DHCPEnabled:boolean", "true"));
            Assert.Equal("False", WMIController.IsConnectedToInternet()[0]["IsConnected"]);
        }
    }
}
