/*
 * A window that edits a Component_Parameters set through an embedded ParameterEditor. It exposes
 * two bindable flags, HasModifiedPatrameters and AllParametersHaveValidValues, which follow the
 * set's state and validity events. The constructor subscribes to those events and seeds both flags
 * by scanning the set. The handlers update a flag directly when a change can only set it, and
 * rescan the whole set otherwise. Apply writes the set with state handling suspended and then
 * rescans once; closing unsubscribes, drops the set and disposes the embedded editor.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Views;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for ManualTuningParameterEditor.xaml
    /// </summary>
    public partial class ManualTuningParameterEditor : TWindow, INotifyPropertyChanged, IHelp
    {
        private Component_Parameters _componentParameters;
        /// <summary>
        /// True only while Apply is writing, so the per-parameter state events raised by the write
        /// are ignored and the flag is recomputed once afterwards.
        /// </summary>
        private bool _suspendParameterValueStateChangedHandler =false;

        private bool _hasModifiedPatrameters;
        private bool _allParametersHaveValidValues;

        public string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Manual_Tuning"; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ManualTuningParameterEditor(Component_Parameters parameters)
        {
            _componentParameters = parameters;
            // OnClosed removes these subscriptions; without that, the parameter set would keep a
            // reference to this window and keep calling into it.
            _componentParameters.ParameterValueStateChanged += ParameterEditor_ParameterValueStateChanged;
            _componentParameters.ParameterValueValidityChanged += ParameterEditor_ParameterValueValidityChanged;

            InitializeComponent();

            // XAML bindings resolve against the parameter set, not against the window.
            DataContext = _componentParameters;

            var pe = new ParameterEditor(parameters, null);

            __ccParameters.Content = pe;

            // Both flags start from a full scan, because the handlers only react to later changes.
            HasModifiedPatrameters = _componentParameters.HasParametersInState(ValueState.Modified);
            AllParametersHaveValidValues = !_componentParameters.HasNotValidParametersValue();
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_componentParameters != null)
            {
                _componentParameters.ParameterValueStateChanged -= ParameterEditor_ParameterValueStateChanged;
                _componentParameters.ParameterValueValidityChanged -= ParameterEditor_ParameterValueValidityChanged;
                _componentParameters = null;
            }


            // The embedded editor is disposed only if it implements IDisposable; the content is
            // cleared either way.
            if (__ccParameters.Content is IDisposable)
                (__ccParameters.Content as IDisposable).Dispose();

            __ccParameters.Content = null;



            base.OnClosed(e);
        }


        private void OnApplyAdvancedParametersClick(object sender, RoutedEventArgs e)
        {
            // A read-only set is not written, and the click does nothing.
            if (_componentParameters.IsReadOnly)
                return;

            try
            {
                _suspendParameterValueStateChangedHandler = true;

                _componentParameters.WriteParameters(_componentParameters.Parameters, false, true);
            }
            catch (Exception ex)
            {
                // Exceptions that IsCancel identifies are dropped silently; any other failure is
                // shown to the user.
                if (!ex.IsCancel())
                    MPErrorReport.ReportError(this, Localizable.StrErrorWritingParameters, ex);
            }
            finally
            {
                _suspendParameterValueStateChangedHandler = false;

                // This runs after success, cancel or error, so the flag shows whatever the write
                // actually left modified.
                HasModifiedPatrameters = _componentParameters.HasParametersInState(ValueState.Modified);
            }
        }


        private void ParameterEditor_ParameterValueStateChanged(object sender, ParameterChangedEventArgs e)
        {
            if (_suspendParameterValueStateChangedHandler)
                return;

            // One parameter becoming modified is enough to set the flag. Any other transition may
            // have cleared the last modified one, so the set is rescanned; for example, with two
            // modified parameters, if one reverts the scan still finds the other and the flag
            // stays true.
            if (e.Parameter.Value.State == ValueState.Modified)
            {
                HasModifiedPatrameters = true;
            }
            else
            {
                HasModifiedPatrameters = _componentParameters.HasParametersInState(ValueState.Modified);
            }
        }

        
        public bool HasModifiedPatrameters
        {
            get { return _hasModifiedPatrameters; }
            private set
            {
                // An event is raised only on a real change, so rescans that give the same result
                // stay silent.
                if (_hasModifiedPatrameters != value)
                {
                    _hasModifiedPatrameters = value;
                    NotifyPropertyChanged("HasModifiedPatrameters");
                }
            }
        }


        private void ParameterEditor_ParameterValueValidityChanged(object sender, ParameterChangedEventArgs e)
        {
            // A value becoming valid needs a full scan because other values may still be invalid;
            // a value becoming invalid clears the flag at once.
            if(e.Parameter.Value.IsValid)
            {
                AllParametersHaveValidValues = !_componentParameters.HasNotValidParametersValue();
            }
            else
            {
                AllParametersHaveValidValues = false;
            }
        }

        public bool AllParametersHaveValidValues
        {
            get { return _allParametersHaveValidValues; }
            set
            {
                if (_allParametersHaveValidValues != value)
                {
                    _allParametersHaveValidValues = value;
                    NotifyPropertyChanged("AllParametersHaveValidValues");
                }
            }
        }
    }
}
