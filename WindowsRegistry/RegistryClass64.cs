using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsRegistry
{
	public class RegistryClass64
	{
		public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr((uint)RegHive.HKEY_LOCAL_MACHINE);
		public static UIntPtr HKEY_CURRENT_USER = new UIntPtr((uint)RegHive.HKEY_CURRENT_USER);

		public enum RegHive : uint
		{
			HKEY_CLASSES_ROOT = 0x80000000,     // HKEY_CLASSES_ROOT
			HKEY_CURRENT_USER = 0x80000001,     // HKEY_CURRENT_USER
			HKEY_LOCAL_MACHINE = 0x80000002,     // HKEY_LOCAL_MACHINE
			HKEY_USERS = 0x80000003,				// HKEY_USERS
			HKEY_CURRENT_CONFIG = 0x80000005,     // HKEY_CURRENT_CONFIG	
		}

		public enum RegSAM	: int
		{
			QueryValue = 0x00000001,
			SetValue = 0x00000002,
			CreateSubKey = 0x00000004,
			EnumerateSubKeys = 0x00000008,
			Notify = 0x00000010,
			CreateLink = 0x00000020,
			WOW64_32Key = 0x00000200,
			WOW64_64Key = 0x00000100,
			WOW64_Res = 0x00000300,
			Read = 0x00020019,
			Write = 0x00020006,
			Execute = 0x00020019,
			AllAccess = 0x000f003f,
		}

		[DllImport("Advapi32.dll")]
		static extern UInt32 RegOpenKeyEx(
	
			UIntPtr hKey,
			string lpSubKey,
			UInt32 ulOptions,
			int samDesired,
			out UIntPtr phkResult);

		[DllImport("Advapi32.dll")]
		static extern UInt32 RegCloseKey(
			
			UIntPtr hKey);

		[DllImport("advapi32.dll")]
		public static extern int RegQueryValueEx(
			
			UIntPtr hKey,
			string lpValueName,
			int lpReserved,
			ref uint lpType,
			System.Text.StringBuilder lpData,
			ref uint lpcbData);

		public static string GetRegKey64(UIntPtr inHive,string inKeyName,string inPropertyName) 		 
		{			
			return GetRegKey64(inHive,inKeyName,RegSAM.WOW64_64Key,inPropertyName);
								  
		}
		public static string GetRegKey32(UIntPtr inHive,string inKeyName,string inPropertyName) 		 
		{			
			return GetRegKey64(inHive,inKeyName,RegSAM.WOW64_32Key,inPropertyName);
								  
		}




		public static string GetRegKey64(UIntPtr inHive,string inKeyName,RegSAM in32or64key, string inPropertyName) 		 
		{			
			UIntPtr hkResult = UIntPtr.Zero;			
			
			try 
			{
				UInt32 result = RegOpenKeyEx(inHive, inKeyName, 0, ((int)RegSAM.QueryValue | (int)in32or64key), out hkResult);				 
				if (result != 0)								
						return null;					
				
				uint lpType=0;
				uint lpcbData=1024;
				
				
			    StringBuilder valueBuffer = new StringBuilder(1024);
				if (RegQueryValueEx(hkResult, inPropertyName, 0,ref lpType,valueBuffer,ref lpcbData) != 0)
					return null;
				
				return valueBuffer.ToString();				
							
			}
			finally
			{
				if (hkResult != UIntPtr.Zero)
					RegCloseKey(hkResult);				
			}
								  
		}
	}
}
