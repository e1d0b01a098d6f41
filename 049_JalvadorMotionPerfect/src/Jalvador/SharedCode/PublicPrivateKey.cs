/*
 * Creates a 2048-bit RSA key pair saved as two CryptoAPI key blob files, and loads key blobs
 * embedded as manifest resources, which FileVerify uses for checking signatures.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;


namespace Jalvador.SharedCode
{
	internal static class PublicPrivateKey
	{
		public static bool GenerateKeyPair(string fnPublicKeyBlob, string fnPrivateKeyBlob)
		{
			const int rsaLen = 2048;
			
			try
			{
				CspParameters cspParams = new CspParameters()           ;
				// KeyNumber.Signature marks the pair as a signing key, matching its use for
				// signature checks.
				cspParams.KeyNumber     = (int)KeyNumber.Signature;
				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(rsaLen, cspParams);
				
				// ExportCspBlob(false) writes only the public part, and ExportCspBlob(true) also
				// includes the private part.
				File.WriteAllBytes(fnPublicKeyBlob,  rsa.ExportCspBlob(false));
				File.WriteAllBytes(fnPrivateKeyBlob, rsa.ExportCspBlob(true)) ;
				
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		public static byte[] GetKeyFromResource(string resourceKey)
		{
			// Load Embedded Key as Resource:
			Assembly asm = typeof(PublicPrivateKey).Assembly;
			byte[] bytes = null;
			using (Stream s = asm.GetManifestResourceStream(resourceKey))
			{
				if (s == null) throw new ApplicationException("Unable to open key resource stream");
				bytes = new byte[s.Length];
				// The key is read in a single Read call, whose count is not checked.
				s.Read(bytes, 0, bytes.Length);
			}
			
			return bytes;
		}
	}
}
