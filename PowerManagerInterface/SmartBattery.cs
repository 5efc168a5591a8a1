using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace PowerManagerInterface
{
  public partial class SmartBattery
  {
    private bool m_bOldPM = false;

    public SmartBattery()
    {
      // The old-or-new interface choice is made once here, so a later install or upgrade is not
      // seen by this instance.
      m_bOldPM = UseOldPwrMgrIF();
    }

    public string GetPwrMgrInstallPath()
    {
      string result = null;

      try
      {
        // A null value name reads the key's default value. The 64-bit redirected key is tried
        // first, then the native path. Returns null if neither exists or reading throws.
        result = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WoW6432Node\Evritra\PWRMGRV\Path", null, null);
        if (String.IsNullOrEmpty(result))
          result = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\PWRMGRV\Path", null, null);
      }
#pragma warning disable CC0021 // Use nameof
      catch (Exception e)
#pragma warning restore CC0021 // Use nameof
      { }
      return result;
    }

    //check with version number  6.00.x, return true if the pwrmgr installed is 5.xxx> earlier versions.
    [return: MarshalAs(UnmanagedType.U1)]
    public bool UseOldPwrMgrIF()
    {
      string version = null;
      bool result = false;
      Version ver = null;
      try
      {
        //Check 64bit OS
        version = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WoW6432Node\Evritra\PWRMGRV\InstallInfo", "PWRMGRVersion", null);
        if (String.IsNullOrEmpty(version))
        {
          //Check 32bit OS
          version = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\PWRMGRV\InstallInfo", "PWRMGRVersion", null);
        }

        // Returns false when no version is found or it fails to parse. For example, "5.12.3" gives
        // true, while "6.0" and "6" give false.
        if (!String.IsNullOrEmpty(version))
        {
          ver = new Version(version);
          result = ver < new Version(6, 0);
        }
      }
#pragma warning disable CC0021 // Use nameof
      catch (Exception e)
#pragma warning restore CC0021 // Use nameof
      {
      }

      return result;
    }

    private unsafe DateTime ByteArrayToDate(byte* pBytes)
    {
      DateTime dt = new DateTime();
      // If parsing fails, dt keeps DateTime.MinValue, which is returned.
      DateTime.TryParseExact(
        ByteArrayToString(pBytes),
        "yyyy-MM-dd",
        new CultureInfo("en-US"),
        DateTimeStyles.AssumeLocal,
        out dt);

      return dt;
    }
  }
}
