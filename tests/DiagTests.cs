using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    public class DiagTests
    {
        /// <summary>
        /// Lines are "module", "device id|name" and "test name|id", joined with CRLF. Optical has a
        /// test but no device, and Memory has a device but no test.
        /// </summary>
        const string Data = "module Storage\r\ndevice nvme0|SAMSUNG MZVLB256\r\ntest SMART Status Test|storage_smart\r\n"
            + "module Cpu\r\ndevice cpu0|Intel Core i5\r\ntest CPU Quick Test|cpu_quick\r\n"
            + "module Optical\r\ntest Optical Read Test|optical_read\r\n" + "module Memory\r\ndevice dimm0|DDR4 8GB\r\n";

        // Um PC novo com o LORRILIA instalado: App Paths\LORRILIA.exe "Path" aponta para <host>/LORRILIA, que tem o
        // stand-in do cli.exe em App/ldiag/x64 (onde o DiagBusiness procura) e o do LORRILIA.exe; ldiag.txt é o que o cli sabe.
        internal static string InstallLorrilia(string ldiagData)
        {
            var reg = Host.Registry;
            var host = Host.Fresh();
            var install = Path.Combine(host, "LORRILIA");
            var cli = Path.Combine(install, "App", "ldiag", "x64");
            Directory.CreateDirectory(cli);
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // The cli goes to App/ldiag/x64 under the install Path written below, where
            // DiagBusiness looks for it.
            File.Copy(Path.Combine(bin, "cli.exe"), Path.Combine(cli, "cli.exe"));
            File.Copy(Path.Combine(bin, "machine", "LORRILIA", "LORRILIA.exe"), Path.Combine(install, "LORRILIA.exe"));
            File.WriteAllText(Path.Combine(host, "ldiag.txt"), ldiagData);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LORRILIA.exe"))
            {
                key.SetValue("Path", install);
                // Flush so the value is on disk before the native registry reader opens the file.
                key.Flush();   // o advapi32 (RegistryClass64) lê o arquivo
            }
            return host;
        }

        [Fact]
        public void ModulesDevicesAndTestsComeFromTheCli()
        {
            InstallLorrilia(Data);

            // Optical não tem dispositivos: fica de fora
            var modules = DiagController.GetModules();
            // Modules keep the file's order; Optical drops out because it has no devices.
            Assert.Equal(new[] { "Storage", "Cpu", "Memory" }, modules.Select(m => m["Token"]));
            // A module row holds only Token and DIV.
            Assert.Equal(new[] { "Token", "DIV" }, modules[0].Keys);
            var device = Assert.Single(DiagController.GetDevices("Storage"));
            Assert.Equal("nvme0", device["Id"]);
            Assert.Equal("SAMSUNG MZVLB256", device["DisplayName"]);
            var test = Assert.Single(DiagController.GetTests("Cpu"));
            Assert.Equal(new[] { "CPU Quick Test", "cpu_quick", "Cpu" }, new[] { test["Name"], test["Id"], test["Token"] });
            // Optical's test is missing because its module was dropped, and Memory has no tests.
            Assert.Equal(new[] { "storage_smart", "cpu_quick" }, DiagController.GetAllTests().Select(t => t["Id"]));
            // GetAllDevices junta os dispositivos de todos os módulos menos Memory
            Assert.Equal(new[] { "nvme0", "cpu0" }, DiagController.GetAllDevices().Select(d => d["Id"]));
        }

        [Fact]
        public void RunDiagReportsProgressAndStopDiagCancels()
        {
            // A unique test id, so a RESULT line left in output.log by another run cannot satisfy
            // the asserts.
            var marker = "run_" + Guid.NewGuid().ToString("N");
            InstallLorrilia("delay 10\r\nmodule Storage\r\ndevice nvme0|SSD\r\ntest Quick|" + marker + "\r\n");
            var console = Console.Out;
            try
            {
                var output = new StringWriter();
                Console.SetOut(output);
                DiagController.RunDiag("-MStorage");
                Assert.Contains("RESULT:::" + marker + ":::PASSED", output.ToString());
                Assert.Contains("FINISHED", output.ToString());
                // RunDiag also writes the cli output to output.log under LocalApplicationData.
                var proxy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA", "log", "output.log");
                Assert.Contains("RESULT:::" + marker + ":::PASSED", File.ReadAllText(proxy));

                // Uma execução lenta, cancelada pelo TryStopDiag ("a" na entrada do cli); ao fim do cli, RETURN
                File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "ldiag.txt"),
                    "delay 1000\r\nmodule Storage\r\ndevice nvme0|SSD\r\ntest Full|storage_full\r\n");
                output = new StringWriter();
                Console.SetOut(output);
                var run = Task.Run(() => DiagController.RunDiag("-MStorage"));
                // Waits up to 10 s for the first PROGRESS, so TryStopDiag hits a cli that is
                // already running.
                for (int i = 0; i < 100 && !output.ToString().Contains("PROGRESS"); i++)
                    Thread.Sleep(100);
                DiagController.TryStopDiag();
                Assert.True(run.Wait(10000));
                Assert.Contains("CANCELED", output.ToString());
                Assert.DoesNotContain("FINISHED", output.ToString());
                var log = "";
                // Polls up to 5 s until a RETURN is logged after the last CANCELED, because the
                // log can still be written after RunDiag returns.
                for (int i = 0; i < 50 && (log = File.ReadAllText(proxy)).LastIndexOf("RETURN") < log.LastIndexOf("CANCELED"); i++)
                    Thread.Sleep(100);
                Assert.InRange(log.LastIndexOf("CANCELED"), 0, log.LastIndexOf("RETURN"));

                // Um cli que escreve na saída de erro mais do que cabe no pipe não trava o RunDiag
                var cli = Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "LORRILIA", "App", "ldiag", "x64", "cli.exe");
                // 200000 bytes on stderr is more than the pipe holds. If stderr were not read, the
                // cli would block and RunDiag would never return, hence the 10 s limit.
                File.WriteAllText(cli, "#!/bin/sh\nyes warning | head -c 200000 >&2\necho FINISHED\n");
                // The script needs the executable bit to be started as cli.exe.
                System.Diagnostics.Process.Start("chmod", "+x \"" + cli + "\"").WaitForExit();
                Assert.True(Task.Run(() => DiagController.RunDiag("-MStorage")).Wait(10000));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void RunHardwareScanAsksLorriliaForAScan()
        {
            var host = InstallLorrilia(Data);
            var wmi = Path.Combine(host, "wmi.xml");
            var log = Path.Combine(host, "launched.log");
            // A primeira instância não deixa ler a linha de comando (processo de outro usuário)
            const string running = "<wmi><namespace name='root\\cimv2'><instance class='Win32_Process'><p name='Caption'>LORRILIA.exe</p></instance>"
                + "<instance class='Win32_Process'><p name='Caption'>LORRILIA.exe</p><p name='CommandLine'>\"C:\\Program Files\\LORRILIA\\LORRILIA.exe\" {0}</p></instance></namespace></wmi>";

            // Já rodando um diagnóstico: nada a fazer
            File.WriteAllText(wmi, string.Format(running, "-diag HWScan"));
            // Already running -diag HWScan: nothing may be launched.
            DiagController.RunHardwareScan();
            // Aberto pelo usuário (-l <cultura>): pede o scan
            File.WriteAllText(wmi, string.Format(running, "-l en-US"));
            DiagController.RunHardwareScan();
            // Uma instância atualizando (-updatestatus): o scan espera ela terminar
            var updater = Path.Combine(Directory.CreateDirectory(Path.Combine(host, "bin")).FullName, "LORRILIA");
            // A copy of /bin/sleep named LORRILIA runs for 2 s. RunHardwareScan must wait for it,
            // so HasExited is true afterwards.
            File.Copy("/bin/sleep", updater);
            using (var updating = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(updater, "2") { UseShellExecute = false }))
            {
                File.WriteAllText(wmi, string.Format(running, "-updatestatus"));
                DiagController.RunHardwareScan();
                Assert.True(updating.HasExited);
            }

            // Waits up to 5 s for two launches, then 200 ms more so a late third one would show.
            for (int i = 0; i < 50 && !(File.Exists(log) && File.ReadAllLines(log).Length == 2); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            // Two launches, from the -l and -updatestatus cases; the -diag case launched none.
            Assert.Equal(new[] { "LORRILIA.exe -diag HWScan", "LORRILIA.exe -diag HWScan" }, File.ReadAllLines(log));
        }
    }
}
