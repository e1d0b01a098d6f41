/*
 * Wraps a Win32 device context for a window, taken from GetDC for the client area or GetWindowDC
 * for the whole window, or a memory DC made compatible with another wrapper's DC. Handle exposes
 * the raw handle, and Dispose gives it back to the system.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalvador.SharedLibrary
{
	public class DCHelper : IDisposable
	{
		#region Unmanaged methods.
		[DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr CreateCompatibleDC([In] IntPtr hdc);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC); 

		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteDC(IntPtr hdc);
		#endregion

		private IntPtr _hWnd = IntPtr.Zero;
		private IntPtr _hDC = IntPtr.Zero;
		private Thread _instanceThread;
		/// <summary>
		/// True when _hDC came from CreateCompatibleDC, so Dispose deletes it instead of releasing
		/// it.
		/// </summary>
		private bool _isMemoryDC;

		public DCHelper(IntPtr hWnd, bool clientDC)
		{
			_hDC = clientDC ?
				GetDC(hWnd) : // Note: The caller can reset the client area drawing area by calling InvalidateRect 
				GetWindowDC(hWnd); // Note: The coordinates are the window's coordinates.

			// If the call fails, the handle stays zero and no thread is recorded, so Dispose does
			// nothing.
			if (_hDC != IntPtr.Zero)
			{
				_hWnd = hWnd;
				_instanceThread = Thread.CurrentThread;
			}
		}

		public DCHelper(DCHelper dc)
		{
			// The copy takes the source's window and thread, so it is deleted only by Dispose on
			// that thread.
			_hDC = CreateCompatibleDC(dc._hDC);
			_isMemoryDC = true;
			_hWnd = dc._hWnd;
			_instanceThread = dc._instanceThread;
		}

		~DCHelper()
		{
		}

		public void Dispose()
		{
			// Cleanup runs only on the thread that got the DC, and only once because the handles
			// are zeroed afterwards. A call from any other thread leaves the DC held.
			lock (this)
			{
				// Has it been disposed yet?
				if (_hDC != IntPtr.Zero && _instanceThread == Thread.CurrentThread)
				{
					if (_isMemoryDC)
						DeleteDC(_hDC);
					else
						ReleaseDC(_hWnd, _hDC);
					_hDC = _hWnd = IntPtr.Zero;
				}
			}
		}

		public IntPtr Handle { get { return _hDC; } }
	}
}
