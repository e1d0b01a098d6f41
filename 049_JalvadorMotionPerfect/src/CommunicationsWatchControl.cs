/*
 * Shows a live chart for each registered performance tracker, with every tracker as a thumbnail
 * and one selected tracker in a large view. The nested tool reads every tracker once per periodic
 * update. Each view model then stores its value in a circular buffer on the UI thread and asks the
 * control to redraw. Redraw requests are merged per model and run at background priority, copying
 * the buffer into the curve source of every display bound to that model. The tool follows
 * additions and removals in the tracker registry, and a new update rate rescales sample spacing
 * and buffer length so the plotted time span stays the same.
 */
namespace Jalvador.MotionPerfect
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.Properties;
    using Jalvador.ProfilesLib.Views;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Functionalities;

    /// <summary>
    /// Communications watch control that can be shown as communications watch.
    /// </summary>
    public partial class CommunicationsWatchControl : UserControl, IToolControl, IHelp
    {
        /// <summary>
        /// View model of one watched performance tracker.
        /// </summary>

        public class CommunicationsWatchViewModel : NotifyPropertyChangedBase, IDisposable
        {
            #region Private Fields =========================================================================

            private Dispatcher _dispatcher;

            /// <summary>
            /// Owning control, used to post each sample to its UI thread and to request a redraw
            /// after each new value.
            /// </summary>
            private CommunicationsWatchControl _control;

            /// <summary>
            /// Holds the single curve drawn for this model; it starts empty and is refilled from
            /// DataBuffer on each redraw, and it is null after Dispose.
            /// </summary>
            private CommunicationsWatchCurveSource _curveSource;

            /// <summary>
            /// Reads one value from the data source; a null result is stored as a gap in the
            /// buffer.
            /// </summary>
            private Func<object, double?> _getData;

            private string _name;

            private bool _isChecked;

            private int _numberOfSamples;

            private string _units;

            private double? _data;

            /// <summary>
            /// Ring of the most recent samples, each an (offset, value) point or null; it stays
            /// null until NumberOfSamples is first set, and a new empty buffer replaces it whenever
            /// that count changes.
            /// </summary>
            public CircularBuffer<Point?> DataBuffer;

            private object _dataSource;


            #endregion Private Fields =========================================================================

            #region Constructor =========================================================================

            /// <summary>
            /// Constructor of track viewmodel object
            /// </summary>
            public CommunicationsWatchViewModel(CommunicationsWatchControl control, uint dataIndex, object dataSource, Func<object, double?> getData)
            {
                this._control = control;

                _dispatcher = Dispatcher.CurrentDispatcher;
                // dataIndex picks the curve slot for this model; the tool passes the model count
                // modulo 4, so the slots cycle 0, 1, 2, 3, 0 as models are added.
                _curveSource = new CommunicationsWatchCurveSource(new Point?[0], dataIndex);

                _getData = getData;
                _dataSource = dataSource;
            }


            #endregion Constructor =========================================================================

            #region Public members =========================================================================
            /// <summary>
            /// Gets the curve source of the tracker.
            /// </summary>
            public ICurveSource CurveSource
            {
                get
                {
                    return _curveSource;
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }

                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged(nameof(Name));
                    }
                }
            }

            public bool IsChecked
            {
                get
                {
                    return _isChecked;
                }

                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        NotifyPropertyChanged(nameof(IsChecked));
                    }
                }
            }

            /// <summary>
            /// Spacing between samples in seconds, derived from the update period (1 at 1000 ms);
            /// it becomes the X of every buffered point and is multiplied by the sample index when
            /// exporting.
            /// </summary>
            public double DataOffset { get; set; }

            public int NumberOfSamples
            {
                get
                {
                    return _numberOfSamples;
                }

                set
                {
                    // A changed count discards all buffered samples, because a buffer of the new
                    // capacity replaces the old one; setting the same value keeps them.
                    if (_numberOfSamples != value)
                    {
                        _numberOfSamples = value;
                        DataBuffer = new(_numberOfSamples);
                    }
                }
            }
            public string Units
            {
                get
                {
                    return _units;
                }

                set
                {
                    if (_units != value)
                    {
                        _units = value;
                        NotifyPropertyChanged(nameof(Units));
                    }
                }
            }

            public double? CurrentData
            {
                get
                {
                    return _data;
                }

                // Assigning is also the sampling step: each assignment appends one point, even
                // when the value repeats. For example, DataOffset 1 and value 42 put Point(1, 42),
                // and null puts a null entry; DataBuffer must already exist, so NumberOfSamples
                // has to be set first.
                set
                {
                    _data = value;
                    if (!_data.HasValue)
                        DataBuffer.Put(null);
                    else
                        DataBuffer.Put(new Point(DataOffset, _data.Value));

                    NotifyPropertyChanged(nameof(CurrentData));
                    // Redraw merges these calls, so a burst of samples leaves at most one pending
                    // repaint per model.
                    _control.Redraw(this);
                }
            }

            public object DataSource
            {
                get
                {
                    return _dataSource;
                }
            }

            public void GetData(object dataSource)
            {
                // Runs on the thread that calls it, which is the tool's queued action; only the
                // read happens there.
                double? data = _getData(dataSource);
                // The sample is stored and the redraw requested on the control's UI thread.
                _control.Dispatcher.BeginInvoke(new Action(() => CurrentData = data));
            }

            public void Dispose()
            {
                // The field is cleared before disposing, so a second call finds null and does
                // nothing.
                CommunicationsWatchCurveSource tmp = _curveSource;
                _curveSource = null;
                if (tmp != null)
                {
                    tmp.Dispose();
                }
            }
            #endregion Public members =========================================================================


        }

        /// <summary>
        /// Tool behind the control: it owns the view models, polls them on each periodic update,
        /// and keeps the list in step with the tracker registry.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<CommunicationsWatchControl>
        {
            internal MyTool(CommunicationsWatchControl control)
                : base(control, _factory)
            {
                // Set before InitializeViewModels because each model's DataOffset is computed from
                // this rate.
                PeriodicUpdateRateMS = 1000;

                InitializeViewModels();
            }

            protected override void OnWakeUp()
            {
                // Tracker collection in the command queue is switched on while the tool is awake
                // and off when it hibernates; without a command queue nothing is switched.
                if (MPSingletons.Controller.CommandQueue != null)
                {
                    MPSingletons.Controller.CommandQueue.EnablePerformanceTrackers = true;
                }

                base.OnWakeUp();
            }

            protected override void OnHibernate()
            {
                if (MPSingletons.Controller.CommandQueue != null)
                {
                    MPSingletons.Controller.CommandQueue.EnablePerformanceTrackers = false;
                }

                base.OnHibernate();
            }

            /// <summary>
            /// Do stuff to be initmated every periodic update
            /// </summary>
            /// <param name="fullUpdate"></param>
            public override void AsyncUpdate(bool fullUpdate)
            {
                // Values are read inside the queued action, and each model then posts its sample
                // to the control's dispatcher, so buffers and displays change only on the UI
                // thread.
                AsyncHelper.AddAction((context) =>
                {
                    //Using communication context execute command to get new data for each ViewModel
                    foreach (var viewModel in ViewModels)
                    {
                        viewModel.GetData(viewModel.DataSource);
                    }
                });
            }

            #region Public members ======================================

            private ObservableCollectionEx<CommunicationsWatchViewModel> _viewModels = new();
            public ObservableCollectionEx<CommunicationsWatchViewModel> ViewModels
            {
                get
                {
                    return _viewModels;
                }
                set
                {
                    if (_viewModels != value)
                    {
                        _viewModels = value;
                        NotifyPropertyChanged("ViewModels");
                    }
                }
            }
            #endregion Public members ======================================

            /// <summary>
            /// Returns true for every connection state.
            /// </summary>
            protected override bool CheckIfBelowRequiredConnectionState(ConnectionState newState)
            {
                return true;
            }

            #region Private members ======================================
            private void InitializeViewModels()
            {
                var list = new List<IPerformanceTracker>();
                // EnumTrackers fills the list with the trackers registered now; subscribing
                // straight after picks up later additions and removals.
                PerformanceTrackerRegistry.EnumTrackers(list);
                PerformanceTrackerRegistry.CollectionChanged += PerformanceTrackerRegistry_CollectionChanged;

                foreach (var tracker in list)
                {
                    // Each tracker is enabled when it gets a model and disabled again when it is
                    // removed from the registry.
                    tracker.IsEnabled = true;
                    _viewModels.Add(new CommunicationsWatchViewModel(_control, (uint)(_viewModels.Count % 4),
                                                                     tracker,
                        (dataSource) =>
                            {
                                var pt = (dataSource as IPerformanceTracker);
                                // Trackers with units "count" plot their last value and all others
                                // their average; trackers added later through the registry event
                                // always plot their average.
                                if (pt.Units == "count")
                                    return pt.Last;
                                return pt.Average;
                            })
                    {
                        // 60 samples at a spacing of 1 s keep one minute of history.
                        Name = tracker.DisplayName,
                        NumberOfSamples = 60,
                        DataOffset = PeriodicUpdateRateMS / 1000,
                        Units = tracker.Units
                    });
                }

                // Nothing is checked if the registry held no trackers. The control constructor
                // looks for the checked model, so it relies on this.
                if (ViewModels.Any())
                    ViewModels.First().IsChecked = true;   // Make the 1st one checked
                NotifyPropertyChanged("ViewModels");
            }

            internal void ChangePeriodicUpdateRateMS(long periodicUpdateRateMS)
            {
                foreach (var viewModel in _viewModels)
                {
                    // Old samples are cleared because their X spacing no longer matches; if the
                    // sample count changes, the setter below replaces the buffer anyway.
                    viewModel.DataBuffer.Clear();
                    // PeriodicUpdateRateMS still holds the old rate here, so both scalings compare
                    // the old rate with the new one; assigning the new rate first would leave both
                    // unchanged. From 1000 to 500 ms: DataOffset 1 becomes 1*500/1000 = 0.5, and
                    // 60 samples become 60*(1000/500) = 120, so the window still spans 60 seconds.
                    viewModel.DataOffset = viewModel.DataOffset * periodicUpdateRateMS / PeriodicUpdateRateMS;
                    viewModel.NumberOfSamples = (int)(viewModel.NumberOfSamples * ((double)PeriodicUpdateRateMS / (double)periodicUpdateRateMS));
                }

                PeriodicUpdateRateMS = periodicUpdateRateMS;
            }

            /// <summary>
            /// Adds a model for each newly registered tracker and removes the model of an
            /// unregistered tracker, matched by display name.
            /// </summary>
            private void PerformanceTrackerRegistry_CollectionChanged(object sender, CollectionChangeEventArgs e)
            {
                if (e.Action == CollectionChangeAction.Add)
                {
                    var tracker = e.Element as IPerformanceTracker;
                    tracker.IsEnabled = true;
                    _viewModels.Add(new CommunicationsWatchViewModel(_control, (uint)(_viewModels.Count % 4),
                                                                     tracker,
                        (dataSource) =>
                        {
                            return (dataSource as IPerformanceTracker).Average;
                        })
                    {
                        Name = tracker.DisplayName,
                        NumberOfSamples = 60,
                        DataOffset = PeriodicUpdateRateMS / 1000,
                        Units = tracker.Units
                    });
                }

                if (e.Action == CollectionChangeAction.Remove)
                {
                    var tracker = e.Element as IPerformanceTracker;
                    tracker.IsEnabled = false;
                    if (ViewModels.Any())
                    {
                        // Matching is by DisplayName, so if two trackers share a name, the first
                        // model found is the one removed.
                        var viewModel = ViewModels.FirstOrDefault(model => model.Name == tracker.DisplayName);
                        if (viewModel != null)
                        {
                            // The checked model is the one chosen for the large view; before
                            // removal the check moves to the first remaining model.
                            if (viewModel.IsChecked)
                            {
                                //Uncheck the viewModel
                                viewModel.IsChecked = false;
                                //if it was the last checked one - the view should be cleared
                                if (!ViewModels.Any(model => model != viewModel))
                                {
                                    _control.ClearView();
                                }
                                else
                                {
                                    //Check the top most one
                                    ViewModels.First(model => model != viewModel).IsChecked = true;
                                }
                            }

                            _viewModels.Remove(viewModel);
                        }
                    }

                }
            }

            /// <summary>
            /// Each model releases its curve source before the list is emptied.
            /// </summary>
            protected override void Dispose()
            {
                // Dispose the curve sources contained in the knots
                foreach (CommunicationsWatchViewModel viewModel in ViewModels)
                {
                    viewModel.Dispose();
                }

                _viewModels.Clear();

                // Call baseclass
                base.Dispose();
            }

            #endregion Private members ======================================

        }

        #region Tool factory ==========================================


        /// <summary>
        /// Registers the tool under its functionality name with display name, icon and Tools path,
        /// and creates control instances on request.
        /// </summary>
        public class CommunicationsWatchFactory : ToolFactory<CommunicationsWatchControl>
        {
            const string toolName = "CommunicationsWatch";

            public CommunicationsWatchFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition)
            {
                string displayName = "Communications Watch";
                RegisterFunctionality(CreateToolName(), displayName, displayName, Jalvador.SharedLibrary.Themes.IconSet.WatchVariables_16, FunctionalityPath.Tools);
            }

            protected override void OnApplyConfiguration(string key)
            {
                // If there are no settings for the key, no menu entry is installed.
                var settings = GetFunctionalitySettings(key);
                if (settings != null)
                {
                    InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            public override IToolControl CreateInstance(string toolName)
            {
                // The requested name is checked before a control is created.
                CheckToolName(toolName);

                return new CommunicationsWatchControl();
            }
        }

        #endregion

        #region static stuff ==========================================


        /// <summary>
        /// Static initializers run in textual order, so this must stay above _factory, whose
        /// constructor receives it.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 400,
            fheight = 400
        };

        /// <summary>
        /// One factory for every control instance; MyTool also passes it to its base class.
        /// </summary>
        private static CommunicationsWatchFactory _factory = new CommunicationsWatchFactory(_defaultPosition);

        private const string MenuToolsCommunicationsWatchResourceKey = "miCommunicationsWatch";
        private const string MenuToolsCommunicationsWatchKey = "MainWindow.Menu.Tools.CommunicationsWatch";

        public static CommunicationsWatchFactory Factory
        {
            get
            {
                return _factory;
            }
        }

        private static ResourceDictionary MyResources
        {
            get
            {
                return CommunicationsWatchResourceDictionary.Instance;
            }
        }

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // The creator looks up the menu item resource each time it runs, and the entry goes
            // under the Tools menu.
            _factory.AddUICreator("MainWindow.Menu.Tools",
                                    MenuToolsCommunicationsWatchKey,
                                    () => { return MyResources[MenuToolsCommunicationsWatchResourceKey]; });
        }

        #endregion

        private CommunicationsWatchControl.MyTool _tool;

        #region Public members ======================================

        /// <summary>
        /// Constructor.
        /// </summary>
        public CommunicationsWatchControl()
        {
            // Created first, because Tool.Title and both data contexts below go through _tool.
            _tool = new MyTool(this);
            Tool.Title = "Communications Watch";


            InitializeComponent();

            // Bindings in the control resolve against the tool, for example its ViewModels list.
            this.DataContext = this._tool;
            // Uses the checked model, if any; the first one was checked in MyTool's constructor.
            this.__ScrollViewer.DataContext = _tool.ViewModels.FirstOrDefault(m => m.IsChecked);
        }

        /// <summary>
        /// Re-paint the scope.
        /// </summary>
        private void Redraw(CommunicationsWatchViewModel viewModel)
        {
            // One flag per model; the first request for a model adds its entry.
            if (!_deferredRedrawPending.ContainsKey(viewModel))
                _deferredRedrawPending.Add(viewModel, false);

            // If we don't already have a pending redraw operation in the message queue
            // then schedule one now
            if (!_deferredRedrawPending[viewModel])
            {
                _deferredRedrawPending[viewModel] = true;

                // Background priority lets input and rendering run first. The flag is reset at the
                // start of the callback, so samples that arrive while it draws queue a fresh
                // redraw.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                            new Action(() =>
                                                        {
                                                            _deferredRedrawPending[viewModel] = false;

                                                            // The large display is updated only if it is bound
                                                            // to this model.
                                                            var display = __ScrollViewer.FindVisualChildByType<CommunicationsWatchDisplay>(true);
                                                            if (display?.DataContext == viewModel)
                                                            {
                                                                // The array is sized to the current NumberOfSamples,
                                                                // so a count changed by a new rate takes effect at
                                                                // the next redraw.
                                                                Point?[] values = new Point?[viewModel.NumberOfSamples];
                                                                viewModel.DataBuffer.Peek(values, values.Length);
                                                                (display.CurvesSource as CommunicationsWatchCurveSource)?.Update(values);

                                                                // Make the actual display update
                                                                display.Invalidate(true);
                                                            }

                                                            // Every thumbnail bound to this model gets the same
                                                            // refresh.
                                                            foreach (var d in __listView.FindVisualChildrenByType<CommunicationsWatchDisplay>())
                                                            {
                                                                if (d?.DataContext == viewModel)
                                                                {
                                                                    Point?[] values = new Point?[viewModel.NumberOfSamples];
                                                                    viewModel.DataBuffer.Peek(values, values.Length);
                                                                    (d.CurvesSource as CommunicationsWatchCurveSource)?.Update(values);

                                                                    // Make the actual display update
                                                                    d.Invalidate(true);
                                                                }
                                                            }
                                                        }));
            }
        }

        /// <summary>
        /// Puts the thumbnail just toggled on into the large view, after unchecking the model that
        /// was shown there.
        /// </summary>
        private void __rbThumbnail_Checked(object sender, RoutedEventArgs e)
        {
            var toggleButton = e.OriginalSource as System.Windows.Controls.Primitives.ToggleButton;
            var viewModel = __ScrollViewer.DataContext as CommunicationsWatchViewModel;
            if ((viewModel != null) && (viewModel != null) && viewModel.IsChecked)
            {
                viewModel.IsChecked = false;
            }

            if (toggleButton.IsChecked.GetValueOrDefault())
            {
                this.__ScrollViewer.DataContext = toggleButton.DataContext;
            }

        }

        /// <summary>
        /// Show the settings page of the plot control.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts with the current rate, and the rate changes only when the dialog
            // returns true.
            CommunicationsWatch_Settings dialog = new CommunicationsWatch_Settings(_tool.PeriodicUpdateRateMS);
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, dialog, true, Jalvador.Themes.WindowLocation.Right) == true)
            {
                _tool.ChangePeriodicUpdateRateMS(dialog.PeriodicUpdateRateMS);
            }
        }

        private void MakeSnapshot_Click(object sender, RoutedEventArgs e)
        {
            CommunicationsWatchControl.CommunicationsWatchViewModel viewModel;
            // A toggle button as sender exports that button's model; otherwise the model in the
            // large view is exported.
            var toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (toggleButton != null)
            {
                viewModel = toggleButton.DataContext as CommunicationsWatchControl.CommunicationsWatchViewModel;
            }
            else
            {
                viewModel = __ScrollViewer.DataContext as CommunicationsWatchControl.CommunicationsWatchViewModel;
            }
            Point?[] values = new Point?[viewModel.NumberOfSamples];
            viewModel.DataBuffer.Peek(values, viewModel.NumberOfSamples);

            var exportDlg = new FileSaveDialog("csv")
            {
                DefaultExt = "csv",
                Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles
            };

            bool? result = exportDlg.ShowDialog(this);
            if (result != true)
            {
                return;
            }

            using StreamWriter writer = new(exportDlg.FileName);
            // Null gaps are dropped first, so i counts only real samples and the X column is
            // DataOffset times that index. With DataOffset 1 and samples 5, null, 7 the lines are
            // "0, 5" and "1, 7".
            CSVFile.ExportCSV(values.Where(x => x.HasValue).Select((x, i) => String.Format("{0}, {1}", x.Value.X * i, x.Value.Y)), writer);
        }

        #endregion

        #region Private members ======================================
        /// <summary>
        /// Per-model flag that tells whether a background redraw is already queued.
        /// </summary>
        private Dictionary<CommunicationsWatchViewModel, bool> _deferredRedrawPending = new Dictionary<CommunicationsWatchViewModel, bool>();

        /// <summary>
        /// Called by the tool when a removed tracker was shown large and no other model remains.
        /// </summary>
        private void ClearView()
        {
            this.__ScrollViewer.DataContext = null;
        }

        /// <summary>
        /// Cleanup when we get closed.
        /// </summary>
        public void Dispose()
        {
            // Clean up child display objects nicely
            foreach (var d in __listView.FindVisualChildrenByType<CommunicationsWatchDisplay>())
            {
                // Thumbnails and the large display are disposed before the tool, each only if it
                // is not already disposed.
                if (d != null && !d.IsDisposed)
                    d.Dispose();
            }

            CommunicationsWatchDisplay display = __ScrollViewer.FindVisualChildByType<CommunicationsWatchDisplay>(true);
            if (display != null && !display.IsDisposed)
                display.Dispose();

            (this.DataContext as IDisposable)?.Dispose();
            // The tool, reached as DataContext, has been disposed if it implements IDisposable;
            // the context is then dropped.
            this.DataContext = null;
        }
        #endregion

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        public string HelpKeyword
        {
            get { return "Tools"; }
        }
    }
}
