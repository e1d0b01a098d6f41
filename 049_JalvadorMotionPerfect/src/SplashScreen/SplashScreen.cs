using System;
using Jalvador.SharedCode;
using System.Runtime.InteropServices;
using System.Drawing;
using Windows.Native;
using static Windows.Native.User32;
using static Windows.Native.GDIWrapper;
using System.Reflection;
using System.IO;

namespace Jalvador.MotionPerfect.SplashScreen
{
	/// <summary>
	/// Shows the image as a borderless layered popup centred on the primary screen. It holds one
	/// window handle and one bitmap at a time, and Close releases both.
	/// </summary>
	class SplashScreen
	{
		#region Static variables
		/// <summary>
		/// This delegate is the native window procedure. It is kept in a static field so it is not
		/// collected while the window class stays registered.
		/// </summary>
		static readonly WindowProc _splashWndProc = new WindowProc(DefWindowProc);
		static readonly IntPtr IDC_ARROW = new IntPtr(32512);
		#endregion


		const string SplashScreenClassName = "WpfSplashScreen";

		#region Private variables
		IntPtr _splashScreenHwnd;
		Bitmap _bitmap;
		#endregion

		#region Helper Methods

		/// <summary>
		/// Reads _splashInfo from a disk file that has a valid .sign file beside it. If no such
		/// file exists, it reads an embedded resource with the same file name. A file that exists
		/// but fails verification gets defaults, not the resource.
		/// </summary>
		void ReadInfoFile(string infoFile)
		{
			bool bFileLoaded = false;
			if(!string.IsNullOrEmpty(infoFile))
			{
				Assembly assy = typeof(SplashScreen).Assembly;
				string assyLoc = assy.Location;
				
				// Relative paths resolve against the assembly's directory, not the current
				// directory.
				if(!Path.IsPathRooted(infoFile))
				{
					//It's a relative path, get the full path
					infoFile = Path.Combine(Path.GetDirectoryName(assyLoc), infoFile);
				}

				if (File.Exists(infoFile))
				{
					//The file as a physical file, check for sign file
					string signFile = infoFile + ".sign";
					if(File.Exists(signFile) && FileVerify.Verify(infoFile, signFile, "Jalvador.MotionPerfect.SignVerify.public.bin", FileVerify.VerifySignNative))
					{
						//The sign is correct, so open the file
						using (FileStream fileStream = new FileStream(infoFile, FileMode.Open, FileAccess.Read))
						{
							bFileLoaded = _splashInfo.ReadBinary(fileStream);
						}
					}
				}
				else
				{
					//The file points is just the file name, try to read it as a resource file
					string resName = Path.GetFileName(infoFile);
					Stream resStream = assy.GetManifestResourceStream(resName);
					if (resStream != null && resStream.CanRead)
					{
						bFileLoaded = _splashInfo.ReadBinary(resStream);
					}
				}
			}
			if(!bFileLoaded)
			{
				//The splash file could not be read, load up the defauts
				_splashInfo.SetDefaults();
			}
		}

