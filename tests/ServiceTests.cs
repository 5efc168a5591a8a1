using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // O LORRILIAService, os monitores, as chamadas que passam pelo LorriliaService32 (dispositivos de entrada, bateria) e o FocusWindow.
    public class ServiceTests
    {
        // bin/ da raiz: os programas (LORRILIAService.exe, LorriliaService32.exe...) e os stand-ins de stubs/bin.
        static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        static ServiceTests()
        {
            // Reading Host.Registry sets MONO_REGISTRY_PATH, which child processes inherit along
            // with PATH.
            var reg = Host.Registry;
            // Unix ':' separator. bin goes first so its programs are found before any others on
            // PATH.
            Environment.SetEnvironmentVariable("PATH", Bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        static Process Start(string exe, string args = "")
        {
            // Output is redirected so Service and the monitor test can read it.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        // Saída do serviço, com os valores hexadecimais decodificados ("Chave:::valor").
        static List<string> Service(string args)
        {
            using (var p = Start("LORRILIAService.exe", args))
            {
                // All output is read before WaitForExit so a full pipe cannot block the child.
                var lines = p.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                p.WaitForExit();
                // This splits on the first ::: only. ERRO values are plain text; the others are
                // hex pairs decoded as UTF-8, e.g. "4F4B" gives "OK".
                return lines.Select(l => l.TrimEnd('\r').Split(new[] { ":::" }, 2, StringSplitOptions.None))
                    .Select(kv => kv[0] + ":::" + (kv[0] == "ERRO" ? kv[1] : Encoding.UTF8.GetString(Enumerable.Range(0, kv[1].Length / 2)
                        .Select(i => Convert.ToByte(kv[1].Substring(i * 2, 2), 16)).ToArray()))).ToList();
            }
        }

        static void Key(string key, bool present, string name = "", object value = null)
        {
            // The key is deleted first so a present key holds only the given value. A missing key
            // is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            if (present)
                using (var k = Registry.LocalMachine.CreateSubKey(key))
                    k.SetValue(name, value);
        }

        const string PwmUi = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe";

        [Fact]
        public void ServicePrintsHexRowsErrorsAndTasks()
        {
            var dir = Fresh(Inst("Win32_OperatingSystem", "Caption", "Microsoft Windows 10 Pro", "BuildNumber", "19045"));
            var os = Service("WMI WMIController GetSystemInfoOperatingSystem");
            Assert.Contains("Name:::Microsoft Windows 10 Pro", os);
            Assert.Contains("BuildNumber:::19045", os);
            // Each row ends with a DIV:::DIV line.
            Assert.Equal("DIV:::DIV", os.Last());
            Assert.Equal(new[] { "ERRO:::No args was passed." }, Service(""));
            Assert.Equal(new[] { "ERRO:::MethodType not equal a WMI." }, Service("FOO"));
            // An unknown method still gives exactly one ERRO line.
            Assert.StartsWith("ERRO:::", Assert.Single(Service("WMI WMIController NoSuchMethod")));

            // -initialize looks up the install folder under App Paths. It prints nothing and
            // writes three task files.
            Key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LORRILIA.exe", true, "Path", "/opt/lorrilia");
            var tasks = Path.Combine(dir, "tasks", "LORRILIA");
            Assert.Empty(Service("-initialize"));
            // An ordinal sort keeps the expected order independent of culture.
            Assert.Equal(new[] { "LORRILIA3RebootsCount.xml", "LORRILIA72Hours.xml", "LORRILIAFirstHardwareScan.xml" },
                Directory.GetFiles(tasks).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            // CreateHWSchedule é [UACMethod]: como root (administrador) roda sem relançar
            Service("WMI WMIController CreateHWSchedule 2 \"12/11/2026 07:00:00\"");
            Assert.Contains("Result:::1", Service("WMI WMIController CheckHWScheduleEnabled"));
            Service("-finalize");
            // -finalize removes every task, including the hardware schedule.
            Assert.Empty(Directory.GetFiles(tasks));
        }

        [Fact]
        public void Service32Jobs_BatteryInputDevicesAndAlerts()
        {
            Fresh(Inst("Win32_ComputerSystemProduct", "Vendor", "LENOVO", "Name", "20L5", "Version", "ThinkPad T480"),
                Inst("Win32_Battery", "DeviceID", "6245SMP01AV445", "Name", "01AV445", "Status", "OK"),
                Inst("Win32_Battery", "DeviceID", "2116SMP01AV452", "Name", "01AV452", "Status", "Degraded"),
                Inst("Win32_PnPEntity", "Caption", "Standard PS/2 Keyboard", "PNPClass", "Keyboard", "DeviceID", @"ACPI\LEN0071\4&2A5F"));
            // The default value of pwmui.exe's App Paths key becomes PathSoftware on each battery
            // row.
            Key(PwmUi, true, "", @"C:\PM\pwmui.exe");

            var data = WMIController.GetBatteryData();
            Assert.Equal(new[] { "01AV445", "01AV452" }, data.Select(b => b["DeviceName"]));
            Assert.Equal(@"C:\PM\pwmui.exe", data[0]["PathSoftware"]);
            Assert.Equal("DIV", data[0].Keys.Last());
            Assert.Equal(new[] { "01AV445", "01AV452" }, WMIController.GetSystemInfoBattery().Select(b => b["Name"]));
            var input = Assert.Single(WMIController.GetSystemInfoInputDevices());
            Assert.Equal(@"ACPI\LEN0071\4&2A5F", input["DeviceID"]);
            var alert = Assert.Single(WMIPerformance.GetAlertsBattery());
            // Only the Degraded battery produces an alert.
            Assert.Equal(new[] { "01AV452", "Degraded" }, new[] { alert["DeviceName"], alert["Status"] });

            // Sem o Power Manager, GetBatteryData32 dá a linha "não instalado"
            Key(PwmUi, false);
            // The App Paths key and both PWRMGRV keys must all be gone for the not-installed row.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WoW6432Node\Evritra\PWRMGRV", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Evritra\PWRMGRV", false);
            var none = Assert.Single(WMIController.GetBatteryData32());
            Assert.Equal(new[] { "false", "-1" }, new[] { none["BatterySoftwareInstaled"], none["ID"] });

            // O LorriliaService32 falha (WMI sem a classe do produto): a bateria do SystemInfo traz o ERRO dele
            Wmi("Win32_Battery");
            Assert.StartsWith("Invalid class", Assert.Single(WMIController.GetSystemInfoBattery())["ERRO"]);
        }

        [Fact]
        public void FocusWindow_FindsTheXWindowByTitle()
        {
            // This takes the first display from :90 without an X lock file, so no running server
            // is reused.
            int display = Enumerable.Range(90, 50).First(n => !File.Exists("/tmp/.X" + n + "-lock"));
            var old = Environment.GetEnvironmentVariable("DISPLAY");
            using (var x = Process.Start("Xvfb", ":" + display))
            {
                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
                Process msg = null;
                try
                {
                    // It waits up to 5 s for the Xvfb socket before starting a client.
                    for (int i = 0; i < 50 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                        System.Threading.Thread.Sleep(100);
                    msg = Process.Start("xmessage", "-title LorriliaFocusTest hello");
                    var found = "";
                    // The check is retried for up to 5 s because xmessage may not have its window
                    // up yet.
                    for (int i = 0; i < 50 && found != "True"; i++, System.Threading.Thread.Sleep(100))
                        found = WMIController.FocusWindow("LorriliaFocusTest")[0]["Result"];
                    Assert.Equal("True", found);
                    Assert.Equal("False", WMIController.FocusWindow("NoSuchWindow")[0]["Result"]);
                }
                finally
                {
                    // The client is killed before the server, and DISPLAY is restored for later
                    // tests.
                    if (msg != null) msg.Kill();
                    x.Kill();
                    Environment.SetEnvironmentVariable("DISPLAY", old);
                }
            }
        }

        [Fact]
        public void Monitors_PrintFiguresEverySecond()
        {
            Host.Fresh();
            Wmi("", Inst("Win32_PerfFormattedData_PerfOS_Memory", "AvailableMBytes:uint64", "9421"),
                Inst("Win32_PerfFormattedData_PerfOS_Processor", "Name", "0", "PercentProcessorTime:uint64", "18"));
            // Each entry holds the exe and its first two expected output lines. The memory monitor
            // prints AvailableMBytes and a comma; the processor monitor prints name:::percent,
            // then DIV.
            foreach (var m in new[] { new[] { "MemoryMonitor.exe", "9421,", "9421," }, new[] { "ProcessorMonitor.exe", "0:::18", "DIV:::DIV" } })
                using (var p = Start(m[0]))
                {
                    Assert.Equal(m[1], p.StandardOutput.ReadLine());
                    Assert.Equal(m[2], p.StandardOutput.ReadLine());
                    // The monitor is killed once two lines are read.
                    p.Kill();
                }
        }
    }
}
