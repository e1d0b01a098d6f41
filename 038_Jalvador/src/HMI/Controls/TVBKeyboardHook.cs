namespace Jalvador.HMI.Controls
{
	using System;
	using System.Diagnostics;
	using System.ComponentModel;

    /// <summary>
    /// Each supported key needs a matching KeyDown_XX and KeyUp_XX event, named exactly as KbdHook
    /// builds the name. There are no other dispatch tables.
    /// </summary>
    public class TVBKeyboardHook:System.Windows.Forms.Control
	{
		private HookKeys hk;
		public event System.EventHandler KeyDown_08;
		public event System.EventHandler KeyDown_09;
		public event System.EventHandler KeyDown_0A;
		public event System.EventHandler KeyDown_0B;
		public event System.EventHandler KeyDown_0C;
		public event System.EventHandler KeyDown_0D;
		public event System.EventHandler KeyDown_10;
		public event System.EventHandler KeyDown_11;
		public event System.EventHandler KeyDown_12;
		public event System.EventHandler KeyDown_13;
		public event System.EventHandler KeyDown_14;
		public event System.EventHandler KeyDown_15;
		public event System.EventHandler KeyDown_18;
		public event System.EventHandler KeyDown_19;
		public event System.EventHandler KeyDown_1A;
		public event System.EventHandler KeyDown_1B;
		public event System.EventHandler KeyDown_1C;
		public event System.EventHandler KeyDown_1D;
		public event System.EventHandler KeyDown_20;
		public event System.EventHandler KeyDown_21;
		public event System.EventHandler KeyDown_22;
		public event System.EventHandler KeyDown_23;
		public event System.EventHandler KeyDown_24;
		public event System.EventHandler KeyDown_25;

		public event System.EventHandler KeyUp_08;
		public event System.EventHandler KeyUp_09;
		public event System.EventHandler KeyUp_0A;
		public event System.EventHandler KeyUp_0B;
		public event System.EventHandler KeyUp_0C;
		public event System.EventHandler KeyUp_0D;
		public event System.EventHandler KeyUp_10;
		public event System.EventHandler KeyUp_11;
		public event System.EventHandler KeyUp_12;
		public event System.EventHandler KeyUp_13;
		public event System.EventHandler KeyUp_14;
		public event System.EventHandler KeyUp_15;
		public event System.EventHandler KeyUp_18;
		public event System.EventHandler KeyUp_19;
		public event System.EventHandler KeyUp_1A;
		public event System.EventHandler KeyUp_1B;
		public event System.EventHandler KeyUp_1C;
		public event System.EventHandler KeyUp_1D;
		public event System.EventHandler KeyUp_20;
		public event System.EventHandler KeyUp_21;
		public event System.EventHandler KeyUp_22;
		public event System.EventHandler KeyUp_23;
		public event System.EventHandler KeyUp_24;
		public event System.EventHandler KeyUp_25;


		public event System.EventHandler KeyDown_04;
		public event System.EventHandler KeyDown_05;
		public event System.EventHandler KeyDown_06;
		public event System.EventHandler KeyDown_07;
		public event System.EventHandler KeyDown_0E;
		public event System.EventHandler KeyDown_0F;
		public event System.EventHandler KeyDown_16;
		public event System.EventHandler KeyDown_17;
		public event System.EventHandler KeyDown_2A;
		public event System.EventHandler KeyDown_2B;
		public event System.EventHandler KeyDown_33;
		public event System.EventHandler KeyUp_04;
		public event System.EventHandler KeyUp_05;
		public event System.EventHandler KeyUp_06;
		public event System.EventHandler KeyUp_07;
		public event System.EventHandler KeyUp_0E;
		public event System.EventHandler KeyUp_0F;
		public event System.EventHandler KeyUp_16;
		public event System.EventHandler KeyUp_17;
		public event System.EventHandler KeyUp_2A;
		public event System.EventHandler KeyUp_2B;
		public event System.EventHandler KeyUp_33;

        private int _HookChannel = -1;

		public TVBKeyboardHook()
		{
			InitializeComponent();

			// Hidden; the control is only needed as a target for Invoke.
			this.Visible = false;

		}

		#region Component Designerが生成したコード 
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// TVBKeyboardHook
			// 
			this.ResumeLayout(false);
		}
		#endregion
	    

		protected override void Dispose(bool disposing)
		{
			// Called whether or not disposing is true. StopKbdHook does nothing when no hook is
			// held.
			StopKbdHook();
			base.Dispose(disposing);
		}

		protected void StartKbdHook()
		{
			// Repeated starts are ignored while a hook is held.
			if ( this.hk == null )
			{
				this.hk = new HookKeys();
				this.hk.HookEvent += new HookKeys.HookEventHandler(this.KbdHook);
				this.hk.Start();
			}
		}

		protected void StopKbdHook()
		{
			// Stop comes before the handler is removed and the reference cleared, so no callback
			// arrives after hk is null.
			if ( this.hk != null )
			{
				this.hk.Stop();
				this.hk.HookEvent -= new HookKeys.HookEventHandler(this.KbdHook);
				this.hk = null;
			}
		}

        private void KbdHook(HookEventArgs e, KeyBoardInfo keyBoardInfo)
        {
            int code = e.wParam.ToInt32();
            int scanCode = keyBoardInfo.scanCode;
            try
            {
                // Down or up comes from the message in wParam: WM_KEYDOWN (0x0100) and
                // WM_SYSKEYDOWN (0x0104) are even, WM_KEYUP (0x0101) and WM_SYSKEYUP (0x0105) are
                // odd. The scan code is formatted as two uppercase hex digits, so a key-up of scan
                // code 0x1A becomes "KeyUp_1A".
                string EventName = string.Format("Key{0}_{1}", 0 == (code & 1) ? "Down" : "Up", scanCode.ToString("X2"));
                System.Reflection.FieldInfo EventInfo = null;

                // A field-like event is stored in a private instance field of the same name, so
                // this lookup finds the handler list. Renaming an event, or a scan code above 0xFF
                // (three digits), only leads to the log line below.
                EventInfo = this.GetType().GetField(EventName
                    , System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (EventInfo == null)
                {
                    Jalvador.HMI.Support.TelteRix.WriteLine("No EventHandler {0}", EventName);
                    return;
                }
                Delegate d = EventInfo.GetValue(this) as Delegate;
                if (d == null)
                {
                    Jalvador.HMI.Support.TelteRix.WriteLine("No delegate for {0}", EventInfo.ToString());
                    return;
                }
                // Control.Invoke runs the handlers on the thread that owns this control's handle.
                // It throws when no handle exists yet, and that is caught and logged below.
                Invoke(d);
            }
            catch (Exception ex)
            {
                Jalvador.HMI.Support.TelteRix.WriteLine(ex);
            }
        }

		public int HookChannel
		{
			get
			{
				return _HookChannel;
			}
			set
			{
				this._HookChannel = value;
			}
		}

		// boolで状態を見るやつ
		new public bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				if (value)
				{
					this.StartKbdHook();
				}
				else
				{
					this.StopKbdHook();
				}
			}
		}

		/* 32/64ビット対応 */
		private class HookKeys
		{
			/* ******************************************************** */
			/*                                                          */
			/* Constants defination                                     */
			/*                                                          */
			/* ******************************************************** */
			private const int WH_KEYBOARD_LL = 20;

			/* ******************************************************** */
			/*                                                          */
			/* Structures defination                                    */
			/*                                                          */
			/* ******************************************************** */

			/// <summary>
			/// The KBDLLHOOKSTRUCT structure contains information about a low-level keyboard input event.
			/// </summary>
			private struct KBDLLHOOKSTRUCT
			{
				public int vkCode;       // Specifies a virtual-key code.
				public int scanCode;     // Specifies a hardware scan code for the key.
				public int flags;        // Specifies the extended-key flag, event-injected flags , context code, and transition-state flag.
				public int time;         // Specifies the time stamp for this message.
				public IntPtr dwExtraInfo;  // Specifies extra information associated with the message.
			}

			/* ******************************************************** */
			/*                                                          */
			/* Delegate defination                                      */
			/*                                                          */
			/* ******************************************************** */

			public delegate void HookEventHandler(HookEventArgs e, KeyBoardInfo keyBoardInfo);

			public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

			/* ******************************************************** */
			/*                                                          */
			/* Properties defination                                    */
			/*                                                          */
			/* ******************************************************** */

			private HookProc hookDeleg = null;

			/* ******************************************************** */
			/*                                                          */
			/* Static variable defination                               */
			/*                                                          */
			/* ******************************************************** */

			private static int hHook = 0;

			/* ******************************************************** */
			/*                                                          */
			/* Event member function defination                         */
			/*                                                          */
			/* ******************************************************** */

			public HookEventHandler HookEvent;

			/* ******************************************************** */
			/*                                                          */
			/* Import of unmanaged code from window dll                 */
			/*                                                          */
			/* ******************************************************** */

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "AllKeys")]
			private static extern int AllKeys(bool bEnable);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetWindowsHookEx")]
			private static extern int SetWindowsHookEx(int type, HookProc hookProc, IntPtr hInstance, int m);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "GetModuleHandle")]
			private static extern IntPtr GetModuleHandle(string mod);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "CallNextHookEx")]
			private static extern int CallNextHookEx(HookProc hhk, int nCode, IntPtr wParam, IntPtr lParam);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "GetCurrentThreadId")]
			private static extern int GetCurrentThreadId();

			[System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true, EntryPoint = "UnhookWindowsHookEx")]
			private static extern int UnhookWindowsHookEx(int idHook);

			/* ******************************************************** */
			/*                                                          */
			/* Constructor of this class                                */
			/*                                                          */
			/* ******************************************************** */

			// コンストラクタ
			public HookKeys()
			{

			}

			~HookKeys()
			{
				if (hHook != 0)
				{
					this.Stop();
				}
			}

			public void Start()
			{
				if (hHook != 0)
				{
					this.Stop();
				}

				// Kept in a field so the delegate handed to native code is not garbage-collected
				// while the hook is installed.
				this.hookDeleg = new HookProc(this.HookProcedure);
				// Thread id 0 installs the hook for all threads, and GetModuleHandle(null) gives
				// the current executable's module.
				hHook = HookKeys.SetWindowsHookEx(WH_KEYBOARD_LL, this.hookDeleg
						, HookKeys.GetModuleHandle(null), 0);
				if (hHook == 0)
				{
					// AllKeys below runs only after the hook was acquired. The exception also
					// leaves the Enabled setter.
					throw new SystemException("Failed acquiring of the hook.");
				}

				HookKeys.AllKeys(true);
			}

			public void Stop()
			{
				HookKeys.UnhookWindowsHookEx(HookKeys.hHook);
				HookKeys.hHook = 0;

				// Undoes the AllKeys(true) call made in Start.
				HookKeys.AllKeys(false);
			}

			/* ******************************************************** */
			/*                                                          */
			/* Member function defination                               */
			/*                                                          */
			/* ******************************************************** */

			protected virtual void OnHookEvent(HookEventArgs hookArgs, KeyBoardInfo keyBoardInfo)
			{
				if (this.HookEvent != null)
				{
					this.HookEvent(hookArgs, keyBoardInfo);
				}
			}

			/// <summary>
			/// Process a keyboard event.
			/// </summary>
			private int HookProcedure(int code, IntPtr wParam, IntPtr lParam)
			{
				HookKeys.KBDLLHOOKSTRUCT MyKeyboardHookStruct = (HookKeys.KBDLLHOOKSTRUCT)System.Runtime.InteropServices
							.Marshal.PtrToStructure(lParam, typeof(HookKeys.KBDLLHOOKSTRUCT));

				// A negative code must be passed on without processing.
				if (code < 0)
				{
					return HookKeys.CallNextHookEx(this.hookDeleg, code, wParam, lParam);
				}
				HookEventArgs e = new HookEventArgs();
				e.Code = code;
				e.wParam = wParam;
				e.lParam = lParam;

				KeyBoardInfo KeyBoardinfo = new KeyBoardInfo();
				KeyBoardinfo.vkCode = MyKeyboardHookStruct.vkCode;
				KeyBoardinfo.scanCode = MyKeyboardHookStruct.scanCode;
				this.OnHookEvent(e, KeyBoardinfo);

				// Always passed on, so keys still reach other windows after the events fire.
				return HookKeys.CallNextHookEx(this.hookDeleg, code, wParam, lParam);
			}

		}

		private class HookEventArgs : System.EventArgs
		{
			public int Code;

			public IntPtr wParam;

			public IntPtr lParam;
		}

		private class KeyBoardInfo
		{
			public int vkCode;
			public int scanCode;
		}   

	}
}
