using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EventViewer;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // L2: EventQuery.getEvent sobre um canal (stand-in: STUB_HOST_DIR/channels) e AddEvent pelo EventLog do Mono.
    public class EventViewerTests
    {
        const string Channel = "Lorrilia-Test/Operational";

        static string Start(string name)
        {
            return "<UserData><DataCollectorSetStart><Name>" + name + "</Name></DataCollectorSetStart></UserData>";
        }

        [Fact]
        public void GetEvent_XPathFilter_AllWhenEmpty_UnknownChannelThrows()
        {
            Host.Fresh();
            AddEvent(Channel, 1003, DateTime.Now.AddHours(-2), 111, Start("A"));
            AddEvent(Channel, 1003, DateTime.Now.AddHours(-1), 222, Start("B"));
            AddEvent(Channel, 2031, DateTime.Now, 222);

            var reader = EventQuery.getEvent("lorrilia-test/operational", "*[System/EventID=1003 and UserData/DataCollectorSetStart/Name='B']");
            var ev = reader.ReadEvent();
            Assert.Equal(1003, ev.Id);
            Assert.Equal(222, ev.ProcessId);
            Assert.Equal("B", ev.Properties.Single().Value);
            Assert.Null(reader.ReadEvent());

            reader = EventQuery.getEvent(Channel, "");
            Assert.Equal(new[] { 1003, 1003, 2031 }, new[] { reader.ReadEvent().Id, reader.ReadEvent().Id, reader.ReadEvent().Id });

            var ex = Assert.ThrowsAny<Exception>(() => EventQuery.getEvent("Lorrilia-Missing/Operational", "*"));
            Assert.Equal("EventLogException", ex.GetType().Name);
        }

        [Fact]
        public void GetEvent_QueryListWithTimediff()
        {
            Host.Fresh();
            AddEvent(Channel, 2031, DateTime.Now.AddHours(-1), 7);
            AddEvent(Channel, 2031, DateTime.Now.AddDays(-2), 7);
            AddEvent(Channel, 2031, DateTime.Now.AddHours(-1), 8);
            AddEvent(Channel, 40, DateTime.Now.AddHours(-1), 7);
            var query = string.Format("<QueryList>  <Query Id=\"0\" Path=\"{0}\">    <Select Path=\"{0}\">" +
                "        *[System[ TimeCreated[timediff(@SystemTime) &lt;= 86400000] and EventID=2031 and Execution[@ProcessID=7]]]" +
                "    </Select>  </Query></QueryList>", Channel);

            var reader = EventQuery.getEvent(Channel, query);

            var ev = reader.ReadEvent();
            Assert.Equal(7, ev.ProcessId);
            Assert.InRange(ev.TimeCreated.Value, DateTime.Now.AddHours(-1).AddMinutes(-1), DateTime.Now.AddHours(-1).AddMinutes(1));
            Assert.Null(reader.ReadEvent());
        }

        [Fact]
        public void AddEvent_WritesEntry_ReturnsMessageOnError()
        {
            var dir = Host.Fresh();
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
