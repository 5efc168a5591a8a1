using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Evritra.TELREVEX.Core.Logging
{
    // Log de erros dos produtos TELREVEX: uma linha por chamada (data/hora, tarefa, mensagem, código, exceção)
    // em %LOCALAPPDATA%\Evritra\TELREVEX\TELREVEX.log.
    public static class CLog
    {
        private static string LogFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "TELREVEX", "TELREVEX.log");
            }
        }

        public static void writeException(string log, string task, Exception e, long error, byte[] buffer, StackTrace stackTrace)
        {
            Write(log, task, error, e == null ? "" : e.GetType().FullName + ": " + e.Message);
        }

        public static void writeError(string log, string task, long error, byte[] buffer, StackTrace stackTrace)
        {
            Write(log, task, error, "");
        }

        private static void Write(string log, string task, long error, string exception)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                task, log, error.ToString(CultureInfo.InvariantCulture), exception);
            File.AppendAllText(LogFile, line.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
        }
    }
}
