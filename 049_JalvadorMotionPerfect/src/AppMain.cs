/*
 * Startup logic for the application, plus a small control that carries a restart choice. Main
 * reads command-line switches, may wait for a parent process to exit, may remove all settings,
 * creates two named mutexes and may open a splash screen sized for the screen DPI. Unless the "pe"
 * switch is given, it records this process in a memory-mapped XML list shared by all instances. It
 * then asks the user, inside a separate AppDomain, whether to go on when another version is
 * running. Finally it starts the Solution in a new AppDomain through a single-instance Visual
 * Basic application base. AppProblemContent binds to itself and raises PropertyChanged whenever
 * RestartSoftware changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Application = System.Windows.Application;
using Localizable = Jalvador.SharedLibrary.Properties.Localizable;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Environment = System.Environment;
using Jalvador.SharedCode;
using Jalvador.MotionPerfect.SplashScreen;
using Windows.Native;
using StackPanel = System.Windows.Controls.StackPanel;
using Mutex = System.Threading.Mutex;
using CheckBox = System.Windows.Controls.CheckBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Thickness = System.Windows.Thickness;
using TextBlock = System.Windows.Controls.TextBlock;
using TextWrapping = System.Windows.TextWrapping;
using VerticalAlignment = System.Windows.VerticalAlignment;
using UserControl = System.Windows.Controls.UserControl;
using System.Xml.Linq;
using System.IO;
using System.Security.AccessControl;

namespace Jalvador.MotionPerfect
{
    /// ============================================================
    /// This is the main entry point of the application.
    /// ============================================================
    public sealed class AppMain
    {
        /// <summary>
        /// The following mutex is to make sure only
        /// one instance of this application with the same version
        /// is running.
        /// </summary>
        static bool _firstInstanceWithVersion; // Remember: this application can only have one instance
        /// <summary>
        /// Created with initiallyOwned true, so the first process to create this name holds it;
        /// _firstInstanceWithVersion reports whether this process created it and gates the splash
        /// screen and the version check.
        /// </summary>
        static private Mutex _mutexAppWithVersion; // To ensure the singleton behavior

        /// <summary>
        /// The following mutex is to make sure each version
        /// of MotionPerfect (3, 4, , or 5) will check with it's "cousin"(s)
        /// whether opening the project projects is OK (project related
        /// files are loaded into RAM and might be updated...).
        /// </summary>
        static bool _firstInstanceNoVersion; // Remember: this application can only have one instance
        /// <summary>
        /// Created without ownership and used only as a cross-process lock around the shared map;
        /// _firstInstanceNoVersion is false when another process already had this name open.
        /// </summary>
        static Mutex _mutexAppsRunning; // To check with the previous one

        /// <summary>
        /// Lazily filled cache of Environment.GetCommandLineArgs, whose first element is the
        /// executable path, so parameter scans also see that element.
        /// </summary>
        static string[] _commandLineParameters;

        /// <summary>
        /// Proxy to the Solution created in another AppDomain by RunSolutionApp;
        /// OnStartupNextInstance uses it to reactivate the running app.
        /// </summary>
        static Solution _solution;
        internal static IEnumerable<string> CommandLineParameters
        {
            get
            {
                if (_commandLineParameters == null)
                {
                    _commandLineParameters = Environment.GetCommandLineArgs();
                }
                return _commandLineParameters;
            }
        }

        /// ============================================================
        [STAThread]
        [DebuggerNonUserCode, LoaderOptimization(LoaderOptimization.MultiDomainHost)]
        public static void Main(string[] args)
        {
            // A "parent=<pid>" switch makes this process block until that process exits, then
            // pause two more seconds before going on.
            var parentProcess = IsStartedByParent();
            if (parentProcess != null)
            {
                try
                {
                    // WaitForExit has no timeout, so startup stalls for as long as the parent
                    // runs.
                    parentProcess.WaitForExit();
                    Thread.Sleep(2000); // Wait for the late SDCR unloading!
                }
                catch (Exception e) // For debugging...
                {
                    // Any failure while waiting is shown to the user and ends startup.
                    MessageBox.Show(e.Message);
                    return;
                }
            }

            // Both switches remove every setting; "uninstall" then exits, while "clean" goes on
            // with a normal start on fresh settings.
            if (IsUninstallMode() || IsCleanMode())
            {
                SettingsHelper.RemoveAllSettings();
                if (IsUninstallMode())
                    return;
            }

            // Both out flags are read later: the with-version flag gates the splash, and the pair
            // together tells whether a different version is running.
            _mutexAppWithVersion = new Mutex(true, "mutex_MPv5_6_AppSingleton", out _firstInstanceWithVersion);
            _mutexAppsRunning = new Mutex(false, "mutex_MP_running", out _firstInstanceNoVersion);
            
            // The splash appears only for the first instance of this version, and not with
            // "nosplash" or "pe"; CloseSplashScreen removes it later.
            if (_firstInstanceWithVersion && IsSplashScreenEnabled() && !IsProjectEncryptorMode())
            {
                OpenSplashScreen(); // Dispose of it later
            }

            // When the user configuration can't be read, Main returns without starting anything.
            var cacheFolderOk = SettingsHelper.CanReadUserConfigCrossDomain();
            if (cacheFolderOk)
            {
                if (!IsProjectEncryptorMode())
                {
                    // This process's entry stays in the shared map while the app runs; leaving the
                    // using block after StartSingletonApp returns removes it.
                    using (var runningVersionsMap = new RunningVersionsMap())
                    {
                        var isOkToContinue = CheckIfDifferentVersionIsRunningAndIsOKToContinue();
                        if (isOkToContinue)
                        {
                            StartSingletonApp(args);
                        }
                    }
                }
                else
                {
                    // Project-encryptor mode skips the shared map, the version warning and the
                    // single-instance wrapper, and runs the solution directly.
                    RunSolutionApp();
                }
            }
        }

        /// <summary>
        /// The warning runs in a fresh AppDomain, and values cross the boundary only through
        /// SetData and GetData, because static state in the new domain is separate. The result is
        /// true unless the dialog was shown and the user did not choose its first button.
        /// </summary>
        private static bool CheckIfDifferentVersionIsRunningAndIsOKToContinue()
        {
            AppDomain newDomain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName);
            newDomain.SetData("continue_running", true);
            // True only when this process is the first of its own version while the shared name
            // already existed. For example, a second version started beside a running one gives
            // with-version true and no-version false, hence true.
            newDomain.SetData("is_different_running", !_firstInstanceNoVersion && _firstInstanceWithVersion);
            newDomain.DoCallBack(delegate
            {
                AppDomain currDomain = AppDomain.CurrentDomain;
                currDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                // With the warning turned off in settings no check runs, and "continue_running"
                // stays true.
                if (Settings.Default.ShowWarningIfDifferentVersionRunning)
                {
                    var isEarlierAppRunning = IsEarlierVersionRunning();
                    var isDifferentVersionRunning = (bool) currDomain.GetData("is_different_running");
                    if (isEarlierAppRunning || isDifferentVersionRunning)
                    {
                        // A WPF Application object is created in this domain so the dialog has an
                        // application to hold the theme resources merged in below.
                        var a = new Application();

                        string strHeader;
                        string strContent;
                        if (isEarlierAppRunning)
                        {
                            // An earlier version takes priority: when both conditions hold, only
                            // the earlier-version text is shown.
                            strHeader = StringTable.StrPreviousVersionOfMotionPerfectIsRunning;
                            strContent = String.Format(
                                StringTable.StrProjectContentMightBeCorruptedIfModifiedBy___,
                                Utility.AppVersion.UIVersion);
                        }
                        else
                        {
                            strHeader = StringTable.StrAnotherInstanceOfMotionPerfectIsRunning;
                            strContent = String.Format(StringTable.StrRunningDifferentVersionsOfMotionPerfect___,
                                Utility.AppVersion.UIVersion);
                        }

                        Settings.Default.PropagateSkinSetting();

                        var spContent = new StackPanel();

                        var txtBlockContent = new TextBlock();
                        spContent.Children.Add(txtBlockContent);
                        txtBlockContent.Text = strContent;
                        txtBlockContent.TextWrapping = TextWrapping.WrapWithOverflow;

                        // The checkbox lets the user suppress this warning; its state is saved
                        // whichever button is pressed.
                        var cbCustomizedMessageBox = new CheckBox();
                        spContent.Children.Add(cbCustomizedMessageBox);
                        cbCustomizedMessageBox.Content = Localizable.StrDoNotDisplayThatMessageInFuture;
                        cbCustomizedMessageBox.ToolTip = Localizable.StrYouCanAlwaysRe_enable___;
                        cbCustomizedMessageBox.Margin = new Thickness(6, 18, 6, 0);

                        a.Resources.MergedDictionaries.Add(new Jalvador.Themes.Theme());
                        // The second button ("Cancel") is passed as the default choice.
                        var dlgResult = MPMessageBox.Show(MPMessageBox.Outlook.Warning, null, strHeader, spContent,
                            new[] {Localizable.StrContinueAnyway, Localizable.StrCancel}, Pelrorix.Windows.Controls.TaskDialogResult.Button2);
                        if (cbCustomizedMessageBox.IsChecked.GetValueOrDefault())
                        {
                            Settings.Default.ShowWarningIfDifferentVersionRunning = false;
                            Settings.Default.Save();
                        }

                        // Only the first button ("Continue anyway") keeps continue_running true;
                        // any other result stops startup.
                        if (dlgResult != Pelrorix.Windows.Controls.TaskDialogResult.Button1)
                        {
                            currDomain.SetData("continue_running", false);
                        }
                    }
                }
            });
            // Reads the flag that the callback may have changed in the other domain.
            return (bool) newDomain.GetData("continue_running");
        }

        #region Single Instance App | Solution Folder Navigator Bar
        /// <summary>
        /// Detects older versions by trying to create their named mutexes: if a name already
        /// exists, justCreated is false. Each mutex is disposed at once, so this process never
        /// keeps them. The v4 name is in the Global namespace, so it is visible across sessions.
        /// </summary>
        private static bool IsEarlierVersionRunning()
        {
            bool justCreated;
            using (new Mutex(false, "mutex_MPv3_Singleton", out justCreated))
            {
            }
            if (!justCreated)
                return true;
            using (new Mutex(false, "Global\\mutex_MPv4_Singleton", out justCreated))
            {
            }
            if (!justCreated)
                return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunSolutionApp()
        {
            AppDomain currDomain = AppDomain.CurrentDomain;
            AppDomain newDomain = AppDomain.CreateDomain(currDomain.FriendlyName);
            Type tSolution = typeof (Solution);
            // Creates the Solution from its assembly path inside the new domain and unwraps a
            // proxy; Init receives this process's original domain.
            _solution = newDomain.CreateInstanceFromAndUnwrap(tSolution.Assembly.Location, tSolution.FullName) as Solution;
            _solution.Init(currDomain);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartSingletonApp(string[] args)
        {
            // With IsSingleInstance set, Run calls OnStartup in the first instance, while later
            // launches are forwarded to that instance's OnStartupNextInstance.
            var singletonApp = new SingletonApp();
            singletonApp.Run(args);
        }

        private class SingletonApp : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
        {
            public SingletonApp()
            {
                IsSingleInstance = true;
            }

            protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
            {
                RunSolutionApp();
                // Returning false keeps the base class from starting its own run loop, so the
                // application's whole lifetime is spent inside RunSolutionApp and Solution.Init.
                return false;
            }

            protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
            {
                base.OnStartupNextInstance(eventArgs);
                // A repeated launch only brings the existing solution forward; the new launch's
                // arguments are not passed on.
                _solution.ActivateApp();
            }
        }

        // The single instance holds a map with information about all running instances
        // (of any version) in memory (and releases data on "destruction").
        private class RunningVersionsMap : System.IDisposable
        {
            #region Constants
            /// <summary>
            /// The XML has a root "I" with one "R" child per running process, each with a "V"
            /// version attribute and a "P" process-id attribute. The map holds a 4-byte Int32 byte
            /// count, followed by the XML as UTF-16 chars.
            /// </summary>
            private const string _keyInstances = "I";
            private const string _keyRunning = "R";
            private const string _keyVersion = "V";
            private const string _keyPId = "P";
            #endregion

            /// <summary>
            /// Process id of this instance, used by Dispose to find and remove its own entry.
            /// </summary>
            private int _myPid;

            /// <summary>
            /// A 2 MB named map that every instance creates or opens; DelayAllocatePages reserves
            /// the pages and commits them only when they are touched. This field initializer runs
            /// before the constructor body.
            /// </summary>
            MemoryMappedFile _mapRunningVersions =
                MemoryMappedFile.CreateOrOpen("mem_map_MP_running", 2 * 1024 * 1024, // 2MB
                    MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.DelayAllocatePages, null, HandleInheritability.None);
            public RunningVersionsMap()
            {
                try
                {
                    // The mutex serialises the read-modify-write across processes and is released
                    // in finally, even if parsing or writing throws.
                    _mutexAppsRunning.WaitOne();

                    using (var process = Process.GetCurrentProcess())
                    {
                        _myPid = process.Id;
                    }

                    int lenData; // In bytes!
                    using (var viewAccessorForLen = _mapRunningVersions.
                        CreateViewAccessor(0, 4, MemoryMappedFileAccess.Read))
                    {
                        // A freshly created map reads as zero here, which leads to a new empty
                        // root element.
                        lenData = viewAccessorForLen.ReadInt32(0);
                    }
                    XElement xeInstances;
                    if (lenData > 0)
                    {
                        using (var viewStreamForDoc = _mapRunningVersions.
                            CreateViewStream(sizeof(Int32), lenData, MemoryMappedFileAccess.Read))
                        {
                            // The view starts after the length prefix and spans exactly lenData
                            // bytes of stored XML.
                            xeInstances = XElement.Load(viewStreamForDoc);
                        }
                    }
                    else
                    {
                        xeInstances = new XElement(_keyInstances);
                    }
                    xeInstances.Add(new XElement(_keyRunning,
                        new XAttribute(_keyVersion, Utility.AppVersion.UIVersionWithBuildNum),
                        new XAttribute(_keyPId, _myPid)));

                    var strXmlInstances = xeInstances.ToString(SaveOptions.DisableFormatting);
                    // The byte count is the char count times two. For example, 50 chars give 100
                    // bytes, and the written view spans 104 bytes with the prefix.
                    lenData = strXmlInstances.Length * sizeof(char);
                    using (var viewAccessorForData = _mapRunningVersions.
                        CreateViewAccessor(0, sizeof(Int32) + lenData, MemoryMappedFileAccess.Write))
                    {
                        viewAccessorForData.Write(0, lenData);
                        // The prefix is written first, then each char as two bytes starting at
                        // offset 4.
                        viewAccessorForData.
                            WriteArray(sizeof(Int32), strXmlInstances.ToCharArray(), 0, strXmlInstances.Length);
                    }
                }
                finally
                {
                    _mutexAppsRunning.ReleaseMutex();
                }
            }

            /// <summary>
            /// Runs only when Dispose was never called, because Dispose suppresses finalization.
            /// </summary>
            ~RunningVersionsMap()
            {
                // Called when this instance is directly due to destructor only!
                Dispose();
            }

            /// =============================== IDisposable ============================
            public void Dispose()
            {
                // Removes this process's entry under the same mutex and writes the list back, or
                // writes a length of 0 when nothing is left.
                GC.SuppressFinalize(this);
                try
                {
                    _mutexAppsRunning.WaitOne();

                    int lenData; // In bytes!
                    using (var viewAccessorForLen = _mapRunningVersions.
                        CreateViewAccessor(0, 4, MemoryMappedFileAccess.Read))
                    {
                        lenData = viewAccessorForLen.ReadInt32(0);
                    }
                    
                    string strXmlInstances = null;
                    if (lenData > 0)
                    {
                        using (var viewStreamForDoc = _mapRunningVersions.
                            CreateViewStream(sizeof(Int32), lenData, MemoryMappedFileAccess.Read))
                        {
                            var xeInstances = XElement.Load(viewStreamForDoc);

                            // Only the first "R" element whose "P" attribute equals this process
                            // id is removed.
                            var xeInstance = xeInstances.Elements(_keyRunning).FirstOrDefault(xeR =>
                                (int) xeR.Attribute(_keyPId) == _myPid);
                            if (xeInstance != null)
                            {
                                xeInstance.Remove();
                            }
                            // The root is re-serialised only while it still has content; otherwise
                            // strXmlInstances stays null.
                            if (!xeInstances.IsEmpty)
                            {
                                strXmlInstances = xeInstances.ToString(SaveOptions.DisableFormatting);
                            }
                        }
                    }
                    // A null string stores length 0, so the next reader starts a new empty root.
                    lenData = (strXmlInstances == null)?0:strXmlInstances.Length * sizeof(char);
                    using (var viewAccessorForData = _mapRunningVersions.
                        CreateViewAccessor(0, sizeof(Int32) + lenData, MemoryMappedFileAccess.Write))
                    {
                        viewAccessorForData.Write(0, lenData);
                        if (lenData > 0)
                        {
                            viewAccessorForData.
                                WriteArray(sizeof(Int32), strXmlInstances.ToCharArray(), 0, strXmlInstances.Length);
                        }
                    }
                }
                finally
                {
                    _mutexAppsRunning.ReleaseMutex();
                }
            }

            /// ========================================================================

        }
        #endregion

        #region Private
        /// <summary>
        /// Takes a whole argument as returned by GetCommandLineParameter and returns the trimmed
        /// text after the first '=', or after the first non-blank char that follows whitespace. For
        /// example, "-wndsize=800x600" gives "800x600", "parent 1234" gives "1234", "/script = a"
        /// gives "a", and a bare "-demo" gives null.
        /// </summary>
        internal static string GetCommandLineParameterValue(string parameterExpr)
        {
            if (string.IsNullOrEmpty(parameterExpr))
                return null;
            // Becomes true after any whitespace char; an '=' is still checked first, so "name = v"
            // is split at the '='.
            bool afterWhiteSpace = false;
            for (int startIndex = 0; startIndex < parameterExpr.Length; startIndex++)
            {
                char ch = parameterExpr[startIndex];
                if (char.IsWhiteSpace(ch))
                {
                    afterWhiteSpace = true;
                }
                else if (ch == '=')
                {
                    return parameterExpr.Substring(startIndex + 1).Trim();
                }
                else if (afterWhiteSpace)
                {
                    return parameterExpr.Substring(startIndex).Trim();
                }
            }
            return null;
        }

        /// Command line parameters should be:
        /// / <paramName>[=[ ]<paramValue>]   *namespace* not supported
        /// - <paramName>[=[ ]<paramValue>] | "demo"
        internal static string GetCommandLineParameter(string parameterName)
        {
            // Strips any leading '/' and '-' chars, then compares the name case-insensitively as a
            // prefix. The name must end there or be followed by '=' or whitespace, and the
            // original argument is returned unchanged. For example, "--NoSplash" matches
            // "nosplash", but "-scriptlog=x" does not match "script", because 'l' follows. The
            // first match wins.
            if (string.IsNullOrEmpty(parameterName))
                return null;
            var clParameters = CommandLineParameters;
            if (clParameters == null)
                return null;
            foreach (string p in clParameters)
            {
                var paraStr = p.TrimStart('/', '-');
                if (string.Compare(paraStr, 0, parameterName, 0, parameterName.Length, true) == 0)
                {
                    if ((paraStr.Length == parameterName.Length) ||
                        (paraStr[parameterName.Length] == '=') ||
                        char.IsWhiteSpace(paraStr[parameterName.Length]))
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        internal static bool IsSplashScreenEnabled()
        {
            // Splash is on unless a "nosplash" argument is present; its value is ignored.
            return GetCommandLineParameter("nosplash") == null;
        }

        internal static bool IsProjectEncryptorMode()
        {
            return GetCommandLineParameter("pe") != null;
        }

        internal static bool IsUninstallMode()
        {
            return GetCommandLineParameter("uninstall") != null;
        }

        internal static bool IsCleanMode()
        {
            return GetCommandLineParameter("clean") != null;
        }

        /// <summary>
        /// Returns the process whose id is given in the "parent" value. It returns null when the
        /// switch is absent, the value is not an integer, or GetProcessById throws (for example,
        /// when no such process exists).
        /// </summary>
        internal static Process IsStartedByParent()
        {
            var parentIdStr = GetCommandLineParameter("parent");
            if (!string.IsNullOrEmpty(parentIdStr))
            {
                parentIdStr = GetCommandLineParameterValue(parentIdStr);
                int parentId = -1;
                if (!string.IsNullOrEmpty(parentIdStr) && int.TryParse(parentIdStr, out parentId))
                {
                    try
                    {
                        return Process.GetProcessById(parentId);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }

        internal static bool Is4kFullSupport()
        {
            return GetCommandLineParameter("4k") != null;
        }

        /// <summary>
        /// Parses "wndsize" into exactly two positive integers split on space, comma, semicolon,
        /// 'x' or 'X'. "1024x768" gives 1024 by 768, but "1024 x 768" splits into four parts, two
        /// of them empty, so the default empty size is returned.
        /// </summary>
        internal static System.Drawing.Size GetStartupWindowSize()
        {
            var wndSize = new System.Drawing.Size(); // empty!

            var parmWndSize = AppMain.GetCommandLineParameter("wndsize");
            if (parmWndSize != null)
            {
                parmWndSize = AppMain.GetCommandLineParameterValue(parmWndSize);
                var comps = (parmWndSize ?? string.Empty).Split(new[] { ' ', ',', ';', 'x', 'X' });
                int width, height;
                if (comps.Length == 2 &&
                    int.TryParse(comps[0], out width) &&
                    int.TryParse(comps[1], out height) && width > 0 && height > 0)
                {
                    wndSize.Width = width;
                    wndSize.Height = height;
                }
            }

            return wndSize;
        }

        internal static string ScriptFileName()
        {
            // A null or blank whole argument gives null; otherwise the value after '=' or
            // whitespace is returned, and it may itself be null for a bare switch.
            var scriptParam = GetCommandLineParameter(AppMain.ScriptFileParameter);
            if (!string.IsNullOrWhiteSpace(scriptParam))
                return GetCommandLineParameterValue(scriptParam);
            return null;
        }

        public const string ScriptFileParameter = "script";
        public const string ScriptLogParameter = "scriptlog";
        public const string StartupProfileParameter = "sprofile";

        internal static string ScriptLogFileName()
        {
            // Same lookup as ScriptFileName, but for the "scriptlog" switch.
            var scriptParam = GetCommandLineParameter(AppMain.ScriptLogParameter);
            if (!string.IsNullOrWhiteSpace(scriptParam))
                return GetCommandLineParameterValue(scriptParam);
            return null;
        }

        internal static string StartupProfile()
        {
            // Same lookup as ScriptFileName, but for the "sprofile" switch.
            var profileParam = GetCommandLineParameter(AppMain.StartupProfileParameter);
            if (!string.IsNullOrWhiteSpace(profileParam))
                return GetCommandLineParameterValue(profileParam);
            return null;
        }
        #endregion

        /// ========= Splash Screen ========
        private static void GetDPIMatchImage(out string fileFormatStr, out double scaling)
        {
            // Reads the screen's horizontal DPI and picks the nearest of 96, 144 and 192, which
            // map to the 100, 150 and 200 image sets and scaling 1, 1.5 and 2. A strict '>' keeps
            // the smaller choice on ties. For example, 120 DPI is 24 from both 96 and 144 and
            // stays at 100%, while 168 DPI picks 150% over 192.
            IntPtr hdc = User32.GetDC(IntPtr.Zero);
            double horizontalDpiMeasured =
                GDIWrapper.GetDeviceCaps(hdc, DeviceCap.LOGPIXELSX);

            User32.ReleaseDC(IntPtr.Zero, hdc);

            double deltaMeasured = Math.Abs(horizontalDpiMeasured - 96);
            double deltaSelected = deltaMeasured;
            // The {0} placeholder is left in the path for the splash screen to fill.
            fileFormatStr = "Images\\{0}Splash_100.png";
            scaling = 1;

            deltaMeasured = Math.Abs(horizontalDpiMeasured - 144);
            if (deltaSelected > deltaMeasured)
            {
                fileFormatStr = "Images\\{0}Splash_150.png";
                scaling = 1.5;
                deltaSelected = deltaMeasured;
            }

            deltaMeasured = Math.Abs(horizontalDpiMeasured - 192);
            if (deltaSelected > deltaMeasured)
            {
                fileFormatStr = "Images\\{0}Splash_200.png";
                scaling = 2;
                deltaSelected = deltaMeasured;
            }
        }

        private static Jalvador.MotionPerfect.SplashScreen.SplashScreen _splashScreen;

        private static void OpenSplashScreen()
        {
            _splashScreen = new Jalvador.MotionPerfect.SplashScreen.SplashScreen();
            var skin = new SplashSkin();
            skin.ReadFromFile(null);
            var spParm = new SplashScreenParameters(skin);

            string imagesPath;
            // Sets both the image path format and the UIScaling field of the parameters in one
            // call.
            GetDPIMatchImage(out imagesPath, out spParm.UIScaling);

            spParm.ImageNameFileFormat = imagesPath;
            spParm.InfoFile = "Images\\Splash.info";
            _splashScreen.Open(spParm);
        }

        internal static void CloseSplashScreen()
        {
            // Nulling the field makes repeated calls harmless and lets a later open start fresh.
            if (_splashScreen != null)
            {
                _splashScreen.Close();
                _splashScreen = null;
            }
        }
    }

    public partial class AppProblemContent : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true until the bound UI changes it.
        /// </summary>
        bool _restartSoftware = true;

        public AppProblemContent()
        {
            // DataContext is set before InitializeComponent, so bindings declared in XAML resolve
            // against this control's own properties.
            DataContext = this;
            InitializeComponent();
        }

        public bool RestartSoftware
        {
            get => _restartSoftware;
            set
            {
                // PropertyChanged is raised only when the value actually changes; CallerMemberName
                // supplies "RestartSoftware" as the property name.
                if (_restartSoftware != value)
                {
                    _restartSoftware = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify of a property change.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
