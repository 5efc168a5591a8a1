using System;
using System.IO;
using System.Linq;
using System.Threading;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // impressoras e pastas compartilhadas, remoção de um compartilhamento e propriedades da impressora.
    public class SharesTests
    {
        static string Share(string name, string type, string path, string deleteReturn = "0")
        {
            // The Delete method's ReturnValue is what RemoveShared returns, and 0 means success.
            return Inst("Win32_Share", "Name", name, "Type:uint32", type, "Path", path, "Description", name + " share")
                .Replace("</instance>", "<method name=\"Delete\"><p name=\"ReturnValue\" type=\"uint32\">" + deleteReturn + "</p></method></instance>");
        }

        static void Shares()
        {
            // Type 1 is a print queue share and 0 a disk share.
            Fresh(Share("HPLaser", "1", "HP LaserJet,LocalsplOnly"), Share("Docs", "0", @"C:\Docs", "2"),
                  Share("Fotos", "0", @"C:\Fotos"), Share("print$", "0", @"C:\WINDOWS\system32\spool\drivers"));
        }

        [Fact]
        public void PrintersAndFoldersShared()
        {
            Shares();
            var printers = WMIController.GetPrintersShared();
            Assert.Equal("HPLaser", Assert.Single(printers)["Name"]);

            var folders = WMIController.GetFoldersShared();
            // print$ is left out even though its Type is 0.
            Assert.Equal(new[] { "Docs", "Fotos" }, folders.Select(f => f["Name"]));
            Assert.Equal(@"C:\Docs", folders[0]["Path"]);
        }

        [Fact]
        public void RemoveShare_GoneOnlyWhenDeleteSucceeds()
        {
            Shares();
            Assert.Equal("0", WMIController.RemoveShared("Fotos")[0]["ReturnValue"]);
            Assert.Equal("2", WMIController.RemoveShared("Docs")[0]["ReturnValue"]);
            // Only Fotos, whose Delete returned 0, is gone. Docs remains after returning 2.
            Assert.Equal(new[] { "Docs" }, WMIController.GetFoldersShared().Select(f => f["Name"]));
        }

        [Fact]
        public void PropertiesPrint_StartsPrintUi()
        {
            var dir = Fresh();
            UseStubPrograms();
            Assert.Equal("true", WMIController.PropertiesPrint("HP LaserJet")[0]["ReturnValue"]);

            var log = Path.Combine(dir, "launched.log");
            // It waits up to 5 s for the launch line to be logged.
            for (int i = 0; i < 50 && !File.Exists(log); i++)
                Thread.Sleep(100);
            // \\<máquina>\<impressora>; o Mono lê o "\\" da linha de comando como "\"
            Assert.Equal(@"rundll32.exe PRINTUI.DLL,PrintUIEntry /p /n\" + Environment.MachineName + @"\HP LaserJet", File.ReadAllText(log).Trim());
        }
    }
}
