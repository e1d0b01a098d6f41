/*
 * Hosts the online tuning editor for one drive module and rebuilds its view model whenever the
 * DataContext or the ControlModeLoader dependency property changes. A view model exists only while
 * the DataContext is a Module and a loader is set; otherwise ViewModel becomes null. Replacing the
 * view model disposes the old one. The nested view model listens to the module's Component_Tuning
 * and, on each TuningMode change, picks an editor type from the connection state, the IsAutoTuning
 * flag and the mode string. It swaps editors only when the required type differs from the current
 * one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for OnlineTuningView.xaml
    /// </summary>
    
    public partial class OnlineTuningView : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// This is the DP for Property ControlModeLoader
        /// </summary>
        public static readonly DependencyProperty ControlModeLoaderProperty
            = DependencyProperty.Register("ControlModeLoader", typeof(ITuningContext), typeof(OnlineTuningView),
                                          new FrameworkPropertyMetadata(null,
                                                                        new PropertyChangedCallback(OnControlModeLoaderChanged)));
        /// <summary>
        /// The accessor function for ControlModeLoader
        /// </summary>
        public ITuningContext ControlModeLoader
        {
            // Note: the cast has to be done this way (using "as") because the expression is boxed.
            get { return GetValue(ControlModeLoaderProperty) as ITuningContext; }
            set { SetValue(ControlModeLoaderProperty, value); }
        }

        /// <summary>
        /// Static callback registered in the property metadata; d is the instance whose value
        /// changed, so only that control rebuilds its view model.
        /// </summary>
        private static void OnControlModeLoaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Update the View Model to reflect changes to the data context
            // and the view model needs a updated ControlModeLoader property
            if (d is OnlineTuningView view)
            {
                view.UpdateViewModel();
            }
        }

        /// <summary>
        /// Owned by this control: the ViewModel setter disposes it when it is replaced or cleared.
        /// </summary>
        private OnlineTuningViewModel _viewModel;

        public OnlineTuningView()
        {
            // Subscribing before InitializeComponent means a DataContext assigned while the XAML
            // loads also reaches UpdateViewModel.
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        public OnlineTuningViewModel ViewModel
        {
            get => _viewModel;
            private set
            {
                if (_viewModel != value)
                {
                    // Disposing before swapping releases the old view model's subscriptions on the
                    // tuning component and its editor; assigning null disposes and leaves no view
                    // model.
                    _viewModel?.Dispose();
                    _viewModel = value;
                    NotifyPropertyChanged(nameof(ViewModel));
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateViewModel();
        }

        private void UpdateViewModel()
        {
            OnlineTuningViewModel tmp = null;
            // Both inputs are required: a Module DataContext with a null loader still ends with
            // ViewModel set to null, disposing any previous one.
            if (DataContext is Module module && ControlModeLoader != null)
            {
                // A new instance is built on every call, even when module and loader are
                // unchanged, so the previous view model is always disposed and replaced.
                tmp = new OnlineTuningViewModel(module, ControlModeLoader);
            }
            ViewModel = tmp;
        }

        /// <summary>
        /// Part of INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners of a property change
        /// </summary>
        /// <param name="propertyName">Name of property</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            DataContext = null; // This will call Dispose on ViewModel
        }

        /// <summary>
        /// View model selecting the tuning editor that matches the drive's tuning mode.
        /// </summary>
        public class OnlineTuningViewModel : NotifyPropertyChangedBase, IDisposable
        {
            private readonly ITuningContext _controlModeContext;
            private Module _module;
            private Component_Tuning _tuningModule;
            private TuningBase _tuningModeEditor;

            public OnlineTuningViewModel(Module module, ITuningContext manualTuningControlModeContext)
            {
                _module = module;
                // The module must provide a Component_Tuning, because the constructor subscribes
                // to it without a null check.
                _tuningModule = _module.GetComponent<Component_Tuning>();
                _controlModeContext = manualTuningControlModeContext;
                _tuningModule.PropertyChanged += OnTuningModuleChanged;
                // Errors while building the first editor are logged, not thrown, so construction
                // still succeeds and TuningModeEditor can stay null.
                try
                {
                    RefreshTuningModeEditor();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            private void OnTuningModuleChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only TuningMode changes trigger a refresh; other property changes on the tuning
                // component are ignored here.
                if (e.PropertyName == nameof(Component_Tuning.TuningMode))
                {
                    OnTuningModeChanged();
                }
            }

            private void OnTuningModeChanged()
            {
                try
                {
                    RefreshTuningModeEditor();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }

            public void FreeTuningModeEditor()
            {
                // Unsubscribes before Dispose so the released editor can no longer reach
                // TuningModeEditor_PropertyChanged; setting null raises a change notification for
                // bindings.
                if (TuningModeEditor != null)
                {
                    TuningModeEditor.PropertyChanged -= TuningModeEditor_PropertyChanged;
                    TuningModeEditor.Dispose();
                    TuningModeEditor = null;
                }
            }

            private void RefreshTuningModeEditor()
            {
                // A disconnected or disposed module (_module null) frees the editor, so no editor
                // is shown while offline.
                if (_module != null && _module.State.IsConnected)
                {
                    var module = _module;
                    var tuningModule = _tuningModule;
                    // IsAutoTuning is tested first, so it wins over any TuningMode value. The mode
                    // strings are compared exactly: for example "4" or "5" both yield
                    // ManualTuning, and any unlisted string frees the editor.
                    if (tuningModule.IsAutoTuning)
                    {
                        // applyMode is passed as false on every branch; the AutoTuning, TuningLess
                        // and UnknownTuning factories ignore it.
                        SetTuningModeEditor(applyMode => new AutoTuning(module), false);
                    }
                    else if (tuningModule.TuningMode == "1")
                    {
                        SetTuningModeEditor(applyMode => new TuningLess(module), false);
                    }
                    else if (tuningModule.TuningMode == "2" || tuningModule.TuningMode == "3")
                    {
                        var ctrlModeLoader = _controlModeContext;
                        SetTuningModeEditor(applyMode => new OneParameterAutoTuning(module, ctrlModeLoader, applyMode), false);
                    }
                    else if (tuningModule.TuningMode == "4" || tuningModule.TuningMode == "5")
                    {
                        var ctrlModeLoader = _controlModeContext;
                        SetTuningModeEditor(applyMode => new ManualTuning(module, ctrlModeLoader, applyMode), false);
                    }
                    else if (tuningModule.TuningMode == "UnknownMode")
                    {
                        SetTuningModeEditor(applyMode => new UnknownTuning(module, tuningModule), false);
                    }
                    else
                    {
                        FreeTuningModeEditor();
                    }
                }
                else
                {
                    FreeTuningModeEditor();
                }
            }

            /// <summary>
            /// The type test means that switching between two modes mapped to the same editor type,
            /// such as "2" to "3", keeps the existing editor without re-reading its settings.
            /// </summary>
            private void SetTuningModeEditor<T>(Func<bool, T> createEditor, bool applyMode) where T : TuningCore
            {
                if (!(TuningModeEditor is T))
                {
                    FreeTuningModeEditor();
                    T editor = createEditor(applyMode);
                    // The editor reads its settings, is subscribed and gets its ReadOnly flag
                    // before being published, so bindings never see a half-prepared editor.
                    editor.ReadTuningSettings();
                    editor.PropertyChanged += TuningModeEditor_PropertyChanged;
                    var toolFactory = OnlineTuningControlToolFactory_EtherCAT.Instance;
                    var settings = toolFactory.GetFunctionalitySettings(toolFactory.CreateToolName());
                    // Without functionality settings the editor keeps its own default ReadOnly
                    // value.
                    if (settings != null)
                    {
                        editor.ReadOnly = settings.Item2.IsFunctionalityAccessible(
                            toolFactory.GenerateSettingsKeyByKnownFunctionalities(KnownFunctionalities.ReadOnly));
                    }
                    TuningModeEditor = editor;
                }
            }

            private void TuningModeEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // An editor reporting a TuningMode change makes the tuning component re-read drive
                // settings; if that changes Component_Tuning.TuningMode, OnTuningModuleChanged
                // then swaps the editor.
                if (e.PropertyName == "TuningMode")
                {
                    _tuningModule.ReadDriveSettings();
                }
            }

            public IModuleState State => _module.State;

            public TuningBase TuningModeEditor
            {
                get => _tuningModeEditor;
                set
                {
                    if (_tuningModeEditor != value)
                    {
                        // Raises a notification only on an actual change, which
                        // FreeTuningModeEditor and SetTuningModeEditor rely on to update the bound
                        // editor view.
                        _tuningModeEditor = value;
                        NotifyPropertyChanged(nameof(TuningModeEditor));
                    }
                }
            }

            public void Dispose()
            {
                // Unsubscribing first keeps a late TuningMode change from building a new editor
                // during teardown; the editor is freed afterwards.
                if (_tuningModule != null)
                {
                    _tuningModule.PropertyChanged -= OnTuningModuleChanged;
                    _tuningModule = null;
                }
                FreeTuningModeEditor();
                _module = null;
            }
        }

    }
}
