/*
 * Installs an HMI client onto a Windows CE device across two runs, with a stage file in the
 * Uniplay folder recording progress. On the first run (stage None) it kills related processes,
 * installs the startup executable and its startup link, sets the wallpaper and desktop colour,
 * copies itself as Update.exe, records Stage1 and asks for a power cycle. On the next run (Stage1)
 * it extracts the client package and the product-specific package through a SharpZipLib assembly
 * loaded by reflection, patches TGI settings, records Completed and starts the startup executable
 * if it is not running. The static constructor must set the folder paths before Main runs, and log
 * output is collected in memory and written to Update.log on exit.
 */
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Jalvador.HMI.Support;

namespace UpdaterApp
{
	class HMIUpdaterCE
	{
#region Constants
		/// <summary>
		/// Passed to ShowWindow so Main can hide the task bar while the restart dialog is up and
		/// show it again afterwards.
		/// </summary>
		private enum ShowWindowCommands : int 
		{
			Hide = 0, 
			Show = 5
		};

		private const string HMI_CLIENT_FILENAME = "HMIClientCE.exe";
		private const string HMI_UPDATER_FILENAME = "Update.exe";
		private const string HMI_STARTUP_FILENAME = "HMIStartup.exe";
		private const string HMI_STARTUP_LINK = "HMIStartup.lnk";
		private const string ZIP_DLL_FILENAME = "ICSharpCode.SharpZipLib.dll";
		private const string HMI_PRODUCT_FILENAME = "Product.id";

		private const string UPDATE_STAGE_FILE = "Update.stage";
		/// <summary>
		/// GetUpdateStage returns STAGE_0 when the stage file is missing, empty, malformed, stale
		/// or unreadable; STAGE_1 is written after the first pass and STAGE_COMPLETED after the
		/// second, which makes Main exit with OK.
		/// </summary>
		private const string STAGE_0 = "None";
		private const string STAGE_1 = "Stage1";
		private const string STAGE_COMPLETED = "Completed";

		public const string StrMsgPowerCycleDevice = 
				"Please switch the device OFF and then ON \r\nin order to complete the installation process";

		private const string DesktopWallpaperFile = "HMIWallpaper.bmp";
#endregion

#region Static Fields
		/// <summary>
		/// Set by the static constructor; the stage file, log, product ID file and every installed
		/// file are placed under this folder.
		/// </summary>
		private static string UNIPLAY_DIR;
		private static string STARTUP_DIR;
		/// <summary>
		/// Only the R, G and B of this colour are written into the BACKGROUND entry of the GWE
		/// SysColor table.
		/// </summary>
		private static readonly Color s_DefaultDesktopColor = Color.FromArgb(3, 78, 120);
		static bool isDevelopmentBuild = false;
#endregion

#region Public Properties
		public static bool IsDevelopmentBuild
		{
			get { return isDevelopmentBuild; }
			private set { isDevelopmentBuild = value; }
		}
#endregion

#region Imported Methods
		[DllImport("coredll.dll", SetLastError = true)]
		public extern static IntPtr FindWindow(
			string lpClassName,
			string lpWindowName);

		[DllImport("coredll.dll", SetLastError = true)]
		private extern static bool EnableWindow(IntPtr hwnd, bool bEnable);

