using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    public class SystemInfoTests
    {
        /// <summary>
        /// The non-matching records are there on purpose: the USB Root Hub is not a keyboard, and
        /// WAN Miniport is not physical. The antivirus lives under SecurityCenter2, not cimv2.
        /// </summary>
        const string Wmi = @"<wmi>
  <namespace name='root\cimv2'>
    <instance class='Win32_CDROMDrive'><p name='Caption'>HL-DT-ST DVDRAM</p><p name='Drive'>E:</p></instance>
    <instance class='Win32_DesktopMonitor'><p name='Caption'>Generic PnP Monitor</p><p name='ScreenWidth' type='uint32'>1366</p></instance>
    <instance class='Win32_DiskDrive'><p name='Caption'>WDC WD5000</p><p name='Size' type='uint64'>500105249280</p></instance>
    <instance class='Win32_Keyboard'><p name='Caption'>Enhanced (101- or 102-key)</p><p name='Layout'>00000416</p></instance>
    <instance class='Win32_PnPEntity'><p name='Caption'>HID Keyboard Device</p><p name='PNPClass'>Keyboard</p></instance>
    <instance class='Win32_PnPEntity'><p name='Caption'>USB Root Hub</p><p name='PNPClass'>USB</p></instance>
    <instance class='Win32_BaseBoard'><p name='Product'>20L5CTO1WW</p><p name='Manufacturer'>LENOVO</p></instance>
    <instance class='Win32_PointingDevice'><p name='Caption'>UltraNav</p><p name='NumberOfButtons' type='uint8'>3</p></instance>
    <instance class='Win32_NetworkAdapter'><p name='Caption'>Intel Ethernet</p><p name='PhysicalAdapter' type='boolean'>true</p></instance>
    <instance class='Win32_NetworkAdapter'><p name='Caption'>WAN Miniport</p><p name='PhysicalAdapter' type='boolean'>false</p></instance>
    <instance class='Win32_Processor'><p name='Name'>Intel Core i5</p><p name='NumberOfCores' type='uint32'>4</p><p name='MaxClockSpeed' type='uint32'>2400</p></instance>
    <instance class='Win32_SoundDevice'><p name='Caption'>Realtek High Definition Audio</p></instance>
    <instance class='Win32_StartupCommand'><p name='Caption'>OneDrive</p><p name='Command'>OneDrive.exe /background</p></instance>
    <instance class='Win32_VideoController'><p name='Caption'>Intel UHD 620</p><p name='AdapterRAM' type='uint32'>1073741824</p></instance>
  </namespace>
  <namespace name='root\SecurityCenter2'>
    <instance class='AntiVirusProduct'><p name='displayName'>Windows Defender</p><p name='productState' type='uint32'>397584</p></instance>
  </namespace>
</wmi>";

        /// <summary>
        /// Each of these lists starts with a record whose DIV key holds "DIV", and the value is
        /// read from that same first record.
        /// </summary>
        static string Value(List<Dictionary<string, string>> records, string key)
        {
            Assert.Equal("DIV", records[0]["DIV"]);
            return records[0][key];
        }

        [Fact]
        public void EverySystemInfoCallReadsTheHost()
        {
            var reg = Host.Registry;
            var culture = CultureInfo.CurrentCulture;
            // The n2 output depends on the current culture. With the invariant culture,
            // 500105249280 / 1024^3 shows as "465.76".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // "n2" dos tamanhos
            try
            {
                File.WriteAllText(Path.Combine(Host.Fresh(), "wmi.xml"), Wmi);
                // This uninstall entry must show up as program Lorrilia SysInfo Test, version
                // 1.2.3.
                using (var program = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\LorriliaSysInfoTest"))
                {
                    program.SetValue("DisplayName", "Lorrilia SysInfo Test");
                    program.SetValue("DisplayVersion", "1.2.3");
                }
                using (var browsers = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    // The default value names the default browser's subkey, which makes IsDefault
                    // True. Path is the quoted part of the open command, without its arguments.
                    browsers.SetValue("", "LorriliaBrowser.exe");
                    using (var browser = browsers.CreateSubKey("LorriliaBrowser.exe"))
                    {
                        browser.SetValue("", "Lorrilia Browser");
                        browser.CreateSubKey(@"shell\open\command").SetValue("", "\"C:\\Browser\\browser.exe\" --new");
                    }
                }

                var antivirus = WMIController.GetSystemInfoAntivirus();   // productState 0x061110: ligado, definições desatualizadas
                Assert.Equal("Windows Defender", Value(antivirus, "Name"));
                Assert.Equal("True", antivirus[0]["Enabled"]);
                Assert.Equal("False", antivirus[0]["UpToDate"]);
                Assert.Equal("E:", Value(WMIController.GetSystemInfoCdRomDrive(), "Drive"));
                Assert.Equal("1366", Value(WMIController.GetSystemInfoMonitor(), "ScreenWidth"));
                Assert.Equal("465.76 GB", Value(WMIController.GetSystemInfoHardDrive(), "Size"));
                var programs = WMIController.GetSystemInfoInstalledPrograms();
                Assert.Contains(programs, p => p["Name"] == "Lorrilia SysInfo Test" && p["Version"] == "1.2.3");
                Assert.Equal("00000416", Value(WMIController.GetSystemInfoKeyboard(), "Layout"));
                // Only PnP entities of class Keyboard count, so the USB Root Hub is left out.
                Assert.Equal("HID Keyboard Device", Assert.Single(WMIController.GetSystemInfoInputDevices32())["Name"]);
                Assert.Equal("20L5CTO1WW", Value(WMIController.GetSystemInfoMotherboard(), "Name"));
                Assert.Equal("3", Value(WMIController.GetSystemInfoMouse(), "NumberOfButtons"));
                // Only physical adapters are listed.
                Assert.Equal("Intel Ethernet", Assert.Single(WMIController.GetSystemInfoNetworkCard())["Name"]);
                // MaxClockSpeed 2400 MHz becomes "2.40 GHz".
                Assert.Equal("2.40 GHz", Value(WMIController.GetSystemInfoProcessors(), "Speed"));
                Assert.Equal("Realtek High Definition Audio", Value(WMIController.GetSystemInfoSoundCard(), "Name"));
                Assert.Equal("OneDrive.exe /background", Value(WMIController.GetSystemInfoStartupPrograms(), "Command"));
                // AdapterRAM 1073741824 bytes / 1024 / 1024 = 1024 MB.
                Assert.Equal("1024 MB", Value(WMIController.GetSystemInfoVideoCard(), "Memory"));
                Assert.Contains(WMIController.GetSystemInfoWebBrowsers(),
                    b => b["Name"] == "Lorrilia Browser" && b["Path"] == @"C:\Browser\browser.exe" && b["IsDefault"] == "True");
            }
            finally
            {
                // The culture is restored even when an assertion fails, so later tests format with
                // their own culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetCPUListsTheProcessors()
        {
            File.WriteAllText(Path.Combine(Host.Fresh(), "wmi.xml"), Wmi);

            // GetCPUs returns the raw WMI values, with no GHz formatting.
            var cpu = Assert.Single(WMIController.GetCPUs());
            Assert.Equal("Intel Core i5", cpu["Name"]);
            Assert.Equal("4", cpu["NumberOfCores"]);
            Assert.Equal("2400", cpu["MaxClockSpeed"]);
        }
    }
}
