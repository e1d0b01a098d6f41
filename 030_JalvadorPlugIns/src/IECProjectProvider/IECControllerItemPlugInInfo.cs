using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

using Jalvador.BaseLib;

using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// This class provides information about the plugin.
    /// </summary>
    internal class IECControllerItemPlugInInfo : Jalvador.SharedLibrary.PlugInInfoBase
    {
        /// <summary>
        /// Constructor of IECControllerItemPlugInInfo.
        /// </summary>
        public IECControllerItemPlugInInfo()

            : base(Localizable.ResourceManager, // Resource manager (in which the strings of ID properties defined)
                   "FriendlyName", "DescriptionID", // FriendlyName property name and DescriptionID property name
                   delegate () { return IECControllerItemPlugInAccessor.Instance; }, // Main plugin instance
                   typeof(PageSettingsEditorGeneral),
                   typeof(PageSettingsEditorFontsAndColors), // Plugin settings editor types
                   EditorSettings.Default, Settings.Default // Setting instances
                   )
        {
        }

        /// <summary>
        /// Gets acknowledgements about the plugin.
        /// </summary>
        /// <remarks>
        /// Use FlowDocument and Paragraph, or Table for better show. 
        /// </remarks>
        public override IEnumerable<System.Windows.Documents.Block> Acknowledgements
        {
            get
            {
                return base.GetAcknowledgementsFromResources((ResourceDictionary)IECResourceDictionary.Instance);
            }
        }

    }

    /// <summary>
    /// This class can access the Plugin instance inside this plugin.
    /// </summary>
    internal static class IECControllerItemPlugInAccessor
    {
        /// <summary>
        /// Gets the instance of this plugin.
        /// </summary>
        /// <returns>the instance of the plugin.</returns>
        internal static IECPlugin Instance { get { return _plugin; } }

        /// <summary>
        /// The instance of the framework's plugin.
        /// </summary>
        private static IECPlugin _plugin = new IECPlugin();

        /// <summary>
        /// The IECPlugin class, which inplements IPlugin interface.
        /// </summary>
        internal class IECPlugin : Jalvador.SharedLibrary.PlugInBase
        {
            /// <summary>
            /// Constructor of IECPlugin.
            /// </summary>
            internal IECPlugin()
                : base(new Jalvador.SharedLibrary.IFactoryBase[] {
                Singleton<IECControllerItemFactory>.Instance,
                IECVariablesToolControl.Factory,
                IECErrorListToolControl.Factory,
                Singleton<Jalvador.PlugIns.IECProjectProvider.IECUIFactory>.Instance
                })
            {
            }

            /// <summary>
            /// Cached after the first successful lookup; an empty string means "not yet computed",
            /// so the reflection work runs only once.
            /// </summary>
            static string _pluginLocationFolder = String.Empty;
            public static string PluginLocationFolder
            {
                get
                {
                    if (!String.IsNullOrEmpty(_pluginLocationFolder))
                    {
                        return _pluginLocationFolder;
                    }

                    var asm = System.Reflection.Assembly.GetExecutingAssembly();
                    string path = asm.Location;

                    // Strips the file name from the assembly location. If no backslash is found,
                    // the full location is kept unchanged.
                    int index = path.LastIndexOf('\\');
                    if (index >= 0)
                    {
                        path = path.Substring(0, index);
                    }

                    _pluginLocationFolder = path;

                    return _pluginLocationFolder;
                }
            }

            /// <summary>
            /// Occurs when the content of "Connect" button or similar changed.
            /// </summary>
            internal event Jalvador.SharedLibrary.OnConnectionStateChange ControllerStateChanged;

            /// <summary>
            /// Re-raised from the main window's DesktopLoaded so that plugin code can subscribe
            /// without holding a main window reference.
            /// </summary>
            internal event System.EventHandler DesktopLoaded;

            /// <summary>
            /// Called when the plugin initializing.
            /// </summary>
            /// <exception cref="Exception">Cause some of the factories are not loaded correctly.</exception>
            protected override void OnInitialize()
            {
                // The plugin folder is appended to the process PATH so that native libraries
                // placed beside the assembly can be found. The Contains check keeps repeated
                // initialisation from appending it twice, though it also matches when the folder
                // is only a substring of another entry.
                string path_value = Environment.GetEnvironmentVariable("PATH");
                if (!path_value.Contains(PluginLocationFolder))
                {
                    // Trailing semicolons are trimmed first so the result has exactly one
                    // separator before the folder. For example, "C:\A;" becomes "C:\A;<folder>;".
                    path_value = $"{path_value.TrimEnd(new char[] { ';' })};{PluginLocationFolder};";
                    Environment.SetEnvironmentVariable("PATH", path_value);
                    path_value = Environment.GetEnvironmentVariable("PATH");
                }

#region Check K5 Data directraory
                // GetDataPath fills this buffer, and the result is normalised to end with a
                // backslash so later Path.Combine calls and the K5MAIN value agree.
                StringBuilder k5buffer = new StringBuilder(256);
                Jalvador.PlugIns.IECProjectProvider.Internal.K5IniHelper.GetDataPath(k5buffer);
                string k5DataPath = k5buffer.ToString();
                if (!k5DataPath.EndsWith("\\"))
                {
                    k5DataPath += "\\";
                }
                // Set only for this process, so nothing leaks into the user or machine
                // environment.
                Environment.SetEnvironmentVariable("K5MAIN", k5DataPath, System.EnvironmentVariableTarget.Process);
#endregion

                // Extract hardware resources BEFORE language settings
                Singleton<HWDefUpdater>.Instance.InstallUpdate();

                // Uninstalling before installing forces K5ROOT to be rewritten even if a previous
                // entry exists.
                Internal.K5IniHelper.UnInstall_K5ROOT();
                Internal.K5IniHelper.Install_K5ROOT();

                #region Overwrite language resources
                // Any failure while copying or switching language is swallowed, so start-up
                // continues with whatever language files are already present.
                try
                {
                    string srcLang = Singleton<HWDefUpdater>.Instance.TranslationFolderPath;
                    string destLang = k5DataPath;
                    System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(srcLang);
                    foreach (System.IO.FileInfo file in folder.EnumerateFiles())
                    {
                        string filename = System.IO.Path.Combine(destLang, file.Name);
                        // A file is copied only when it is missing from the destination or the
                        // source is newer by UTC write time, so unchanged files are not rewritten
                        // on every start.
                        if (!System.IO.File.Exists(filename) || file.LastWriteTimeUtc > System.IO.File.GetLastWriteTimeUtc(filename))
                        {
                            System.IO.File.Copy(file.FullName, filename, true);
                        }
                    }
                    
                    // The language is changed only after the files are copied, so the selected
                    // language can find its resources.
                    Internal.K5IniHelper.ChangeLanguage(Localizable.CopalpLanguageName, Localizable.CopalpLocalizationExtension);

                    Internal.K5ResApi.SelectLang(Localizable.CopalpLanguageName);
                }
                catch (Exception)
                {
                }
                #endregion

                // The filter path comes from HWDefUpdater, which is why InstallUpdate must run
                // before this line.
                SupportedFunctionBlocksFilter.Load(Singleton<HWDefUpdater>.Instance.ExternalFunctionsFilterPath);

                Internal.RuntimeLoader.LoadRuntime();

                // The base initialisation runs after the runtime is loaded, presumably because the
                // registered factories depend on it.
                base.OnInitialize();

                // Both subscriptions are undone in OnDispose; keep the two lists matched.
                Jalvador.SharedLibrary.MPSingletons.Controller.ConnectionStateChanged += OnControllerConnectionStateChanged;
                ((Jalvador.SharedLibrary.IComponentHost)Jalvador.SharedLibrary.MPSingletons.App).InstallComponent("App.MainWindowOpen", this, new Jalvador.SharedLibrary.MainWindowOpenDelegate(OnMainWindowOpened));
            }

            /// <summary>
            /// Occurs when the main window is opened.
            /// </summary>
            /// <param name="mainWindow">The main window object.</param>
            /// <param name="opened">True to openned; False to being closed.</param>
            void OnMainWindowOpened(Jalvador.SharedLibrary.IMainWindow mainWindow, bool opened) {
                // Called with opened false when the window closes, so the handler is detached from
                // the same window that received it.
                if (mainWindow != null) {
                    if (opened) {
                        mainWindow.DesktopLoaded += OnMainWindowDesktopLoaded;
                    } else {
                        mainWindow.DesktopLoaded -= OnMainWindowDesktopLoaded;
                    }
                }
            }

            /// <summary>
            /// Occurs when Main Window layout have restored from Settings/XML file.
            /// </summary>
            void OnMainWindowDesktopLoaded(object sender, EventArgs e)
            {
                DesktopLoaded?.Invoke(sender, e);
            }

            /// <summary>
            /// Called when the plugin is being disposed.
            /// </summary>
            protected override void OnDispose()
            {
                // Null checks are needed because disposal may happen after the shell has torn down
                // these singletons.
                if (Jalvador.SharedLibrary.MPSingletons.Controller != null)
                {
                    Jalvador.SharedLibrary.MPSingletons.Controller.ConnectionStateChanged -= OnControllerConnectionStateChanged;
                }

                if (Jalvador.SharedLibrary.MPSingletons.MainWindow != null)
                {
                    Jalvador.SharedLibrary.MPSingletons.MainWindow.DesktopLoaded -= OnMainWindowDesktopLoaded;
                }

                // Cleanup runs before base.OnDispose so the factories are still alive while
                // runtime contents are released.
                RuntimeContentsService.CleanUp();

                base.OnDispose();
            }

            /// <summary>
            /// Occurs when the content of "Connect" button or similar changed.
            /// </summary>
            /// <param name="sender">Event sender.</param>
            /// <param name="e">Event informations.</param>
            void OnControllerConnectionStateChanged(object sender, Jalvador.SharedLibrary.ConnectionStateChangeArgs e)
            {
                ControllerStateChanged?.Invoke(sender, e);
            }
        }
    }
}
