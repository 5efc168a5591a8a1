using Microsoft.Win32;
using System;
using System.Globalization;

namespace  Evritra.TELREVEX.CustomerFeedback.Manager
{
    /// <summary>
    /// Settings are stored as registry strings. Machine-wide values live under HKEY_LOCAL_MACHINE
    /// and per-user values under HKEY_CURRENT_USER.
    /// </summary>
    internal static class Settings
    {
        private const string REGISTRY_SETTINGS_KEY = @"SOFTWARE\Evritra\Customer Feedback";
        private const string REGISTRY_SETTINGS_REDIRECT_KEY = @"SOFTWARE\Wow6432Node\Evritra\Customer Feedback";

        private const string SETTINGS_MACHINE_ID = "MachineId";
        private const string SETTINGS_USER_ID = "UserId";
        private const string SETTINGS_LAST_POST_DATE = "LastPostDate";

        private static string m_MachineId;
        private static string m_UserId;

        public static string MachineId
        {
            get
            {
                // Only a non-null result is cached. A missing value is read again on every call.
                if (m_MachineId == null)
                {
                    m_MachineId = Read(SETTINGS_MACHINE_ID, false);
                }

                return m_MachineId;
            }

            set
            {
                Write(SETTINGS_MACHINE_ID, value, false);
                m_MachineId = value;
            }
        }

        public static string UserId
        {
            get
            {
                if (m_UserId == null)
                {
                    try
                    {
                        // A user id found under the per-user Wow6432Node path is moved to the
                        // plain key, and that subtree is deleted. Failures are ignored and the
                        // read below still runs.
                        string legacyUserId = Registry.GetValue(@"HKEY_CURRENT_USER\" + REGISTRY_SETTINGS_REDIRECT_KEY, SETTINGS_USER_ID, null) as string;

                        if (!string.IsNullOrEmpty(legacyUserId))
                        {
                            Write(SETTINGS_USER_ID, legacyUserId, true);
                            Registry.CurrentUser.DeleteSubKeyTree(REGISTRY_SETTINGS_REDIRECT_KEY);
                        }
                    }
                    catch { }

                    m_UserId = Read(SETTINGS_USER_ID, true);

                    if (m_UserId == null)
                    {
                        // Creates a 32-hex-digit id without hyphens and stores it through the
                        // setter.
                        string userId = Guid.NewGuid().ToString("N");
                        UserId = userId;
                        m_UserId = userId;
                    }
                }

                return m_UserId;
            }

            set
            {
                Write(SETTINGS_USER_ID, value, true);
                m_UserId = value;
            }
        }

        public static DateTime LastPostDate
        {
            get
            {
                DateTime dateTime;

                // Stored in round-trip "o" format by the setter.
                string dateText = Read(SETTINGS_LAST_POST_DATE, false);

                if (dateText == null)
                {
                    // With no stored date, MinValue is stored, so every existing entry counts as
                    // new.
                    LastPostDate = dateTime = DateTime.MinValue;
                    
                }
                else if (!DateTime.TryParse(dateText, out dateTime))
                {
                    // An unparsable date is replaced with the current local time, so entries
                    // logged before now are skipped.
                    LastPostDate = dateTime = DateTime.Now;
                }

                return dateTime;
            }

            set
            {
                Write(SETTINGS_LAST_POST_DATE, value.ToString( "o", CultureInfo.InvariantCulture ), false);
            }
        }

        private static string Read(string name, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Per-user values always use the plain key. For machine values, a 32-bit process uses
            // the plain path, which Windows redirects to Wow6432Node, while a 64-bit process names
            // Wow6432Node directly, so both bitnesses share the same values.
            string key = perUser || (IntPtr.Size == 4) ? REGISTRY_SETTINGS_KEY : REGISTRY_SETTINGS_REDIRECT_KEY;
            return Registry.GetValue((perUser ? @"HKEY_CURRENT_USER\" : @"HKEY_LOCAL_MACHINE\") + key, name, null) as string;
        }
 
        private static void Write(string name, string value, bool perUser)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            string key = perUser || (IntPtr.Size == 4) ? REGISTRY_SETTINGS_KEY : REGISTRY_SETTINGS_REDIRECT_KEY;

            using (RegistryKey subKey = (perUser ? Registry.CurrentUser : Registry.LocalMachine).CreateSubKey(key))
            {
                if (subKey != null)
                {
                    // A null value deletes the entry, and a missing entry is not an error.
                    if (value == null)
                    {
                        subKey.DeleteValue(name, false);
                    }
                    else
                    {
                        subKey.SetValue(name, value);
                    }

                    subKey.Close();
                }
            }
        }
    }
}
