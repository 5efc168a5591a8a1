using Microsoft.Win32;
using System;

namespace WindowsRegistry
{
	public class RegistryClass
	{
		public static RegistryKey GetRegistry(string strKey)
		{
			RegistryKey localKey = Registry.LocalMachine.OpenSubKey(strKey, false);
			return localKey;
		}

		public static RegistryKey GetRegistryRoot(string strKey)
		{
			RegistryKey localKey = Registry.ClassesRoot.OpenSubKey(strKey, false);
			return localKey;
		}

		public static bool CreateRegKey(string strKey)
		{		
			try
			{
				Registry.LocalMachine.CreateSubKey(strKey).Close();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		public static Boolean CreateRegProperty(string strKey, string strProperty, string strPropertyValue)		
		{			
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey, true))
					key.SetValue(strProperty, strPropertyValue, RegistryValueKind.String);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
