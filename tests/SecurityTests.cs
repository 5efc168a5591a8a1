using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // antivírus (Central de Segurança) e senhas das contas locais, por WMIController e WMIMethodsController.
    public class SecurityTests
    {
        // wmi.xml com as instâncias de root\cimv2 e de root\SecurityCenter2 (AntiVirusProduct declarada, talvez vazia).
        static void Wmi(string cimv2, string securityCenter)
        {
            // Fresh runs first so wmi.xml is written into the new STUB_HOST_DIR.
            Host.Fresh();
            // Win32_UserAccount and Win32_Process are always declared, even with no instances, so
            // queries on them find the class.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "wmi.xml"),
                "<wmi><namespace name=\"root\\cimv2\"><class name=\"Win32_UserAccount\"/><class name=\"Win32_Process\"/>" + cimv2 + "</namespace>" +
                "<namespace name=\"root\\SecurityCenter2\"><class name=\"AntiVirusProduct\"/>" + securityCenter + "</namespace></wmi>");
        }

        [Fact]
        public void AntivirusesAndPasswords()
        {
            Wmi(Inst("Win32_UserAccount", "Name", "maria", "FullName", "Maria Souza", "LocalAccount:boolean", "true", "Disabled:boolean", "false", "PasswordRequired:boolean", "true") +
                Inst("Win32_UserAccount", "Name", "Guest", "LocalAccount:boolean", "true", "Disabled:boolean", "true", "PasswordRequired:boolean", "false") +
                Inst("Win32_UserAccount", "Name", "joao", "Domain", "EMPRESA", "LocalAccount:boolean", "false", "PasswordRequired:boolean", "true"),
                // productState 0x061100: ligado e em dia; 0x060010: desligado e desatualizado
                Inst("AntiVirusProduct", "displayName", "Windows Defender", "pathToSignedProductExe", "windowsdefender://", "productState:uint32", "397568") +
                Inst("AntiVirusProduct", "displayName", "Old AV", "pathToSignedProductExe", @"C:\OldAV\av.exe", "productState:uint32", "393232"));

            var av = WMIController.GetAntivirusesData();
            Assert.Equal(2, av.Count);
            Assert.Equal(new[] { "Windows Defender", "True", "True", "True" }, new[] { av[0]["Name"], av[0]["Installed"], av[0]["Enabled"], av[0]["UpToDate"] });
            Assert.Equal(new[] { "Old AV", "True", "False", "False" }, new[] { av[1]["Name"], av[1]["Installed"], av[1]["Enabled"], av[1]["UpToDate"] });

            var users = WMIController.GetPasswordData();
            // Only local accounts are listed, so the domain account joao is left out.
            Assert.Equal(new[] { "maria", "Guest" }, users.Select(u => u["Name"]));
            // HasPassword follows PasswordRequired.
            Assert.Equal(new[] { "True", "False" }, users.Select(u => u["HasPassword"]));
            Assert.Equal("True", users[1]["Disabled"]);
            Assert.All(users, u => Assert.Equal("DIV", u["DIV"]));

            // As senhas se trocam no netplwiz, aberto pelo Win32_Process.Create
            UseStubPrograms();
            Assert.Equal("true", Assert.Single(WMIMethodsController.UserAccountPassword())["Run"]);
            Assert.Contains("netplwiz.exe", StubPrograms.Launched("netplwiz.exe"));
        }

        [Fact]
        public void NoAntivirusProduct()
        {
            Wmi("", "");
            var av = WMIController.GetAntivirusesData();
            // With no product, one row with Installed and Enabled False comes back, not an empty
            // list.
            Assert.Single(av);
            Assert.Equal("False", av[0]["Installed"]);
            Assert.Equal("False", av[0]["Enabled"]);
        }
    }

    // Os programas do Windows que o código abre: os stand-ins de stubs/bin, que anotam a linha de comando em launched.log.
    internal static class StubPrograms
    {
        /// <summary>
        /// Two levels up from the test output folder.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "bin"));

        // As linhas de launched.log, esperando (até 10 s) a que um programa aberto sem espera escreva a sua.
        public static string[] Launched(string program)
        {
            var log = Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "launched.log");
            // This polls 100 × 100 ms. After that it returns whatever the log holds, or an empty
            // array, without failing, and the caller's assert reports the miss.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains(program)); i++)
                Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }
    }
}
