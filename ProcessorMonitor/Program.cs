using System;
using RenvoVel;

namespace ProcessorMonitor
{
    class Program
    {
        static void Main(string[] args)
        {
            // Runs until the process is killed, taking one sample per second.
            while (true)
            {
                PrintProcessorTimes();
                System.Threading.Thread.Sleep(1000);
            }
        }


        private static void PrintProcessorTimes()
        {

            var processors = WMIPerformance.GetPerfFormattedData_PerfOS_Processor();
            foreach(var processor in processors)
            {
                // ":::" separates the instance name from its percentage.
                Console.WriteLine("{0}:::{1}", processor["Name"], processor["PercentProcessorTime"]);
            }

            // Closes each one-second sample so a reader can tell samples apart.
            Console.WriteLine("DIV:::DIV");
        }
    }
}
