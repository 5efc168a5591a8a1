using System;
using System.Collections.Generic;
using Business;
using Entity;

namespace RenvoVel
{
    /// <summary>
    /// Each method builds its own DiagBusiness, so this class keeps no state between calls.
    /// </summary>
    public class DiagController
    {
        /// <summary>
        /// Unlike AlertController, these methods catch nothing, so failures from DiagBusiness or
        /// the conversion reach the caller.
        /// </summary>
        public static List<Dictionary<string, string>> GetModules()
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            return Util.ConvertToListDictionary<DiagnosticModule>(diagBusiness.GetModules());
        }

        public static List<Dictionary<string, string>> GetDevices(string module)
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            return Util.ConvertToListDictionary<DiagnosticDevice>(diagBusiness.GetDevices(module));
        }

        public static List<Dictionary<string, string>> GetTests(string moduleToken)
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            return Util.ConvertToListDictionary<DiagnosticTest>(diagBusiness.GetTests(moduleToken));
        }

        public static List<Dictionary<string, string>> GetAllTests()
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            return Util.ConvertToListDictionary<DiagnosticTest>(diagBusiness.GetAllTests());
        }

        public static List<Dictionary<string, string>> GetAllDevices()
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            return Util.ConvertToListDictionary<DiagnosticDevice>(diagBusiness.GetAllDevices());
        }


        public static void RunDiag(string selectedModuleTokens)
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            diagBusiness.RunDiag(selectedModuleTokens);
        }

        /// <summary>
        /// Exceptions from stopping reach the caller. TryStopDiag is the variant that ignores them.
        /// </summary>
        public static void StopDiag()
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            diagBusiness.StopDiag();
        }

        /// <summary>
        /// Tenta parar o diag
        /// </summary>
        public static void TryStopDiag()
        {
            // Any exception is swallowed, including one from constructing DiagBusiness, so the
            // caller cannot tell whether the stop happened.
            try
            {
                DiagBusiness diagBusiness = new DiagBusiness();

                diagBusiness.StopDiag();
            }
            catch (Exception)
            {
            }    
        }

        public static void RunHardwareScan()
        {
            DiagBusiness diagBusiness = new DiagBusiness();

            diagBusiness.RunHardwareScan();
        }
    }
}