		/// <summary>
		/// Tries the skinned name first, then the name formatted with an empty skin. For example,
		/// "splash{0}.png" with skin "Dark" tries "splashDark.png", then "splash.png". Returns null
		/// when neither is found.
		/// </summary>
		static Bitmap ReadBitmap(string imageNameFormatStr, string skinId)
		{
			Bitmap img = null;
			
			//Get base values
			Assembly assy = typeof(SplashScreen).Assembly;
			string skin = skinId;
			string assyLoc = assy.Location;

			//Looking for the skin bitmap first, then the default one
			while (!string.IsNullOrEmpty(imageNameFormatStr))
			{
				//Generate the file name
				string file = string.Format(imageNameFormatStr, skin);

				//Handle path to the file on disk
				if(!Path.IsPathRooted(file))
				{
					//It's a relative path, get the full path
					file = Path.Combine(Path.GetDirectoryName(assyLoc), file);
				}

				if (File.Exists(file))
				{ 
					//Verify the digital signature of the file
					string signFile = file + ".sign";
					if (File.Exists(signFile) && FileVerify.Verify(file, signFile, "Jalvador.MotionPerfect.SignVerify.public.bin", FileVerify.VerifySignNative))
					{
						//Read and a create bitmap from the file
						img = new Bitmap(file);
					}
				}

				// A disk file that is missing or fails verification falls through to the resource.
				// The resource lookup uses only the file-name part of the format.
				if (img == null)
				{
					//Now try to read it from the embedded resources
					string resourceName = Path.GetFileName(imageNameFormatStr);
					resourceName = string.Format(resourceName, skin);
					Stream resStream = assy.GetManifestResourceStream(resourceName);
					if (resStream != null && resStream.CanRead)
					{
						img = new Bitmap(resStream);
					}
				}

				// An empty skin means the default name was just tried, so there is nothing left to
				// fall back to.
				if(img != null || string.IsNullOrEmpty(skin))
				{
					//Bitmap was found, or this is the default skin
					break;
				}

				//This was not the default skin, let's look for the
				//default bitmap in the resources or in the file
				skin = string.Empty;
			}
			
			return img;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Any previous window and bitmap are dropped first. Returns without a window when no
		/// bitmap is found or class registration fails.
		/// </summary>
		public void Open(SplashScreenParameters parms)
		{
			Close();
			ReadInfoFile(parms.InfoFile);

			ReleaseBitmap();
			_bitmap = ReadBitmap(parms.ImageNameFileFormat, parms.SkinId);

			//If failed to find the splash image, there is nothing left to do
			if (_bitmap == null)
			{
				return;
			}

			//Get a reference to this application module; we need this to register window class
			IntPtr hk = Marshal.GetHINSTANCE(typeof(SplashScreen).Module);


			//Register class for the splash screen
			WNDCLASSEX wndCls = new WNDCLASSEX();
			wndCls.style = 3; //CS_VREDRAW | CS_HREDRAW
			wndCls.lpfnWndProc = _splashWndProc;
			wndCls.cbClsExtra = 0;
			wndCls.cbWndExtra = 0;
			wndCls.hInstance = hk;
			wndCls.hCursor = LoadCursor(IntPtr.Zero, IDC_ARROW);
			wndCls.hbrBackground = IntPtr.Zero;
			wndCls.lpszClassName = SplashScreenClassName;
			wndCls.lpszMenuName = string.Empty;

			// Registration fails when the class name is already registered in this process, and
			// Close never unregisters it.
			uint classAtom = User32.RegisterClassEx(wndCls);
			if(classAtom == 0)
			{
				return;
			}

			int splashWidth = _bitmap.Width;
			int splashHeight = _bitmap.Height;
			// Centres on the primary screen. For example, (1920 - 600) / 2 = 660.
			int x = (GetSystemMetrics(0) - splashWidth) / 2; //SM_CXSCREEN
			int y = (GetSystemMetrics(1) - splashHeight) / 2; //SM_CYSCREEN

			_splashScreenHwnd = CreateWindowEx(
				0x00080080u, //Extended style (WS_EX_LAYERED | WS_EX_TOOLWINDOW)
				SplashScreenClassName,
				string.Empty, //Window name (none)
				0x90000000u, //Style (WS_POPUP | WS_VISIBLE)
				x, y, splashWidth, splashHeight, //Size
				IntPtr.Zero, //Parent (none)
				IntPtr.Zero, //Menu (none)
				hk, //Instance
				IntPtr.Zero); //Parameters (none)

			IntPtr dcDisplay = GetDC(_splashScreenHwnd);
			IntPtr dcMemory = CreateCompatibleDC(dcDisplay);
			// The text must be drawn into _bitmap before GetHbitmap copies it, or the window shows
			// the bare image.
			DrawElements(parms);
			// GetHbitmap returns a separate GDI bitmap that is deleted below. _bitmap stays owned
			// by this class.
			IntPtr hBitmap = _bitmap.GetHbitmap(Color.FromArgb(0));
			BITMAP bitmapInfo = new BITMAP();
			GetBitmapInformation(hBitmap, Marshal.SizeOf(bitmapInfo), ref bitmapInfo);

			int bmBits = Marshal.ReadInt32(bitmapInfo.bmBits);
			IntPtr hOldBitmap = SelectObject(dcMemory, hBitmap);

			// With ULW_ALPHA and constant alpha 255, only the bitmap's per-pixel alpha decides
			// transparency.
			_blendFunc = new BLENDFUNCTION(255); //Opaque
			POINT size = new POINT(splashWidth, splashHeight);
			POINT topPos = new POINT(x, y);
			POINT pointSource = new POINT(0, 0);

			UpdateLayeredWindow(
				_splashScreenHwnd, //Window handle
				dcDisplay, //DC to the display
				ref topPos, //New position
				ref size, //Bitmap dimension
				dcMemory, //Memory DC as source
				ref pointSource, //Start point of the bitmap in the DC
				0, //Color key (not used)
				ref _blendFunc,
				2); //ULW_ALPHA

			ReleaseDC(_splashScreenHwnd, dcDisplay);
			// The original bitmap is selected back in before the bitmap is deleted, because an
			// object still selected into a DC must not be deleted.
			hOldBitmap = SelectObject(dcMemory, hOldBitmap);
			DeleteObject(hBitmap);
			DeleteDC(dcMemory);
		}

		public void Close()
		{
			// Can be called repeatedly. The handle is reset to zero, so a second call only
			// releases the bitmap.
			if(_splashScreenHwnd != IntPtr.Zero)
			{
				User32.DestroyWindow(_splashScreenHwnd);
			}
			_splashScreenHwnd = IntPtr.Zero;
			ReleaseBitmap();
		}
		void ReleaseBitmap()
		{
			if(_bitmap != null)
			{
				_bitmap.Dispose();
				_bitmap = null;
			}
		}
		#endregion

		#region Drawing

		SplashInfo _splashInfo = new SplashInfo();

		BLENDFUNCTION _blendFunc;

		uint MakeRGB(byte r, byte g, byte b, byte a)
		{
			// Packs as 0xAABBGGRR, with red in the low byte. For example, r=1, g=2, b=3, a=255
			// gives 0xFF030201.
			return (uint)a << 24 | (uint)b << 16 | (uint)g << 8 | (uint)r;
		}


		/// <summary>
		/// Text and version strings are drawn over _bitmap by _splashInfo. This must happen after
		/// the bitmap is loaded.
		/// </summary>
		void DrawElements(SplashScreenParameters parms)
		{
			string strVersion = "5.6.1";
			string strBuild = "Build 32404";
			string strReleaseNotesUrl = "Advanced LD editor"
				+ "\n\nUnicode support in IEC programming"
				+ "\n\nAction sub-programs for all IEC languages"
				+ "\n\nGlobal data types and global variables for IEC"
				+ "\n\nST 'execute' block in LD"
				.ToString();
			string strWebUrl = "belladex.com";
			string strCopyright = "";

			_splashInfo.DrawInfo(_bitmap, strVersion, strBuild, strReleaseNotesUrl, strWebUrl, strCopyright, false, parms);
		}

		#endregion
	}
}