		[DllImport("coredll.dll", SetLastError = true)]
		private extern static bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);
#endregion

#region Constructor
		/// <summary>
		/// Takes the first non-empty token of the running assembly's code base as the root folder.
		/// Example: "\SDCard\Uniplay\Update.exe" splits into "", "SDCard", "Uniplay", "Update.exe";
		/// tokens[0] is empty, so rootDir is "\SDCard", UNIPLAY_DIR becomes "\SDCard\Uniplay" and
		/// STARTUP_DIR "\SDCard\Startup".
		/// </summary>
		static HMIUpdaterCE()
		{
			// Build path independent on the drive letter because the SD card can be Ent:, Card: etc
			string[] tokens = Assembly.GetExecutingAssembly().GetName().CodeBase.Split(Path.DirectorySeparatorChar);
			string rootDir;
			if (tokens.Length > 0)
			{
				if (tokens[0].Length > 0)
				{
					rootDir = "\\" + tokens[0];
				}
				else
				{
					rootDir = "\\" + tokens[1];
				}
			}
			else
			{
				rootDir = @"\";
			}
			UNIPLAY_DIR = Path.Combine(rootDir, "Uniplay");
			
			STARTUP_DIR = Path.Combine(rootDir, "Startup");

			// The development-build flag is derived once from the assembly version through
			// Utilities.
			IsDevelopmentBuild = Utilities.IsDevelopmentBuild(Assembly.GetExecutingAssembly().GetName().Version);
		}
#endregion

#region Main Method
		[MTAThread]
		static int Main(string[] args)
		{
			TelteRix.Mode = TelteRix.LoggingMode.None;

			// Create a memory stream to hold all our log data
			MemoryStream LogStream = null;
			// Log lines go into this memory stream, which the finally block copies to Update.log,
			// so logging works even before the Uniplay folder is known to be writable.
			TelteRix.OutStream = LogStream = new MemoryStream(16384);

			// This is the Update.exe path in Uniplay, the destination the installer copies itself
			// to.
			string hmiClientPath = Path.Combine(UNIPLAY_DIR, HMI_UPDATER_FILENAME);
			Result exitcode = Result.OK;
			bool isDebugging = false;
			// A "debugging" argument in any position and any letter case skips the self-copy and
			// keeps the task bar visible during the restart dialog.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].Equals("debugging", StringComparison.OrdinalIgnoreCase))
				{
					isDebugging = true;
					TelteRix.WriteLine("\"debugging\" option detected!");
				}
			}
			// Filled only when a QuitException carries RebootNeeded; it becomes the text of the
			// restart dialog.
			string restartMessage = null;
			try
			{
				string stage = GetUpdateStage();
				TelteRix.WriteLine("Update stage detected: {0}", stage);
				if (STAGE_COMPLETED.Equals(stage, StringComparison.OrdinalIgnoreCase))
				{
					// QuitException is the normal exit path: its ExitCode becomes the process exit
					// code and its message is logged.
					throw new QuitException("Exiting...", Result.OK);
				}

				// Product.id is kept in Uniplay so that it is flashed with the rest of the files
				string idPath = Path.Combine(UNIPLAY_DIR, HMI_PRODUCT_FILENAME);

				// The product ID is resolved in order: device detection, then Product.id, then the
				// user's choice, which must have a matching product package or the install stops
				// with UnsupportedPlatform.
				Device.DetectProductID();
			
				// Obtain product ID or choose on if not available
				if (string.IsNullOrEmpty(Device.ProductID))
				{
					Device.ReadIDFile(idPath);
					if (string.IsNullOrEmpty(Device.ProductID))
					{
						ProductSelector wnd = new ProductSelector(Device.ProductID);

						// Show the dialogue
						wnd.ShowDialog();
						if (Device.GetProductZIP(wnd.Selected) == null)
						{
							throw new QuitException(
								string.Format("Unsupported platform: {0} WinCE{1}", wnd.Selected, Environment.OSVersion.Version.Major), 
								Result.UnsupportedPlatform);
						}
						Device.ProductID = wnd.Selected;
					}
				}

				// Writing the ID back lets the second run resolve the same product without asking
				// again.
				if (!string.IsNullOrEmpty(Device.ProductID))
				{
					Device.WriteIDFile(idPath, Device.ProductID);
				}


				// Resident installer process
				TelteRix.WriteLine("{0} started on {1}",
					Assembly.GetExecutingAssembly().GetName().CodeBase,
					DateTime.Now.ToString("G", System.Globalization.CultureInfo.InvariantCulture));

				if (stage == STAGE_0)
				{
					TelteRix.WriteLine("Killing running processes...");
					// Update.exe is in the list, yet KillProcess skips the current process, so
					// only other running copies are ended.
					KillProcess(HMI_STARTUP_FILENAME, HMI_CLIENT_FILENAME, HMI_UPDATER_FILENAME);

					//
					// Update HMIStartup.exe
					//
					if (Payload.HMIStartupEXE.Length > 0)
					{
						string hmiStartupPath = Path.Combine(UNIPLAY_DIR, HMI_STARTUP_FILENAME);
						TelteRix.WriteLine("Updating {0}", hmiStartupPath);
						CopyWithBackup(Payload.HMIStartupEXE, hmiStartupPath);

						// Remove the legacy starup EXE
						string legacyStartup = Path.Combine(STARTUP_DIR, HMI_STARTUP_FILENAME);
						if (File.Exists(legacyStartup))
						{
							File.Delete(legacyStartup);
							TelteRix.WriteLine("Removed legacy {0}", legacyStartup);
						}
							
						if (Directory.Exists(STARTUP_DIR))
						{
							string hmiStartup = Path.Combine(STARTUP_DIR, HMI_STARTUP_LINK);

							// CreateText overwrites any existing link, so each first-stage run
							// rewrites it.
							StreamWriter sw = File.CreateText(hmiStartup);
							using (sw)
							{
								// CE executes the specified .exe with the parameters
								sw.Write(string.Format("39#\"{0}\"", hmiStartupPath));
								sw.Close();
							}
							TelteRix.WriteLine("Updated start-up {0}", hmiStartup);
						}
						else
						{
							TelteRix.WriteLine("Startup folder not found, startup link not created!");
						}
					}
					SetDesktopBackground();

					//
					// Copy update.exe
					//
					string sourcePath = Assembly.GetExecutingAssembly().GetName().CodeBase;

					// The copy is skipped when already running as Update.exe or in debugging mode;
					// a copy failure is turned into a QuitException with InstallError.
					if (!isDebugging && 
						(Path.GetFileName(sourcePath) != HMI_UPDATER_FILENAME))
					{
						try
						{
							TelteRix.WriteLine(@"Copying the installer under ""{0}""...", hmiClientPath);
							File.Copy(sourcePath, hmiClientPath, true);
						}
						catch (Exception ex)
						{
							exitcode = Result.CannotCopyTheInstaller;
							throw new QuitException(ex.Message, Result.InstallError);
						}
					}

					// Records Stage1 together with the running file's name and its current
					// last-write time; if that file is later changed, GetUpdateStage reports None
					// again and the first stage repeats.
					SetUpdateStage(STAGE_1, Path.GetFileName(sourcePath));

					TelteRix.WriteLine("Restarting device...");
					// Thrown instead of returning so the catch below captures the power-cycle
					// message and the restart dialog is shown.
					throw new QuitException(StrMsgPowerCycleDevice, Result.RebootNeeded);
				}
				else if (stage.Equals(STAGE_1, StringComparison.OrdinalIgnoreCase))
				{
					TelteRix.WriteLine("Killing running processes... (except {0})", HMI_STARTUP_FILENAME);
					// HMIStartup is left running in this stage; only the client and other updater
					// copies are stopped before their files are replaced.
					KillProcess(HMI_CLIENT_FILENAME, HMI_UPDATER_FILENAME);

					// Update HMIClient.exe
					UpdateHmiClient(UNIPLAY_DIR, Device.ProductID);
					UpdateTGI(UNIPLAY_DIR);

					string me = Assembly.GetExecutingAssembly().GetName().CodeBase;
					// Pinning the timestamps of Update.exe and the client means that replacing
					// either file later makes the stage read as None, so the whole install runs
					// again.
					SetUpdateStage(STAGE_COMPLETED, Path.GetFileName(me), HMI_CLIENT_FILENAME);

					// The startup executable is started only when no process with that name
					// exists; a null result from Process.Start ends in the general catch with
					// InstallError.
					Process startupProcess = ProcessCE.FindProcessByName(HMI_STARTUP_FILENAME);
					if (startupProcess == null)
					{
						string startupExe = Path.Combine(UNIPLAY_DIR, HMI_STARTUP_FILENAME);

						startupProcess = Process.Start(startupExe, "");
						if (startupProcess == null)
						{
							throw new ApplicationException(string.Format("Cannot start {0}", startupExe));
						}

						TelteRix.WriteLine("Spawned {0}", startupExe);
					}

					restartMessage = null;
					TelteRix.WriteLine("Update completed.");
				}
			}
			catch (QuitException ex)
			{
				exitcode = ex.ExitCode;
				if (exitcode == Result.RebootNeeded)
				{
					restartMessage = ex.Message;
				}
				if (!string.IsNullOrEmpty(ex.Message))
				{
					TelteRix.WriteLine(ex.Message);
				}
			}
			catch (Exception ex)
			{
				// Unexpected failures log the exception and the process list, then return
				// InstallError.
				TelteRix.WriteLine(ex);
				DumpRunningProcesses("Running Processes:");
				exitcode = Result.InstallError;
			}
			finally
			{
				// Save our log data to a log file
				try
				{
					// File.Create replaces the previous Update.log; any error writing it is
					// swallowed so the exit code is not changed.
					if (LogStream != null)
					{
						using (FileStream file = File.Create(Path.Combine(UNIPLAY_DIR, "Update.log")))
						{
							byte[] logData = LogStream.ToArray();
							file.Write(logData, 0, logData.Length);
						}
					}
				}
				catch(Exception)
				{
					
				}
			}
			// Some type of reset needed..
			if (exitcode == Result.RebootNeeded)
			{
				IntPtr tray = System.IntPtr.Zero;

				// The task bar is looked up by the "HHTaskBar" class first and "Shell_TrayWnd"
				// second; it is hidden only outside debugging mode but re-enabled whenever it was
				// found.
				tray = HMIUpdaterCE.FindWindow("HHTaskBar", null);

				if (tray == System.IntPtr.Zero)
				{
					tray = HMIUpdaterCE.FindWindow("Shell_TrayWnd", null);
				}

				if (tray != System.IntPtr.Zero && !isDebugging)
				{
					HMIUpdaterCE.EnableWindow(tray, false);
					HMIUpdaterCE.ShowWindow(tray, ShowWindowCommands.Hide);
				}

				// RestartMsg is given whether the device can reboot from software.
				RestartMsg rs = new RestartMsg(restartMessage, Device.CanRebootFromSoftware);
				rs.ShowDialog();
				if (tray != System.IntPtr.Zero)
				{
					HMIUpdaterCE.EnableWindow(tray, true);
					HMIUpdaterCE.ShowWindow(tray, ShowWindowCommands.Show);
				}
				exitcode = Result.RebootNeeded;
			}

