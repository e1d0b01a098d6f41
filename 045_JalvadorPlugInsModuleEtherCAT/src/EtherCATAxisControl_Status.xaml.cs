using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATAxisControl_Status.xaml
    /// </summary>
    public partial class EtherCATAxisControl_Status : UserControl, IDisposable
    {
        #region CommandBinding

        /// <summary>
        /// FaultReset
        /// </summary>
        public static RoutedUICommand Cmd_FaultReset = new RoutedUICommand(Localizable.StrFaultReset, "Cmd_FaultReset", typeof(EtherCATDeviceControl));

        #endregion

        EtherCATDeviceControl.AxisRef _axis;

        /// <summary>
        /// CTOR.
        /// </summary>
        /// <param name="axis">The underlying axis.</param>
        internal EtherCATAxisControl_Status(EtherCATDeviceControl.AxisRef axis)
        {
            // The handler is attached before InitializeComponent, so no CanResetFault change is
            // missed. Dispose must detach it, or the axis keeps this control alive.
            DataContext = _axis = axis;
            _axis.PropertyChanged += OnAxisPropertyChanged;
            InitializeComponent();
        }

        private void OnAxisPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanResetFault")
            {
                // OnAxisPropertyChanged is called in worker thread. Thus CommandManager.InvalidateRequerySuggested
                // must be called in the main thread.
                Dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()));
            }
        }

        /// <summary>
        /// Frees resources.
        /// </summary>
        public void Dispose()
        {
            if (_axis != null)
            {
                _axis.PropertyChanged -= OnAxisPropertyChanged;
                // Clearing the axis makes CanExecute report false and Executed do nothing after
                // disposal.
                _axis = null;
            }
            DataContext = null;
        }

        #region Command Handlers

        /// <summary>
        /// Check if the FaultReset command is allowed.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Routed event.</param>
        void Cmd_FaultReset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null axis means the control has been disposed.
            e.CanExecute = _axis != null && _axis.CanResetFault;
        }

        /// <summary>
        /// FaultReset.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Routed event.</param>
        void Cmd_FaultReset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_axis != null)
            {
                _axis.FaultReset();
            }
        }

        #endregion
    }
}
