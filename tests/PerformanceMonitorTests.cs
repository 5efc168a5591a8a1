using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PerformanceMonitor;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // alertas de desempenho (stand-in do PLA em STUB_HOST_DIR/pla) e seus eventos no canal do PLA.
    public class PerformanceMonitorTests
    {
        [Fact]
        public void AddAlert_CreatesAndRuns_StopAlertStops()
        {
            var dir = Host.Fresh();
            // EventLog writes go to a file in this test's folder, so the Application log holds
            // only what AddAlert wrote and Single() can hold.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            var alerts = new Alerts();

            var added = alerts.AddAlert("LORRILIA Test", Alerts.AlertMaxMemory90, 15, true);

            Assert.Equal("true", added[0]["Create"]);
            Assert.Equal("true", added[0]["Run"]);
            Assert.Equal("true", added[0]["ReturnValue"]);
            // O conjunto não dá controle total a Todos (WD) nem usa o SID de grupo de outra máquina
            var security = System.Xml.Linq.XElement.Load(Path.Combine(dir, "pla", "LORRILIA Test.xml")).Element("Security").Value;
            Assert.DoesNotContain("(A;;FA;;;WD)", security);
            Assert.DoesNotContain("S-1-5-21-", security);
            var pid = Process.GetCurrentProcess().Id.ToString();
            // The alert runs in this process, so ProcessId is the test's own pid.
            Assert.Equal(pid, alerts.ProcessId);
            Assert.Equal("plaRunning", alerts.RunAlert("LORRILIA Test").Single()["Current Status"]);
            using (var log = new EventLog("Application"))
                Assert.Equal("AlertName=LORRILIA Test\nProcessId=" + pid + "\nDIV\n", log.Entries.Cast<EventLogEntry>().Single().Message);

            Assert.Equal("true", alerts.StopAlert("LORRILIA Test").Single()["Stop"]);
            // Stopping a set that is already stopped returns no rows rather than an error.
            Assert.Empty(alerts.StopAlert("LORRILIA Test"));
            Assert.Equal("plaStopped", alerts.RunAlert("LORRILIA Test").Single()["Current Status"]);
        }

        [Fact]
        public void RunAlert_UnknownSet_Erro()
        {
            Host.Fresh();
            Assert.Equal("Data Collector Set was not found.", new Alerts().RunAlert("LORRILIA Missing").Single()["ERRO"]);
        }

        [Fact]
        public void GetEventAlert_RecordPerEvent_ErroForUnknownChannel()
        {
            Host.Fresh();
            var tripped = "<UserData><PerformanceCounterTrippedAlert><Counter>\\Memory\\% Committed Bytes In Use</Counter>" +
                          "<Value>93</Value><Limit>90</Limit></PerformanceCounterTrippedAlert></UserData>";
            AddEvent(EventAlert.EventViewerPath, 2031, DateTime.Now.AddMinutes(-30), 4242, tripped);
            AddEvent(EventAlert.EventViewerPath, 2031, DateTime.Now.AddMinutes(-20), 4242, tripped);
            AddEvent(EventAlert.EventViewerPath, 2031, DateTime.Now.AddDays(-2), 4242, tripped);
            AddEvent(EventAlert.EventViewerPath, 2031, DateTime.Now.AddMinutes(-10), 9999, tripped);
            // 86400000 ms is 24 h. The events at 30 and 20 minutes ago match, the two-day-old one
            // falls outside, and 9999 fails the ProcessID filter.
            var query = string.Format(EventAlert.AlertsOccurredEventSpec2, EventAlert.EventViewerPath, "@ProcessID=4242", 86400000);

            var rows = EventAlert.GetEventAlert(EventAlert.EventViewerPath, query);

            Assert.Equal(2, rows.Count);
            // The keys keep this exact order, ending with DIV.
            Assert.Equal(new[] { "Event ID", "Process ID", "ThreadId", "Time Created", "Properties[0]", "Properties[1]", "Properties[2]", "Publisher", "Decription", "DIV" }, rows[0].Keys);
            Assert.Equal("2031", rows[0]["Event ID"]);
            Assert.Equal("4242", rows[1]["Process ID"]);
            // Properties follow the UserData order: counter, value, limit.
            Assert.Equal("93", rows[0]["Properties[1]"]);
            Assert.Equal("90", rows[0]["Properties[2]"]);
            Assert.Equal("Microsoft-Windows-Diagnosis-PLA", rows[0]["Publisher"]);

            // An unknown channel gives one ERRO row that echoes back the path and query.
            var erro = EventAlert.GetEventAlert("Lorrilia-Missing/Operational", EventAlert.AlertsStartedEvent).Single();
            Assert.True(erro.ContainsKey("ERRO"));
            Assert.Equal("Lorrilia-Missing/Operational", erro["pathEvent"]);
            Assert.Equal(EventAlert.AlertsStartedEvent, erro["queryString"]);
        }
    }
}
