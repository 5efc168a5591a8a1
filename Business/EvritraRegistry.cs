using Microsoft.Win32;
using WindowsRegistry;

namespace Business
{
    /// <summary>
    /// Chaves dos programas da Evritra (TVSU, RnR, OKR, Registration, Warranty, RecoveryMedia), no padrão de PWRMGRV:
    /// SOFTWARE\[WoW6432Node\]Evritra\&lt;programa&gt;\Path (valor padrão: pasta de instalação) e ...\InstallInfo (&lt;programa&gt;Version).
    /// </summary>
    internal static class EvritraRegistry
    {
        private static string KEY_EVRITRA_64 = @"SOFTWARE\WoW6432Node\Evritra\";
        private static string KEY_EVRITRA_32 = @"SOFTWARE\Evritra\";

        // Abre a chave do programa, primeiro na visão 32 bits de um Windows 64 bits (como SmartBattery faz)
        public static RegistryKey OpenKey(string subKey)
        {
            // A null key from the WoW6432Node path falls back to the native path. The caller owns
            // the returned key and must dispose it.
            RegistryKey key = RegistryClass.GetRegistry(KEY_EVRITRA_64 + subKey);
            return key ?? RegistryClass.GetRegistry(KEY_EVRITRA_32 + subKey);
        }

        public static string GetValue(string subKey, string name)
        {
            using RegistryKey key = OpenKey(subKey);
            // An empty name reads the key's default value. A missing key or missing value both
            // yield an empty string.
            return key == null ? string.Empty : System.Convert.ToString(key.GetValue(name));
        }

        // Pasta onde o programa está instalado; vazio se não está
        public static string InstallPath(string software)
        {
            return GetValue(software + @"\Path", string.Empty);
        }

        public static string Version(string software)
        {
            // For example, Version("X") reads the value "XVersion" under X\InstallInfo.
            return GetValue(software + @"\InstallInfo", software + "Version");
        }
    }
}
