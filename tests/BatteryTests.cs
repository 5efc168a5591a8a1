using System;
using System.Linq;
using Business;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // dados das baterias (GetBatteryData32), Power Manager instalado e o caminho do software.
    public class BatteryTests
    {
        const string PwmUi = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe";
        /// <summary>
        /// This is a Windows path even under Mono. It is only stored and compared as a string,
        /// never opened.
        /// </summary>
        const string PmPath = @"C:\Program Files\Lenovo\Power Manager\pwmui.exe";

        static void NoPowerManager()
        {
            var reg = Host.Registry;
            // App Paths and both Evritra views are removed, so no registry route can find Power
            // Manager.
            Registry.LocalMachine.DeleteSubKeyTree(PwmUi, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Evritra\PWRMGRV", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WoW6432Node\Evritra\PWRMGRV", false);
        }

        static void Batteries(string model = "ThinkPad T480")
        {
            // WMI datetime text for two months ago, e.g. "20261006000000.000000-000".
            string installed = DateTime.Today.AddMonths(-2).ToString("yyyyMMdd") + "000000.000000-000";
            // Capacity is FullChargeCapacity over DesignCapacity: 45600/57000 = 80% for the first
            // battery and 9280/23200 = 40% for the second.
            Fresh(Inst("Win32_ComputerSystemProduct", "Version", model),
                  Inst("Win32_Battery", "DeviceID", "123SANYO45N1001", "Name", "45N1001", "Status", "OK", "DesignCapacity:uint32", "57000",
                       "FullChargeCapacity:uint32", "45600", "EstimatedChargeRemaining:uint16", "80", "InstallDate:datetime", installed),
                  Inst("Win32_Battery", "DeviceID", "456LGC45N1011", "Name", "45N1011", "Status", "Degraded", "DesignCapacity:uint32", "23200",
                       "FullChargeCapacity:uint32", "9280", "EstimatedChargeRemaining:uint16", "15"));
        }

        [Fact]
        public void GetBatteryData_WithWarranty_IdeaWithout()
        {
            Batteries();
            using (var key = Registry.LocalMachine.CreateSubKey(PwmUi))
                key.SetValue("", PmPath);
            var data = WMIController.GetBatteryData32();
            Assert.Equal(2, data.Count);
            Assert.Equal("45N1001", data[0]["DeviceName"]);
            Assert.Equal("123SANYO45N1001", data[0]["BarCodingNumber"]);
            Assert.Equal("80", data[0]["Capacity"]);
            Assert.Equal("80", data[0]["AtualCharge"]);
            // Warranty is the install date plus 12 months. The second battery has no InstallDate
            // and must report ValidWarranty false.
            Assert.Equal(DateTime.Today.AddMonths(-2).AddMonths(12).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), data[0]["Warranty"]);
            Assert.Equal("true", data[0]["ValidWarranty"]);
            Assert.Equal("40", data[1]["Capacity"]);
            Assert.Equal("false", data[1]["ValidWarranty"]);

            Batteries("IdeaPad S145");
            var idea = WMIController.GetBatteryData32();
            Assert.Equal(2, idea.Count);
            // With an IdeaPad model, Warranty must be empty.
            Assert.Equal("", idea[0]["Warranty"]);
            Assert.Equal("Degraded", idea[1]["Condition"]);
            // Power Manager is removed again so later tests start without it.
            NoPowerManager();
        }

        [Fact]
        public void IsInstalledPM_AndPathSoftware()
        {
            Batteries();
            NoPowerManager();
            Assert.False(BatteryBusiness.IsInstalledPM());

            // The Path default value in the 32-bit Evritra view alone must count as installed.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\PWRMGRV\Path"))
                key.SetValue("", @"C:\PwrMgr");
            Assert.True(BatteryBusiness.IsInstalledPM());
            var data = BatteryBusiness.GetBatteryData();
            BatteryBusiness.WorkarroundPathSoftware(data);
            // Without an App Paths entry, the path is the Evritra folder joined with pwmui.exe.
            Assert.Equal(System.IO.Path.Combine(@"C:\PwrMgr", "pwmui.exe"), data[0]["PathSoftware"]);

            using (var key = Registry.LocalMachine.CreateSubKey(PwmUi))
                key.SetValue("", PmPath);
            // Once the App Paths entry exists, it must win over the Evritra folder for every
            // battery.
            BatteryBusiness.WorkarroundPathSoftware(data);
            Assert.All(data, d => Assert.Equal(PmPath, d["PathSoftware"]));
            NoPowerManager();
        }
    }
}
