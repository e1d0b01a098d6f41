/*
 * Declares a callback that receives a window message number and its two parameters.
 */
using System;
using System.Windows.Interop;
using System.Windows;



namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
	public delegate void WndProcCallback( UInt32 msg, IntPtr wParam, IntPtr lParam );
}