			return (int)exitcode;
		}
#endregion

#region Equipment Update/Support Methods
		/// <summary>
		/// Patch the TGI settings in the given folder
		/// </summary>
		/// <param name="path"></param>
		static void UpdateTGI(string path)
		{
			TGIPatcher.PatchFile(path);
		}


		/// <summary>
		/// Update the HMI.Client within the system
		/// </summary>
		/// <param name="path"></param>
		static void UpdateHmiClient(string path, string productID)
		{
			// Updating the client ends in an extraction, but an empty client payload returns
			// before any backup or extraction, including the product package.
			GC.Collect();
			TelteRix.WriteLine("Updating client software in {0}...", path);

			if (Payload.HMIClientZIP.Length == 0)
			{
				TelteRix.WriteLine("Nothing to do.");
				return;
			}

			// Extracts the client package and then the platform specific package for the product ID.

			string hmiClientPath = Path.Combine(path, HMI_CLIENT_FILENAME);
			string hmiClientPathBak = hmiClientPath + ".old";

			try
			{
				// The zip library is written from an embedded resource to Zip.dll.tmp and loaded
				// by reflection.
				string zipdll = Path.Combine(path, "Zip.dll.tmp");
				using (System.IO.FileStream zipdllFile = System.IO.File.Create(zipdll))
				{
					byte[] zipData = Resource1.ICSharpCode_SharpZipLib;
					zipdllFile.Write(zipData, 0, zipData.Length);
				}
				// The file must be loaded from a different location than the path..
				Assembly zipAsm = Assembly.LoadFrom(zipdll);

				// Back up the existing client
				if (String.Compare(Assembly.GetExecutingAssembly().GetName().CodeBase, hmiClientPath, StringComparison.OrdinalIgnoreCase) != 0)
				{
					if (File.Exists(hmiClientPathBak))
					{
						File.Delete(hmiClientPathBak);
						TelteRix.WriteLine("Old backup removed{0}", hmiClientPathBak);
					}
					if (File.Exists(hmiClientPath))
					{
						File.Move(hmiClientPath, hmiClientPathBak);
						TelteRix.WriteLine("Backup created {0}", hmiClientPathBak);
					}
				}

				DumpRunningProcesses("Running processes:");
				GC.Collect();

				// Use the type to create a new instance:
				object zipObject = zipAsm.CreateInstance("ICSharpCode.SharpZipLib.Zip.FastZip");

				// Use the instance:
				Type zipType = zipObject.GetType();

				// Resolving ExtractZip by this exact parameter list selects the FastZip overload
				// that reads from a Stream (stream, target folder, overwrite mode, confirm
				// delegate, two filters, two flags).
				var childTypes = zipType.GetNestedType("Overwrite", BindingFlags.Public);
 
				var childType2 = zipType.GetNestedType("ConfirmOverwriteDelegate", BindingFlags.Public);
				Type[] zipTypes = new Type[] {                        typeof(System.IO.Stream),
														typeof(string),
														childTypes,
														childType2,
														typeof(string),
														typeof(string),
														typeof(bool),
														typeof(bool) };

				MethodInfo zipMethod = zipType.GetMethod("ExtractZip", zipTypes);
				// Enum members are static fields, so reading the "Always" field gives the
				// overwrite value without needing an enum type at compile time.
				object overwriteMode = childTypes.GetField("Always").GetValue(zipObject);

				using (MemoryStream ms = new MemoryStream(Payload.HMIClientZIP))
				{
					// Arguments: the client package stream, the target folder, overwrite always,
					// no confirm delegate, no file or directory filter, then true and false for
					// the two flags.
					object[] parameters = new object[]{ ms, path, overwriteMode, null, null, null, true, false };
					zipMethod.Invoke(zipObject, parameters);
					TelteRix.WriteLine("Client extracted.");
				}

				// The product package is extracted second, so its files replace client files of
				// the same name. A null package makes the MemoryStream constructor throw, which
				// the catch below handles.
				using (MemoryStream ms = new MemoryStream(Device.GetProductZIP(productID)))
				{
					object[] parameters = new object[]{ ms, path, overwriteMode, null, null, null, true, false };
					zipMethod.Invoke(zipObject, parameters);
					TelteRix.WriteLine("Platform '{0}' files extracted.", productID);
				}
			}
			catch (Exception e)
			{
				TelteRix.WriteLine(e);
				if (File.Exists(hmiClientPathBak) && !File.Exists(hmiClientPath))
				{
					File.Move(hmiClientPathBak, hmiClientPath);
					TelteRix.WriteLine("Reverted to backup {0}", hmiClientPathBak);
				}

				throw new QuitException("An error occurred during installation process.\r\nPlease switch device OFF and ON.", 
					Result.RebootNeeded);
			}
		}
