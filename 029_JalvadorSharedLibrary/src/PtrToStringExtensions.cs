using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The pointer conversions of <see cref="PtrToString"/> in the form "pointer.PtrToStringUnicode()".
    /// </summary>
    public static class PtrToStringExtensions
    {
        public static string PtrToStringUnicode(this IntPtr pString)
        {
            return PtrToString.PtrToStringUnicode(pString);
        }
    }
}
