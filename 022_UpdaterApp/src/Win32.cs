using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace UpdaterApp
{
	/// <summary>
	/// The Windows CE registry (coredll.dll) as the updater uses it. An open key is the 32-bit
	/// handle that CE gives; the functions return 0 on success or a Windows error code.
	/// </summary>
	static class Win32
	{
#region Imported Methods
		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public extern static uint RegOpenKeyEx(HKEY hKey, string lpSubKey, int ulOptions, uint samDesired, out uint phkResult);

		[DllImport("coredll.dll", SetLastError = true)]
		public extern static uint RegCloseKey(uint hKey);

		[DllImport("coredll.dll", SetLastError = true)]
		public extern static uint RegFlushKey(HKEY hKey);

		/// <summary>
		/// With a null lpData only the size of the value is written into lpcbData.
		/// </summary>
		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public extern static uint RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, out RegistryValueKind lpType, byte[] lpData, ref uint lpcbData);

		[DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public extern static uint RegSetValueEx(uint hKey, string lpValueName, int Reserved, RegistryValueKind dwType, byte[] lpData, uint cbData);
#endregion

#region Value Helpers
		/// <summary>
		/// Writes a REG_SZ value: the UTF-16 text with its terminating zero.
		/// </summary>
		public static uint RegSetString(uint hKey, string name, string value)
		{
			byte[] data = Encoding.Unicode.GetBytes(value + "\0");
			return RegSetValueEx(hKey, name, 0, RegistryValueKind.String, data, (uint)data.Length);
		}

		/// <summary>
		/// Writes a REG_DWORD value.
		/// </summary>
		public static uint RegSetDWord(uint hKey, string name, int value)
		{
			byte[] data = BitConverter.GetBytes(value);
			return RegSetValueEx(hKey, name, 0, RegistryValueKind.DWord, data, (uint)data.Length);
		}
#endregion
	}
}
