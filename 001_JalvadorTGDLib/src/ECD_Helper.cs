using System;
using System.Runtime.InteropServices;

// DLL API wrapper for ECD.dll C code.

namespace Jalvador.TGDLib
{
    /// <summary>
    /// ECD interface provides functions for encrypting and validation
    /// </summary>
    public static class ECD_Helper
    {
        // DLL support
        const string ECDName = "ECD.dll";

        /// <summary>
        /// Free ECD resources associated with token.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <returns>Indication of success or failure.</returns>
        [DllImport(ECDName)]
        public static extern ECD_Status __ecd_release(int token);

        /// <summary>
        /// Allocates a token for later calls; every token from a successful call must be passed to
        /// __ecd_release, and a second release returns ECD_INVALID_OPERATION.
        /// </summary>
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern ECD_Status __ecd_alloc1(out int token, 
            string options, 
            string tgm, 
            string authority_id, 
            string pwd);

        /// <summary>
        /// Encrypt file (typically .tgd)
        /// </summary>
        /// <param name="token">Token.</param>
        /// <param name="inFile">Input file.</param>
        /// <param name="outFile">Destination Output file.</param>
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern ECD_Status __ecd_encrypt_file(int token, 
            string inFile, 
            string outFile);

        /// <summary>
        /// Get TGD offset
        /// </summary>
        /// <param name="file">File path to encrypted file.</param>
        /// <param name="offset">	Output - offset to the unencrypted SDD section.</param>
        /// <returns>Indication of success or failure e.g. file not do exist.</returns>
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern ECD_Status __ecd_get_offset_iface_TGD(string file, 
            out UInt32 offset);
    }


    /// <summary>
    /// Return status
    /// </summary>
    public enum ECD_Status
    {
        /// <summary>
        /// Only zero means success; every error is negative, so callers should compare against
        /// ECD_OK rather than testing for a positive value.
        /// </summary>
        ECD_OK = 0,                              //success
        ECD_FAIL = -1,                           //general error
        ECD_ERROR_ARG = -2,                      //error in function arguments
        ECD_ERROR_CRYPT = -3,                    //error during encryption
        ECD_ERROR_FILE = -4,                     //had file read error
        /// <summary>
        /// Returned when a native destination buffer is too small; the caller has to retry with a
        /// larger buffer.
        /// </summary>
        ECD_ERROR_BUFFER_OVERFLOW = -5,          //destination buffer overflowed. Need to increase its size
        ECD_INVALID_OPERATION = -6,              //user tried to release a token which did not exist (ie token already released)
        /// <summary>
        /// Raised by allocation when the authority id or password is rejected, before any file is
        /// touched.
        /// </summary>
        ECD_ERROR_INIT = -7                      //unable to initialise ECD due to errors in authority_id or password
    };

}
