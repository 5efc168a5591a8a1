using System.Diagnostics;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    public static class Log
    {
        // using safe methods here to catch problems where framework assemblies
        // are not present for the right version of .net framework running on the computer
        public static string methodName()
        {
            string ret = null;
            // Frame 1 skips this method itself, so frame 0 is the caller. An empty string is
            // returned when the name is unavailable.
            StackFrame frame = (new StackTrace(1)).GetFrame(0);
            if( frame != null )
            {
                MethodBase method = frame.GetMethod();
                if( method != null && !string.IsNullOrEmpty(method.Name) )
                {
                    ret = method.Name;
                }
            }
            return ret?? "";
        }

        /// <summary>
        /// Never throws. Logging failures are swallowed so that callers can log from inside their
        /// own catch blocks.
        /// </summary>
        public static void writeException(string log, string task, Exception e)
        {
            try
            {
                Safe_writeException(log, task, e, 0, null, null);
            }
            catch
            {
                // just absorb this...
            }
        }
        public static void writeError(string log, string task)
        {
            try 
            {
                Safe_writeError(log, task, 0, null, null);
            }
            catch
            {
                // just absorb this...
            }
        }

        /// <summary>
        /// Not inlined, so the Core logging assembly is resolved only when this method is compiled.
        /// A failure to load it is then raised inside the caller's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Safe_writeException(string log, string task, Exception e, long error, byte[] buffer, System.Diagnostics.StackTrace stackTrace)
        {
            Evritra.TELREVEX.Core.Logging.CLog.writeException(log, task, e, error, buffer, stackTrace);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Safe_writeError(string log, string task, long error, byte[] buffer, System.Diagnostics.StackTrace stackTrace)
        {
            Evritra.TELREVEX.Core.Logging.CLog.writeError(log, task, error, buffer, stackTrace);
        }
    }
}
