using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    // o arquivo de status lorriliaStatus.xml do front-end, com os nove itens.
    public class StatusFileTests
    {
        [Fact]
        public void CreateSimpleTapXML_WritesNineItems()
        {
            var dir = Host.Fresh();
            // APPDATA points into the fresh directory, so the status file is written and read
            // there and never in the real profile; the Roaming folder is created up front.
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(dir, "Roaming"));
            Directory.CreateDirectory(Path.Combine(dir, "Roaming"));

            WMIController.CreateSimpleTapXML();

            // O mesmo caminho que o código monta (com as barras do Windows).
            var file = Environment.GetEnvironmentVariable("APPDATA") + @"\LSC\Local Store\lorriliaStatus.xml";
            // Only item elements directly under the root are counted: nine in all, hardDriveScreen
            // first, Warranty ninth, and every status starts as None.
            var items = XDocument.Parse(File.ReadAllText(file)).Root.Elements("item").ToList();
            Assert.Equal(9, items.Count);
            Assert.Equal("hardDriveScreen", (string)items[0].Attribute("id"));
            Assert.Equal("Warranty", (string)items[8].Attribute("label"));
            Assert.All(items, i => Assert.Equal("None", (string)i.Attribute("status")));
        }
    }
}
