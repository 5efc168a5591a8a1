using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Business;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // Windows Update (chave Auto Update e canal WindowsUpdateClient) e o System Update da Evritra (TVSU).
    public class SoftwareUpdateTests
    {
        const string AutoUpdate = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
        const string TvsuWow = @"SOFTWARE\WoW6432Node\Evritra\TVSU", Tvsu32 = @"SOFTWARE\Evritra\TVSU";
        const string Channel = "Microsoft-Windows-WindowsUpdateClient/Operational";

        /// <summary>
        /// en-US pins the '/' date separator, so the expected text does not depend on the machine's
        /// culture.
        /// </summary>
        static string Format(DateTime time) { return time.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US")); }
        static string Product(string version) { return Inst("Win32_ComputerSystemProduct", "Name", "20L5CTO1WW", "Version", version); }

        [Fact]
        public void WindowsUpdateAndSystemUpdate()
        {
            var reg = Host.Registry;
            Fresh(Product("ThinkPad T480"));
            using (var key = Registry.LocalMachine.CreateSubKey(AutoUpdate))
                key.SetValue("AUOptions", 4, RegistryValueKind.DWord);
            using (var key = Registry.LocalMachine.CreateSubKey(AutoUpdate + @"\Results\Install"))
                key.SetValue("LastSuccessTime", "2026-12-10 14:02:11");
            DateTime firstCheck = new DateTime(2026, 12, 9, 10, 30, 5, DateTimeKind.Local), lastCheck = firstCheck.AddDays(1);
            // There are two check events with ID 40, and LastChecked must be the later one.
            AddEvent(Channel, 40, firstCheck, 1420);
            AddEvent(Channel, 40, lastCheck, 1420);
            AddEvent(Channel, 19, lastCheck.AddHours(1), 1420); // instalação, não verificação
            // Only the Wow6432Node key exists, so the path must be read from there.
            Registry.LocalMachine.DeleteSubKeyTree(Tvsu32, false);
            Registry.LocalMachine.CreateSubKey(TvsuWow + @"\Path").SetValue("", "/opt/evritra/System Update");
            Registry.LocalMachine.CreateSubKey(TvsuWow + @"\InstallInfo").SetValue("TVSUVersion", "5.07.0140");

            var wu = Assert.Single(WMIController.GetWindowsUpdateInformation());
            Assert.Equal("True", wu["AutomaticUpdates"]);
            Assert.Equal(Format(lastCheck), wu["LastChecked"]);
            Assert.Equal("2026-12-10 14:02:11", wu["LastInstalled"]);

            // PathTVSU appends tvsu.exe to the default value of the Path key.
            string tvsuExe = Path.Combine("/opt/evritra/System Update", "tvsu.exe");
            Assert.Equal(tvsuExe, SoftwareUpdateBusiness.PathTVSU());
            var tvsu = Assert.Single(WMIController.GetTVSUInformation());
            Assert.Equal(new[] { "True", tvsuExe, "5.07.0140" }, new[] { tvsu["Installed"], tvsu["Path"], tvsu["Version"] });

            var su = WMIController.GetSUData();
            // Windows Update is always listed first, then System Update.
            Assert.Equal(new[] { "Windows Update", "System Update" }, su.Select(r => r["Name"]));

            // IdeaPad: sem System Update, um registro vazio
            Fresh(Product("IdeaPad S145"));
            // On an IdeaPad there is one record with no fields.
            Assert.Empty(Assert.Single(WMIController.GetTVSUInformation()));
        }

        [Fact]
        public void NoSystemUpdateInstalled()
        {
            var reg = Host.Registry;
            Host.Fresh(); // sem o canal do Windows Update
            Registry.LocalMachine.DeleteSubKeyTree(TvsuWow, false);
            Registry.LocalMachine.DeleteSubKeyTree(Tvsu32, false);

            // With neither TVSU key present, the path is empty and Installed is False.
            Assert.Equal("", SoftwareUpdateBusiness.PathTVSU());
            var tvsu = SoftwareUpdateBusiness.GetTVSUInformation();
            Assert.Equal(new[] { "False", "", "" }, new[] { tvsu["Installed"], tvsu["Path"], tvsu["Version"] });
            // Without the Windows Update channel, LastChecked is empty rather than an error.
            Assert.Equal("", SoftwareUpdateBusiness.GetWindowsUpdateInformation()["LastChecked"]);
        }
    }
}
