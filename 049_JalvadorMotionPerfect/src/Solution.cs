using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The solution: the set of controllers (solution items) the program works with, saved as a
    /// .mpv3sol file. AppMain creates it in its own AppDomain and calls Init, which runs the
    /// AppSolution application there (the solution manager window) and closes the splash screen
    /// of the default domain. Each item lives in an AppDomain of its own (SolutionItem.Init starts
    /// its UI thread, controller and plug-ins); the items reach the solution through a proxy,
    /// which is why the solution is a MarshalByRefObject and code runs "in its context".
    /// </summary>
    public class Solution : MarshalByRefObjectWithInfiniteLeasing, INotifyPropertyChanged, IDisposable
    {
        #region Constants
        private const string _keySolution = "Solution";
        private const string _keyItems = "Items";
        /// <summary>
        /// Extension of the solution files.
        /// </summary>
        public const string s_MPSolutionFileExtension = ".mpv3sol";
        /// <summary>
        /// Filter of the file dialogs that open or save a solution.
        /// </summary>
        public static readonly string s_MPSolutionFileDlgWildcards = "MotionPerfect Solution (*.mpv3sol)|*.mpv3sol";
        /// <summary>
        /// The solution used when no other is chosen.
        /// </summary>
        public static readonly string s_DefaultSolutionAbsPath = Path.Combine(AppFolders.s_DefaultAbsFolder, "Default" + s_MPSolutionFileExtension);
        #endregion

        #region Statics (one set per AppDomain)
        private static Solution _instance;

        /// <summary>
        /// The solution: in its own domain the instance itself, in an item's domain the proxy that
        /// the item was initialised with.
        /// </summary>
        public static Solution Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                SolutionItem item = SolutionItem.Instance;
                return item != null && item.Solution != null ? item.Solution.Instance : null;
            }
        }

        /// <summary>
        /// True in the AppDomain that holds the solution (and runs AppSolution).
        /// </summary>
        public static bool IsSolutionDomain
        {
            get { return _instance != null; }
        }

        /// <summary>
        /// Identifies the calling AppDomain (each domain has its own value).
        /// </summary>
        public static readonly Guid DomainID = Guid.NewGuid();
        #endregion

        #region Fields
        private AppDomain _defaultDomain;
        private readonly ObservableCollection<SolutionItemWrapper> _items = new ObservableCollection<SolutionItemWrapper>();
        private string _fileName;
        private bool _isSessionEnding;
        #endregion

        /// <summary>
        /// Created by AppMain in the solution's AppDomain.
        /// </summary>
        public Solution()
        {
            _instance = this;
            _items.CollectionChanged += OnItemsCollectionChanged;
        }

        #region Start
        /// <summary>
        /// Runs the solution application in this AppDomain: AppSolution starts (its OnStartup loads
        /// the solution and shows the manager window or the controllers' windows) and, once it is
        /// idle, the splash screen of the default domain is closed. Returns when the application
        /// exits.
        /// </summary>
        public void Init(AppDomain defaultDomain)
        {
            _defaultDomain = defaultDomain;
            try
            {
                AppSolution app = new AppSolution();
                app.InitializeComponent();
                app.Startup += (s, e) =>
                    app.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(CloseSplashScreen));
                app.Run();
            }
            finally
            {
                // also when the start fails: nothing else closes the splash
                CloseSplashScreen();
                Reset();
            }
        }

        /// <summary>
        /// Closes the splash screen, which AppMain opened in the default domain.
        /// </summary>
        private void CloseSplashScreen()
        {
            if (_defaultDomain != null)
            {
                _defaultDomain.DoCallBack(AppMain.CloseSplashScreen);
            }
        }

        /// <summary>
        /// Another start of the program was forwarded to this one: bring its windows forward.
        /// </summary>
        public void ActivateApp()
        {
            AppSolution app = AppSolution.Current;
            if (app == null)
            {
                return;
            }
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsEmpty || NoOpenWindows)
                {
                    Window manager = app.MainWindow;
                    if (manager != null)
                    {
                        manager.Show();
                        manager.Activate();
                    }
                }
                else
                {
                    OpenAllMainWindows();
                }
            }));
        }
        #endregion

        #region Properties
        /// <summary>
        /// The solution's controllers.
        /// </summary>
        public IEnumerable<SolutionItemWrapper> Items
        {
            get { return _items; }
        }

        public event EventHandler ItemsCollectionChanged;

        public bool IsEmpty
        {
            get { return _items.Count == 0; }
        }

        public bool IsMultiController
        {
            get { return _items.Count > 1; }
        }

        /// <summary>
        /// True when no controller has its main window open.
        /// </summary>
        public bool NoOpenWindows
        {
            get { return !_items.Any(item => item.Item_HasMainWindow); }
        }

        /// <summary>
        /// The solution file (empty before one is loaded or saved).
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            private set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("IsSolution");
                }
            }
        }

        /// <summary>
        /// True when the solution has a file of its own (not the default solution).
        /// </summary>
        public bool IsSolution
        {
            get
            {
                return !string.IsNullOrEmpty(_fileName) &&
                       !string.Equals(_fileName, s_DefaultSolutionAbsPath, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Set while Windows logs off or shuts down.
        /// </summary>
        public bool IsSessionEnding
        {
            get { return _isSessionEnding; }
            set { _isSessionEnding = value; }
        }
        #endregion

        #region Items
        /// <summary>
        /// Creates a controller: a solution item in a new AppDomain, initialised with this solution.
        /// </summary>
        public SolutionItemWrapper CreateItem()
        {
            AppDomain currDomain = AppDomain.CurrentDomain;
            AppDomain itemDomain = AppDomain.CreateDomain(currDomain.FriendlyName, currDomain.Evidence, currDomain.SetupInformation);
            Type tItem = typeof(SolutionItem);
            SolutionItem item = (SolutionItem)itemDomain.CreateInstanceFromAndUnwrap(tItem.Assembly.Location, tItem.FullName);
            item.Init(this);
            SolutionItemWrapper wrapper = new SolutionItemWrapper(this, item);
            wrapper.PropertyChanged += OnItemPropertyChanged;
            _items.Add(wrapper);
            return wrapper;
        }

        /// <summary>
        /// Takes a disposed item out of the solution.
        /// </summary>
        internal void RemoveItem(SolutionItemWrapper wrapper)
        {
            wrapper.PropertyChanged -= OnItemPropertyChanged;
            _items.Remove(wrapper);
        }

        /// <summary>
        /// Opens every controller's main window.
        /// </summary>
        public void OpenAllMainWindows()
        {
            foreach (SolutionItemWrapper wrapper in _items.ToArray())
            {
                wrapper.Item.OpenMainWindow(true);
            }
        }

        /// <summary>
        /// True when another controller of the solution already uses these connection settings.
        /// </summary>
        public bool CheckDuplicateConnection(ConnectionSettings settings)
        {
            if (settings == null || settings is ConnectionSettingsVoid)
            {
                return false;
            }
            string strSettings = settings.ToString();
            return _items.Any(wrapper =>
                settings.Equals(ConnectionSettings.CreateFromString(wrapper.Item.ExecuteInMyContext(si => si.ConnectionSettings?.ToString()))) ||
                strSettings == wrapper.Item.ExecuteInMyContext(si => si.ConnectionSettings?.ToString()));
        }

        /// <summary>
        /// True when another controller of the solution (than the one on currentProjectPath) has
        /// this project open.
        /// </summary>
        public bool CheckDuplicateProject(string projectFile, string currentProjectPath)
        {
            if (string.IsNullOrEmpty(projectFile))
            {
                return false;
            }
            string full = Path.GetFullPath(projectFile);
            return _items.Any(wrapper =>
            {
                string path = wrapper.Item_ProjectPath;
                return !string.IsNullOrEmpty(path) &&
                       string.Equals(Path.GetFullPath(path), full, StringComparison.CurrentCultureIgnoreCase) &&
                       !string.Equals(path, currentProjectPath, StringComparison.CurrentCultureIgnoreCase);
            });
        }

        /// <summary>
        /// The plug-ins that AppSolution's plug-in manager found.
        /// </summary>
        internal IEnumerable<PlugInsManager.PlugInInfo> GetPlugIns()
        {
            PlugInsManager manager = AppSolution.PlugInsManager;
            return manager != null ? manager.ToList() : new List<PlugInsManager.PlugInInfo>();
        }
        #endregion

        #region Load / save
        /// <summary>
        /// Closes all controllers and forgets the file.
        /// </summary>
        public void Reset()
        {
            foreach (SolutionItemWrapper wrapper in _items.ToArray())
            {
                wrapper.Dispose();
            }
            _items.Clear();
            FileName = null;
        }

        /// <summary>
        /// Loads a solution file; an empty name is the default solution (the one Save writes when
        /// the solution has no file of its own).
        /// </summary>
        public void LoadFromFile(string solutionFile)
        {
            if (string.IsNullOrEmpty(solutionFile))
            {
                solutionFile = s_DefaultSolutionAbsPath;
            }
            using (Stream stream = File.OpenRead(solutionFile))
            {
                LoadFromStream(stream);
            }
            FileName = solutionFile;
        }

        /// <summary>
        /// Loads the controllers that the solution XML lists (their project info, as each item
        /// saves it).
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            XElement xeSolution = XElement.Load(stream);
            if (xeSolution.Name != _keySolution)
            {
                throw new ApplicationException(StringTable.StrSolutionLoadError);
            }
            XElement xeItems = xeSolution.Element(_keyItems) ?? xeSolution;
            foreach (XElement xeItem in xeItems.Elements(SolutionItem._keyProjectInfo))
            {
                SolutionItemWrapper wrapper = CreateItem();
                string xml = xeItem.ToString();
                wrapper.Item.ExecuteInMyContext<string>((si, data) => si.LoadFromXmlString(data), xml);
            }
        }

        /// <summary>
        /// Saves the solution to its file; a solution without a file is saved as the default one.
        /// </summary>
        public void Save()
        {
            string fileName = string.IsNullOrEmpty(FileName) ? s_DefaultSolutionAbsPath : FileName;
            SaveToFile(fileName);
            FileName = fileName;
        }

        /// <summary>
        /// Lets the user choose the file, then saves the solution there; false when cancelled.
        /// </summary>
        public bool SaveChooseName()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = s_MPSolutionFileDlgWildcards,
                DefaultExt = s_MPSolutionFileExtension,
                FileName = IsSolution ? Path.GetFileName(FileName) : string.Empty
            };
            if (!dlg.ShowDialog(AppSolution.Current != null ? AppSolution.Current.MainWindow : null).GetValueOrDefault())
            {
                return false;
            }
            SaveToFile(dlg.FileName);
            FileName = dlg.FileName;
            return true;
        }

        private void SaveToFile(string fileName)
        {
            XElement xeSolution = new XElement(_keySolution,
                new XElement(_keyItems,
                    from wrapper in _items
                    select XElement.Parse(wrapper.Item.ExecuteInMyContext(si => si.SaveAsXmlString()))));
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            xeSolution.Save(fileName);
        }
        #endregion

        #region Application
        /// <summary>
        /// Closes all controllers and ends the program.
        /// </summary>
        public void ExitApp()
        {
            AppSolution app = AppSolution.Current;
            if (app == null)
            {
                return;
            }
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                Reset();
                app.Shutdown();
            }));
        }

        /// <summary>
        /// Starts the program again with the parameters, then ends this one.
        /// </summary>
        public void RequestRestart(params string[] commandLineParameters)
        {
            AppSolution app = AppSolution.Current;
            if (app != null)
            {
                app.Dispatcher.BeginInvoke(new Action(() => AppSolution.ForceRestart(commandLineParameters)));
            }
        }

        /// <summary>
        /// Shows the application settings (on the page of that type name).
        /// </summary>
        public void DisplayApplicationSettings(string pageName)
        {
            AppSolution app = AppSolution.Current;
            if (app != null)
            {
                app.DisplayApplicationSettings(pageName);
            }
        }

        /// <summary>
        /// Runs the action in the solution's domain, with the solution.
        /// </summary>
        internal void ExecuteInMyContext(Action<Solution> action)
        {
            action(this);
        }
        internal void ExecuteInMyContext<T>(Action<Solution, T> action, T p)
        {
            action(this, p);
        }
        internal R ExecuteInMyContext<R>(Func<Solution, R> action)
        {
            return action(this);
        }
        internal R ExecuteInMyContext<T, R>(Func<Solution, T, R> action, T p)
        {
            return action(this, p);
        }

        /// <summary>
        /// After settings of type T were saved in one AppDomain: every other domain (the
        /// solution's and each controller's) reloads them.
        /// </summary>
        public static void PropagateSettingsChangesCrossDomains<T>() where T : ApplicationSettingsBase
        {
            Solution solution = Instance;
            if (solution != null)
            {
                solution.ReloadSettingsEverywhere(typeof(T).AssemblyQualifiedName, DomainID);
            }
        }

        /// <summary>
        /// As PropagateSettingsChangesCrossDomains&lt;T&gt; for the settings instance's type.
        /// </summary>
        public static void PropagateSettingsChangesCrossDomains(ApplicationSettingsBase settings)
        {
            Solution solution = Instance;
            if (solution != null && settings != null)
            {
                solution.ReloadSettingsEverywhere(settings.GetType().AssemblyQualifiedName, DomainID);
            }
        }

        private void ReloadSettingsEverywhere(string typeName, Guid sourceDomain)
        {
            if (sourceDomain != DomainID)
            {
                SettingsHelper.ReloadSettings(Enumerable.Empty<IPlugInInfo>(), typeName);
            }
            foreach (SolutionItemWrapper wrapper in _items.ToArray())
            {
                wrapper.Item.ReloadSettings(typeName);
            }
        }

        /// <summary>
        /// After a crash of the previous session (AppLog's unhandled-exception handler leaves its
        /// crash log behind), opens the crash report on the main window, once.
        /// </summary>
        public static void SugestSendErrorReport()
        {
            string crashLog = Path.Combine(AppFolders.s_AppDataAbsFolder, AppLog.CrashLogFileName);
            MainWindow window = MainWindow.Instance;
            if (window == null || !File.Exists(crashLog))
            {
                return;
            }
            try
            {
                File.Move(crashLog, Path.ChangeExtension(crashLog, ".reported.log"));
            }
            catch (Exception)
            {
                File.Delete(crashLog);
            }
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                Commands.Cmd_ReportAppProblem.Execute("Crash", window)));
        }
        #endregion

        #region Events
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ItemsCollectionChanged?.Invoke(this, EventArgs.Empty);
            NotifyPropertyChanged("IsEmpty");
            NotifyPropertyChanged("IsMultiController");
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemNeedsSave" && !_isSessionEnding)
            {
                try
                {
                    Save();
                }
                catch (Exception ex)
                {
                    AppLog.LogException("Solution save failed", ex);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Reset();
            _items.CollectionChanged -= OnItemsCollectionChanged;
            if (_instance == this)
            {
                _instance = null;
            }
        }
        #endregion
    }
}
