using System.Collections.Generic;
using System.IO;

namespace Business
{
    /// <summary>
    /// Registro do produto: o programa de registro da Evritra e o que ele guarda em SOFTWARE\Evritra\Registration
    /// </summary>
    public static class ProductRegistrationBusiness
    {
        private static string REGISTRATION = "Registration";
        private static string REGISTRATION_EXE = "Registration.exe";

        /// <summary>
        /// Returns a single row. Installed is true only when the install path is non-empty, and
        /// Registered is true only when the stored value is exactly "1".
        /// </summary>
        public static List<Dictionary<string, string>> GetProductRegistrationData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            properties["Installed"] = (EvritraRegistry.InstallPath(REGISTRATION) != string.Empty).ToString();
            properties["Registered"] = (EvritraRegistry.GetValue(REGISTRATION, "Registered") == "1").ToString();
            properties["RegistrationDate"] = EvritraRegistry.GetValue(REGISTRATION, "RegistrationDate");
            // DIV marks the end of a row. Every row builder here adds it as the last key.
            properties["DIV"] = "DIV";
            results.Add(properties);
            return results;
        }

        /// <summary>
        /// Abre o programa de registro, se instalado
        /// </summary>
        public static void RunRegistrationTool()
        {
            string folder = EvritraRegistry.InstallPath(REGISTRATION);
            // An empty path means the tool is not installed, so nothing is started.
            if (folder != string.Empty)
                Util.RunApplication(Path.Combine(folder, REGISTRATION_EXE), string.Empty, false);
        }
    }
}
