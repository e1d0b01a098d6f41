/*
 * Collects compile results per source object and shows them in a grid that toggle buttons filter
 * by entry type. While the panel is awake, the nested tool turns controller compile-state events
 * into one entry for the program concerned. It also turns program or remote-item removals into an
 * Add with a null entry list, which drops whatever that source contributed. Every add or remove
 * runs through a UI-context call. It replaces the source's previous entries in both the source map
 * and the entry collection, then refreshes the view. Double-clicking an error row opens its
 * program at the error line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for CompileCheckControl.xaml
	/// </summary>
	public partial class CompileCheckControl : UserControl, IToolControl, IHelp, INotifyPropertyChanged, ICompileCheckTool
    {
        /// <summary>
        /// UI component key shared by InstallUIComponents and CreateDescription, so both refer to
        /// the same Build/Run menu entry.
        /// </summary>
        private const string MenuBuildCompileCheckKey = "MainWindow.Menu.Build/Run.CompileCheck";
        private const string MenuItemResourceKey = "miCompileCheck";

        #region private data
        /// <summary>
        /// Tool wrapper that listens to controller and project events only between OnWakeUp and
        /// OnHibernate.
        /// </summary>
        private class MyTool : Tool<CompileCheckControl>
        {
            internal MyTool(CompileCheckControl control)
                : base(control, CompileCheckControl.Factory)
            {

            }

            #region event handlers
            /// <summary>
            /// Unsubscribes exactly the three handlers OnWakeUp adds; if the two lists drift apart,
            /// handlers would pile up across wake cycles or keep firing while hibernated.
            /// </summary>
            protected override void OnHibernate()
            {
                Controller.CompileStateChanged -= OnControllerCompileStateChanged;
                Controller.OnItemRemoved -= OnControllerItemRemoved;
                MainWindow.Project.OnProgramsRemoved -= Project_OnProgramsRemoved;
                base.OnHibernate();
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                Controller.CompileStateChanged += OnControllerCompileStateChanged;
                Controller.OnItemRemoved += OnControllerItemRemoved;
                MainWindow.Project.OnProgramsRemoved += Project_OnProgramsRemoved;
            }

            /// <summary>
            /// Each removed program becomes a source key passed with null entries, which removes
            /// the entries it contributed; a null list is ignored.
            /// </summary>
            private void Project_OnProgramsRemoved(object sender, System.Collections.IList list)
            {
                if (list != null)
                {
                    ICompileCheckTool control = _control;
                    foreach (object item in list)
                    {
                        control.Add(null, item);
                    }
                }
            }

            /// <summary>
            /// A removed remote item is cleared the same way, since it is also the key under which
            /// compile results are stored.
            /// </summary>
            private void OnControllerItemRemoved(object sender, IProjectItemRemoteState p)
            {
                ((ICompileCheckTool)_control).Add(null, p);
            }

            /// <summary>
            /// The remote state is found by program name, and events for unknown names are dropped.
            /// Only a nonzero error code or nonzero compiled size yields an entry, so an event with
            /// both at 0 adds nothing. Because the state object is the source key, each new result
            /// replaces the previous one for that program.
            /// </summary>
            private void OnControllerCompileStateChanged(object sender, COMPILEStateEventArgs e)
            {
                IProjectItemRemoteState p = Controller.RemoteStates.FirstOrDefault(r => r.ItemName == e.ProgramName);
                if (p != null)
                {
                    if (e.ErrorCode != 0 || e.CompiledSize != 0)
                    {
                        _control.AddProgramError(p, e.ProgramName, e.CompiledSize, e.ErrorLine, e.ErrorDescription);
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Commands
        /// <summary>
        /// Routed commands owned by this control; the CanExecute/Execute handlers below supply
        /// their state and actions.
        /// </summary>
        public static	RoutedCommand							Cmd_CopyToClipboard = new RoutedCommand(nameof(Cmd_CopyToClipboard), typeof(CompileCheckControl));
        public static	RoutedCommand							Cmd_Clear = new RoutedCommand(nameof(Cmd_Clear), typeof(CompileCheckControl));
	
		private void Cmd_CopyToClipboard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever any entry exists, even if the filter currently hides all of them.
            e.CanExecute = Entries.Count > 0;
        }

		private void Cmd_CopyToClipboard_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Tool.MainWindow.RunTryCatchBlock(() =>
            {
                StringBuilder sb;
                // Parameter "all" copies every entry, including filtered-out ones; anything else
                // copies only the grid's selected rows. Each entry's Info becomes one
                // CRLF-terminated line.
                System.Collections.IList items = "all".Equals(e.Parameter) ? Entries : __listEntries.SelectedItems;
                sb = new StringBuilder();
                foreach (var item in items.Cast<ICompileCheckEntry>())
                {
                    sb.Append(item.Info);
                    sb.Append("\r\n");
                }

                // Leaves the clipboard untouched when nothing was collected.
                if (sb.Length > 0)
                {
                    ClipboardHelper.SafeSetText(sb.ToString());
                }
            });
        }

        private void Cmd_Clear_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Entries.Count > 0;
        }

        private void Cmd_Clear_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            Tool.MainWindow.RunTryCatchBlock(() =>
            {
                // The source map is cleared with the collection so that neither holds entries the
                // other has forgotten.
                _sources.Clear();
                Entries.Clear();
                RefreshView();
            });
        }
        #endregion

        private static ResourceDictionary MyResources => CompileCheckResourceDictionary.Instance;

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<ICompileCheckEntry> Entries => _entries;

        #region private
        /// <summary>
        /// Backing collection for Entries; entries from all sources are appended in arrival order.
        /// </summary>
        private ObservableCollection<ICompileCheckEntry> _entries = new ObservableCollection<ICompileCheckEntry>();
        /// <summary>
        /// Maps each source object to the entries it contributed, so they can be removed as a group
        /// when that source reports again or is removed.
        /// </summary>
        private Dictionary<object, IEnumerable<ICompileCheckEntry>> _sources = new Dictionary<object, IEnumerable<ICompileCheckEntry>>();
        #endregion

        #region UI component installation
        /// <summary>
        /// Registers the menu item under Build/Run; the item is taken from the resource dictionary
        /// only when the creator delegate runs.
        /// </summary>
        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
			Factory.AddUICreator("MainWindow.Menu.Build/Run", MenuBuildCompileCheckKey, () => MyResources[MenuItemResourceKey], fConfiguration, settings);
		}
        #endregion


        #region Tool factory
        public class CompileCheckToolFactory : ToolFactory<CompileCheckControl>
        {
            public CompileCheckToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.None)
            {
                RegisterFunctionality(CreateToolName(), StringTable.TitleCompile_Check, StringTable.TitleCompile_Check, IconSet.CompileCheckTool, FunctionalityPath.Build);
            }

            /// <summary>
            /// The menu is installed only when functionality settings exist for the key.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                {
                    InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            /// <summary>
            /// Describes the same menu component that InstallUIComponents installs.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var result = new FunctionalityItem();
                result.AddUIComponent(MenuBuildCompileCheckKey, null, MyResources[MenuItemResourceKey] as MenuItem, "MainWindow.Menu.Build/Run");
                return result;
            }

        }
		#endregion

		public static CompileCheckToolFactory Factory
		{
			get;
		}

		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);

		/// <summary>
		/// Creates the single factory with a bottom dock default; the static field initializer for
		/// _defaultPosition runs before this body, so it is never null here.
		/// </summary>
		static CompileCheckControl()
		{
			Factory = new CompileCheckToolFactory(_defaultPosition);
		}

		/// <summary>
		/// The tool is created before InitializeComponent, and the filter is attached on Loaded. If
		/// the grid's default view is not a CollectionView, entries are shown unfiltered.
		/// </summary>
		public CompileCheckControl()
        {
			_tool = new MyTool(this);
			Tool.Title = StringTable.TitleCompile_Check;
            InitializeComponent();
            this.Loaded += (o, e) =>
            {
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(__listEntries.ItemsSource) as CollectionView;
                if (view != null)
                {
                    view.Filter += FilterEntry;
                }
            };
        }

        /// <summary>
        /// Wraps one compile result in a single-entry list keyed by the program, replacing its
        /// previous result. The icon key stays null when program is null.
        /// </summary>
        private void AddProgramError(IProjectItemRemoteState program, string programName, int compiledSize, int errorLine, string error)
        {
            ((ICompileCheckTool)this).Add(new[] { new NativeCompileEntry(Tool.MainWindow, program?.Descriptor.IconKey, programName, compiledSize, errorLine, error) }, program);
        }
        #region Tool implementation
        private MyTool _tool;
        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null;
		#endregion

        #region IHelp
        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect";
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Set by a double-click and consumed by the next left-button release, so a single click
        /// never navigates; it is reset after every release.
        /// </summary>
        bool _itemBblClk;
        private void __listEntries_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _itemBblClk = true;
        }

        private void __listEntries_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_itemBblClk)
            {
                try
                {
                    if (e.OriginalSource is FrameworkElement item)
                    {
                        // The clicked element's DataContext is the row's entry; only entries
                        // implementing ILocationPresentation navigate. Failures are reported in a
                        // dialog instead of propagating.
                        if (item.DataContext is ILocationPresentation error)
                        {
                            error.Select();
                            e.Handled = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(Tool.MainWindow.Window, Localizable.StrError, ex);
                }
            }
            _itemBblClk = false;
        }

        #endregion


        /// <summary>
        /// A nonzero compiled size makes a success message, and zero makes an error carrying the
        /// line. DocumentLocation is set only for errors: errorLine 12 gives "(12)". Select treats
        /// that as the sign that there is a line to jump to.
        /// </summary>
        class NativeCompileEntry : ICompileCheckEntry, ILocationPresentation
        {
            private IMainWindow _mw;
            public NativeCompileEntry(IMainWindow mw, ResourceKey programIconKey, string programName, int compiledSize, int errorLine, string error)
            {
                _mw = mw;
                if (compiledSize != 0)
                {
                    Type = CompileCheckEntryType.Message;
                    Info = string.Format(StringTable.StrProgram_0_Compiled, programName);
                }
                else
                {
                    Type = CompileCheckEntryType.Error;
                    Info = string.Format(StringTable.ErrCompileXLineYErrorZ, programName, errorLine, error);
                }
                DocumentName = programName;
                DocumentIconKey = programIconKey;
                DocumentLocation = (compiledSize == 0) ? $"({errorLine})" :null;
                DocumentLine = errorLine;
            }

            /// <summary>
            /// Type of the entry, determines the icon
            /// </summary>
            public CompileCheckEntryType Type { get; private set; }

            /// <summary>
            /// Description of the source of of the info
            /// </summary>
            public string Info { get; private set; }

            public ResourceKey DocumentIconKey { get; private set; }

            public string DocumentName { get; private set; }

            public object DocumentLocation { get; private set; }

            public int DocumentLine { get; }

            /// <summary>
            /// Acts only inside an open project. It finds the program by name, opens its default
            /// editor and, for errors with a non-negative line, moves the caret when the editor is
            /// a ProgramEditorControl. Returns false on every path.
            /// </summary>
            public bool Select()
            {
                if (_mw.Project != null && _mw.Project.IsProject)
                {
                    IProjectItem program = _mw.Controller.FindItemByName<IProjectItem>(DocumentName);
                    if (program != null)
                    {
                        var document = _mw.OpenDefaultEditor(program, true);
                        if (document != null && DocumentLocation != null && DocumentLine >= 0)
                        {
                            if (document is ProgramEditorControl pe)
                            {
                                pe.__Editor.GotoPosition(new SharedLibrary.TextEditing.CaretPos { Line = DocumentLine }, null);
                            }
                        }
                    }
                }
                return false;
            }
            public void AttemptTarget(IDocumentControl dc)
            {
            }


            #region ILocationPresentation

            public DataTemplate DocumentLocationTemplate => null;

            #endregion
        }
        #region ICompileCheckTool

        /// <summary>
        /// Drops the source's entries and forgets the source; an unknown source only refreshes the
        /// view. The body runs through CancelableOperation.ExecuteInUIContext.
        /// </summary>
        void ICompileCheckTool.RemoveAll(object source)
        {
            CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
            {
                IEnumerable<ICompileCheckEntry> prev = null;
                if (_sources.TryGetValue(source, out prev))
                {
                    if (prev != null)
                    {
                        foreach (var item in prev)
                        {
                            Entries.Remove(item);
                        }
                    }
                    _sources.Remove(source);
                }
                RefreshView();
            }, 500);
        }

        /// <summary>
        /// Always removes the source's old entries first, so Add replaces them. Null or empty
        /// entries leave the source removed, which callers use as a removal. A non-empty list is
        /// copied for the map and appended to Entries.
        /// </summary>
        void ICompileCheckTool.Add(IEnumerable<ICompileCheckEntry> entries, object source)
        {
            CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
            {
                IEnumerable<ICompileCheckEntry> prev = null;
                if (_sources.TryGetValue(source, out prev))
                {
                    if (prev != null)
                    {
                        foreach (var item in prev)
                        {
                            Entries.Remove(item);
                        }
                    }
                    _sources.Remove(source);
                }
                if (entries?.Any() == true)
                {
                    _sources[source] = entries.ToList();
                    foreach (var item in entries)
                    {
                        Entries.Add(item);
                    }
                }
                RefreshView();
            }, 500);
        }
        #endregion

        /// <summary>
        /// Re-runs the filter, then briefly collapses the description column and forces layout
        /// before restoring star width. This makes the column re-size to the current rows instead
        /// of keeping an earlier width.
        /// </summary>
        private void RefreshView()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(__listEntries.ItemsSource);
            if (view != null)
            {
                view.Refresh();
            }

            // Update the column width - when not required the column will be small.
            __dgcDescription.Width = 0;
            __listEntries.UpdateLayout();
            __dgcDescription.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            // Raised although the collection instance is unchanged, so bindings on Entries
            // re-evaluate after adds, removals and filter changes.
            NotifyPropertyChanged(nameof(Entries));
        }

        /// <summary>
        /// Each entry type is visible only while its toggle is checked; other types and non-entry
        /// items are hidden.
        /// </summary>
        private bool FilterEntry(object item)
        {
            if (item is ICompileCheckEntry entry)
            {
                switch (entry.Type)
                {
                    case CompileCheckEntryType.Warning:
                        return (__btnWarnings.IsChecked == true);
                    case CompileCheckEntryType.Error:
                        return (__btnErrors.IsChecked == true);
                    case CompileCheckEntryType.Message:
                        return (__btnMessages.IsChecked == true);
                }
            }
            return false;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Toggle clicks re-apply the filter through RefreshView.
        /// </summary>
        private void __btn_Click(object sender, RoutedEventArgs e)
        {
            RefreshView();
        }
    }
    #region valueconverter
    /// <summary>
    /// Counts entries of one Type in the bound list and prefixes the count to the label in the
    /// parameter. Three errors with parameter "Errors" give "3 Errors". All entries are counted,
    /// not only the visible ones.
    /// </summary>
    public class ButtonInfoTextConverter : System.Windows.Data.IValueConverter
    {
        private CompileCheckEntryType _type;

        public CompileCheckEntryType Type { get => _type; set => _type = value; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as System.Collections.IEnumerable;
            int many = 0;
            foreach (object o in list)
            {
                if (o is ICompileCheckEntry entry && entry.Type == this.Type)
                {
                    many++;
                }
            }
            var label = parameter as string;
            return string.Format("{0} {1}", many, label);
        }

        /// <summary>
        /// Returns null, so the converter is suitable only for one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
    #endregion
}//namespace Jalvador.MotionPerfect
