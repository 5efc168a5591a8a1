using System;
using System.Globalization;
using System.Linq;
using Business;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // Sistema operacional, impressoras, leitor de digital e firewall; pontos de restauração.
    public class SystemInfoBusinessTests
    {
        const string Policy = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\";
        const string Networks = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles";

        /// <summary>
        /// CreationTime is WMI datetime text: 14 March 2026 10:00 becomes
        /// "20260314100000.000000-000".
        /// </summary>
        static string RestorePoint(int sequence, string description, DateTime created)
        {
            return Default("SystemRestore", "SequenceNumber:uint32", sequence.ToString(), "Description", description,
                           "CreationTime:datetime", created.ToString("yyyyMMddHHmmss") + ".000000-000");
        }

        [Fact]
        public void GetOperatingSystem_WmiRegistryUpdateEventAndRestorePoints()
        {
            var reg = Host.Registry;
            Fresh(Inst("Win32_OperatingSystem", "Caption", "Microsoft Windows 10 Pro", "BuildNumber", "19045", "CSName", "LORRILIA-PC",
                       "WindowsDirectory", @"C:\WINDOWS", "SystemDirectory", @"C:\WINDOWS\system32"),
                  Inst("Win32_WinSAT", "WinSPRLevel:real32", "5.9", "GraphicsScore:real32", "6.6", "CPUScore:real32", "7.1"),
                  RestorePoint(7, "Windows Update", DateTime.Now.AddDays(-1)));
            // With AUOptions set to 4, the OS record is expected to report AutomaticUpdates as
            // True.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\"))
                key.SetValue("AUOptions", 4);
            DateTime check = DateTime.Today.AddDays(-2).AddHours(9);
            // This event's time becomes Lastchecked, formatted MM/dd/yyyy HH:mm:ss with en-US
            // rules.
            AddEvent("Microsoft-Windows-WindowsUpdateClient/Operational", 40, check, 100);
            // The restore point data is collected while one restore point exists. The OS record
            // then reports SystemRestoreEnabled as True.
            ConfHistoryRestorePointBusiness.GetRestorePointData();

            var os = Assert.Single(WMIController.GetSystemInfoOperatingSystem());

            Assert.Equal("Microsoft Windows 10 Pro", os["Name"]);
            Assert.Equal("LORRILIA-PC", os["SystemName"]);
            // BaseScore comes from WinSPRLevel and GraphicsAeroSubscore from GraphicsScore.
            // CPUScore is not checked.
            Assert.Equal(new[] { "5.9", "6.6" }, new[] { os["BaseScore"], os["GraphicsAeroSubscore"] });
            Assert.Equal("True", os["AutomaticUpdates"]);
            Assert.Equal(check.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US")), os["Lastchecked"]);
            Assert.Equal("True", os["SystemRestoreEnabled"]);
        }

        [Fact]
        public void RestorePoints_NewAndRemovedInHistory()
        {
            DateTime created = new DateTime(2026, 3, 14, 10, 0, 0);
            Fresh(RestorePoint(1, "Installed Office", created), RestorePoint(2, "Windows Update", created.AddDays(1)));
            // Before any collection run, the history log is empty.
            Assert.Empty(ConfHistoryRestorePointBusiness.GetListStartLastLOG());
            ConfHistoryRestorePointBusiness.GetRestorePointData();
            // The WMI data now holds only point 2, so the second run sees point 1 as removed.
            Wmi("", RestorePoint(2, "Windows Update", created.AddDays(1)));
            ConfHistoryRestorePointBusiness.GetRestorePointData();

            var march = ConfHistoryRestorePointBusiness.GetRestorePointDataByMonth("3", "2026");
            // The month list is newest first: the point created on the 15th comes before the one
            // created on the 14th.
            Assert.Equal(new[] { "Windows Update", "Installed Office" }, march.Select(r => r["Name"]));
            // Dates in the history are MM/dd/yyyy.
            Assert.Equal("03/15/2026", march[0]["Date"]);
            Assert.Equal("Installed Office", Assert.Single(ConfHistoryRestorePointBusiness.GetRestorePointDataByDay("14", "3", "2026"))["Name"]);
            // The removal of point 1 is logged on the day of the second run, with Command set to
            // Remove.
            var today = ConfHistoryRestorePointBusiness.GetRestorePointDataByDay(DateTime.Now.Day.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString());
            Assert.Equal("Remove", Assert.Single(today)["Command"]);
        }

        [Fact]
        public void GetPrinters_FaxLeftOut()
        {
            // Both are printers in WMI, but the fax must not appear. The Default boolean comes
            // back as "True".
            Fresh(Inst("Win32_Printer", "Caption", "HP LaserJet", "DriverName", "HP Universal Printing PCL 6", "DeviceID", "HP LaserJet", "Default:boolean", "true"),
                  Inst("Win32_Printer", "Caption", "Fax", "DriverName", "Microsoft Shared Fax Driver", "DeviceID", "Fax", "Default:boolean", "false"));
            var printer = Assert.Single(WMIController.GetSystemInfoPrinters());
            Assert.Equal("HP LaserJet", printer["Name"]);
            Assert.Equal("HP Universal Printing PCL 6", printer["Model"]);
            Assert.Equal("True", printer["IsDefault"]);
        }

        [Fact]
        public void GetFingerPrint_SystemInfoFromSignedDriver()
        {
            // Neither of these drivers counts as a fingerprint reader, not even the one whose name
            // has FP Sensors.
            Fresh(Inst("Win32_PnPSignedDriver", "DeviceName", "Synaptics FP Sensors (WBF) (PID=00a2)", "Caption", "Synaptics Fingerprint Sensor"),
                  Inst("Win32_PnPSignedDriver", "DeviceName", "Intel Audio", "Caption", "Intel Audio"));
            Assert.Empty(WMIController.GetSystemInfoFingerPrint());

            Fresh(Inst("Win32_PnPSignedDriver", "DeviceName", "Validity Fingerprint Sensor", "Caption", "Validity Sensor", "Manufacturer", "Validity",
                       "DriverName", "vfs5011.sys", "DriverProviderName", "Synaptics", "DriverVersion", "4.5.237.0"));
            var finger = Assert.Single(WMIController.GetSystemInfoFingerPrint());
            // Caption maps to Name, DriverName to Driver and DriverProviderName to DriverProvider.
            Assert.Equal(new[] { "Validity Sensor", "Validity", "vfs5011.sys", "Synaptics", "4.5.237.0" },
                         new[] { finger["Name"], finger["Manufacturer"], finger["Driver"], finger["DriverProvider"], finger["DriverVersion"] });
        }

        [Fact]
        public void GetFirewall_ProfilesFromPolicy()
        {
            var reg = Host.Registry;
            // Both trees are removed first, so values left by other tests don't change the
            // profiles read here.
            Registry.LocalMachine.DeleteSubKeyTree(Policy, false);
            Registry.LocalMachine.DeleteSubKeyTree(Networks, false);
            using (var key = Registry.LocalMachine.CreateSubKey(Policy + "DomainProfile"))
                key.SetValue("EnableFirewall", 0);
            using (var key = Registry.LocalMachine.CreateSubKey(Policy + "StandardProfile"))
                key.SetValue("EnableFirewall", 1);
            // One network profile with Category 1.
            using (var key = Registry.LocalMachine.CreateSubKey(Networks + @"\{6A4C0B1D-0000-4000-8000-000000000001}"))
                key.SetValue("Category", 1);

            var profiles = WMIController.GetSystemInfoFirewall();

            // The order is always Domain, Private, Public, and Private reads StandardProfile.
            // Public has no key at all, yet it is expected to be enabled. With this single
            // Category 1 network, only Private is active.
            Assert.Equal(new[] { "Domain", "Private", "Public" }, profiles.Select(p => p["Profile"]));
            Assert.Equal(new[] { "False", "True", "True" }, profiles.Select(p => p["Enabled"]));
            Assert.Equal(new[] { "False", "True", "False" }, profiles.Select(p => p["Active"]));
        }
    }
}
