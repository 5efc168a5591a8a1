using RenvoVel;
using System;
using System.Security.Cryptography;
using System.Threading;

namespace MemoryMonitor
{
    class Program
    {

        /// <summary>
        /// Runs until the process is killed and prints one value per second.
        /// </summary>
        static void Main(string[] args)
        {
            while (true)
            {
                PrintAvailableMemory();
                Thread.Sleep(1000);
            }

        }

        private static void PrintAvailableMemory()
        {

            var memory = RenvoVel.WMIPerformance.GetPerfFormattedData_PerfOS_Memory();
            // The trailing comma turns the output into one comma-separated series.
            Console.WriteLine("{0},", memory["AvailableMBytes"]);
        }
    }
}
