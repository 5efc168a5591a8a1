using System.Linq;
using Business;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // gerenciador de dispositivos (e o seu alerta) e leitor de impressão digital.
    public class DevicesTests
    {
        const string Sensor = "Validity Fingerprint Sensor";

        static string Device(string name, string status, string errorCode)
        {
            // DeviceID is "USB\" plus the name with its spaces removed.
            return Inst("Win32_PnPEntity", "Name", name, "DeviceID", "USB\\" + name.Replace(" ", ""), "Description", name, "Status", status, "ConfigManagerErrorCode:uint32", errorCode);
        }

        static string Driver(string deviceClass)
        {
            return Inst("Win32_PnPSignedDriver", "DeviceName", Sensor, "Description", "Fingerprint sensor", "DeviceClass", deviceClass, "Caption", Sensor);
        }

        static void NoFingerprintSoftware()
        {
            var reg = Host.Registry;
            // Clears every registry mark of fingerprint software, so each check starts from "not
            // installed". false avoids an exception when a key is absent.
            foreach (var key in new[] { @"SOFTWARE\Authentec", @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\ctlcntrv.exe",
                                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ctlcntrv.exe", @"SOFTWARE\IBM\UVM",
                                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Control Panel\Cpls" })
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void GetDeviceManager_OnlyDevicesWithProblem_AndItsAlert()
        {
            // Only the device with Status Error is listed, with its ConfigManagerErrorCode; the OK
            // keyboard is filtered out.
            Fresh(Device("Integrated Camera", "Error", "28"), Device("Keyboard", "OK", "0"));
            var devices = WMIController.GetDeviceManager();
            Assert.Equal("Integrated Camera", Assert.Single(devices)["Name"]);
            Assert.Equal("28", devices[0]["ErrorCode"]);
            Assert.Equal("DeviceManager", Assert.Single(AlertController.GetAlert("DeviceManager"))["Id"]);

            // Once no device has a problem, the DeviceManager alert is gone too.
            Fresh(Device("Keyboard", "OK", "0"));
            Assert.Empty(WMIController.GetDeviceManager());
            Assert.Empty(AlertController.GetAlert("DeviceManager"));
        }

        [Fact]
        public void GetFingerPrint_ErrorDevice_Driver_None()
        {
            NoFingerprintSoftware();
            // A sensor in error with a BIOMETRIC driver is reported as DISABLED, not as missing.
            Fresh(Device(Sensor, "Error", "22"), Driver("BIOMETRIC"));
            Assert.True(FingerPrintBusiness.HaveFingerPrinter());
            Assert.Equal("DISABLED", Assert.Single(FingerPrintBusiness.GetFingerPrint())["Status"]);

            Fresh(Device(Sensor, "OK", "0"), Driver("BIOMETRIC"));
            var ok = Assert.Single(FingerPrintBusiness.GetFingerPrint());
            Assert.Equal("OK", ok["Status"]);
            Assert.Equal(Sensor, ok["Name"]);
            // "False" as a string, because NoFingerprintSoftware removed the keys.
            Assert.Equal("False", ok["IsSoftwareInstaled"]);

            // With no sensor at all, GetFingerPrint still returns one row, NOT INSTALLED.
            Fresh();
            Assert.False(FingerPrintBusiness.HaveFingerPrinter());
            Assert.Equal("NOT INSTALLED", Assert.Single(FingerPrintBusiness.GetFingerPrint())["Status"]);
        }

        [Fact]
        public void TestSoftwareInstall_TrueSuiteOnEdge_ProtectorSuiteElsewhere()
        {
            NoFingerprintSoftware();
            // The Edge model with no TrueSuite key reports "False".
            Fresh(Inst("Win32_ComputerSystemProduct", "Name", "1141A23", "Version", "ThinkPad Edge E420"));
            Assert.Equal("False", FingerPrintBusiness.TestSoftwareInstall()["isSoftwareInstall"]);

            // TBA_HOME already ends in a backslash, and the expected path is TBA_HOME followed by
            // Appname.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Authentec\TrueSuite"))
            {
                key.SetValue("TBA_HOME", @"C:\Program Files\TrueSuite\");
                key.SetValue("Appname", "TrueSuite.exe");
            }
            var trueSuite = FingerPrintBusiness.TestSoftwareInstall();
            Assert.Equal("TrueSuite", trueSuite["Software"]);
            Assert.Equal(@"C:\Program Files\TrueSuite\TrueSuite.exe", trueSuite["PathSoftware"]);
            Assert.Equal("true", trueSuite["CanLaunch"]);

            // The same lookup on a T480 goes by the ctlcntrv.exe App Paths key. A backslash is
            // added between Path and the exe name.
            Fresh(Inst("Win32_ComputerSystemProduct", "Name", "20L5CTO1WW", "Version", "ThinkPad T480"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ctlcntrv.exe"))
                key.SetValue("Path", @"C:\Program Files\Protector Suite");
            var protector = FingerPrintBusiness.TestSoftwareInstall();
            Assert.Equal("True", protector["isSoftwareInstall"]);
            Assert.Equal(@"C:\Program Files\Protector Suite\ctlcntrv.exe", protector["PathSoftware"]);
            // The registry outlives the test, so the keys are removed again here.
            NoFingerprintSoftware();
        }

        [Fact]
        public void GetAlertFingerPrint_NotSupported_NotInstalled_Disabled()
        {
            Fresh();
            // Order of checks: no sensor gives FPNotSupported, a sensor without a driver gives
            // FPNotInstaled, and an error sensor with a driver gives FPDisabled.
            Assert.Equal("FPNotSupported", Assert.Single(WMIPerformance.GetAlertFingerPrint())["Name"]);

            Fresh(Device(Sensor, "OK", "0"));
            Assert.Equal("FPNotInstaled", Assert.Single(WMIPerformance.GetAlertFingerPrint())["Name"]);

            Fresh(Device(Sensor, "Error", "22"), Driver("BIOMETRIC"));
            var alert = Assert.Single(WMIPerformance.GetAlertFingerPrint());
            Assert.Equal("FPDisabled", alert["Name"]);
            Assert.Equal(Sensor, alert["DeviceName"]);
        }
    }
}
