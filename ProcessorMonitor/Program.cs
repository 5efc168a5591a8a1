using System;
using RenvoVel;

namespace ProcessorMonitor
{
    class Program
    {
        static void Main(string[] args)
        {
            while (true)
            {
                ComputeBoundOp();
                System.Threading.Thread.Sleep(1000);
            }
        }


        private static void ComputeBoundOp()
        {

            var x = WMIPerformance.GetPerfFormattedData_PerfOS_Processor();
            foreach(var y in x)
            {
                Console.WriteLine("{0}:::{1}", y["Name"], y["PercentProcessorTime"]);
            }

            Console.WriteLine("DIV:::DIV");
        }
    }
}
