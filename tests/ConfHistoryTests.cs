using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Business;
using Microsoft.Win32;
using RenvoVel;
using Xunit;

namespace LORRILIA.Tests
{
    // histórico de configuração. Cada teste muda o PC entre duas chamadas forçadas e lê o log do mês e do dia.
    public class ConfHistoryTests
    {
        /// <summary>
        /// Captured once when the class loads, as numbers without leading zeros (for example "3"
        /// for March). These are the day, month and year passed to every ByDay and ByMonth lookup.
        /// </summary>
        static readonly string Day = DateTime.Now.Day.ToString(), Month = DateTime.Now.Month.ToString(), Year = DateTime.Now.Year.ToString();
        /// <summary>
        /// CIM datetime: yyyyMMddHHmmss, then microseconds and a UTC offset in minutes. Because it
        /// ends in "-000", Inst also tags this property as a datetime.
        /// </summary>
        static readonly string Now = DateTime.Now.ToString("yyyyMMddHHmmss") + ".000000-000";   // data CIM

        // Host novo e LocalApplicationData novo: no Mono é XDG_DATA_HOME, lido a cada chamada.
        static void Fresh()
        {
            Host.Fresh();
            // A new unique directory per test, so history written by an earlier test is never read
            // back as the previous snapshot.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lorrilia-appdata-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Rewrites wmi.xml under STUB_HOST_DIR. The four cimv2 classes and SystemRestore are
        /// declared even when no instances of them are passed in.
        /// </summary>
        static void Wmi(string cimv2, string rootDefault = "")
        {
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "wmi.xml"),
                "<wmi><namespace name=\"root\\cimv2\"><class name=\"Win32_PnPEntity\"/><class name=\"Win32_Service\"/>" +
                "<class name=\"Win32_StartupCommand\"/><class name=\"Win32_NTLogEvent\"/>" + cimv2 +
                "</namespace><namespace name=\"root\\default\"><class name=\"SystemRestore\"/>" + rootDefault + "</namespace></wmi>");
        }

        /// <summary>
        /// props are name/value pairs, so an odd count throws on props[i + 1]. Values go into the
        /// XML unescaped, so they must not contain &amp; or &lt;.
        /// </summary>
        static string Inst(string cls, params string[] props)
        {
            var s = "<instance class=\"" + cls + "\">";
            for (int i = 0; i < props.Length; i += 2)
                s += "<p name=\"" + props[i] + "\"" + (props[i + 1].EndsWith("-000") ? " type=\"datetime\"" : "") + ">" + props[i + 1] + "</p>";
            return s + "</instance>";
        }

        static string Device(string id, string name) { return Inst("Win32_PnPEntity", "DeviceId", id, "Name", name, "Description", name, "Status", "OK"); }
        static string Service(string name, string mode) { return Inst("Win32_Service", "Name", name, "Caption", name + " Service", "StartMode", mode, "State", "Running"); }
        static string Startup(string name) { return Inst("Win32_StartupCommand", "Name", name, "Description", name, "Command", "C:\\" + name + ".exe"); }
        static string Event(string message) { return Inst("Win32_NTLogEvent", "Logfile", "Application", "SourceName", "Application Error", "Message", message, "TimeGenerated", Now); }

        /// <summary>
        /// A row without a Name or Command key throws KeyNotFoundException instead of returning
        /// false.
        /// </summary>
        static bool Has(List<Dictionary<string, string>> rows, string name, string command)
        {
            return rows.Any(r => r["Name"] == name && r["Command"] == command);
        }

        [Fact]
        public void HardwareChanges_AddAndRemove()
        {
            Fresh();
            Wmi(Device("USB\\VID_046D", "Webcam") + Device("PCI\\VEN_8086", "Audio"));
            // The first call only stores the baseline. The day count of 2 below shows that Webcam
            // and Audio, seen first, are not logged as Add.
            ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeData();
            Wmi(Device("USB\\VID_046D", "Webcam") + Device("PCI\\VEN_10EC", "Ethernet"));
            ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeData();

            var month = ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByMonth(Month, Year);
            // Device sets Name and Description to the same text, and the row name is
            // Name(Description).
            Assert.True(Has(month, "Ethernet(Ethernet)", "Add"));
            Assert.True(Has(month, "Audio(Audio)", "Remove"));
            Assert.Equal(2, ConfHistoryHardwareChangeBusiness.GetProgramHardwareChangeDataByDay(Day, Month, Year).Count);
        }