#endregion		
		
#region Process Handling Methods
		/// <summary>
		/// Logs each process as "[handle] name" under the given title.
		/// </summary>
		static void DumpRunningProcesses(string title)
		{
			TelteRix.WriteLine(title);
			ProcessCE[] processes = ProcessCE.GetProcesses();
			foreach (ProcessCE ce in processes)
			{
				TelteRix.WriteLine("[{0}] {1}", ce.Handle, ce.ProcessName);
			}
		}

		/// <summary>
		/// Returns how many processes were killed. For each name only the last matching process in
		/// the list is kept, so with two Update.exe instances only one is considered; matching
		/// ignores case, the current process is skipped and each kill waits for the process to
		/// exit.
		/// </summary>
		static int KillProcess(params string[] names)
		{
			int killed = 0;
			ProcessCE[] processes = ProcessCE.GetProcesses();
			Process[] pp = new Process [names.Length];

			foreach (ProcessCE ce in processes)
			{
				for (int i = 0; i < names.Length; i++)
				{
					if (String.Compare(ce.ProcessName, names[i], StringComparison.OrdinalIgnoreCase) == 0)
					{
						pp[i] = Process.GetProcessById(ce.Handle.ToInt32());
					}
				}
			}

			int myPid = Process.GetCurrentProcess().Id;
			for (int i = 0; i < pp.Length; i++)
			{
				// Never kill our own process
				if (pp[i] == null
					|| pp[i].Id == myPid)
				{
					continue;
				}

				Process p = pp[i];
				if (!p.HasExited)
				{
					p.Kill();
					p.WaitForExit();

					TelteRix.WriteLine("Killed process {0}", names[i]);
					killed++;
				}

			}
			return killed;
		}
