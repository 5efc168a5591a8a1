using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Evritra.TELREVEX.CustomerFeedback.Manager;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    // o clique vai para o log de feedback (comprimido, em XML) pelo CustomerFeedbackManager.
    public class FeedbackTests
    {
        [Fact]
        public void SaveClickData_LogsTheClick()
        {
            var reg = Host.Registry;
            var dir = Host.Fresh();
            // Per-test event log; Install creates the feedback log that SaveClickData writes to.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            CustomerFeedbackManager.Install();

            var result = WMIController.SaveClickData("event7", "memoryScreen", "optimize");

            Assert.False(result[0].ContainsKey("ERRO"));
            using (var log = new EventLog("Evritra-Customer Feedback"))
            {
                // Single: Install leaves no entry of its own. The message is the consumer name,
                // and the data is compressed XML.
                var entry = log.Entries.Cast<EventLogEntry>().Single();
                Assert.Equal("Evritra.TELREVEX.CustomerFeedback.OmnitureSiteCatalyst", entry.Message);
                var data = XmlString.ToDictionary(CompressedString.Decompress(entry.Data));
                Assert.Equal("event7", data["events"]);
                Assert.Equal("memoryScreen", data["eVar4"]);
                Assert.Equal("optimize", data["eVar5"]);
                // eVar12 carries the MachineId set up by Install.
                Assert.Equal(CustomerFeedbackManager.MachineId, data["eVar12"]);
            }
        }
    }
}
