using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EventViewer;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // EventQuery.getEvent sobre um canal (stand-in: STUB_HOST_DIR/channels) e AddEvent pelo EventLog do Mono.
    public class EventViewerTests
    {
        const string Channel = "Lorrilia-Test/Operational";

        [Fact]
        public void GetEvent_AllWhenEmpty_UnknownChannelThrows()
        {
            Host.Fresh();
            // The older event is added first, and reading must return the events in that order.
            AddEvent(Channel, 1003, DateTime.Now.AddHours(-2), 111);
            AddEvent(Channel, 2031, DateTime.Now, 222);

            // Consulta vazia: o EventQuery lê como "*", todos os eventos
            var reader = EventQuery.getEvent(Channel, "");
            Assert.Equal(new[] { 1003, 2031 }, new[] { reader.ReadEvent().Id, reader.ReadEvent().Id });

            var ex = Assert.ThrowsAny<Exception>(() => EventQuery.getEvent("Lorrilia-Missing/Operational", "*"));
            // Checked by the type name only.
            Assert.Equal("EventLogException", ex.GetType().Name);
        }

        [Fact]
        public void AddEvent_WritesEntry_ReturnsMessageOnError()
        {
            var dir = Host.Fresh();
            // An event log in this test's directory, so earlier entries do not shift the list
            // below.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));

            Assert.Equal("", EventQuery.AddEvent("LorriliaTest", "Application", "AlertName=X\nDIV\n"));
            Assert.Equal("", EventQuery.AddEvent("LorriliaTest", "Application", "segunda"));
            using (var log = new EventLog("Application"))
            {
                var entries = log.Entries.Cast<EventLogEntry>().ToList();
                Assert.Equal(new[] { "AlertName=X\nDIV\n", "segunda" }, entries.Select(e => e.Message));
                Assert.Equal("LorriliaTest", entries[0].Source);
            }

            // Um log novo cujos 8 primeiros caracteres repetem os de um que existe: o EventLog recusa, AddEvent devolve a mensagem.
            Assert.StartsWith("Only the first eight characters", EventQuery.AddEvent("LorriliaOther", "Applications", "x"));
        }
    }
}
