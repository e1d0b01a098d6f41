/*
 * Shows a grouped list of drive monitor values through a nested view model that wraps the monitor
 * component. Updates follow the control: when it becomes visible, periodic monitoring starts, or a
 * single manual refresh runs if periodic updating is off; when it is hidden, monitoring stops.
 * Authority or access-mask changes on the module state, and turning on ShowAllMonitors, reload the
 * monitors and restart tracking. Buttons import and export monitor settings as an XML file, reset
 * or refresh the monitors, and toggle periodic updating. Dispose stops monitoring and removes
 * every subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using System.Xml.Linq;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views
{
	/// <summary>
	/// Grouped view for monitor component. 
	/// </summary>
	public partial class Monitor : UserControl, IDisposable
	{
        private const string _extSettingsFile = "mpv4dms";
		/// <summary>
		/// Localized label used as the description part of the file dialog filter, giving a filter
		/// such as "Label|*.ext".
		/// </summary>
		private static string _filterSettingsFiles = Localizable.StrMonitorsSettings;

        private MonitorViewModel _viewModel;

		public Monitor(Models.Component_Monitor model)
        {
            _viewModel = new MonitorViewModel(model);
			DataContext = _viewModel;

            // Both subscriptions are removed again in Dispose, which also clears _viewModel so
            // queued dispatcher work can see that the control was torn down.
            _viewModel.State.PropertyChanged += State_PropertyChanged;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            IsVisibleChanged += OnMonitorIsVisibleChanged;

            // Adding the initialization routine
			InitializeComponent();
		}

        /// <summary>
        /// ShowAllMonitors raises this both from its setter and after an import, so either one
        /// reloads the monitor list.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowAllMonitors")
            {
                _viewModel.Model.LoadMonitorsAndStartTrack();
            }
        }

        void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsHighAuthority" || e.PropertyName == "CurrentAccessMask")
            {
				// The reload is queued on the dispatcher rather than run inline. The null check
				// covers a Dispose that runs before the queued action does.
				Dispatcher.BeginInvoke(new Action(() =>
				{ 
					if(_viewModel != null)
					{
						_viewModel.Model.LoadMonitorsAndStartTrack();
						_viewModel.Model.SetGroupsHighAuthorityState();
					}	
				}));
            }
        }

        public MonitorViewModel Context
        {
            get
            {
                return DataContext as MonitorViewModel;
            }
        }

        /// <summary>
        /// StopUpdating may throw; the exception is logged so the unsubscribes and the nulling of
        /// the view model below still happen.
        /// </summary>
        public void Dispose()
        {
            IsVisibleChanged -= OnMonitorIsVisibleChanged;

            if (_viewModel != null)
            {
                try
                {
                    _viewModel.StopUpdating();
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }

                if (_viewModel.State != null)
                {
                    _viewModel.State.PropertyChanged -= State_PropertyChanged;
                }

                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _viewModel = null;
            }

            DataContext = null;
        }

        private void OnMonitorIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Queued work reads IsVisible when it runs instead of the event value, so quick show
            // and hide toggles act on the final visibility. StartUpdating and StopUpdating are
            // idempotent, so repeated events do no harm.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                new Action(() =>
                {
                    try
                    {
                        var viewModel = _viewModel;
                        if (viewModel != null)
                        {
                            if (IsVisible)
                            {
                                if (_viewModel.IsPeriodicUpdateEnabled)
                                {
                                    viewModel.StartUpdating();
                                }
                                else
                                {
                                    _viewModel.Model.ManualUpdateMonitors();
                                }
                            }
                            else
                            {
                                viewModel.StopUpdating();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }));
        }

        private void VisibilityCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var monitor = (sender as CheckBox)?.DataContext as Models.Monitor;
            if (monitor == null)
            {
                return;
            }

            ((MonitorsDriveValueGroup) monitor.Group).UpdateVisibility();
        }

        private void ResetVisibility_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Model.ResetMonitorsSettings();
        }

        private void btnPeriodicUpdate_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked can fire while the XAML is still loading, before IsInitialized
            // is true. Those calls are ignored, and the visibility handler starts or skips
            // monitoring instead.
            if (!IsInitialized)
                return;

            if (_viewModel != null)
            {
                _viewModel.StartUpdating();
            }
        }

        private void btnPeriodicUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized)
                return;

            if (_viewModel != null)
            {
                _viewModel.StopUpdating();
            }
        }

        private void btnManualUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_viewModel != null)
                {
                    _viewModel.Model.ManualUpdateMonitors();
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        private void btnImportMonitorSettings_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }
            
            // The dialog is built from the extension constant, used as the dialog argument, the
            // filter pattern and the default extension. A cancelled dialog does nothing.
            var saveImportDialog = new FileOpenDialog(_extSettingsFile)
            {
                Filter = _filterSettingsFiles + "|" + "*." + _extSettingsFile,
                DefaultExt = _extSettingsFile,
            };

            if (saveImportDialog.ShowDialog(this).GetValueOrDefault())
            {
                try
                {
                    _viewModel.ImportParametersFromFile(saveImportDialog.FileName);
                }
                catch (System.Exception ex)
                {
                    // A failed import may leave settings half applied, so the monitor settings are
                    // reset before the error is shown. Export failures need no reset.
                    _viewModel.Model.ResetMonitorsSettings();
                    MPErrorReport.ReportError(
                        this,
                        Localizable.StrErrorOnImportMonitorSettings,
                        ex);
                    return;
                }
            }
        }

        private void btnExportMonitorSettings_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            var saveExportDialog = new FileSaveDialog(_extSettingsFile)
            {
                Filter = _filterSettingsFiles + "|" + "*." + _extSettingsFile,
                DefaultExt = _extSettingsFile
            };

            if (saveExportDialog.ShowDialog(this).GetValueOrDefault())
            {
                try
                {
                    _viewModel.ExportParametersToFile(saveExportDialog.FileName);
                }
                catch (System.Exception ex)
                {
                    MPErrorReport.ReportError(
                        this,
                        Localizable.StrErrorOnExportMonitorSettings,
                        ex);
                    return;
                }
            }
        }

        private void btnSelectMonitors_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // The setter only notifies on a real change, so pressing this while ShowAllMonitors is
            // already true does not reload anything.
            _viewModel.ShowAllMonitors = true;
        }

        public class MonitorViewModel: NotifyPropertyChangedBase
		{
			private Component_Monitor _model;

			public MonitorViewModel(Component_Monitor model) 
			{
				_model = model;
			}

			public IEnumerable<DriveValue> MonitorsValues
			{
				get
				{
					return _model.MonitorsValues;
				}
			}

            public IModuleState State
            {
                get { return _model?.Module?.State; }
            }

            public bool ShowAllMonitors
            {
                get
                {
                    return _model.ShowAllMonitors;
                }
                set
                {
                    // Equal values are ignored, so no notification fires and the reload handler in
                    // Monitor does not run.
                    if (_model.ShowAllMonitors != value)
                    {
                        _model.ShowAllMonitors = value;
                        NotifyPropertyChanged("ShowAllMonitors");
                    }

                }
            }

            public bool IsPeriodicUpdateEnabled
            {
                get
                {
                    return _model.IsPeriodicUpdateEnabled;
                }
                set
                {
                    if (_model.IsPeriodicUpdateEnabled != value)
                    {
                        _model.IsPeriodicUpdateEnabled = value;
                        NotifyPropertyChanged("IsPeriodicUpdateEnabled");
                    }
                }
            }

            public Component_Monitor Model
            {
                get
                {
                    return _model;
                }
            }

            /// <summary>
            /// The _isMonitoring flag keeps BeginMonitoring and StopMonitoring paired, with this
            /// view model passed as the registrant. Start, start, stop calls BeginMonitoring once
            /// and StopMonitoring once.
            /// </summary>
            public void StartUpdating()
            {
                if (!_isMonitoring)
                {
                    _model.BeginMonitoring(this);
                    _isMonitoring = true;
                }
            }

            public void StopUpdating()
            {
                if (_isMonitoring)
                {
                    _model.StopMonitoring(this);
                    _isMonitoring = false;
                }
            }

            internal void ExportParametersToFile(string fileName)
            {
                // Wraps whatever GetMonitorsSettings returns in a MonitorsSettings root element
                // and writes it to the chosen file.
                XElement settings = new XElement("MonitorsSettings", Model.GetMonitorsSettings());
                settings.Save(fileName);
            }

            internal void ImportParametersFromFile(string fileName)
            {
                XElement settings = XElement.Load(fileName);
                Model.LoadMonitorsSettings(settings);

                // LoadMonitorsSettings changes these values on the model directly, bypassing the
                // setters. Raising both names here refreshes the bindings, and the ShowAllMonitors
                // notification also triggers a reload through the Monitor handler.
                NotifyPropertyChanged("ShowAllMonitors");
                NotifyPropertyChanged("IsPeriodicUpdateEnabled");
            }

            private bool _isMonitoring;
        }
    
	}    
}
