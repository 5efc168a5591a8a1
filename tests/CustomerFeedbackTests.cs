using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evritra.TELREVEX.CustomerFeedback.Manager;
using Microsoft.Win32;
using Xunit;

namespace LORRILIA.Tests
{
    // log de feedback (EventLog do Mono), envio pelo consumidor OmnitureSiteCatalyst a um servidor HTTP em 127.0.0.1.
    public class CustomerFeedbackTests
    {
        const string Log = "Evritra-Customer Feedback";
        const string Consumer = "Evritra.TELREVEX.CustomerFeedback.OmnitureSiteCatalyst";
        /// <summary>
        /// A 32-bit process is redirected to Wow6432Node by the registry. A 64-bit one has to name
        /// it, so both reach the same key.
        /// </summary>
        static readonly string SettingsKey = IntPtr.Size == 4 ? @"SOFTWARE\Evritra\Customer Feedback" : @"SOFTWARE\Wow6432Node\Evritra\Customer Feedback";

        // Registro e log de eventos novos; sem LastPostDate. Devolve a URL de um servidor em uma porta livre.
        static string Setup(out string dir)
        {
            var reg = Host.Registry;
            dir = Host.Fresh();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "appdata"));
            // Keeps the event log inside this test's directory, so entries from other tests are
            // not uploaded.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            // With no LastPostDate, every logged event counts as new for UploadEvents.
            using (var key = Registry.LocalMachine.CreateSubKey(SettingsKey))
                key.DeleteValue("LastPostDate", false);
            // Port 0 lets the OS pick a free port. The probe is stopped so HttpListener can bind
            // the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        // Atende os pedidos com o status dado até o servidor parar; devolve os corpos recebidos.
        static Task<List<string>> Serve(HttpListener server, HttpStatusCode status)
        {
            return Task.Run(() =>
            {
                var bodies = new List<string>();
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. server.Stop makes it throw,
                        // and the filter swallows only that case, so errors while listening fail
                        // the task.
                        var context = server.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            bodies.Add(reader.ReadToEnd());
                        context.Response.StatusCode = (int)status;
                        context.Response.Close();
                    }
                }
                catch (Exception) when (!server.IsListening) { }
                return bodies;
            });
        }

        static DateTime LastPostDate()
        {
            // Throws if the key or the value is absent.
            return DateTime.Parse((string)Registry.LocalMachine.OpenSubKey(SettingsKey).GetValue("LastPostDate"));
        }

        [Fact]
        public async Task Install_LogEvent_UploadEventsPostsEachNewEvent()
        {
            var url = Setup(out var dir);
            // Before Install the log does not exist, and LogEvent must not create it.
            CustomerFeedbackManager.LogEvent(Consumer, new Dictionary<string, string> { { "events", "antes" } });
            Assert.False(EventLog.Exists(Log));

            CustomerFeedbackManager.Install();
            Assert.True(EventLog.Exists(Log));
            Assert.Contains("MaximumSizeInBytes=\"20971520\"", File.ReadAllText(Path.Combine(dir, "channels", Log + ".xml")));
            Assert.Matches("^[0-9a-f]{32}$", CustomerFeedbackManager.MachineId);
            Assert.Equal(CustomerFeedbackManager.MachineId, Registry.LocalMachine.OpenSubKey(SettingsKey).GetValue("MachineId"));

            CustomerFeedbackManager.LogEvent(Consumer, new Dictionary<string, string> { { "serverUrl", url }, { "events", "event1" }, { "eVar4", "a & b" } });
            CustomerFeedbackManager.LogEvent(Consumer, new Dictionary<string, string> { { "serverUrl", url }, { "events", "event2" } });
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                var posted = Serve(server, HttpStatusCode.OK);

                CustomerFeedbackManager.UploadEvents();
                server.Stop();

                // One POST per event, in log order. serverUrl is left out of the body and & is
                // XML-escaped.
                Assert.Equal(new[] { "<request><events>event1</events><eVar4>a &amp; b</eVar4></request>", "<request><events>event2</events></request>" }, await posted);
            }
            using (var log = new EventLog(Log))
                Assert.Equal(log.Entries.Cast<EventLogEntry>().Last().TimeGenerated, LastPostDate());
        }

        [Fact]
        public async Task UploadEvents_ServerRefuses_StopsAndKeepsLastPostDate()
        {
            var url = Setup(out var dir);
            CustomerFeedbackManager.Install();
            CustomerFeedbackManager.LogEvent(Consumer, new Dictionary<string, string> { { "serverUrl", url }, { "events", "event1" } });
            CustomerFeedbackManager.LogEvent(Consumer, new Dictionary<string, string> { { "serverUrl", url }, { "events", "event2" } });
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                var posted = Serve(server, HttpStatusCode.ServiceUnavailable);

                CustomerFeedbackManager.UploadEvents();
                server.Stop();

                // Only the first event is sent: a refused post stops the upload.
                Assert.Single(await posted);
            }
            // The refused post must not move LastPostDate off DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, LastPostDate());
        }
    }
}
