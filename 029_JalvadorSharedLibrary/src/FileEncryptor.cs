/*
 * Wraps a native encryption library in static methods that do not throw. Each public method
 * forwards its arguments to a P/Invoke import and turns any exception into false, so false can
 * mean a native failure or a call that could not be made at all. The library loads only on the
 * first call, and TryLoadEncryptionRuntime uses that as a probe. IsEncryptionRuntimeLoaded turns
 * the probe's message into a flag. Key getters fill a StringBuilder passed in by the caller, with
 * its length given next to it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvador.SharedLibrary
{
    public static class FileEncryptor
    {
        /// <summary>
        /// Delegate types with the same parameter shape as GetUserKey and GetUserValidationKey, so
        /// either method group can be assigned to them.
        /// </summary>
        public delegate bool GetProjectKeyDelegate(StringBuilder userKey, 
            uint userKeyLength, string userSecurityCode, string password);
        public delegate bool GetValidationKeyDelegate(StringBuilder validationKey,
            uint validationKeyLength, string securityCode, string password);

        /// <summary>
        /// Both FileEncryptorInternal imports bind the same native entry point and are told apart
        /// by parameter count; EncryptFile calls the six-argument form.
        /// </summary>
        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "FileEncryptor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FileEncryptorInternal(string SourceFile, string DestinationFile, string EncryptionKey, ref uint CRC, uint ForceOverwrite);

        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "FileEncryptor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool FileEncryptorInternal(string SourceFile, string DestinationFile, string Password, ref uint CRC, uint ForceOverwrite, uint Binary);

        /// <summary>
        /// With CharSet.Ansi the strings are marshaled as ANSI text, and each StringBuilder is
        /// passed as a writable buffer whose contents are copied back after the call; the length
        /// travels as a separate argument, and the probe below passes a capacity and a length of
        /// 256 together.
        /// </summary>
        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "GetControllerKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetControllerKeyInternal(StringBuilder controllerKey, uint controllerKeyLength, string controllerSecurityCode, string encryptionKey);

        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "GetOemKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetOemKeyInternal(StringBuilder oemKey, uint oemKeyLength, string oemSecurityCode, string password);

        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "GetOemValidationKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetOemValidationKeyInternal(StringBuilder oemValidationKey, uint oemValidationKeyLength, string oemSecurityCode, string password);

        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "GetProjectKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetUserKeyInternal(StringBuilder userKey, uint userKeyLength, string userSecurityCode, string password);

        [DllImport(@"ProjectEncryptor\FileEncryptor.dll", EntryPoint = "GetProjectValidationKey", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetUserValidationKeyInternal(StringBuilder userValidationKey, uint userValidationKeyLength, string userSecurityCode, string password);

        public static bool EncryptFile(string SourceFile, string DestinationFile, string EncryptionKey, ref uint CRC, uint ForceOverwrite, bool binary)
        {
            try
            {
                // The bool flag becomes 1 or 0 for the native Binary argument; CRC is passed by
                // reference, so a value written by the library is visible to the caller after the
                // call.
                return FileEncryptorInternal(SourceFile, DestinationFile, EncryptionKey, ref CRC, ForceOverwrite, binary ? 1U : 0U);
            }
            catch (Exception)
            {
                // P/Invoke resolves the library lazily, so a missing DLL or entry point shows up
                // here as an exception on first use and is reported as false, the same as a native
                // failure.
                return false;
            }
        }

        public static bool GetControllerKey(StringBuilder controllerKey, uint controllerKeyLength, string controllerSecurityCode, string encryptionKey)
        {
            try
            {
                return GetControllerKeyInternal(controllerKey, controllerKeyLength, controllerSecurityCode, encryptionKey);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetOemKey(StringBuilder oemKey, uint oemKeyLength, string oemSecurityCode, string password)
        {
            try
            {
                return GetOemKeyInternal(oemKey, oemKeyLength, oemSecurityCode,
                  password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetOemValidationKey(StringBuilder oemValidationKey, uint oemValidationKeyLength, string oemSecurityCode, string password)
        {
            try
            {
                return GetOemValidationKeyInternal(oemValidationKey, oemValidationKeyLength,
                      oemSecurityCode, password);
                
            }
            catch (Exception )
            {
                return false;
            }
        }

        public static bool GetUserKey(StringBuilder userKey, uint userKeyLength, string userSecurityCode, string password)
        {
            try
            {
                return GetUserKeyInternal(userKey, userKeyLength, userSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetUserValidationKey(StringBuilder userValidationKey, uint userValidationKeyLength, string userSecurityCode, string password)
        {
            try
            {
                return GetUserValidationKeyInternal(userValidationKey, userValidationKeyLength, userSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsEncryptionRuntimeLoaded
        {
            get 
            { 
                // Runs the native probe on every read; an empty message means the call went
                // through.
                return String.IsNullOrEmpty(TryLoadEncryptionRuntime()); 
            }
        }

        public static string TryLoadEncryptionRuntime()
        {
            try
            {
                // The returned bool and the filled buffer are ignored; the call only makes the
                // runtime load the library and bind GetControllerKey, which throws if either
                // cannot be found.
                GetControllerKeyInternal(new StringBuilder(256), 256, "loadingruntime", "loadingruntime");
                return String.Empty;
            }
            catch (Exception)
            {
                return Properties.Localizable.StrProjectEncryptionNotAvailable;
            }
        }
    }
}
