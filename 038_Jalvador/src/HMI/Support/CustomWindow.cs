/*
 * Wraps a raw Win32 window in an object whose virtual methods handle create, erase, paint and
 * destroy messages. Create registers the window class with one shared static window procedure. It
 * passes a GCHandle to the instance through the create parameters. During WM_CREATE the procedure
 * records the handle and maps it to the instance in s_Objects, which later messages use to find
 * their object. WM_DESTROY calls OnDestroy and removes the mapping. Other messages, and messages
 * for unmapped handles, go to DefWindowProcW.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;

namespace Jalvador.HMI.Support
{
	class CustomWindow: IDisposable
	{
		private const int ERROR_CLASS_ALREADY_EXISTS = 1410;
		/// <summary>
		/// Maps window handles to their objects. Writes take a lock, and lookups during erase,
		/// paint and destroy do not.
		/// </summary>
		private static Dictionary<IntPtr, CustomWindow> s_Objects = new Dictionary<IntPtr,CustomWindow>();

		protected IntPtr		m_hwnd = IntPtr.Zero;
		public static IntPtr	s_lresult1 = new IntPtr(1);
		private Color			m_backColor;

		private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// A static field keeps the delegate alive, so the native function pointer taken from it
		/// stays valid for every window of the class.
		/// </summary>
		private static WndProc	m_wnd_proc_delegate = new WndProc(CustomWndProc);

		#region IDispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destroying the window here makes the procedure receive WM_DESTROY, which runs OnDestroy
		/// and removes the map entry.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_hwnd != IntPtr.Zero)
			{
				Win32.DestroyWindow(m_hwnd);
				m_hwnd = IntPtr.Zero;
			}
        }
		#endregion

		public CustomWindow()
		{}
		~CustomWindow()
		{
			Dispose(false);
		}


		/// <summary>
		/// Create window 'thunked'
		/// </summary>
		public bool Create(string class_name, Win32.WindowStyles ws, Win32.WindowStylesEx wse, Rectangle rect, IntPtr hWndParent)
		{
			if (class_name == null)
				throw new System.Exception("class_name is null");
			if (class_name == string.Empty)
				throw new System.Exception("class_name is empty");

			Win32.WNDCLASS cls = new Win32.WNDCLASS();
			cls.lpszClassName = class_name;
			cls.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(m_wnd_proc_delegate);
			
			// Registering a class that already exists fails with ERROR_CLASS_ALREADY_EXISTS, and
			// that error is accepted, so several instances can share one class name.
			ushort ord = Win32.RegisterClassW(ref cls);
			int regerr = Marshal.GetLastWin32Error();
			if (ord==0 && regerr!=ERROR_CLASS_ALREADY_EXISTS)
				throw new System.Exception("Could not register window class");

			// WM_CREATE is sent while CreateWindowExW runs, so the handle only has to live until
			// that call returns.
			GCHandle gch = GCHandle.Alloc(this, GCHandleType.Normal);
			try
			{
				IntPtr hwnd = Win32.CreateWindowExW((uint)wse, class_name, String.Empty, (uint)ws,
					rect.X, rect.Y, rect.Width, rect.Height, hWndParent, IntPtr.Zero, IntPtr.Zero, (IntPtr)gch);
			}
			finally
			{
				gch.Free();
			}
			// m_hwnd is set by the WM_CREATE branch of CustomWndProc rather than by the return
			// value above.
			return m_hwnd!=IntPtr.Zero;
		}


		private static IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg == 2)	// WM_DESTROY
			{
				CustomWindow cw;
				s_Objects.TryGetValue(hWnd, out cw);
				if (cw != null)
				{
					try {
						cw.OnDestroy();
						cw.m_hwnd = IntPtr.Zero;
					} catch {}
					// The removal takes the lock on s_Objects, the same lock used when the entry
					// is added.
					Monitor.Enter(s_Objects);
					try {
						s_Objects.Remove(hWnd);
					} finally {
						Monitor.Exit(s_Objects);
					}
				}
			}
			else if (msg == Win32.WM_ERASEBKGND) {
				CustomWindow cw;
				s_Objects.TryGetValue(hWnd, out cw);
				if (cw != null)
					return cw.OnEraseBackground(wParam);
			}
			else if (msg == Win32.WM_PAINT) {
				CustomWindow cw;
				s_Objects.TryGetValue(hWnd, out cw);
				if (cw != null)
					return cw.OnPaint(wParam, lParam);

            }
            else if (msg == 1)	// WM_CREATE
			{
				Win32.CREATESTRUCT cs = (Win32.CREATESTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.CREATESTRUCT));
				// Recovers the instance from the GCHandle that Create passed as the last argument
				// of CreateWindowExW.
				GCHandle gch = (GCHandle)cs.lpCreateParams;
				if (gch.Target!=null)
				{
					CustomWindow cw = gch.Target as CustomWindow;
					if (cw!=null)
					{
						cw.m_hwnd = hWnd;

						Monitor.Enter(s_Objects);
						try {
							s_Objects[hWnd] = cw;
						} finally {
							Monitor.Exit(s_Objects);
						}

						try {
							// Exceptions from OnCreate are swallowed. A false result makes the
							// procedure return -1, which makes Windows abort the window's
							// creation.
							if (!cw.OnCreate(hWnd,cs))
								return new IntPtr(-1);
						} catch {}
					}
				}
				return IntPtr.Zero;
			}
			return Win32.DefWindowProcW(hWnd,msg,wParam,lParam);
		}

		#region Window management functions
		public Color BackColor
		{
			get { return m_backColor; }
			set {
				if (m_backColor != value) {
					m_backColor = value;
					// The erase flag is set, so the next repaint sends WM_ERASEBKGND and
					// OnEraseBackground fills the client area with the new color.
					Win32.InvalidateRectPtrNull(m_hwnd,IntPtr.Zero,true);
				}
			}
		}

		public bool AddChild(IntPtr child)
		{
			return Win32.SetParent(child, m_hwnd) != IntPtr.Zero;
		}

		public void Show(Win32.ShowWindowCommands cmd)
		{
			Win32.ShowWindow(m_hwnd,cmd);
		}
	
		public bool Destroy()
		{
			// Returns true if the window is already gone; otherwise it returns the result of
			// DestroyWindow.
			return m_hwnd==IntPtr.Zero || Win32.DestroyWindow(this.m_hwnd);
		}
		#endregion

		#region On Handlers
		protected virtual void OnDestroy()
		{
		}

		protected virtual IntPtr OnEraseBackground(IntPtr hDC)
		{
			// ExtTextOut with ETO_OPAQUE and no text fills the rectangle with the background
			// color. The old color is then restored so the DC is left as it was found.
			uint oldColor = Win32.SetBkColor(hDC, Win32.Color2COLORREF(m_backColor));
			Win32.RECT rcClient;
			Win32.GetClientRect(m_hwnd,out rcClient);
			Win32.ExtTextOut(hDC, 0,0, Win32.ETO.ETO_OPAQUE, ref rcClient, null, 0, null);
			Win32.SetBkColor(hDC, oldColor);
			
			// A nonzero result tells Windows the background has been erased.
			return s_lresult1;
		}

		protected virtual IntPtr OnPaint(IntPtr wParam, IntPtr lParam)
		{
			// DefWindowProcW validates the update region, so a paint message is not sent again for
			// the same area.
			return Win32.DefWindowProcW(m_hwnd, Win32.WM_PAINT, wParam, lParam);
		}

		protected virtual bool OnCreate(IntPtr hWnd, Win32.CREATESTRUCT cs)
		{
			return true;
		}
		#endregion
	}
}
