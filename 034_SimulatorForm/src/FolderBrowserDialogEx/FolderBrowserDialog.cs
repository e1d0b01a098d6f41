/*
 * Wraps the shell folder browser so a caller can preselect a folder, type a path into the dialog's
 * edit box and read the chosen folder back from path. ShowDialog fills a BROWSEINFO with a
 * callback. The shell calls it, and the static Instance field routes it to CallBack, which on
 * initialisation selects the starting path and subclasses the edit box with SubclassEditWindow.
 * That window passes text into the box only when it names an existing directory. When Enter is
 * released, it reads the typed text on a background worker and sends it to the dialog as the new
 * selection. Instance and the nested static me both point at the most recently created object, and
 * if the shell entry points cannot be loaded the Windows Forms browser is shown instead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FolderBrowserDialogEx
{
	public partial class FolderBrowserDialog : IDisposable
	{
		/// <summary>
		/// Laid out field by field for SHBrowseForFolder; ShowDialog fills it and passes it by
		/// reference.
		/// </summary>
		internal struct BROWSEINFO
		{
			public IntPtr hwndOwner;

			public IntPtr pidlRoot;

			public string pszDisplayName;

			public string lpszTitle;

			public uint ulFlags;

			/// <summary>
			/// The shell calls this back with dialog events, so the delegate must stay reachable
			/// until SHBrowseForFolder returns.
			/// </summary>
			public BrowseCallBackProc lpfn;

			public unsafe void* context;

			public int iImage;
		}

		internal unsafe delegate int BrowseCallBackProc(IntPtr hwnd, uint msg, IntPtr lp, void* context);

		internal partial class SubclassEditWindow : NativeWindow, IDisposable
		{
			/// <summary>
			/// Most recently constructed instance; the static worker handler reaches the instance
			/// through it, so a newer window replaces an older one here.
			/// </summary>
			private static SubclassEditWindow me;

			protected string name;

			protected IntPtr parent;

			/// <summary>
			/// Reads the edit box text and sends the selection off the window procedure's thread.
			/// </summary>
			protected readonly BackgroundWorker path_validator;

			/// <summary>
			/// Subclasses the browser's edit box (edit) of the dialog parent, so that a typed path is
			/// checked and selected when Enter is released.
			/// </summary>
			public SubclassEditWindow(string name, IntPtr parent, IntPtr edit)
			{
				this.name = name;
				this.parent = parent;
				me = this;
				path_validator = new BackgroundWorker();
				path_validator.DoWork += new DoWorkEventHandler(static_path_validator_dowork);
				AssignHandle(edit);
			}

			protected override void WndProc(ref Message m)
			{
				switch (m.Msg)
				{
				// Text being set into the box is passed on only when lParam is non-null and names
				// an existing directory; otherwise it is dropped and the box keeps its old text.
				case 12:
					if (m.LParam != IntPtr.Zero && new DirectoryInfo(Marshal.PtrToStringUni(m.LParam)).Exists)
					{
						base.WndProc(ref m);
					}
					break;
				case 135:
					base.WndProc(ref m);
					// Adds flag 16 to whatever answer the default procedure gave.
					m.Result = (IntPtr)(m.Result.ToInt32() | 16);
					break;
				case 257:
					// Releasing key 13 starts the worker unless a run is still going, so presses
					// during a run are dropped, and that key never reaches the default procedure.
					if (m.WParam.ToInt32() == 13)
					{
						if (!me.path_validator.IsBusy)
						{
							me.path_validator.RunWorkerAsync();
						}
					}
					else
					{
						base.WndProc(ref m);
					}
					break;
				default:
					base.WndProc(ref m);
					break;
				}
			}

			protected static void static_path_validator_dowork(object sender, DoWorkEventArgs e)
			{
				me.path_validator_dowork(sender, e);
			}

			protected unsafe void path_validator_dowork(object sender, DoWorkEventArgs e)
			{
				// Text length plus one for the terminator: for "C:\a" that is 5 characters, so 10
				// bytes are requested below.
				int length = FolderBrowserDialog.SendMessage(Handle, 14u, 0u, 0) + 1;
				if (length <= 0)
				{
					GC.KeepAlive(this);
				}
				else
				{
					int byteCount;
					if ((uint)length <= 2147483647u)
					{
						byteCount = length << 1;
					}
					else
					{
						byteCount = -1;
					}
					char* ptr = (char*)FolderBrowserNativeModule.@new((uint)byteCount);
					if (ptr == null)
					{
						GC.KeepAlive(this);
					}
					else
					{
						FolderBrowserDialog.SendMessage(Handle, 0xDu, (uint)length, ptr);
						Trace.WriteLine(string.Format("validator_path={0}", new string(ptr)));
						// Hands the typed text to the dialog as the new selection, using the same
						// message CallBack sends at initialisation.
						FolderBrowserDialog.SendMessage(parent, 1127u, 1u, ptr);
						FolderBrowserNativeModule.delete(ptr, 2u);
						GC.KeepAlive(this);
					}
				}
			}

			public void ReleaseResources()
			{
			}

			[HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					try
					{
						ReleaseResources();
					}
					finally
					{
						path_validator.Dispose();
					}
				}
			}

			public void Dispose()
			{
				Dispose(disposing: true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Starting folder on entry to ShowDialog and the chosen folder after OK; left unchanged on
		/// cancel or when the item list cannot be turned into a path.
		/// </summary>
		public string path;

		internal static int OK_ID;

		internal static int EDIT_ID;

		/// <summary>
		/// Target of StaticCallBack; set by the constructor and again by ShowDialog, so the
		/// callback reaches the dialog being shown.
		/// </summary>
		internal static FolderBrowserDialog Instance;

		internal SubclassEditWindow subclass_edit_window;

		[DllImport("shell32.dll")]
		internal static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		internal static extern int SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

		[MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.PreserveSig)]
		internal unsafe extern int PathCreateFromUrl(char* pszUrl, char* pszPath, uint* pcchPath, uint dwFlags);

		[DllImport("user32", CharSet = CharSet.Auto)]
		internal static extern int SendMessage(IntPtr hwnd, uint msg, uint wParam, int lParam);

		[DllImport("user32", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
		internal static extern unsafe int SendMessage(IntPtr hwnd, uint msg, uint wParam, void* lParam);

		[DllImport("user32")]
		internal static extern IntPtr GetDlgItem(IntPtr hwnd, uint control_id);

		static FolderBrowserDialog()
		{
			// Control id of the browser's edit box, looked up with GetDlgItem in CallBack.
			EDIT_ID = 14148;
			OK_ID = 1;
		}

		internal static unsafe int StaticCallBack(IntPtr hwnd, uint msg, IntPtr lp, void* context)
		{
			return Instance.CallBack(hwnd, msg, lp);
		}

		/// <summary>
		/// Handles shell messages by number and returns 0 for all of them except 3 and 4.
		/// </summary>
		internal unsafe int CallBack(IntPtr hwnd, uint msg, IntPtr lParam)
		{
			int result = 0;
			IntPtr edit = default(IntPtr);
			IntPtr buffer = default(IntPtr);
			switch (msg)
			{
			case 1u:
				Trace.WriteLine("BFFM_INITIALISED");
				// Unicode copy of path for the selection message, freed as soon as the synchronous
				// SendMessage returns.
				buffer = Marshal.StringToHGlobalUni(path);
				if (buffer != IntPtr.Zero)
				{
					SendMessage(hwnd, 1127u, 1u, buffer.ToPointer());
					Marshal.FreeHGlobal(buffer);
				}
				SendMessage(hwnd, 1125u, 0u, 0);
				// The edit box is subclassed only when the dialog has one.
				edit = GetDlgItem(hwnd, (uint)EDIT_ID);
				if (edit.ToPointer() != null)
				{
					Trace.WriteLine("We have EDIT");
					subclass_edit_window = new SubclassEditWindow("EDIT", hwnd, edit);
				}
				break;
			case 2u:
				Trace.WriteLine("BFFM_SELCHANGED");
				// 260 characters, the same size ShowDialog uses for its result buffer.
				buffer = Marshal.AllocHGlobal(Marshal.SystemDefaultCharSize * 260);
				if (SHGetPathFromIDList(lParam, buffer) != 0)
				{
					Trace.WriteLine(string.Format("selchanged_path={0}", new string((char*)buffer.ToPointer())));
					// Writes the selected folder into the edit box; this goes through
					// SubclassEditWindow.WndProc, which lets it through only for an existing
					// directory.
					SendMessage(GetDlgItem(hwnd, (uint)EDIT_ID), 12u, uint.MaxValue, buffer.ToPointer());
				}
				Marshal.FreeHGlobal(buffer);
				break;
			case 3u:
			case 4u:
				Trace.WriteLine("BFFM_VALIDATEFAILED");
				// Messages 3 and 4 share this branch and both answer -1.
				result = -1;
				break;
			case 1130u:
				Trace.WriteLine("BFFM_EXPANDED");
				break;
			}
			GC.KeepAlive(this);
			return result;
		}

		public FolderBrowserDialog()
		{
			Instance = this;
			subclass_edit_window = null;
		}

		/// <summary>
		/// Shows the shell's folder browser, starting at path. On OK, path holds the chosen folder.
		/// Where the shell has no folder browser (not Windows), the Windows Forms one is shown.
		/// </summary>
		public unsafe DialogResult ShowDialog(IWin32Window owner)
		{
			DialogResult result = DialogResult.Cancel;
			BROWSEINFO info = default(BROWSEINFO);
			info.hwndOwner = (owner != null) ? owner.Handle : IntPtr.Zero;
			// 260-character buffer the shell may write the display name into.
			info.pszDisplayName = new string('\0', 260);
			info.lpszTitle = "Select a folder";
			// BIF_RETURNONLYFSDIRS | BIF_EDITBOX | BIF_NEWDIALOGSTYLE | BIF_VALIDATE
			info.ulFlags = 0x1u | 0x10u | 0x40u | 0x20u;
			// A static method, so the native callback needs no bound instance; it reaches the
			// dialog through Instance.
			info.lpfn = new BrowseCallBackProc(StaticCallBack);
			Instance = this;
			try
			{
				// Blocks until the dialog closes; a zero item list leaves result as Cancel.
				IntPtr pidl = SHBrowseForFolder(ref info);
				if (pidl != IntPtr.Zero)
				{
					IntPtr buffer = Marshal.AllocHGlobal(Marshal.SystemDefaultCharSize * 260);
					if (SHGetPathFromIDList(pidl, buffer) != 0)
					{
						path = Marshal.PtrToStringUni(buffer);
						result = DialogResult.OK;
					}
					Marshal.FreeHGlobal(buffer);
					// The returned item list belongs to the caller and is freed with the COM
					// allocator.
					Marshal.FreeCoTaskMem(pidl);
				}
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
			{
				// Fallback when shell32 or its entry points cannot be loaded; it is seeded from
				// path and writes the choice back to it on OK.
				using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
				{
					dialog.SelectedPath = path;
					result = dialog.ShowDialog(owner);
					if (result == DialogResult.OK)
					{
						path = dialog.SelectedPath;
					}
				}
			}
			// Keeps the callback delegate alive up to here so the garbage collector cannot reclaim
			// it while the shell may still call it.
			GC.KeepAlive(info.lpfn);
			GC.KeepAlive(this);
			return result;
		}

		private void ReleaseResources()
		{
			if (subclass_edit_window != null)
			{
				subclass_edit_window = null;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				if (subclass_edit_window != null)
				{
					subclass_edit_window = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
