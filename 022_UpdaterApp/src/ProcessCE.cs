using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UpdaterApp
{
	/// <summary>
	/// A running process as the Windows CE tool-help snapshot (toolhelp.dll) lists it. Handle holds
	/// the process id, which Process.GetProcessById takes.
	/// </summary>
	class ProcessCE
	{
#region Constants
		private const uint TH32CS_SNAPPROCESS = 0x00000002;
		private const int MAX_PATH = 260;
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
#endregion

#region Imported Methods
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct PROCESSENTRY32
		{
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public uint th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string szExeFile;
			public uint th32MemoryBase;
			public uint th32AccessKey;
		}

		[DllImport("toolhelp.dll", SetLastError = true)]
		private extern static IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

		[DllImport("toolhelp.dll", SetLastError = true)]
		private extern static bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("toolhelp.dll", SetLastError = true)]
		private extern static bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[DllImport("toolhelp.dll", SetLastError = true)]
		private extern static bool CloseToolhelp32Snapshot(IntPtr hSnapshot);
#endregion

		private IntPtr _handle;
		private string _processName;

		private ProcessCE(IntPtr handle, string processName)
		{
			_handle = handle;
			_processName = processName;
		}

#region Public Properties
		public IntPtr Handle
		{
			get { return _handle; }
		}

		/// <summary>
		/// The executable's file name, e.g. "Update.exe".
		/// </summary>
		public string ProcessName
		{
			get { return _processName; }
		}
#endregion

#region Public Methods
		public static ProcessCE[] GetProcesses()
		{
			List<ProcessCE> processes = new List<ProcessCE>();

			IntPtr snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
			if (snapshot == INVALID_HANDLE_VALUE)
			{
				throw new ApplicationException(string.Format("Cannot list the processes (error {0})", Marshal.GetLastWin32Error()));
			}

			try
			{
				PROCESSENTRY32 entry = new PROCESSENTRY32();
				entry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
				bool found = Process32First(snapshot, ref entry);
				while (found)
				{
					processes.Add(new ProcessCE(new IntPtr((int)entry.th32ProcessID), entry.szExeFile));
					found = Process32Next(snapshot, ref entry);
				}
			}
			finally
			{
				CloseToolhelp32Snapshot(snapshot);
			}
			return processes.ToArray();
		}

		/// <summary>
		/// The first process whose executable has the given name (case is ignored), or null.
		/// </summary>
		public static Process FindProcessByName(string name)
		{
			foreach (ProcessCE ce in GetProcesses())
			{
				if (String.Compare(ce.ProcessName, name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return Process.GetProcessById(ce.Handle.ToInt32());
				}
			}
			return null;
		}
#endregion
	}
}
