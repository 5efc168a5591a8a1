using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    // Backup do Windows (agenda no registro, eventos do canal Microsoft-Windows-Backup), Rescue and Recovery,
    // OneKey Recovery e a mídia de recuperação da Evritra.
    public class BackupTests
    {
        const string Schedule = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsBackup\ScheduleParams";
        /// <summary>
        /// Os32 is the path without WoW6432Node. Install writes only there.
        /// </summary>
        const string Wow = @"SOFTWARE\WoW6432Node\Evritra\", Os32 = @"SOFTWARE\Evritra\";

        // Instala o programa da Evritra na visão de 32 bits do Windows (SOFTWARE\Evritra), sem o da WoW6432Node.
        static void Install(string software, string folder)
        {
            var reg = Host.Registry;
            // Both views are deleted first, so the program counts as installed only through the
            // 32-bit path written below.
            Registry.LocalMachine.DeleteSubKeyTree(Wow + software, false);
            Registry.LocalMachine.DeleteSubKeyTree(Os32 + software, false);
            // A null folder leaves the program uninstalled. Otherwise the folder goes in the
            // default value of the Path subkey.
            if (folder != null)
                Registry.LocalMachine.CreateSubKey(Os32 + software + @"\Path").SetValue("", folder);
        }

        [Fact]
        public void BackupInformationAndRecoveryMedia()
        {
            Host.Fresh();
            Install("RnR", "/opt/evritra/RnR");
            Registry.LocalMachine.CreateSubKey(Os32 + @"RnR\InstallInfo").SetValue("RnRVersion", "4.52.0021");
            Install("RecoveryMedia", "/opt/evritra/Recovery Media");
            Registry.LocalMachine.CreateSubKey(Schedule + @"\TargetDevice").SetValue("PresentableName", "Backup (E:)");
            // The time is local because AddEvent stores it in UTC and the expected text is local,
            // e.g. "12/06/2026 19:41:37".
            DateTime success = new DateTime(2026, 12, 6, 19, 41, 37, DateTimeKind.Local);
            BusinessHost.AddEvent("Microsoft-Windows-Backup", 4, success, 6044);
            // A week after the ID 4 event comes an ID 5 event. LastBackup must still be the ID 4
            // time, while LastBackupResult follows the later event.
            BusinessHost.AddEvent("Microsoft-Windows-Backup", 5, success.AddDays(7), 6044);

            var windows = WMIController.GetWindowsBackupInformation();
            Assert.Equal("True", windows["Configured"]);
            Assert.Equal(success.ToString("MM/dd/yyyy HH:mm:ss", new CultureInfo("en-US")), windows["LastBackup"]);
            Assert.Equal("Failed", windows["LastBackupResult"]);

            var rnr = Assert.Single(WMIController.GetRnRInformation());
            Assert.Equal(new[] { "True", "/opt/evritra/RnR", "4.52.0021" }, new[] { rnr["Installed"], rnr["Path"], rnr["Version"] });
            // Windows Backup must come before Rescue and Recovery.
            Assert.Equal(new[] { "Windows Backup", "Rescue and Recovery" }, WMIController.GetBackupData().Select(r => r["Name"]));

            var media = WMIController.GetRecoveryMediaPath();
            Assert.Equal(Path.Combine("/opt/evritra/Recovery Media", "RecoveryMedia.exe"), media[0]["Path"]);

            Registry.LocalMachine.DeleteSubKeyTree(Schedule, false);
            // Without the schedule key, Windows Backup counts as not configured.
            Assert.Equal("False", WMIController.GetWindowsBackupInformation()["Configured"]);
        }

        [Fact]
        public void RunOKROpensOneKeyRecovery()
        {
            Host.Fresh();
            Install("OKR", null);
            // RunOKR reports lowercase "true"/"false", unlike the "True"/"False" of the backup
            // information.
            Assert.Equal("false", Assert.Single(WMIController.RunOKR())["Run"]);

            Install("OKR", StubPrograms.Folder);
            Assert.Equal("true", Assert.Single(WMIController.RunOKR())["Run"]);
            // Launched holds the programs started from the stub folder, so this proves the
            // executable was run and not only found.
            Assert.Contains("OneKeyRecovery.exe", StubPrograms.Launched("OneKeyRecovery.exe"));
        }
    }
}
