/*
 * Converts between managed strings and native ANSI or UTF-16 strings in unmanaged memory. A zero
 * pointer reads as an empty string. A null or empty string still allocates an empty native string.
 * Each pointer the StringToHGlobal-based methods return must be released with DeletePtrMemory,
 * which ignores a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    public static class PtrToString
    {
        public static string PtrToStringAnsi(IntPtr pString)
        {
            if (pString == IntPtr.Zero) return string.Empty;
            return Marshal.PtrToStringAnsi(pString);
        }

        public static IntPtr StringAnsiToPtr(string value)
        {
            if (string.IsNullOrEmpty(value)) value = string.Empty;
            return Marshal.StringToHGlobalAnsi(value);
        }

        public static string PtrToStringUnicode(IntPtr pString)
        {
            if (pString == IntPtr.Zero) return string.Empty;
            return Marshal.PtrToStringUni(pString);
        }

        public static IntPtr StringUnicodeToPtr(string value)
        {
            if (string.IsNullOrEmpty(value)) value = string.Empty;
            return Marshal.StringToHGlobalUni(value);
        }

        public static void DeletePtrMemory(IntPtr pValue)
        {
            if (pValue == IntPtr.Zero) return;
            Marshal.FreeHGlobal(pValue);
        }
    }

}
