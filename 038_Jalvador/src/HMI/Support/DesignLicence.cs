/*
 * Obtains and holds a native decode handle for a loaded TGM by finding a licence and handing it to
 * the ECD library. Acquire first releases any earlier handle. It then tries, in order, a licence
 * embedded in the TGM under the device key, one embedded under a key derived from the content
 * hash, and one looked up by authority under the database path. The first licence found goes to
 * __ecd_alloc2. Release and Dispose free the handle and reset it to -1, which IsValid and Handle
 * treat as no handle.
 */
using System;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support
{
    class DesignLicence : IDisposable
    {
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Only a non-negative handle counts as allocated.
        /// </summary>
        public bool IsValid { get { return _decodeHandle >= 0; } }

        public void Acquire(TGM tgm, string dataBasePath, string ecdOpt)
        {
            Release();

			if (!TeachBox.IsInitialized)
				throw new ApplicationException("Decryption module not initialized.");

			// With no authority the method returns without a handle, so IsValid stays false.
			if (!String.IsNullOrEmpty(tgm.EcdAuthority) &&
				(TeachBox.IsInitialized))
            {
                try
                {
                    TLF tlf = null;
                    ECD_Status status;

                    // The length goes in as the buffer capacity, and the native call writes back
                    // the length it used.
                    byte[] decodeKey = new byte[512];
                    int decodeKeyLength = decodeKey.Length;

                    byte[] hashKey = null;

                    // Options stored in the TGM take precedence over the caller's ecdOpt.
                    string decOpt = tgm.EcdOptions ?? ecdOpt;

                    status = ECD_Helper.__ecd_get_device_key(decOpt, decodeKey, ref decodeKeyLength);

                    if (status == ECD_Status.ECD_OK)
                    {
                        tlf = tgm.getEmbeddedLicence(tgm.EcdAuthority, decodeKey, decodeKeyLength);
                    }

                    if (tlf == null)
                    {
                        hashKey = tgm.CalcContentHash();

                        // The device-key call may have shortened the length, so it is reset to
                        // full capacity before the buffer is reused.
                        decodeKeyLength = decodeKey.Length;
                        status = ECD_Helper.__ecd_get_hash_key(decOpt, hashKey, hashKey.Length, decodeKey, ref decodeKeyLength);

                        if (status == ECD_Status.ECD_OK)
                        {
                            tlf = tgm.getEmbeddedLicence(tgm.EcdAuthority, decodeKey, decodeKeyLength);
                            if (tlf == null)
                                hashKey = null; // do not use hash key, if no licence was embedded.
                        }
                    }

                    if (tlf == null)
                    {
                        tlf = TLF.FromAuthority(tgm.EcdAuthority, dataBasePath);
                    }

                    if (tlf == null)
                    {
                        throw new ApplicationException(String.Format("Missing licence for '{0}'", tgm.EcdAuthority));
                    }

                    // hashKey is non-null only when the licence came from the hash-key path;
                    // otherwise null is passed with size 0.
                    status = ECD_Helper.__ecd_alloc2(out _decodeHandle, decOpt, tgm.LoadedFile, tlf.Body, tlf.Body.Length, hashKey, hashKey != null ? hashKey.Length : 0);

                    if (status != ECD_Status.ECD_OK)
                    {
                        throw new ApplicationException("Licence error " + status);
                    }

                }
                catch
                {
                    // Frees any handle allocated before the failure, then rethrows the original
                    // exception unchanged.
                    Release();
                    throw;
                }
            }
        }

        public void Release()
        {
            if (_decodeHandle >= 0)
            {
                ECD_Helper.__ecd_release(_decodeHandle);
                _decodeHandle = -1;
            }
        }

        public int Handle { get { return _decodeHandle; } }

        int _decodeHandle = -1;
    }
}
