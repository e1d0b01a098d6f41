using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Jalvador.MotionPerfectSetupManagedBootstrapper
{
	/// <summary>
	/// Shell icons and names for SelectFolder: stock icons (shell32 SHGetStockIconInfo) and the
	/// display names of drives and folders (shell32 SHGetFileInfo).
	/// </summary>
	public static class ShellAPIHelper
	{
		/// <summary>
		/// Stock icon ids of SHGetStockIconInfo.
		/// </summary>
		public enum SHSTOCKICONID : uint
		{
			SIID_FOLDER = 3,
			SIID_DRIVEFIXED = 8,
		}

		private const uint SHGSI_ICON = 0x000000100;
		private const uint SHGSI_SMALLICON = 0x000000001;
		private const uint SHGFI_DISPLAYNAME = 0x000000200;
		private const int MAX_PATH = 260;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHSTOCKICONINFO
		{
			public uint cbSize;
			public IntPtr hIcon;
			public int iSysImageIndex;
			public int iIcon;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string szPath;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern int SHGetStockIconInfo(SHSTOCKICONID siid, uint uFlags, ref SHSTOCKICONINFO psii);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// The small (16x16) shell stock icon as a frozen bitmap; null when the shell has none.
		/// </summary>
		public static BitmapSource GetStockIcon(SHSTOCKICONID id)
		{
			SHSTOCKICONINFO info = new SHSTOCKICONINFO();
			info.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));
			if (SHGetStockIconInfo(id, SHGSI_ICON | SHGSI_SMALLICON, ref info) != 0 || info.hIcon == IntPtr.Zero)
				return null;

			try
			{
				BitmapSource bmp = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				bmp.Freeze();
				return bmp;
			}
			finally
			{
				DestroyIcon(info.hIcon);
			}
		}

		/// <summary>
		/// The name the shell shows for a path (e.g. "Local Disk (C:)" for "C:\"); the path itself
		/// when the shell gives none.
		/// </summary>
		public static string GetDisplayName(string path)
		{
			SHFILEINFO info = new SHFILEINFO();
			if (SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI_DISPLAYNAME) == IntPtr.Zero
				|| string.IsNullOrEmpty(info.szDisplayName))
				return path;
			return info.szDisplayName;
		}
	}
}
