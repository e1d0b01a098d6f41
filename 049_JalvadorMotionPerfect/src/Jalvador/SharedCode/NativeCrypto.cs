using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedCode
{
	/// <summary>
	/// The Win32 CryptoAPI (advapi32) calls that FileVerify.VerifySignNative makes.
	/// </summary>
	internal static class NativeCrypto
	{
		public enum PROV : uint
		{
			RSA_FULL = 1
		}

		[Flags]
		public enum CRYPT : uint
		{
			VERIFYCONTEXT = 0xF0000000,
			SILENT = 0x00000040
		}

		public enum ALG : uint
		{
			MD5 = 0x00008003
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, PROV dwProvType, CRYPT dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptImportKey(IntPtr hProv, byte[] pbData, uint dwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptCreateHash(IntPtr hProv, ALG algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptVerifySignature(IntPtr hHash, byte[] pbSignature, uint dwSigLen, IntPtr hPubKey, IntPtr sDescription, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptDestroyHash(IntPtr hHash);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptDestroyKey(IntPtr hKey);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
	}
}
