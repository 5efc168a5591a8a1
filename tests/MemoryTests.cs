using System;
using System.Diagnostics;
using Business;
using RenvoVel;
using Xunit;
using static LORRILIA.Tests.BusinessHost;

namespace LORRILIA.Tests
{
    // Memória (informações do sistema), InitValues, GetMaxMemory e os eventos e o alerta de memória.
    public class MemoryTests
    {
        const string Pla = "Microsoft-Windows-Diagnosis-PLA/Operational";   // o nome que o PLA dá ao canal

        static string Product(string version) { return Inst("Win32_ComputerSystemProduct", "Vendor", "LENOVO", "Name", "20L5CTO1WW", "Version", version); }

        [Fact]
        public void InitValues_MachineTypeFromWmi()
        {
            Fresh(Product("ThinkPad Edge E420"));
            var values = WMIController.InitValues();
            // Version "ThinkPad Edge E420" yields "ThinkPadEdge" and "IdeaPad Y570" yields
            // "IdeaPad", so the model number is dropped.
            Assert.Equal("ThinkPadEdge", values[0]["MachineTypeExtension"]);
            Assert.Equal("20L5CTO1WW", values[0]["MachineType"]);

            Fresh(Product("IdeaPad Y570"));
            Assert.Equal("IdeaPad", WMIController.InitValues()[0]["MachineTypeExtension"]);
        }

        [Fact]
        public void GetMaxMemory_FromMemoryArray_ErroWhenClassUnknown()
        {
            Fresh(Inst("Win32_PhysicalMemoryArray", "MaxCapacity:uint32", "16777216"));
            // MaxCapacity is read as KB and returned as bytes: 16777216 × 1024 = 17179869184.
            Assert.Equal("17179869184", WMIController.GetMaxMemory()[0]["MaxCapacity"]);

            // Um PC cujo WMI não conhece Win32_PhysicalMemoryArray: o catch do código devolve ERRO.
            Wmi("Win32_PhysicalMemory");
            var result = WMIController.GetMaxMemory();
            Assert.StartsWith("Invalid class", result[0]["ERRO"]);
        }

        [Fact]
        public void GetMemory_ModulesAndPageFile()
        {
            Fresh(Inst("Win32_PhysicalMemoryArray", "MaxCapacity:uint32", "16777216"),
                  Inst("Win32_PhysicalMemory", "Capacity:uint64", "4294967296", "FormFactor:uint16", "12", "MemoryType:uint16", "21", "DeviceLocator", "ChannelA-DIMM0", "Manufacturer", "Samsung"),
                  Inst("Win32_PhysicalMemory", "Capacity:uint64", "4294967296", "FormFactor:uint16", "12", "MemoryType:uint16", "21", "DeviceLocator", "ChannelB-DIMM0", "Manufacturer", "Samsung"),
                  Inst("Win32_PageFileUsage", "Caption", @"C:\pagefile.sys", "AllocatedBaseSize:uint32", "2048", "PeakUsage:uint32", "512"));

            var memory = WMIController.GetSystemInfoMemory();

            Assert.Equal(2, memory.Count);
            // Capacity 4294967296 bytes appears as 4096 MB in the name.
            Assert.Equal("4096 MB SODIMM - DDR 2", memory[0]["Name"]);
            Assert.Equal("ChannelB-DIMM0", memory[1]["Source"]);
            // The total sums both modules: 2 × 4 GB = 8 GB.
            Assert.Equal(8.0.ToString("n2") + " GB", memory[0]["TotalPhysicalMemory"]);
            // The expected maximum is 16 GB on a 64-bit OS and 4 GB on a 32-bit one, with the same
            // MaxCapacity.
            Assert.Equal((Environment.Is64BitOperatingSystem ? 16.0 : 4.0).ToString("n2") + " GB", memory[0]["MaximumSupportedMemory"]);
            // AllocatedBaseSize is in MB, so 2048 gives 2.00 GB.
            Assert.Equal(2m.ToString("n2") + " GB", memory[0]["TotalSize"]);
            Assert.Equal(@"C:\pagefile.sys", memory[1]["PageFile"]);
        }

        // Meio-dia de ontem: dentro da janela (ontem, de 0h a 24h) que GetEventAlertsMemory consulta.
        static DateTime InsideWindow()
        {
            return DateTime.Today.AddHours(-12);
        }

        static void PlaEvents(int processId, int count)
        {
            // The 1003 event ties the process to the alert by name. It is three days old, so it
            // never counts as a threshold event itself.
            AddEvent(Pla, 1003, DateTime.Now.AddDays(-3), processId,
                "<UserData><DataCollectorSetStart><Name>" + MemoryPerformanceBusiness.AlertMemoryName + "</Name></DataCollectorSetStart></UserData>");
            var t = InsideWindow();
            // The threshold events are one minute apart, all inside yesterday's window.
            for (int i = 0; i < count; i++)
                AddEvent(Pla, 2031, t.AddMinutes(i), processId);
        }

        [Fact]
        public void CreateAlertMemory_GetMemoryDataListsThresholdEventsOfTheAlertInWindow()
        {
            Fresh();
            var created = Assert.Single(WMIController.CreateAlertMemory());
            Assert.Equal(new[] { "true", "true", "true" }, new[] { created["Create"], created["Run"], created["ReturnValue"] });
            // O alerta roda neste processo (o evento 1003 do PLA); os eventos de limite 2031 vêm do Windows.
            int pid = Process.GetCurrentProcess().Id;
            var t = InsideWindow();
            AddEvent(Pla, 2031, t, pid);
            AddEvent(Pla, 2031, t.AddMinutes(1), pid);
            AddEvent(Pla, 2031, t, 999);                           // outro processo
            AddEvent(Pla, 2031, DateTime.Now.AddMinutes(-1), pid); // fora da janela
            AddEvent(Pla, 2031, DateTime.Today.AddSeconds(-1), pid); // último segundo de ontem
            AddEvent(Pla, 2031, DateTime.Today.AddSeconds(1), pid);  // hoje

            var events = WMIController.GetMemoryData();

            // Three match: noon, noon plus a minute, and yesterday's last second. The other
            // process, today and now are excluded.
            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.Equal("2031", e["Event ID"]));
            Assert.All(events, e => Assert.Equal(pid.ToString(), e["Process ID"]));
        }

        [Fact]
        public void MemoryAlert_FiveEventsRaiseIt_FourDoNot()
        {
            Fresh();
            PlaEvents(4242, 5);
            var alert = Assert.Single(AlertController.GetAlert("MemoryPerformance"));
            // Five threshold events raise the alert, and four below leave the list empty.
            Assert.Equal("AlertMemory5x", alert["Description"]);
            Assert.Equal("memoryScreen", alert["Module"]);

            // Fresh drops the five earlier events, so only the four new ones are seen.
            Fresh();
            PlaEvents(4242, 4);
            Assert.Empty(AlertController.GetAlert("MemoryPerformance"));
        }
    }
}
