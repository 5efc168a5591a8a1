using System;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // garantia (datas por número de série em SOFTWARE\Evritra\Warranty) e registro do produto.
    public class WarrantyTests
    {
        /// <summary>
        /// Warranty dates sit under a subkey named by serial number. TST0001 matches the BIOS
        /// serial.
        /// </summary>
        const string Warranty = @"SOFTWARE\Evritra\Warranty\TST0001", Registration = @"SOFTWARE\Evritra\Registration";

        [Fact]
        public void WarrantyOfThisSerial()
        {
            var reg = Host.Registry;
            Fresh(Inst("Win32_BIOS", "SerialNumber", "TST0001"));
            // The end date is 65 days ahead, so the warranty is valid. The Warranty field returns
            // the stored end date as is.
            string end = DateTime.Today.AddDays(65).ToString("yyyy-MM-dd");
            using (var key = Registry.LocalMachine.CreateSubKey(Warranty))
            {
                key.SetValue("StartDate", "2025-03-10");
                key.SetValue("EndDate", end);
            }

            var warranty = WMIController.GetWarranty();
            Assert.Equal(new[] { "TST0001", "2025-03-10", end, "True" },
                new[] { warranty[0]["SerialNumber"], warranty[0]["StartDate"], warranty[0]["Warranty"], warranty[0]["ValidWarranty"] });
        }

        [Fact]
        public void ProductRegistration()
        {
            var reg = Host.Registry;
            Host.Fresh();
            // Both the WoW6432Node key and the plain key are cleared, so only the values written
            // here are read.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WoW6432Node\Evritra\Registration", false);
            Registry.LocalMachine.DeleteSubKeyTree(Registration, false);
            // The default value of the Path subkey points to the stub programs folder.
            // Registration.exe is launched from that folder.
            Registry.LocalMachine.CreateSubKey(Registration + @"\Path").SetValue("", StubPrograms.Folder);
            using (var key = Registry.LocalMachine.CreateSubKey(Registration))
            {
                // A DWord of 1 is reported as Registered "True".
                key.SetValue("Registered", 1, RegistryValueKind.DWord);
                key.SetValue("RegistrationDate", "2025-03-12");
            }

            var data = WMIController.GetProductRegistrationData();
            Assert.Equal(new[] { "True", "True", "2025-03-12" }, new[] { data[0]["Installed"], data[0]["Registered"], data[0]["RegistrationDate"] });

            WMIController.RunProductRegistrationTool();
            Assert.Contains("Registration.exe", StubPrograms.Launched("Registration.exe"));
        }
    }
}