#endregion

		
#region IO Helper Methods
		/// <summary>
		/// Moves any existing destination to a .old backup before writing: a string source is
		/// copied as a file and a byte array is written out; any other source type writes nothing,
		/// leaving only the backup.
		/// </summary>
		private static void CopyWithBackup(object src, string destFile)
		{
			string backupFile = destFile + ".old";
			if (File.Exists(backupFile))
			{
				File.Delete(backupFile);
				TelteRix.WriteLine("Old backup removed {0}", backupFile);
			}
			if (File.Exists(destFile))
			{
				File.Move(destFile, backupFile);
				TelteRix.WriteLine("Backup created {0}", backupFile);
			}

			if (src is string)
			{
				File.Copy((string)src, destFile, true);
			}
			else
			{
				if (src is byte[])
				{
					using (BinaryWriter writer = new BinaryWriter(File.Open(destFile, FileMode.OpenOrCreate)))
					{
						writer.Write(src as byte[]);
					}
				}
			}

			TelteRix.WriteLine("Updated {0}", destFile);
		}
#endregion
		
#region IDE639208 Windows Update Stage Methods
		/// <summary>
		/// Reads the stage file: first line is the stage, each following line is "name|ticks".
		/// Example: "Stage1" then "Update.exe|638000000000000000" returns Stage1 only if
		/// Uniplay\Update.exe still has exactly that last-write tick count. A missing file, empty
		/// file, line without '|', mismatched time or any parse or I/O error yields STAGE_0.
		/// </summary>
		public static string GetUpdateStage()
		{
			string updateStageFile = Path.Combine(UNIPLAY_DIR, UPDATE_STAGE_FILE);

			if (!File.Exists(updateStageFile))
			{
				return STAGE_0;
			}

			// Check integrity of the files
			string strStage;
			string line;
			try
			{
				using (StreamReader reader = new StreamReader(updateStageFile))
				{
					string me = Assembly.GetExecutingAssembly().GetName().CodeBase;
					// Read stage
					line = reader.ReadLine();
					if (line == null)
					{
						return STAGE_0;
					}
 
					strStage = line;

					while ((line = reader.ReadLine()) != null)
					{
					
						string[] tokens = line.Split(new char[1] { '|' });
						if (tokens.Length < 2)
						{
							return STAGE_0;
						}
						long markedLastWriteTime = long.Parse(tokens[1]);
						long actualLastWriteTime = File.GetLastWriteTime(Path.Combine(UNIPLAY_DIR, tokens[0])).Ticks;
						if (actualLastWriteTime != markedLastWriteTime)
						{
							return STAGE_0;
						}
					}

					return strStage;
				}
			}
			catch
			{
			}
			return STAGE_0;
		}


		/// <summary>
		/// Overwrites the stage file with the stage and one "name|ticks" line per file, using each
		/// file's local last-write time in Uniplay; errors are swallowed, so the caller cannot tell
		/// whether the stage was recorded.
		/// </summary>
		public static void SetUpdateStage(string stage, params string[] files)
		{
			try
			{
				string updateStageFile = Path.Combine(UNIPLAY_DIR, UPDATE_STAGE_FILE);

				using (StreamWriter writer = new StreamWriter(updateStageFile, false))
				{
					writer.WriteLine(stage);
				
					foreach (string file in files)
					{
						string filepath = Path.Combine(UNIPLAY_DIR, file);
						long lastWriteTime = File.GetLastWriteTime(filepath).Ticks;
						writer.WriteLine(string.Format("{0}|{1}", file, lastWriteTime));
					}
				}
			}
			catch
			{
			}
		}


