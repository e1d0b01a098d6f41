/*
 * Declares P/Invoke entry points into the native ECD.dll and wraps one of them in managed code.
 * Calls that hand out a token (__ecd_alloc2, __btgd_alloc) pair with the matching release call, as
 * DesignLicence does with __ecd_alloc2 and __ecd_release. Key and licence calls fill
 * caller-supplied byte buffers and report the written length through a ref size. The __btgd_ calls
 * take a token, and __img_load takes an ECD context. GetInfoString reads an info string and
 * retries once with a larger buffer.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvador.HMI.Support
{
    public static class ECD_Helper
    {
        /// <summary>
        /// Every import below names this one library, so the DLL name is changed in one place only.
        /// </summary>
        private const string ECDName = "ECD.dll";

#region import

        [DllImport(ECDName)]
        public static extern ECD_Status __ecd_release(int token);
        /// <summary>
        /// CharSet.Unicode marshals the string arguments as UTF-16. The token must later go back
        /// through __ecd_release, and the hash may be null with size 0.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __ecd_alloc2([Out] out int token, string options, string tgm, [In, MarshalAs(UnmanagedType.LPArray)] byte[] licence, int licence_size, [In, MarshalAs(UnmanagedType.LPArray)] byte[] hash, int hash_size);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __ecd_decrypt_file(int token, string inFile, string outFile);
        /// <summary>
        /// This import is private, so code outside this class can reach it only through
        /// GetInfoString.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        private static extern ECD_Status __ecd_get_info(string info_type, [Out] StringBuilder info, ref int info_size);
        /// <summary>
        /// SizeParamIndex = 2 ties the array to pubkey_size. The caller passes in the buffer
        /// capacity and receives the used length back.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __ecd_get_device_key(string options, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] pubkey, ref int pubkey_size);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __ecd_get_hash_key(string options, [In, MarshalAs(UnmanagedType.LPArray)] byte[] hash, int hash_size, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=4)] byte[] pubkey, ref int pubkey_size);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __tbox_get_id([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] id, ref int id_length);
        /// <summary>
        /// SizeParamIndex = 5 ties the licence buffer to licence_size, which carries capacity in
        /// and length out.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __ecd_create_user_licence_for_device(string options, string authority_id, string pwd, [In, MarshalAs(UnmanagedType.LPArray)] byte[] dev_key, int dev_key_size, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=5)] byte[] licence, ref int licence_size);

        /// <summary>
        /// These return bool without I1 return marshalling, so the native result is read as a
        /// 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern bool __b64_encode([In, MarshalAs(UnmanagedType.LPArray)] byte[] src, uint src_len, [In, MarshalAs(UnmanagedType.LPArray)] byte[] dst, ref uint dst_len);
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern bool __b64url_encode([In, MarshalAs(UnmanagedType.LPArray)] byte[] src, uint src_len, [In, MarshalAs(UnmanagedType.LPArray)] byte[] dst, ref uint dst_len);
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern bool __b64_decode([In, MarshalAs(UnmanagedType.LPArray)] byte[] src, uint src_len, bool strict, [In, MarshalAs(UnmanagedType.LPArray)] byte[] dst, ref uint dst_len);
        [DllImport(ECDName, CharSet = CharSet.Unicode)]
        public static extern bool __b64url_decode([In, MarshalAs(UnmanagedType.LPArray)] byte[] src, uint src_len, bool strict, [In, MarshalAs(UnmanagedType.LPArray)] byte[] dst, ref uint dst_len);

        [DllImport(ECDName)]
        public static extern ECD_Status __btgd_release(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern ECD_Status __btgd_alloc(out int token, string file, int ctoken);
        /// <summary>
        /// With I1 return marshalling, the native result is read as a one-byte bool, unlike the
        /// Base64 calls.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)][return: MarshalAs(UnmanagedType.I1)]
        public static extern bool __btgd_mtfa(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)][return: MarshalAs(UnmanagedType.I1)]
        public static extern bool __btgd_mtna(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)][return: MarshalAs(UnmanagedType.I1)]
        public static extern bool __btgd_mta(int token, string name);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __btgd_mtc(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)][return: MarshalAs(UnmanagedType.I1)]
        public static extern bool __btgd_iee(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)][return: MarshalAs(UnmanagedType.I1)]
        public static extern bool __btgd_rd(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __btgd_n(int token);
        /// <summary>
        /// The raw pointer is returned as is; any data behind it must be marshalled by the caller.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern System.IntPtr __btgd_getn(int token, int n);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __btgd_v(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern System.IntPtr __btgd_getv(int token, int v);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __btgd_nt(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern void __btgd_skip(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern System.IntPtr __btgd_rs(int token);
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __btgd_depth(int token);

        /// <summary>
        /// The result is returned as a plain int, not ECD_Status, and the image comes back through
        /// the ref pointer.
        /// </summary>
        [DllImport(ECDName, CharSet=CharSet.Unicode)]
        public static extern int __img_load(string file, ref System.IntPtr image, int ecd_context);

        #endregion

        public static string GetInfoString(string infoType)
        {
            // The initial capacity is 128 characters, and its current value is passed as the
            // buffer size.
            var sb = new StringBuilder(128);
            int bufferSize = sb.Capacity;

            var res = __ecd_get_info(infoType, sb, ref bufferSize);

            // On overflow, the code takes the size written back into bufferSize as the capacity
            // needed and retries exactly once.
            if (res == ECD_Status.ECD_ERROR_BUFFER_OVERFLOW)
            {
                sb.Capacity = bufferSize;
                res = __ecd_get_info(infoType, sb, ref bufferSize);
            }

            // Any other status, including a second overflow, yields null.
            if (res == ECD_Status.ECD_OK)
                return sb.ToString();

            return null;
        }
    }
}