        [Fact]
        public void InitServices_NewServiceIsAdd()
        {
            Fresh();
            Wmi(Service("Spooler", "Auto"));
            ConfHistoryInitServiceBusiness.GetProgramInitServiceData();
            Wmi(Service("Spooler", "Auto") + Service("Backup", "Auto"));
            ConfHistoryInitServiceBusiness.GetProgramInitServiceData();

            var day = ConfHistoryInitServiceBusiness.GetProgramInitServiceDataByDay(Day, Month, Year);
            // Spooler is unchanged between the calls, so it gives no row. The row carries the
            // Caption ("Backup Service"), not the service Name.
            Assert.Single(day);
            Assert.Equal("Backup Service", day[0]["Name"]);
            Assert.Equal("Add", day[0]["Command"]);
            Assert.Equal("Services", day[0]["Type"]);
        }

        [Fact]
        public void StartupPrograms_RemovedIsRemove()
        {
            Fresh();
            Wmi(Startup("OneDrive") + Startup("Skype"));
            ConfHistoryStartupBusiness.GetProgramStartupData();
            Wmi(Startup("OneDrive"));
            ConfHistoryStartupBusiness.GetProgramStartupData();

            var month = ConfHistoryStartupBusiness.GetProgramStartupDataByMonth(Month, Year);
            // OneDrive is in both snapshots, so it adds nothing; only the missing Skype is logged.
            Assert.Single(month);
            Assert.True(Has(month, "Skype", "Remove"));
        }

        static void Program(string key, string name, string version)
        {
            // Unique key names under Uninstall, so the finally block can remove exactly what this
            // test wrote.
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + key))
            {
                k.SetValue("DisplayName", name);
                k.SetValue("DisplayVersion", version);
            }
        }

        [Fact]
        public void SoftwareChanges_AddAndUpdate()
        {
            var reg = Host.Registry;
            Fresh();
            try
            {
                Program("LorriliaConfA", "Lorrilia Editor", "1.0");
                ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();
                // The same key with a new DisplayVersion is expected as Update carrying "2.0"; a
                // new key is expected as Add.
                Program("LorriliaConfA", "Lorrilia Editor", "2.0");
                Program("LorriliaConfB", "Lorrilia Viewer", "3.1");
                ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeData();

                var day = ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByDay(Day, Month, Year);
                Assert.Equal(2, day.Count);
                Assert.Contains(day, r => r["Name"] == "Lorrilia Editor" && r["Command"] == "Update" && r["Version"] == "2.0");
                Assert.True(Has(day, "Lorrilia Viewer", "Add"));
                Assert.Equal(2, ConfHistorySoftwareChangeBusiness.GetProgramSoftwareChangeDataByMonth(Month, Year).Count);
            }
            finally
            {
                // false: no exception if the key was never created because the test failed early.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\LorriliaConfA", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\LorriliaConfB", false);
            }
        }

        [Fact]
        public void CriticalEvents_NewEventIsLogged()
        {
            Fresh();
            Wmi(Event("Faulting application A.exe"));
            ConfHistoryCriticalEvents.GetCriticalEventsData();
            Wmi(Event("Faulting application A.exe") + Event("Faulting application B.exe"));
            ConfHistoryCriticalEvents.GetCriticalEventsData();
            // A sai do log do sistema: não volta ao histórico
            Wmi(Event("Faulting application B.exe"));
            ConfHistoryCriticalEvents.GetCriticalEventsData();

            var day = ConfHistoryCriticalEvents.GetCriticalEventsDataByDay(Day, Month, Year);
            // Exactly two rows. The third call must add nothing for A leaving the log.
            Assert.Equal(2, day.Count);
            Assert.Contains(day, r => r["Description"] == "Faulting application B.exe" && r["Type"] == "EventCritical");
        }

        [Fact]
        public void ConfHistory_MonthHoldsEveryKind_EmptyMonth()
        {
            Fresh();
            Wmi(Device("PCI\\VEN_8086", "Audio") + Event("Faulting application A.exe"));
            // One forced call runs every kind of history against the same snapshot.
            WMIController.GetConfHistoryForcedData();
            Wmi(Device("PCI\\VEN_8086", "Audio") + Device("PCI\\VEN_10EC", "Ethernet") + Event("Faulting application A.exe"));
            WMIController.GetConfHistoryForcedData();

            var month = WMIController.GetConfHistoryData(Month, Year);
            // Distinct and sorted, so the check does not depend on row order.
            Assert.Equal(new[] { "EventCritical", "Hardware" }, month.Select(r => r["Type"]).Distinct().OrderBy(t => t));
            // A month with no history gives an empty list, not an ERRO row.
            Assert.Empty(WMIController.GetConfHistoryData("1", "2000"));
        }

        [Fact]
        public void InvalidMonth_ControllerGivesErro()
        {
            Fresh();
            Wmi("");
            // Month 13 must come back as a single row keyed ERRO instead of an exception.
            Assert.Contains("ERRO", Assert.Single(WMIController.GetConfHistoryData("13", Year)).Keys);
        }
    }
}
