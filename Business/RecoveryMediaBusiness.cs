using System.Collections.Generic;
using System.IO;

namespace Business
{
    /// <summary>
    /// Mídia de recuperação: onde está o programa da Evritra que cria a mídia de recuperação de fábrica
    /// </summary>
    public static class RecoveryMediaBusiness
    {
        private static string RECOVERY_MEDIA = "RecoveryMedia";
        private static string RECOVERY_MEDIA_EXE = "RecoveryMedia.exe";

        /// <summary>
        /// Always returns one row. Path stays empty when no install folder is found, so callers
        /// never get a bare file name.
        /// </summary>
        public static List<Dictionary<string, string>> getRecoveryMediaPath()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();
            string folder = EvritraRegistry.InstallPath(RECOVERY_MEDIA);

            properties["Installed"] = (folder != string.Empty).ToString();
            properties["Path"] = folder == string.Empty ? string.Empty : Path.Combine(folder, RECOVERY_MEDIA_EXE);
            properties["DIV"] = "DIV";
            results.Add(properties);
            return results;
        }
    }
}
