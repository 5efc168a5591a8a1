using System;
using Microsoft.Win32;
using RenvoVel;
using TaskSchdlr;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // os alertas de AlertController.GetAlert, cada um com o problema no PC de teste e sem ele.
    public class AlertTests
    {
        /// <summary>
        /// The Evritra keys are cleared in both the plain and the WoW6432Node view, so a value left
        /// in either by an earlier test cannot hide an alert.
        /// </summary>
        const string Evritra = @"SOFTWARE\Evritra\", Wow = @"SOFTWARE\WoW6432Node\Evritra\";

        // Um alerta, da categoria e tela dadas, com o problema; nenhum depois de fix() o resolver.
        static void Alert(string category, string module, Action fix)
        {
            // Exactly one alert must be returned while the problem is present; none or two both
            // fail.
            var a = Assert.Single(AlertController.GetAlert(category));
            Assert.Equal(new[] { category, module }, new[] { a["Category"], a["Module"] });
            // The same category is asked again after the fix, so each test checks both sides of
            // the alert condition.
            fix();
            Assert.Empty(AlertController.GetAlert(category));
        }

        // Valor na chave de HKLM; value null apaga a chave.
        static void Reg(string key, string name, object value)
        {
            var reg = Host.Registry;
            // Deleting first, without throwing when the key is missing, drops any other values an
            // earlier test left in the key.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            if (value != null)
                using (var k = Registry.LocalMachine.CreateSubKey(key))
                    k.SetValue(name, value);
        }

        [Fact]
        public void Backup()
        {
            Host.Fresh();
            // The Windows Backup schedule and Rescue and Recovery in both views are removed, so no
            // backup is configured at all.
            Reg(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\ScheduleParams", null, null);
            Reg(Wow + "RnR", null, null);
            Reg(Evritra + "RnR", null, null);
            Alert("BackupPerformance", "backupScreen",
                () => Reg(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\ScheduleParams", "Frequency", 1));
        }

        [Fact]
        public void Battery()
        {
            Fresh(Inst("Win32_Battery", "Name", "45N1011", "Status", "Degraded"));
            Alert("BatteryPerformance", "batteryScreen",
                () => Fresh(Inst("Win32_Battery", "Name", "45N1011", "Status", "OK")));
        }

        [Fact]
        public void Firewall()
        {
            const string Public = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\PublicProfile";
            Reg(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles", null, null); // sem redes: perfil público ativo
            // EnableFirewall 0 switches the public profile off. It is the only active profile
            // because no networks are known.
            Reg(Public, "EnableFirewall", 0);
            Alert("FirewallPerformance", "firewallScreen", () => Reg(Public, "EnableFirewall", 1));
        }

        [Fact]
        public void HardDrive()
        {
            // Size is 1000 bytes. 99 free (9.9%) must give the alert and 100 free (10%) must not,
            // so the limit lies between them.
            Func<string, string> disk = free => Inst("Win32_LogicalDisk", "DeviceID", "C:", "DriveType:uint32", "3", "FreeSpace:uint64", free, "Size:uint64", "1000");
            Fresh(disk("99"));
            Alert("HDFreeSpace", "hardDriveScreen", () => Fresh(disk("100")));
        }

        [Fact]
        public void HardwareScan()
        {
            Host.Fresh();
            Alert("DiagnosticPerformance", "hardwareCheckScreen",
                () => Task.CreateHWSchedule(ScheduleFrequency.Weekly, "12/11/2026 07:00:00"));
        }

        [Fact]
        public void RecoveryMedia()
        {
            // The fix writes only the 32-bit view's Path default value, which is enough to clear
            // the alert.
            Reg(Wow + "RecoveryMedia", null, null);
            Reg(Evritra + "RecoveryMedia", null, null);
            Alert("RecoveryMediaPerformance", "recoveryMediaScreen",
                () => Reg(Evritra + @"RecoveryMedia\Path", "", "/opt/evritra/Recovery Media"));
        }

        [Fact]
        public void SoftwareUpdate()
        {
            const string Auto = @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
            Host.Fresh();
            // AUOptions 1 must give the alert and 4 must clear it.
            Reg(Auto, "AUOptions", 1);
            Alert("SoftwareUpdatePerformance", "latestUpdatesScreen", () => Reg(Auto, "AUOptions", 4));
        }

        [Fact]
        public void VirusProtection()
        {
            // AntiVirusProduct em root\SecurityCenter2: o texto fecha root\cimv2 e abre esse namespace no wmi.xml de Fresh.
            const string Center = "</namespace><namespace name=\"root\\SecurityCenter2\"><class name=\"AntiVirusProduct\"/>";
            // The namespace is declared with no AntiVirusProduct instance, which must give the
            // alert.
            Fresh(Center);
            Alert("VirusProtectionPerformance", "virusScreen",
                () => Fresh(Center + Inst("AntiVirusProduct", "displayName", "Windows Defender", "productState:uint32", "397568")));
        }

        [Fact]
        public void Warranty()
        {
            Fresh(Inst("Win32_BIOS", "SerialNumber", "ALR0001"));
            // An end date of yesterday gives the alert. One of today does not, so the end day
            // itself still counts as covered.
            Reg(Evritra + @"Warranty\ALR0001", "EndDate", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Alert("WarrantyPerformance", "warrantyScreen",
                () => Reg(Evritra + @"Warranty\ALR0001", "EndDate", DateTime.Today.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void ProductRegistration()
        {
            Reg(Wow + "Registration", null, null);
            Reg(Evritra + "Registration", "Registered", 0);
            Alert("ProductRegistrationPerformance", "productRegistrationScreen",
                () => Reg(Evritra + "Registration", "Registered", 1));
        }

        [Fact]
        public void UnknownCategory_Erro()
        {
            // An unknown category yields a single entry holding only an ERRO text, not an
            // exception.
            Assert.StartsWith("Value cannot be null", Assert.Single(AlertController.GetAlert("NoSuchCategory"))["ERRO"]);
        }
    }
}
