/*
 * Starts the WPF application and decides what it loads and shows first. The static constructor
 * runs once, before any instance exists: it prepares the app data and default folders, imports and
 * upgrades settings, sets up logging and sets the culture. It leaves _settingsNeedUpgrade for the
 * instance constructor, which creates the merge tools and plug-in manager, upgrades plug-in
 * settings and registers diagnostic events. OnStartup then picks a solution from the command line,
 * the auto-load setting or a default, and OnExit saves history and refreshes the splash-screen
 * file.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Timers;
using System.Xml;
using Jalvador.SharedLibrary;
using Jalvador.UI;
using Jalvador.Themes;
using Jalvador.SharedCode;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for AppSolution.xaml
	/// </summary>
	public partial class AppSolution : Application
	{
		private MergeToolList _mergeTools;
		private PlugInsManager _plugInsManager;
		private static ApplicationSettingsWindow _settingsWindow;
		/// <summary>
		/// Set by the static constructor and read by the instance constructor, so plug-in settings
		/// are upgraded only in a run where the core settings were upgraded.
		/// </summary>
		private static bool _settingsNeedUpgrade;

		public static AppSolution Current { get { return Application.Current as AppSolution; } }

		/// <summary>
		/// Both accessors go through Current, so they work only after the application instance has
		/// been constructed; before that, or under another Application type, Current is null.
		/// </summary>
		internal static MergeToolList MergeTools { get { return Current._mergeTools; } }

		internal static PlugInsManager PlugInsManager { get { return Current._plugInsManager; } }

		static AppSolution()
		{
			// Starting value only; the import result at the try block's settings step overwrites
			// it unless an exception is thrown before that step.
			_settingsNeedUpgrade = global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.SettingsNeedUpgrade;
			try
			{
				// The data folder is ensured first, ahead of the settings import and logging setup
				// that follow.
				DirectoryInfo dirAppData = new DirectoryInfo(AppFolders.s_AppDataAbsFolder);
				if (!dirAppData.Exists)
				{
					dirAppData.Create();
				}
				_settingsNeedUpgrade = SettingsHelper.ImportPreviousVersionSettings();


				AppLog.DefaultInit();
				// The static constructor runs once, so this handler is attached once per
				// AppDomain.
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppLog.UnhandledExceptionEventHandler);

				DirectoryInfo dirDefaultFolder = new DirectoryInfo(AppFolders.s_DefaultAbsFolder);
                if (!dirDefaultFolder.Exists)
                {
                    dirDefaultFolder.Create();
                }

                // The stored flag is cleared and the what's-new marker emptied and saved, while
                // the static field stays true so the instance constructor still upgrades plug-in
                // settings in this run.
                if (_settingsNeedUpgrade)
				{
					SettingsHelper.UpgradeKnownSettings();

					global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.SettingsNeedUpgrade = false;
					global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.WhatsNewDisplayedForVersion = string.Empty;
					global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.Save();
				}

				LocalisationHelper.SetCurrentCulture(global::Jalvador.MotionPerfect.Properties.Settings.Default.SelectedCulture);
			}
			catch(Exception ex)
			{
				// Any failure is logged and swallowed: the steps after the failing one are
				// skipped, _settingsNeedUpgrade keeps its last value, and startup continues.
				AppLog.LogException("App static constructor failed", ex);
			}
		}

		public AppSolution()
		{
			ShutdownMode = ShutdownMode.OnMainWindowClose;

			_mergeTools = new MergeToolList();
            _plugInsManager = new PlugInsManager();

			//must process this is the constructor, not during startup,
			//otherwise the resource dictionaries will not be loaded
			//in time to support the main window start up
			if (_settingsNeedUpgrade)
			{
				// Only plug-ins that are not pending installation and have a loaded instance take
				// part, the same filter used for diagnostic registration below.
				SettingsHelper.UpgradePlugInSettings(
					from pi in PlugInsManager where pi.Action != PlugInsManager.InstallAction.Install && pi.Instance != null select pi.Instance);
			}

			global::Jalvador.MotionPerfect.Properties.Settings.Default.PropagateSkinSetting();

			// Core diagnostic events are registered before the categories each active plug-in
			// adds.
			NativeDiagnosticsEvents.RegisterAll();
			foreach (PlugInsManager.PlugInInfo plugin in PlugInsManager)
			{
				if (plugin.Action != PlugInsManager.InstallAction.Install && plugin.Instance != null)
				{
					foreach (DiagnosticEvent e in plugin.Instance.DiagnosticsCategories)
					{
						DiagnosticEventsRegistry.Instance.RegisterEvent(e);
					}
				}
			}

			Templates.ProjectTemplateManager.Instance.InitializeObjects();
			ItemPackageManager.Instance.InitializeObjects();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// WinForms visual styles must be set before any WinForms control is created, so this
			// runs before any window exists.
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

			WorkHistory.Load();

			MainWindow = new SolutionManagerWindow();

			// The singleton is captured up front; after loading, its emptiness decides which
			// windows are shown.
			Solution Solution = Solution.Instance;
			bool didImport = false;

			// Encryptor mode loads a solution embedded as a manifest resource instead of a file.
			// It skips merge tools, history and the logging prompt, and any load failure leaves
			// the solution empty.
			if (AppMain.IsProjectEncryptorMode())
			{
				try
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();

					if (executingAssembly != null)
					{
						using (Stream assemblyStream = executingAssembly.GetManifestResourceStream(@"Jalvador.MotionPerfect.ProjectEncryptor.ProjectEncryptor.mpv3sol"))
						{
							LoadSolution(assemblyStream);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				MergeTools.Load();

				// evaluate which solution to load: the last used or the one specified by command line
				string solutionFile = null;
				// The first argument not starting with '/' or '-' is the path; for arguments "-x",
				// "a.mpv3sol", "b.mpv3sol" the result is "a.mpv3sol".
				foreach (string arg in e.Args)
				{
					if (arg[0] != '/' && arg[0] != '-')
					{
						solutionFile = arg;
						break;
					}
				}
				// Without a path argument, the saved auto-load solution is used.
				if (string.IsNullOrEmpty(solutionFile))
				{
					solutionFile = global::Jalvador.MotionPerfect.Properties.Settings.Default.AutoLoadSolution;
				}

				bool loadDefaultSolution = true;
				try
				{
					// History is imported from older settings only when none is stored; a
					// successful import sets didImport, which forces the manager window to show.
					if (SolutionHistory.Instance.HistoryExists)
					{
						SolutionHistory.Instance.Load();
					}
					else
					{
						// attempt to import history list from an older version of the app
						didImport = SolutionHistory.Instance.Import(SettingsHelper.ExtractValues(@"AutoLoadSolution"), solutionFile);
					}

					// load the solution
					if (!string.IsNullOrEmpty(solutionFile))
					{
						// The extension picks the loader; a path with any other extension leaves
						// loadDefaultSolution true.
						if (solutionFile.EndsWith(@".mpv3sol"))
						{
							string error = string.Empty;
							loadDefaultSolution = !LoadSolution(solutionFile, out error);
						}
						else if (solutionFile.EndsWith(@".mpv3prj"))
						{
							loadDefaultSolution = !LoadSingleProject(solutionFile);
						}
					}
				}
				catch (Exception ex)
				{
					AppLog.LogException("Failed to load last solution", ex);
				}

				// Reached when no path was given, the extension was unknown, the load returned
				// false, or an exception was logged.
				if (loadDefaultSolution)
				{
					LoadDefaultSolution();
				}

				CheckLogging();
			}

			// An empty solution or a fresh history import shows the manager window; otherwise the
			// solution opens its own main windows.
			if (Solution.IsEmpty | didImport)
			{
				MainWindow.Show();
				MainWindow.Activate();
			}
			else
			{
				Solution.OpenAllMainWindows();
			}
		}

		protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
		{
			base.OnSessionEnding(e);

			// The session-ending flag is set before Reset so the reset can tell a logoff or
			// shutdown from a normal close.
			Solution.Instance.IsSessionEnding = true;
			Solution.Instance.Reset();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// History is saved only outside encryptor mode, where it was never loaded.
			if (!AppMain.IsProjectEncryptorMode())
			{
				SolutionHistory.Instance.Save();
			}

			// Not forced, so the splash file is rewritten only when its version, format or skin is
			// out of date.
			UpdateSplashScreenConfig(false);

			base.OnExit(e);
		}

		public static void ForceRestart(params string[] commandLineParameters)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				bool first = true;
				// Parameters are joined with single spaces; ("/a", "b") gives "/a b".
				foreach (string p in commandLineParameters)
				{
					if (!first)
						sb.Append(" ");
					else
						first = false;

					sb.Append(p);
				}

				// The new process uses the same executable before this one exits; on any error it
				// is logged as critical and the current process keeps running.
				System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location, sb.ToString());
				Solution.Instance.ExitApp();
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.CriticalError, ex.Message, ex);
			}
		}

		private void CheckLogging()
		{
			Properties.DiagnosticSettings diagSettings = global::Jalvador.MotionPerfect.Properties.DiagnosticSettings.Default;
			// With logging still on, the user is asked at startup. Custom2 is the default answer,
			// and only Custom1 keeps logging, clearing the log files when file logging is enabled;
			// any other answer disables logging.
			if (diagSettings.IsLogging)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, null, LocalResources.StringTable.StrDiagnostics,
					LocalResources.StringTable.StrCommunicationsLoggingIsEnabled, new string[] { LocalResources.StringTable.StrEnable, LocalResources.StringTable.StrDisable },
					Pelrorix.Windows.Controls.TaskDialogResult.Custom2, true)
					== Pelrorix.Windows.Controls.TaskDialogResult.Custom1)
				{
					if (diagSettings.EnableLogToFile)
					{
						diagSettings.ResetLogFiles(null, true);
					}
				}
				else
				{
					diagSettings.DisableLogging();
				}
			}
		}

		internal void LoadDefaultSolution()
		{
			Solution Solution = Solution.Instance;
			string tempStr = string.Empty;
			// An empty path is passed to the loader; if that load fails, a new item is created in
			// the solution instead.
			if (!LoadSolution(string.Empty, out tempStr))
			{
				Solution.CreateItem();
			}
		}

		internal bool LoadSolution(string solutionFile, out string error)
		{
			error = string.Empty;
			Solution Solution = Solution.Instance;
			try
			{
				// The solution is reset before loading and again on failure, so a failed load
				// never leaves a partial solution. The file is added to history only after a
				// successful load.
				Solution.Reset();
				Solution.LoadFromFile(solutionFile);
				SolutionHistory.Instance.AddSolution(new SolutionHistoryItem(solutionFile));
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				AppLog.LogException("Solution load failed", ex);
				Solution.Reset();
				return false;
			}
		}

		/// <summary>
		/// The stream overload resets the same way but adds nothing to history.
		/// </summary>
		internal bool LoadSolution(Stream solutionStream)
		{
			Solution Solution = Solution.Instance;
			try
			{
				Solution.Reset();
				Solution.LoadFromStream(solutionStream);
				return true;
			}
			catch (Exception ex)
			{
				AppLog.LogException("Solution load failed", ex);
				Solution.Reset();
				return false;
			}
		}

		private bool LoadSingleProject(string projectFile)
		{
			MessageBox.Show("AppSolution.LoadSingleProject", "To be implemented");
			return false;
		}

		#region application settings

		internal void DisplayApplicationSettings(string pageName)
		{
			// Deferred through the dispatcher so only one settings window exists: a second call
			// reuses it, selects the page and activates it. A new window restores its saved XML
			// position before Show and attaches its handlers once.
			Dispatcher.BeginInvoke(
				new Action(() =>
				{
					ApplicationSettingsWindow settingsWindow = _settingsWindow;
					if (settingsWindow == null)
					{
						settingsWindow = new ApplicationSettingsWindow();
					}

					settingsWindow.SelectPage(pageName);

					if (_settingsWindow == null)
					{
						_settingsWindow = settingsWindow;

						if (!string.IsNullOrEmpty(global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.LastPosition))
						{
							WindowPosition pos = new WindowPosition();
							XmlDocument dom = new XmlDocument();
							dom.InnerXml = global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.LastPosition;

							pos.TryLoadFromXml(dom.DocumentElement);
							WindowPosition.RestoreWindowPosition(_settingsWindow, pos);
						}

						_settingsWindow.Show();
						_settingsWindow.Closing += OnSettingsWindow_Closing;
						_settingsWindow.Closed += OnSettingsWindow_Closed;
					}

					_settingsWindow.Activate();
				}));
		}

		private void OnSettingsWindow_Closing(object sender, EventArgs e)
		{
			if (_settingsWindow != null)
			{
				//remember window position
				WindowPosition pos = WindowPosition.FromWindow(_settingsWindow);
				// Stored as XML in LastPosition, which is parsed to restore the position the next
				// time the window opens.
				global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.LastPosition = pos.GetXmlSettings(false);
				global::Jalvador.MotionPerfect.Properties.ApplicationSettings.Default.Save();

				_settingsWindow.Closed -= OnSettingsWindow_Closing;
			}
		}

		private void OnSettingsWindow_Closed(object sender, EventArgs e)
		{
			_settingsWindow.Closed -= OnSettingsWindow_Closed;

			// Clearing the field makes the next request create a fresh window.
			_settingsWindow = null;
		}

		#endregion application settings

		#region Splash

		/// <summary>
		/// Returns the static SkinId, so colours can be read for a skin the global theme has not
		/// loaded.
		/// </summary>
		private class LocalSkinLoader : Theme
		{
			public static string SkinId;

			protected override string GetSkinId()
			{
				return SkinId;
			}
		}

		public void UpdateSplashScreenConfig(bool forced)
		{
			// This pair of fixed values forms the string compared against the "appVer" stored in
			// the splash file.
			string version = string.Format("{0}:time:{1}", "5.6.1.32404", 1757591985L);

			SplashSkin ss = new SplashSkin();
			bool isNewSkin = false;

			if (!forced)
			{
				ss.ReadFromFile(null);
				isNewSkin = ss.SkinId != global::Jalvador.MotionPerfect.Properties.Settings.Default.SkinId;
				// A rewrite is needed if the file is not the latest format, its stored version
				// differs, or its skin differs from the setting; with all three matching, nothing
				// is written.
				forced = !(ss.IsLatestVersion() && (version == ss.GetString("appVer"))) || isNewSkin;
			}

			if (forced)
			{
				string skinId = global::Jalvador.MotionPerfect.Properties.Settings.Default.SkinId;

				ss.SkinId = skinId;
				//Global Theme loader may not be aware of the skin if it has changed so create a temp one
				LocalSkinLoader.SkinId = skinId;

				// The local loader is used only for a changed skin; when the caller passes forced
				// as true, isNewSkin stays false and Theme.Instance is used. The text colour is
				// stored only if the resource is a Color.
				object csObj = (isNewSkin ? (ResourceDictionary)new LocalSkinLoader() : (ResourceDictionary)Theme.Instance)[SystemColors.WindowTextColorKey];
				if (csObj is System.Windows.Media.Color)
				{
					ss.PutColor("TextColor", (System.Windows.Media.Color)csObj);
				}

				ss.Put("appVer", version);

				ss.Put("appVer", version);
				ss.WriteToFile(null);
			}
		}

		#endregion
	}
}
