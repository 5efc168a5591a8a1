using RenvoVel;
using System;
using System.Security.Cryptography;
using System.Threading;

namespace MemoryMonitor
{
    class Program
    {

        static void Main(string[] args)
        {
            while (true)
            {
                ComputeBoundOp();
                Thread.Sleep(1000);
            }

        }

        private static void ComputeBoundOp()
        {

            var memory = RenvoVel.WMIPerformance.GetPerfFormattedData_PerfOS_Memory();
            Console.WriteLine("{0},", memory["AvailableMBytes"]);
        }
    }
}
