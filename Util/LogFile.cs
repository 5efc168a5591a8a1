using System;
using System.IO;

namespace Util
{
    /*Arquivos de log do LORRILIA: pasta LocalApplicationData\LORRILIA\log*/
    internal static class LogFile
    {
        private static readonly object sync = new object();

        public static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LORRILIA", "log"); }
        }

        public static void Append(string fileName, string text)
        {
            lock (sync)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, fileName), text + Environment.NewLine);
            }
        }
    }
}
