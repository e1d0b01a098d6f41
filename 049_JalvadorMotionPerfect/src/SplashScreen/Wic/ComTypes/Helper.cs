//---------------------------------------------------------------------------
//
//  Description: This file contains helper methods commonly used for WIC
//
//---------------------------------------------------------------------------

using System;
using System.Runtime.InteropServices;

using System.Security;                      // SecurityCritical
using System.Windows;

namespace Jalvador.MotionPerfect.SplashScreen.Wic.ComTypes
{
    /// <summary>
    /// A collection of helper functions used to access COM object or call WIC API
    /// </summary>
    internal static class Helper
    {
        #region COM interface related
        /// <summary>
        /// Wrapper to safely release a COM interface
        /// </summary>
        /// <param name="ptr">Reference to the IntPtr pointing to the interface</param>
        /// <SecurityNote>
        ///     Critical - as this calls critical methods (Marshal.Release) 
        ///     and passes in a critical parameter
        /// </SecurityNote>
        [SecurityCritical]
        internal static void ReleaseInterface(ref IntPtr ptr)
        {
            // A zero pointer is ignored. Zeroing the caller's variable after Release means a
            // repeated call releases the reference only once.
            if (ptr != (IntPtr)0)
            {
                Marshal.Release(ptr);
                ptr = (IntPtr)0;
            }
        }
        #endregion
    }
}
