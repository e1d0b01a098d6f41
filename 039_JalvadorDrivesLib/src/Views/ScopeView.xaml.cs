/*
 * Hosts a drive oscilloscope: a plot (__View), a filtered parameter editor and a move panel, with
 * routed commands to load, save, start and stop a capture, copy a snapshot, open settings and
 * zoom. The nested ScopeViewModel wraps a Component_Scope model. It builds the property
 * descriptors for the configuration panel, runs the capture procedure returned by the model, and
 * refreshes the curve source when the model reports a new LastCapture. Completion and capture
 * updates are marshalled to the dispatcher captured at construction. Parameter visibility and plot
 * options live in the ElbeNor_ScopeSettings singleton, which is saved on change and again in
 * Dispose. Dispose releases the plot, the move panel and the view model, then clears DataContext,
 * which disables every command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views.Scope;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for ScopeView.xaml
    /// </summary>
    public partial class ScopeView : System.Windows.Controls.UserControl, IDisposable, INotifyPropertyChanged
    {
        #region Scope Load

        /// <summary>
        /// Localized routed command for loading capture data from a file; it can run only while a
        /// view model exists and no capture is in progress.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Load = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrLoadScopeDataFromAFile_, "Cmd_Load", typeof(ScopeView));

        private System.Windows.Controls.ToolTip _toolTip;

        /// <summary>
        /// Shared by the load and save dialogs, and appended by GenerateFileName to the suggested
        /// save name.
        /// </summary>
        private const string DEFAULT_EXTENTION = "mpds";

        private void Cmd_Load_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled while IsScopeBusy is true, so a file cannot be loaded on top of a running
            // capture.
            e.CanExecute = this.ViewModel != null && !this.ViewModel.IsScopeBusy;
        }

        private void Cmd_Load_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ScopeView.ScopeViewModel viewModel = this.ViewModel;
                if (viewModel != null)
                {
                    FileOpenDialog fileOpenDialog = new FileOpenDialog("DRIVE_SCOPE");
                    fileOpenDialog.DefaultExt = DEFAULT_EXTENTION;
                    // The two localized filter strings are joined with '|', so each must already
                    // be a description|pattern pair in the standard dialog filter format.
                    fileOpenDialog.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterDriveScopeFiles + "|" + Jalvador.SharedLibrary.Properties.Localizable.StrBinaryFiles;

                    bool? nullable = fileOpenDialog.ShowDialog();
                    // ShowDialog returns bool?; GetValueOrDefault turns null (no result) into
                    // false, so only an explicit confirmation loads the file.
                    if (nullable.GetValueOrDefault())
                    {
                        // Loading goes through the model; if it then reports a LastCapture change,
                        // OnScopePropertyChanged refreshes the curves.
                        viewModel.OfflineCapture(fileOpenDialog.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog or the load is reported against the plot control
                // instead of being propagated.
                MPErrorReport.ReportError(this.__View, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        #endregion

        #region Scope Save

        public static readonly RoutedUICommand Cmd_Save = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrSaveScopeDataToAFile_, "Cmd_Save", typeof(ScopeView));

        private void Cmd_Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike Load, Save does not check IsScopeBusy; it only needs an existing capture.
            e.CanExecute = this.ViewModel != null && this.ViewModel.LastCapture != null;
        }

        private void Cmd_Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ScopeView.ScopeViewModel viewModel = this.ViewModel;
                // Checked again because the command can be invoked while its CanExecute state is
                // out of date.
                if (viewModel != null && viewModel.LastCapture != null)
                {
                    FileSaveDialog fileSaveDialog = new FileSaveDialog("DRIVE_SCOPE");
                    fileSaveDialog.DefaultExt = DEFAULT_EXTENTION;
                    // Save also offers a CSV filter; the chosen file name, extension included, is
                    // passed unchanged to SaveLastCapture.
                    fileSaveDialog.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterDriveScopeFiles + "|" + Jalvador.SharedLibrary.Properties.Localizable.StrBinaryFiles + "|" + Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;
                    // Falls back to "DriveScope" when no drive name is available. For a drive
                    // named "Axis/1", the suggestion has the form Axis_1_yyyy_MM_dd_HH_mm.mpds.
                    fileSaveDialog.FileName = ScopeView.GenerateFileName(viewModel.DisplayDriveName != null ? viewModel.DisplayDriveName : "DriveScope", DEFAULT_EXTENTION);

                    bool? nullable = fileSaveDialog.ShowDialog();
                    if (nullable.GetValueOrDefault())
                    {
                        // After saving, the main window (when present) is asked to open the
                        // containing folder with the file selected, and shows a localized title
                        // and message.
                        viewModel.SaveLastCapture(fileSaveDialog.FileName);
                        IMainWindow mainWindow = MPSingletons.MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.Window.OpenFolderSelectFile(fileSaveDialog.FileName, Jalvador.DrivesLib.Properties.Localizable.StrFileSaved, string.Format(Jalvador.DrivesLib.Properties.Localizable.StrFileSavedTo_0_, fileSaveDialog.FileName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this.__View, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Replaces each character of prefix that is invalid in file names with '_', one for one,
        /// so the length is unchanged. It then appends the local time to the minute and the
        /// extension. prefix must not be null, because ToCharArray would throw; the caller supplies
        /// a fallback. Two saves within the same minute get the same suggestion.
        /// </summary>
        private static string GenerateFileName(string prefix, string extension)
        {
            char[] chArray = prefix.ToCharArray();
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            for (int index = 0; index < chArray.Length; ++index)
            {
                // A linear scan of the invalid-character array for each prefix character; the
                // array is small, so the cost is negligible.
                if (((IEnumerable<char>)invalidFileNameChars).Contains<char>(chArray[index]))
                {
                    chArray[index] = '_';
                }
            }
            // Uses underscores instead of ':' or '/' in the timestamp, because those characters
            // are invalid in Windows file names.
            return new string(chArray) + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm") + "." + extension;
        }

        #endregion

        #region Start Scope

        /// <summary>
        /// Localized Capture command; enabled exactly when Stop is disabled.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Start = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrCapture, "Cmd_Start", typeof(ScopeView));

        private void Cmd_Start_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starting is blocked while a procedure is busy, so only one capture runs at a time.
            e.CanExecute = this.ViewModel != null && !this.ViewModel.IsScopeBusy;
        }

        private void Cmd_Start_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var downloadLastCaptureOnly = false;
                if (e.Parameter != null)
                {
                    // The parameter's string form goes through bool.Parse, which accepts "True" or
                    // "false" in any case. Any other text throws FormatException, which is shown
                    // as a warning below. With no parameter, a full capture is requested.
                    downloadLastCaptureOnly = bool.Parse(e.Parameter.ToString());
                }
                ScopeView.ScopeViewModel viewModel = this.ViewModel;
                if (viewModel != null)
                {
                    viewModel.RunCapture(downloadLastCaptureOnly);
                }
                // Makes WPF re-query every CanExecute now, so Start, Stop, Load and Settings
                // reflect the new busy state without waiting for user input.
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                // Cancellation exceptions are dropped silently; any other failure is shown as a
                // warning with the localized could-not-start text.
                if (!ex.IsCancel())
                    MPErrorReport.DisplayWarning(this.__View, Jalvador.DrivesLib.Properties.Localizable.StrCannotStartScope, ex);
            }
        }

        #endregion

        #region Stop Scope

        public static readonly RoutedUICommand Cmd_Stop = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrStop, "Cmd_Stop", typeof(ScopeView));

        private void Cmd_Stop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while a capture is busy, the mirror image of Start.
            e.CanExecute = this.ViewModel != null && this.ViewModel.IsScopeBusy;
        }

        private void Cmd_Stop_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ScopeView.ScopeViewModel viewModel = this.ViewModel;
                if (viewModel != null)
                {
                    // AbortCapture only signals the procedure; handlers are detached and the
                    // procedure is disposed later, when its Completed event reaches
                    // OnScopeCompletedCore.
                    viewModel.AbortCapture();
                }
                CommandManager.InvalidateRequerySuggested();
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        #endregion

        #region Open Scope Settings

        public static readonly RoutedUICommand Cmd_OpenSettings = new RoutedUICommand(Jalvador.DrivesLib.Properties.Localizable.StrOpenSettings, "Cmd_OpenSettings", typeof(ScopeView));

        /// <summary>
        /// Persists the settings singleton each time the control raising this routed event changes
        /// a value.
        /// </summary>
        private void SaveSettingsAfterChange(object sender, RoutedEventArgs e)
        {
            Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default.Save();
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Captures the plot control through GDI and returns false on failure; the result is
            // placed on the clipboard, as the messages below state.
            bool result = Windows.Native.GDIWrapper.TakeSnapshotUsingGDI(this.__View);
            if (!result)
            {
                MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, Localizable.StrFailedToSaveImageToClipboard);
            }
            else
            {
                // Confirms the snapshot with an information box owned by the plot control.
                MPMessageBox.Show(MPMessageBox.Outlook.Information,
                    this.__View,
                    Localizable.StrSnapshot,
                    Localizable.StrSnapshotSavedToClipboard,
                    true);
            }
        }

        private void Cmd_OpenSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The settings page cannot be opened during a capture.
            e.CanExecute = this.ViewModel != null && !this.ViewModel.IsScopeBusy;
        }

        private void Cmd_OpenSettings_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (MPSingletons.MainWindow != null)
                {
                    // Opens the drive-scope settings page through the main window; nothing happens
                    // if no main window is registered.
                    MPSingletons.MainWindow.DisplaySettingsPage<PageSettings_DriveScope>();
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first, so that the named elements __View, __parameterEditor
        /// and __movePanel exist before they are used. The view model receives the control's
        /// Resources for its descriptor templates, and the plot as the target for redraws and error
        /// reports.
        /// </summary>
        public ScopeView(Component_Scope model, IViewFactory viewFactory)
        {
            this.InitializeComponent();
            ScopeViewModel viewModel = new ScopeView.ScopeViewModel(model, this.Resources, this.__View);
            this.DataContext = viewModel;

            // Besides returning the subset editor, CreateParameterEditor also fills _groups, which
            // the expand and collapse buttons use.
            _componentParameters = CreateParameterEditor(model.Module);

            _parameterEditor = new ParameterEditor(_componentParameters);
            var visibleParametersIndexes = GetVisibleParametersIndexes();
            // With no saved selection, no CustomFilter is set and every parameter is shown.
            if (visibleParametersIndexes.Any())
            {
                // Entries with a null DisplayName always pass. Other entries pass only if their
                // Index is in the saved list; with saved indexes {3, 7}, parameter 7 is shown and
                // parameter 5 is hidden.
                _parameterEditor.CustomFilter = (param) => param.DisplayName == null ||
                        visibleParametersIndexes.Any(index => index == param.Index);
            }
            this.__parameterEditor.Content = _parameterEditor;

            Move.MoveViewModel move = Move.MoveViewModel.CreateMoveViewModel(model, viewFactory);
            this.__movePanel.ViewModel = move;
            // Copied once, at construction, from the panel's content; later changes to the panel
            // are not re-read here.
            viewModel.IsMovePanelVisible = this.__movePanel.HasAnyVisibleContent;

            // Hover shows the value tooltip; highlight with no object closes it.
            this.__View.ObjectHover += OnObjectHover;
            this.__View.ObjectHighlight += OnObjectHighlight;
        }

        /// <summary>
        /// DataContext cast to the view model; it is null after Dispose, so every CanExecute
        /// handler then reports false.
        /// </summary>
        public ScopeView.ScopeViewModel ViewModel => this.DataContext as ScopeView.ScopeViewModel;

        /// <summary>
        /// Saves settings, disposes the plot unless it is already disposed, disposes the move panel
        /// and the view model (which aborts any capture and unhooks the model), and finally
        /// detaches the DataContext.
        /// </summary>
        public void Dispose()
        {
            Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default.Save();
            if (__View != null && !__View.IsDisposed)
            {
                __View.Dispose();
            }

            if (this.__movePanel != null)
            {
                this.__movePanel.Dispose();
            }

            // Pattern match, so nothing is disposed if DataContext has already been cleared or
            // replaced.
            if (this.DataContext is IDisposable disposable)
            {
                disposable.Dispose();
            }
            this.DataContext = null;
        }

        #region Channels visibility binding

        void OnChannelVisibilityChanged(object sender, RoutedEventArgs e)
        {
            // A channel visibility change needs a full redraw instead of a partial one.
            this.__View.Invalidate(fullUpdate: true);
        }

        #endregion

        #region Zoom
        /// <summary>
        /// Command without display text, unlike the localized commands above; its field is not
        /// readonly.
        /// </summary>
        public static RoutedCommand Cmd_ZoomAll = new RoutedCommand("Cmd_ZoomAll", typeof(ScopeView));

        private void Cmd_ZoomAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__View != null)
            {
                // Fits the viewport to all data, then requests a partial redraw (fullUpdate
                // false), because only the view transform changed.
                this.__View.Root.Viewport.ZoomAll();
                this.__View.Invalidate(false);
            }
        }

        #endregion

        #region Modes

        /// <summary>
        /// Each of the three mode flags reads the navigator's current mode. A setter acts only when
        /// the value differs, and then always selects its own mode. Setting a flag to false while
        /// its mode is active therefore reselects that same mode, so the flags behave like radio
        /// buttons: a mode is left only by setting another flag to true.
        /// </summary>
        public bool IsZoomMode
        {
            get => this.__View != null && this.__View.Navigator.CurrentMode == Jalvador.ProfilesLib.Views.ViewerModes.Zoom;
            set
            {
                // The __View check keeps the setter from acting before the plot exists or after it
                // is gone.
                if (value != this.IsZoomMode && this.__View != null)
                {
                    this.__View.Navigator.CurrentMode = Jalvador.ProfilesLib.Views.ViewerModes.Zoom;
                    this.RaiseModeChangeEvents();
                }
            }
        }

        public bool IsZoomRectMode
        {
            get => this.__View != null && this.__View.Navigator.CurrentMode == Jalvador.ProfilesLib.Views.ViewerModes.ZoomRect;
            set
            {
                if (value != this.IsZoomRectMode && this.__View != null)
                {
                    this.__View.Navigator.CurrentMode = Jalvador.ProfilesLib.Views.ViewerModes.ZoomRect;
                    this.RaiseModeChangeEvents();
                }
            }
        }

        public bool IsPanMode
        {
            get => this.__View != null && this.__View.Navigator.CurrentMode == Jalvador.ProfilesLib.Views.ViewerModes.Pan;
            set
            {
                if (value != this.IsPanMode && this.__View != null)
                {
                    this.__View.Navigator.CurrentMode = Jalvador.ProfilesLib.Views.ViewerModes.Pan;
                    this.RaiseModeChangeEvents();
                }
            }
        }

        /// <summary>
        /// All three names are raised because switching modes changes two flags at once, the old
        /// mode and the new one.
        /// </summary>
        private void RaiseModeChangeEvents()
        {
            this.NotifyPropertyChanged("IsZoomMode");
            this.NotifyPropertyChanged("IsZoomRectMode");
            this.NotifyPropertyChanged("IsPanMode");
        }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Clear channel configuration

        /// <summary>
        /// Clears one row of the channel configuration by setting its descriptor's Value to null;
        /// what null means depends on that descriptor.
        /// </summary>
        void OnClearChannelConfig(object sender, RoutedEventArgs e)
        {
            System.Windows.FrameworkElement elt = sender as System.Windows.FrameworkElement;
            if (elt != null)
            {
                IPropertyItemDescriptor descriptor = elt.DataContext as IPropertyItemDescriptor;
                if (descriptor != null)
                {
                    descriptor.Value = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// A highlight with no DataContext means the pointer left every object, so any open tooltip
        /// is closed and both references are dropped.
        /// </summary>
        private void OnObjectHighlight(object sender, Jalvador.ProfilesLib.Views.Profile2DViewEventArgs e)
        {
            if (e.DataContext == null)
            {
                if (_toolTip != null)
                {
                    _toolTip.IsOpen = false;
                }
                this._toolTip = null;
                this.ToolTip = null;
            }
        }

        /// <summary>
        /// A tooltip appears only when the hovered object is a scope curve, the ShowValues setting
        /// is on, and the hit has both an X and a Y value.
        /// </summary>
        private void OnObjectHover(object sender, Jalvador.ProfilesLib.Views.Profile2DViewEventArgs e)
        {
            if (e.DataContext is Jalvador.DrivesLib.Views.Scope.ScopeCurveCanvasObject && Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default.ShowValues)
            {
                Jalvador.DrivesLib.Views.Scope.ScopeCurveCanvasObject hit = e.DataContext as Jalvador.DrivesLib.Views.Scope.ScopeCurveCanvasObject;
                if (hit.LastHitX != null)
                {
                    if (hit.LastHitY != null)
                    {
                        // The previous tooltip is closed before a new one is built, so at most one
                        // stays open.
                        if (_toolTip != null)
                        {
                            _toolTip.IsOpen = false;
                            this._toolTip = null;
                            this.ToolTip = null;
                        }
                        _toolTip = new System.Windows.Controls.ToolTip();
                        _toolTip.PlacementTarget = this;
                        _toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                        // In the time domain X is milliseconds, for example "t = 12.3456ms"
                        // followed by the Y line. Otherwise the Y line comes first and X is
                        // printed as "Frequency = 50.0Hz".
                        _toolTip.Content = this.ViewModel.DisplayInTimeDomain ?
                        String.Format("t = {0:0.0000}ms\r\n{1}", hit.LastHitX.Value, YValueText(hit)) :
                        String.Format("{0}\r\nFrequency = {1:0.0}Hz", YValueText(hit), hit.LastHitX.Value);

                        this.ToolTip = _toolTip;
                        // The tooltip stays for 2000 ms and opens immediately at the mouse
                        // position.
                        System.Windows.Controls.ToolTipService.SetShowDuration(_toolTip, 2000);
                        _toolTip.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Units appear in parentheses only when non-empty. For a curve "Speed" with units "rpm"
        /// and Y 1.5, the text is "Speed (rpm) = 1.500000"; without units it is "Speed = 1.500000".
        /// </summary>
        private static string YValueText(Jalvador.DrivesLib.Views.Scope.ScopeCurveCanvasObject hit)
        {
            if (!string.IsNullOrEmpty(hit.Curve.Units))
            {
                return String.Format("{0} ({1}) = {2:0.000000}", hit.Curve.DisplayName, hit.Curve.Units, hit.LastHitY.Value);
            }
            return String.Format("{0} = {1:0.000000}", hit.Curve.DisplayName, hit.LastHitY.Value);
        }

        /// <summary>
        /// Opens the scaling popup below the clicked element for that row's channel and
        /// configuration. It returns silently if the sender is not a FrameworkElement or its
        /// DataContext is not a scaling descriptor.
        /// </summary>
        void OnScalingOptionsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.FrameworkElement elt = sender as System.Windows.FrameworkElement;
            if (elt == null)
            {
                return;
            }
            Jalvador.DrivesLib.Views.Scope.ScopeChanneScalingPropertyDescriptor item = elt.DataContext as Jalvador.DrivesLib.Views.Scope.ScopeChanneScalingPropertyDescriptor;
            if (item == null)
            {
                return;
            }
            Jalvador.DrivesLib.Views.Scope.ScalingOptionsPopup popup = new Jalvador.DrivesLib.Views.Scope.ScalingOptionsPopup(item.Channel, item.Config, this);
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.PlacementTarget = sender as System.Windows.UIElement;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Same pattern as scaling, but the cursor popup also receives the descriptor's data and
        /// the zero-based channel index.
        /// </summary>
        void OnCursorClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.FrameworkElement elt = sender as System.Windows.FrameworkElement;
            if (elt == null)
            {
                return;
            }
            Jalvador.DrivesLib.Views.Scope.ScopeChannelCursorModePropertyDescriptor item = elt.DataContext as Jalvador.DrivesLib.Views.Scope.ScopeChannelCursorModePropertyDescriptor;
            if (item == null)
            {
                return;
            }
            Jalvador.DrivesLib.Views.Scope.CursorOptionsPopup popup = new Jalvador.DrivesLib.Views.Scope.CursorOptionsPopup(item.Data, item.ChannelIndex, item.Channel, this);
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.PlacementTarget = sender as System.Windows.UIElement;
            popup.IsOpen = true;
        }

        #region Parameters tab
        /// <summary>
        /// Keys of the stored XML, which has the shape &lt;ParametersVisibility&gt;&lt;Parameter
        /// Index="3"/&gt;…&lt;/ParametersVisibility&gt;.
        /// </summary>
        private const String _keyParametersVisibility = "ParametersVisibility";
        private const String _keyParameter = "Parameter";
        private const String _keyIndex = "Index";

        private Component_Parameters _componentParameters;

        /// <summary>
        /// True whenever the stored visibility string is non-empty; raised after the selection
        /// dialog changes it.
        /// </summary>
        public Boolean HasParametersVisibilitySetting
        {
            get { return !String.IsNullOrEmpty(ElbeNor_ScopeSettings.Default.ParametersVisibility); }
        }

        /// <summary>
        /// Takes the module's parameters component and creates a synchronized subset editor at low
        /// communication priority, then records the parameter groups. Returns null, and leaves
        /// _groups unset, when the module has no parameters component.
        /// </summary>
        private Component_Parameters CreateParameterEditor(Module module)
        {
            Component_Parameters parameters = module.GetComponent<Component_Parameters>();
            if (parameters != null)
            {
                _componentParameters = parameters.CreateSubSetEditor(subsetIndex: null, 
                    synchronized: true, 
                    communicationPriority: MPCommunicationPriority.Low);

                // GroupBy followed by Select(Key) yields each distinct group once. The query is
                // deferred, so it is re-evaluated against Parameters each time the expand or
                // collapse handlers enumerate it.
                _groups = _componentParameters.Parameters.GroupBy(p => p.Group).Select(gr => gr.Key);

                return _componentParameters;
            }

            return null;
        }

        /// <summary>
        /// Opens the selection dialog pre-filled with the saved indexes. On confirmation it stores
        /// the visible ones, saves the settings immediately, and replaces the editor's filter.
        /// </summary>
        void btnSelectParameters_Click(object sender, RoutedEventArgs e)
        {
            var parametersVisibility = GetVisibleParametersIndexes();
            ParametersVisibilitySettings settings = new ParametersVisibilitySettings(_componentParameters.Parameters,
                parametersVisibility);
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, settings, true).GetValueOrDefault())
            {
                var visibleParameters = settings.ParametersVisibility
                    .Where(p => p.IsVisible).ToList();

                // Builds one Parameter element with an Index attribute per visible entry;
                // GetVisibleParametersIndexes reads this shape back.
                var xml = new XElement(_keyParametersVisibility);
                if (visibleParameters.Any())
                {
                    foreach (var p in visibleParameters)
                    {
                        xml.Add(new XElement(_keyParameter,
                            new XAttribute(_keyIndex, p.Parameter.Index)));
                    }

                    // Stored as XML text, so the constructor can read the same selection back the
                    // next time it runs.
                    ElbeNor_ScopeSettings.Default.ParametersVisibility = xml.ToString();
                }
                else
                {
                    // When nothing is selected, an empty string is stored, which
                    // HasParametersVisibilitySetting reports as no setting.
                    ElbeNor_ScopeSettings.Default.ParametersVisibility = String.Empty;
                }
                ElbeNor_ScopeSettings.Default.Save();

                NotifyPropertyChanged(nameof(HasParametersVisibilitySetting));

                // The new filter captures the freshly selected list and replaces the one installed
                // by the constructor; null DisplayName entries still always pass.
                _parameterEditor.CustomFilter = (param) => param.DisplayName == null ||
                    visibleParameters.Any(p => p.Parameter.Index == param.Index);
            }
        }

        /// <summary>
        /// Returns an empty list for an empty setting. Otherwise it parses the XML and takes each
        /// Parameter element's Index, using 0 when the attribute is absent. XElement.Parse throws
        /// on malformed text, and the constructor calls this method, so a malformed stored setting
        /// surfaces there.
        /// </summary>
        private IEnumerable<UInt32> GetVisibleParametersIndexes()
        {
            String xmlStr = ElbeNor_ScopeSettings.Default.ParametersVisibility;
            var parametersVisibility = new List<UInt32>();
            if (!String.IsNullOrEmpty(xmlStr))
            {
                // Only the direct Parameter children of the root are read; any other elements are
                // ignored.
                XElement xml = XElement.Parse(xmlStr);
                foreach (var el in xml.Elements(_keyParameter))
                {
                    // A missing Index attribute yields 0, so such an entry makes the parameter
                    // with index 0 visible.
                    var ind = el.GetAttributeValueOrDefault(_keyIndex, (UInt32)0);
                    parametersVisibility.Add(ind);
                }
            }
            return parametersVisibility;
        }

        /// <summary>
        /// Set by CreateParameterEditor and enumerated by the expand and collapse buttons.
        /// </summary>
        private IEnumerable<DriveValueGroup> _groups;
        private ParameterEditor _parameterEditor;

        /// <summary>
        /// Sets IsExpanded on every distinct group; Collapse below does the reverse.
        /// </summary>
        private void ExpandAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var group in _groups)
            {
                group.IsExpanded = true;
            }
        }

        private void CollapseAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var group in _groups)
            {
                group.IsExpanded = false;
            }
        }
        #endregion

        /// <summary>
        /// Exposes scope state and commands for binding: busy flag, status text, panel layout
        /// flags, curve source and configuration descriptors. It owns the running capture
        /// procedure.
        /// </summary>
        public class ScopeViewModel : NotifyPropertyChangedBase, IDisposable
        {
            public ScopeViewModel(Component_Scope model, System.Windows.ResourceDictionary resourceDictionary, Jalvador.ProfilesLib.Views.ICurvesView view)
            {
                _view = view;
                // The dispatcher of the constructing thread. Procedure completion and model
                // property changes are marshalled through it, so curve and busy-state updates
                // happen on that thread whichever thread raises them.
                _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                _model = model;
                _model.PropertyChanged += OnScopePropertyChanged;
                // Seeded with the existing capture's data, or null when there is none yet, so a
                // reopened view shows the last capture at once.
                _curveSource = new Jalvador.DrivesLib.Views.Scope.ScopeCurveSource(_model.LastCapture != null ? _model.LastCapture.Data : null,
                    _model.Configuration);
                // Descriptors are added in a fixed order: two plot options bound to settings, then
                // configuration fields (some depending on capabilities), the load descriptor, and
                // finally five descriptors per channel.
                _channelDescriptors.Add(new ScopeViewBooleanOptionPropertyDescriptor(Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default,
                    "DrawPoints", 
                    Jalvador.DrivesLib.Properties.Localizable.StrShowDataPoints, 
                    resourceDictionary));
                _channelDescriptors.Add(new ScopeViewBooleanOptionPropertyDescriptor(Jalvador.DrivesLib.Properties.ElbeNor_ScopeSettings.Default,
                    "ShowValues", 
                    Jalvador.DrivesLib.Properties.Localizable.StrShowDataPointValue, 
                    resourceDictionary));
                // Configuration properties are looked up by name through reflection; GetProperty
                // returns null if a name does not exist on the runtime type.
                Type scopeConfigType = _model.Configuration.GetType();
                // A bitwise test on the capability flags; the number-of-samples field is offered
                // only when the device can set it. Pre-trigger and trigger channel below follow
                // the same rule.
                if ((_model.Configuration.Capabilities & Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.CanSetNumSamples) ==
                    Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.CanSetNumSamples)
                {
                    _channelDescriptors.Add(new ScopeConfigPropertyDescriptor(_model.Configuration,
                        scopeConfigType.GetProperty("NumSamples"), 
                        Jalvador.DrivesLib.Properties.Localizable.StrNumberOfSamples, 
                        "dtIntegerValue", 
                        resourceDictionary));
                }
                _channelDescriptors.Add(new ScopeConfigPropertyDescriptor(_model.Configuration, 
                    scopeConfigType.GetProperty("ResolutionMicroSeconds"),
                    Jalvador.DrivesLib.Properties.Localizable.StrResolution_μs_, 
                    "dtIntegerValue", 
                    resourceDictionary));
                _channelDescriptors.Add(new ScopeConfigPropertyDescriptor(_model.Configuration,
                    scopeConfigType.GetProperty("TriggerMode"), 
                    Jalvador.DrivesLib.Properties.Localizable.StrTriggerMode, 
                    "dtTriggerMode", 
                    resourceDictionary));
                _channelDescriptors.Add(new ScopeConfigPropertyDescriptor(_model.Configuration, 
                    scopeConfigType.GetProperty("TriggerThreshold"), 
                    Jalvador.DrivesLib.Properties.Localizable.StrTriggerThreshold,
                    "dtIntegerValue", 
                    resourceDictionary));
                if ((_model.Configuration.Capabilities & Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.CanSetPreTrigger) ==
                    Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.CanSetPreTrigger)
                {
                    _channelDescriptors.Add(new ScopeConfigPropertyDescriptor(_model.Configuration,
                        scopeConfigType.GetProperty("PreTriggerCount"), 
                        Jalvador.DrivesLib.Properties.Localizable.StrPre_triggerCount, 
                        "dtIntegerValue", 
                        resourceDictionary));
                }
                if ((_model.Configuration.Capabilities & Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.HasTriggerChannel) ==
                    Jalvador.DrivesLib.Models.Component_Scope.ScopeCapability.HasTriggerChannel)
                {
                    _channelDescriptors.Add(new ScopeConfigTriggerChannelPropertyDescriptor(_model.Configuration, resourceDictionary));
                }

                _channelDescriptors.Add(new ScopeLoadPropertyDescriptor(_model.Configuration, resourceDictionary));

                int i = 0;
                // i is the zero-based channel position; it names the colour key (channel 0 gives
                // "CH_0_Color") and is passed to the cursor descriptor.
                foreach (Jalvador.DrivesLib.Models.Component_Scope.ScopeChannel item in _model.Configuration.Channels)
                {
                    _channelDescriptors.Add(new ScopeChannelVisibilityPropertyDescriptor(item,
                        resourceDictionary, 
                        view));
                    // The matching curve is the first one whose Id equals the channel ID. It is
                    // null when none matches or when the match is not a ScopeCurve.
                    _channelDescriptors.Add(new ScopeChannelSourcePropertyDescriptor(item,
                        resourceDictionary,
                        _model.ScopeTargets,
                        _model.Module.State,
                        view,
                        CurveSource.Curves.FirstOrDefault(c => c.Id == item.ID) as ScopeCurve));
                    // Colour descriptor keyed by the channel's position, so the key follows the
                    // channel order rather than the channel ID.
                    _channelDescriptors.Add(new ScopeChannelColorPropertyDescriptor(item,
                        string.Format("CH_{0}_Color", i),
                        view,
                        resourceDictionary));
                    _channelDescriptors.Add(new ScopeChanneScalingPropertyDescriptor(item,
                        _model.Configuration,
                        resourceDictionary,
                        view));
                    _channelDescriptors.Add(new ScopeChannelCursorModePropertyDescriptor(item,
                        i,
                        _model,
                        resourceDictionary,
                        view));
                    i++;
                }
            }

            #region Public Properties

            /// <summary>
            /// Indicates whether a scope capture is taking place
            /// </summary>
            public bool IsScopeBusy
            {

                get
                {
                    // False when idle; it turns false after completion because
                    // OnScopeCompletedCore clears _scopeProcedure before raising this name.
                    return _scopeProcedure != null && _scopeProcedure.IsBusy;
                }
            }

            /// <summary>
            /// Gets the scope capture's status description
            /// </summary>
            public string ScopeStatusDescription
            {
                get
                {
                    // Empty text while idle; updates are forwarded from the procedure by
                    // OnScopeStatusChanged.
                    return _scopeProcedure == null ? string.Empty : _scopeProcedure.StatusDescription;
                }
            }

            public bool IsMovePanelVisible
            {
                get
                {
                    return _isMovePanelVisible;
                }
                set
                {
                    if (_isMovePanelVisible != value)
                    {
                        _isMovePanelVisible = value;
                        this.NotifyPropertyChanged("IsMovePanelVisible");
                    }
                }
            }
            public bool IsMovePanelExapnded
            {
                // The expanded and auto-hidden flags of both panels are kept on the model, not in
                // this view model; each setter notifies only on an actual change.
                get { return _model.IsMovePanelExapnded; }
                set
                {
                    if (_model.IsMovePanelExapnded != value)
                    {
                        _model.IsMovePanelExapnded = value;
                        this.NotifyPropertyChanged("IsMovePanelExapnded");
                    }
                }
            }
            public bool IsMovePanelAutoHidden
            {
                get { return _model.IsMovePanelAutoHidden; }
                set
                {
                    if (_model.IsMovePanelAutoHidden != value)
                    {
                        _model.IsMovePanelAutoHidden = value;
                        this.NotifyPropertyChanged("IsMovePanelAutoHidden");
                    }
                }
            }

            public bool IsConfigurationPanelExapnded
            {
                get { return _model.IsConfigurationPanelExapnded; }
                set
                {
                    if (_model.IsConfigurationPanelExapnded != value)
                    {
                        _model.IsConfigurationPanelExapnded = value;
                        this.NotifyPropertyChanged("IsConfigurationPanelExapnded");
                    }
                }
            }

            public bool IsConfigurationPanelAutoHidden
            {
                get { return _model.IsConfigurationPanelAutoHidden; }
                set
                {
                    if (_model.IsConfigurationPanelAutoHidden != value)
                    {
                        _model.IsConfigurationPanelAutoHidden = value;
                        this.NotifyPropertyChanged("IsConfigurationPanelAutoHidden");
                    }
                }
            }

            /// <summary>
            /// Null if the module, drive, drive data or name is missing anywhere along the chain;
            /// Save then falls back to "DriveScope".
            /// </summary>
            public String DisplayDriveName => _model?.Module?.Drive?.DriveData?.Name;

            public bool DisplayInTimeDomain
            {
                get
                {
                    return _displayInTimeDomain;
                }
                set
                {
                    if (_displayInTimeDomain != value)
                    {
                        // Stores the new value and passes it to the curve source in one
                        // expression, so the field and the source switch domains together.
                        _curveSource.DisplayInTimeDomain(_displayInTimeDomain = value);
                        this.NotifyPropertyChanged("DisplayInTimeDomain");
                    }
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Starts a scopet trace capture
            /// </summary>
            public void RunCapture(Boolean downloadLastCaptureOnly)
            {
                // The model starts the capture and returns a step-wise procedure. Handlers are
                // attached before the first MoveNext step, so events raised by that step reach
                // them.
                try
                {
                    _scopeProcedure = _model.StartCapture(downloadLastCaptureOnly);
                    _scopeProcedure.Completed += OnScopeCompleted;
                    _scopeProcedure.PropertyChanged += OnScopeStatusChanged;
                    _scopeProcedure.MoveNext();
                }
                catch (Exception ex)
                {
                    // On failure, a procedure that was started is detached, aborted, disposed and
                    // cleared, so IsScopeBusy stays false. The exception is then rethrown to the
                    // command handler.
                    if (_scopeProcedure != null)
                    {
                        _scopeProcedure.Completed -= OnScopeCompleted;
                        _scopeProcedure.PropertyChanged -= OnScopeStatusChanged;
                        _scopeProcedure.Abort();
                        _scopeProcedure.Dispose();
                        _scopeProcedure = null;
                    }
                    // PreserveStack keeps the original stack trace on the rethrown exception.
                    throw ex.PreserveStack();
                }
                // Reached only on success; Start_Execute then re-queries the commands.
                this.NotifyPropertyChanged("IsScopeBusy");
            }

            private void OnScopeStatusChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only StatusDescription changes are forwarded, renamed to this view model's
                // ScopeStatusDescription.
                if (e.PropertyName == "StatusDescription")
                {
                    NotifyPropertyChanged("ScopeStatusDescription");
                }
            }

            /// <summary>
            /// Stops a scopet trace capture
            /// </summary>
            public void AbortCapture()
            {
                // Does nothing when idle; otherwise it only signals abort, and cleanup runs when
                // Completed arrives.
                if (_scopeProcedure != null)
                {
                    _scopeProcedure.Abort();
                }
            }

            private void OnScopeCompleted(object sender, EventArgs e)
            {
                // Completed may arrive on any thread. BeginInvoke queues the cleanup on the
                // captured dispatcher without blocking the procedure.
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    this.OnScopeCompletedCore(sender as IFunction);
                }));
            }

            /// <summary>
            /// Shared by normal completion and Dispose. With silent set, it skips notifications and
            /// error reporting but still detaches the handlers and disposes the procedure.
            /// </summary>
            private void OnScopeCompletedCore(IFunction scope, bool silent = false)
            {
                // Cleared first, so IsScopeBusy is already false when the notification below is
                // raised.
                this._scopeProcedure = null;
                if (!silent)
                {
                    this.NotifyPropertyChanged("IsScopeBusy");
                    CommandManager.InvalidateRequerySuggested();
                }
                if (scope != null)
                {
                    scope.Completed -= this.OnScopeCompleted;
                    scope.PropertyChanged -= this.OnScopeStatusChanged;
                    // A failed capture reports the procedure's last error against the plot; during
                    // a silent Dispose the error is not shown.
                    if (!silent && scope.HasError)
                        MPErrorReport.ReportError(this._view, Jalvador.SharedLibrary.Properties.Localizable.StrError, scope.LastError);
                    scope.Dispose();
                }
            }

            public void OfflineCapture(String fileName)
            {
                this._model.OfflineCapture(fileName);
            }

            public void SaveLastCapture(String fileName)
            {
                this._model.SaveCapture(fileName);
            }
            #endregion

            #region Properties 

            public Jalvador.DrivesLib.Models.Component_Scope.ScopeCapture LastCapture
            {
                get
                {
                    return this._model.LastCapture;
                }
            }
            #endregion

            #region Events
            /// <summary>
            /// Raised on the dispatcher thread after the curve source has taken the new capture
            /// data.
            /// </summary>
            public event EventHandler Updated;
            #endregion

            #region Binding

            void OnScopePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only LastCapture changes matter. The refresh is queued on the dispatcher, and
                // exceptions inside it are logged as warnings instead of escaping into the
                // dispatcher.
                if (e.PropertyName == "LastCapture")
                {
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Dispose may null these fields before a queued refresh runs, in which
                            // case the refresh does nothing.
                            if (_curveSource != null && this._model != null)
                            {
                                _curveSource.Update(_model.LastCapture != null ? _model.LastCapture.Data : null);
                                if (Updated != null)
                                {
                                    Updated(this, EventArgs.Empty);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Warning, ex.Message, ex);
                        }
                    }));
                }
            }

            public Jalvador.ProfilesLib.Views.ICurveSource CurveSource
            {
                get
                {
                    return _curveSource;
                }
            }

            public IEnumerable<IPropertyItemDescriptor> ChannelDescriptors
            {
                get
                {
                    return this._channelDescriptors;
                }
            }
            #endregion

            /// <summary>
            /// Aborts any running capture (logging, not throwing, on failure), silently cleans up
            /// the current procedure, unhooks and drops the model, and disposes the curve source.
            /// </summary>
            public void Dispose()
            {

                try
                {
                    this.AbortCapture();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                }
                // Runs even when AbortCapture failed, so the handlers are always detached and the
                // procedure disposed; with a null procedure it only clears the field.
                this.OnScopeCompletedCore(_scopeProcedure, true);
                if (this._model != null)
                {
                    this._model.PropertyChanged -= this.OnScopePropertyChanged;
                    this._model = null;
                }

                // The field is cleared before disposing, so a refresh still queued on the
                // dispatcher sees null and skips the disposed source.
                Jalvador.DrivesLib.Views.Scope.ScopeCurveSource curveSource = _curveSource;
                this._curveSource = null;
                if (curveSource != null)
                {
                    curveSource.Dispose();
                }
            }

            #region Fields

            /// <summary>
            /// Starts in the time domain, which selects the millisecond tooltip format in the hover
            /// handler.
            /// </summary>
            private bool _displayInTimeDomain = true;
            private Jalvador.DrivesLib.Models.Component_Scope _model;
            private Jalvador.DrivesLib.Views.Scope.ScopeCurveSource _curveSource;
            private System.Windows.Threading.Dispatcher _dispatcher;
            private Jalvador.ProfilesLib.Views.ICurvesView _view;
            private List<IPropertyItemDescriptor> _channelDescriptors = new List<IPropertyItemDescriptor>();
            private bool _isMovePanelVisible;
            #endregion
            /// <summary>
            /// The running capture procedure, or null when idle; IsScopeBusy,
            /// ScopeStatusDescription and AbortCapture all read it.
            /// </summary>
            private IFunction _scopeProcedure;
        }
    }
}