#endregion 

#region Desktop Methods
		/// <summary>
		/// The wallpaper and the colour updates sit in separate try blocks, so a wallpaper failure
		/// still lets the colour update run; both only log their errors.
		/// </summary>
		private static void SetDesktopBackground()
		{
			uint key = 0;
			try
			{
				string bmppath = Path.Combine(UNIPLAY_DIR, DesktopWallpaperFile);
				// set registry to load the SD file
				try
				{
					// The wallpaper is saved as a BMP in Uniplay and the registry points Wallpaper
					// at it with tiling off.
					Payload.HMIWallpaper.Save( bmppath, ImageFormat.Bmp );
				}
				catch
				{
					throw new Exception( string.Format("Cannot save {0}", DesktopWallpaperFile) );
				}

				uint result = Win32.RegOpenKeyEx(HKEY.CURRENT_USER, "ControlPanel\\Desktop", 0,(uint) RegAccess.KEY_ALL_ACCESS, out key);
				if (result == 0)
				{
					Win32.RegSetString(key, "Wallpaper", bmppath);
					Win32.RegSetDWord(key, "Tile", 0);
					Win32.RegCloseKey(key);
					Win32.RegFlushKey(HKEY.CURRENT_USER);
					key = 0;
				}
				else
				{
					throw new Exception(string.Format("Registry access error {0}", result));
				}
			}
			catch(Exception ex)
			{
				TelteRix.WriteLine("Desktop wallpaper update failed: {0}", ex.Message);
			}

			try
			{
				uint error = Win32.RegOpenKeyEx(HKEY.LOCAL_MACHINE, "System\\GWE", 0, 3, out key);

				if (error == 0)
				{
					RegistryValueKind type = RegistryValueKind.Binary;
					byte[] value = null;
					uint cb = 0;

					// The first query passes a null buffer to obtain the value's size in cb; error
					// 2 means the value does not exist and a default table is built instead, while
					// any other error aborts the colour update.
					error = Win32.RegQueryValueEx(key, "SysColor", 0, out type, null, ref cb);

					// If SysColor value exists, then read it and update only the background colour
					if (error == 0)
					{
						value = new byte[(int)cb];
						Win32.RegQueryValueEx(key, "SysColor", 0, out type, value, ref cb);
					}
					else if (error == 2)
					{ 
						// If the SysColor value doesn't exist, then create a new one
						cb = 116; // 29 system colors * 4 bytes/color
						value = new byte[(int)cb];
					
						SetColorInTable(value, (int)system_color.SCROLLBAR, SystemColors.ScrollBar);
						SetColorInTable(value, (int)system_color.BACKGROUND, SystemColors.Desktop);
						SetColorInTable(value, (int)system_color.ACTIVECAPTION, SystemColors.ActiveCaption);
						SetColorInTable(value, (int)system_color.INACTIVECAPTION, SystemColors.InactiveCaption);
						SetColorInTable(value, (int)system_color.MENU, SystemColors.Menu);
						SetColorInTable(value, (int)system_color.WINDOW, SystemColors.Window);
						SetColorInTable(value, (int)system_color.WINDOWFRAME, SystemColors.WindowFrame);
						SetColorInTable(value, (int)system_color.MENUTEXT, SystemColors.MenuText);
						SetColorInTable(value, (int)system_color.WINDOWTEXT, SystemColors.WindowText);
						SetColorInTable(value, (int)system_color.CAPTIONTEXT, SystemColors.ActiveCaptionText);
						SetColorInTable(value, (int)system_color.ACTIVEBORDER, SystemColors.ActiveBorder);
						SetColorInTable(value, (int)system_color.INACTIVEBORDER, SystemColors.InactiveBorder);
						SetColorInTable(value, (int)system_color.APPWORKSPACE, SystemColors.AppWorkspace);
						SetColorInTable(value, (int)system_color.HIGHLIGHT, SystemColors.Highlight);
						SetColorInTable(value, (int)system_color.HIGHLIGHTTEXT, SystemColors.HighlightText);
						SetColorInTable(value, (int)system_color.BTNFACE, SystemColors.Control);
						SetColorInTable(value, (int)system_color.BTNSHADOW, SystemColors.ControlDark);
						SetColorInTable(value, (int)system_color.GRAYTEXT, SystemColors.GrayText);
						SetColorInTable(value, (int)system_color.BTNTEXT, SystemColors.ControlText);
						SetColorInTable(value, (int)system_color.INACTIVECAPTIONTEXT, SystemColors.InactiveCaptionText);
						SetColorInTable(value, (int)system_color.BTNHIGHLIGHT, SystemColors.ControlLightLight);
						SetColorInTable(value, (int)system_color.BTNDKSHADOW, SystemColors.ControlDarkDark);
						SetColorInTable(value, (int)system_color.BTNLIGHT, SystemColors.ControlLight);
						SetColorInTable(value, (int)system_color.INFOTEXT, SystemColors.InfoText);
						SetColorInTable(value, (int)system_color.INFOBK, SystemColors.Info);
						SetColorInTable(value, (int)system_color.STATIC, SystemColors.Control);
						SetColorInTable(value, (int)system_color.STATICTEXT, SystemColors.ControlText);
						SetColorInTable(value, (int)system_color.HOTLIGHT, Color.FromArgb(16, 132, 208));
						SetColorInTable(value, (int)system_color.GRADIENTACTIVECAPTION, Color.FromArgb(181, 181, 181));
					}
					else
					{
						throw new Exception(string.Format("Registry access error: {0}", error));
					}

					// Only the R, G and B bytes of the BACKGROUND entry are replaced, so every
					// other colour in an existing table is kept.
					value[(int)system_color.BACKGROUND * 4] = s_DefaultDesktopColor.R;
					value[(int)system_color.BACKGROUND * 4 + 1] = s_DefaultDesktopColor.G;
					value[(int)system_color.BACKGROUND * 4 + 2] = s_DefaultDesktopColor.B;

					error = Win32.RegSetValueEx(key, "SysColor", 0, RegistryValueKind.Binary, value, cb);
					Win32.RegCloseKey(key);

					// Flushing writes the changed key to the registry store.
					Win32.RegFlushKey(HKEY.LOCAL_MACHINE);
				}
			}
			catch (Exception ex)
			{
				TelteRix.WriteLine("Desktop colour update failed: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Each entry is four bytes, R, G, B and 0, at index * 4; index 3, for example, fills bytes
		/// 12 to 15. The index must be below table.Length / 4, which is 29 for the default table.
		/// </summary>
		private static void SetColorInTable(byte[] table, int index, Color c)
		{
			int i = index * 4;
			table[i] = c.R;
			table[i + 1] = c.G;
			table[i + 2] = c.B;
			table[i + 3] = 0;
		}
#endregion
	}
}
