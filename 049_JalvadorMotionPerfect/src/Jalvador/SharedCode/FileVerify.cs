/*
 * Checks a detached signature over a file or a stream against a public key blob read from an
 * embedded manifest resource. Both Verify overloads read the data, the signature and the key fully
 * into byte arrays, then pass them to a caller-supplied check. The check is either
 * VerifySignManaged, using RSACryptoServiceProvider, or VerifySignNative, using the Win32
 * CryptoAPI. Both back ends hash the data with MD5 before checking the signature.
 */
using System;
using System.IO;
using System.Security.Cryptography;


namespace Jalvador.SharedCode
{
	internal static class FileVerify
	{
		/// <summary>
		/// Receives the data, the signature bytes and a CryptoAPI key blob, and returns true only
		/// when the signature matches.
		/// </summary>
		public delegate bool VerifySignDelegate(byte[] input, byte[] sign, byte[] keyBlob);

		// Parameters:
		//    fnInput     - input file name
		//    fnSign      - signature file name
		//    rnKey       - key resource name
		//    verifySign  - signature check, managed or Win32 CryptoApi
		public static bool Verify (string fnInput, string fnSign, string rnKey, VerifySignDelegate verifySign)
		{
			// All arguments are checked before anything is read. Missing names throw
			// ArgumentException, and names of files that do not exist throw ApplicationException.
			if (String.IsNullOrEmpty(fnInput))    throw new ArgumentException("No input file name");
			if (!File.Exists(fnInput))            throw new ApplicationException("Input file '" + fnInput + "' not exist");
			if (String.IsNullOrEmpty(fnSign))     throw new ArgumentException("No signature file name");
			if (!File.Exists(fnSign))             throw new ApplicationException("Signature file '" + fnSign + "' not exist");
			if (String.IsNullOrEmpty(rnKey))      throw new ArgumentException("No key resource name");
			if (verifySign == null)               throw new ArgumentNullException("verifySign");
			
			// Throws ApplicationException when no resource has this name, so a wrong key name
			// fails before the files are read.
			byte[] keyPublic = PublicPrivateKey.GetKeyFromResource(rnKey);
			byte[] input     = File.ReadAllBytes(fnInput);
			byte[] fileSign  = File.ReadAllBytes(fnSign);
			
			return verifySign(input, fileSign, keyPublic);
		}

		// Parameters:
		//    sInput      - input stream
		//    sSignature  - signature stream
		//    rnKey       - key resource name
		//    verifySign  - signature check, managed or Win32 CryptoApi
		public static bool Verify (Stream sInput, Stream sSignature, string rnKey, VerifySignDelegate verifySign)
		{
			if (sInput == null)                   throw new ArgumentNullException("Input stream");
			if (sSignature == null)               throw new ArgumentNullException("Signature stream");
			
			byte[] keyPublic = PublicPrivateKey.GetKeyFromResource(rnKey);
			
			// Length is read once, so the stream must support Length. The signature is read in a
			// single Read call, and a short read returns false instead of retrying.
			int signLen = (int)(sSignature.Length);
			byte[] fileSign  = new byte[signLen];
			if (sSignature.Read(fileSign, 0, signLen) < signLen)
				return false;

			int inpLen = (int)(sInput.Length);
			byte[] input     = new byte[inpLen];
			if (sInput.Read(input, 0, inpLen) < inpLen)
				return false;
			
			return verifySign(input, fileSign, keyPublic);
		}


		/// <summary>
		/// Imports the key blob into a fresh provider, then VerifyData hashes the input with MD5
		/// and compares the result against the signature.
		/// </summary>
		public static bool VerifySignManaged(byte[] input, byte[] sign, byte[] keyBlob)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			
			rsa.ImportCspBlob(keyBlob);
			
			MD5 md5Alg = MD5.Create();
			return rsa.VerifyData(input, md5Alg, sign);
		}

		/// <summary>
		/// Opens a key-less, UI-free verify context, imports the key, hashes the input with MD5 and
		/// checks the signature. Any failing step returns false, and each finally block releases
		/// its own handle in reverse order of acquisition.
		/// </summary>
		public static bool VerifySignNative(byte[] input, byte[] sign, byte[] keyBlob)
		{
			IntPtr provider = IntPtr.Zero;
			try
			{
				if (!NativeCrypto.CryptAcquireContext(ref provider, null, null, NativeCrypto.PROV.RSA_FULL, NativeCrypto.CRYPT.SILENT | NativeCrypto.CRYPT.VERIFYCONTEXT))
					return false;
				
				IntPtr key = IntPtr.Zero;
				try
				{
					if (!NativeCrypto.CryptImportKey(provider, keyBlob, (uint)keyBlob.Length, IntPtr.Zero, 0, ref key))
						return false;
					
					IntPtr md5hash = IntPtr.Zero;
					try
					{
						if (!NativeCrypto.CryptCreateHash(provider, NativeCrypto.ALG.MD5, IntPtr.Zero, 0, ref md5hash))
							return false;
						
						if (!NativeCrypto.CryptHashData(md5hash, input, (uint)input.Length, 0))
							return false;
						
						return NativeCrypto.CryptVerifySignature(md5hash, sign, (uint)sign.Length, key, IntPtr.Zero, 0);
					}
					finally
					{
						NativeCrypto.CryptDestroyHash(md5hash);
					}
				}
				finally
				{
					if (key != IntPtr.Zero)
						NativeCrypto.CryptDestroyKey(key);
				}
			}
			finally
			{
				if (provider != IntPtr.Zero)
					NativeCrypto.CryptReleaseContext(provider, 0);
			}
		}
	}
}
