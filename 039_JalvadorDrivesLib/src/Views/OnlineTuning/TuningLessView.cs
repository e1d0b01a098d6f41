/*
 * View for tuning-less mode. It hosts a ParameterEditor built on the context's parameter editor
 * inside the advanced-mode group box, and forwards button and binding events to the TuningLess
 * context. When the DataContext changes, the view moves its PropertyChanged subscription from the
 * old context to the new one and schedules a refresh. A ParameterEditor change also schedules one.
 * Refreshes are merged into a single background dispatcher call, which rebuilds the hosted editor
 * only when the context's editor object differs from the one it was built from. Dispose releases
 * the editor and the context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    /// <summary>
    /// Interaction logic for TuningLessView.xaml
    /// </summary>
    public partial class TuningLessView : TuningBaseView
    {
        /// <summary>
        /// The editor control currently shown in the advanced-mode group box, or null when none is
        /// shown.
        /// </summary>
        private ParameterEditor _parametersEditor;

        /// <summary>
        /// The context editor object that the hosted editor was built from.
        /// </summary>
        private object _parametersEditorSource;

        /// <summary>
        /// True while a refresh is queued on the dispatcher, so further requests made before it
        /// runs are dropped.
        /// </summary>
        private bool _refreshDispatched;

        #region Propeties

        /// <summary>
        /// Returns DataContext as TuningLess;
        /// </summary>
        public TuningLess Context
        {
            get { return DataContext as TuningLess; }
        }
        #endregion Propeties

        public TuningLessView() : base()
        {
            this.InitializeComponent();

            DataContextChanged += TuningLessView_DataContextChanged;

        }
        private void TuningLessView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TuningCore tc;

            // The old context is detached as TuningCore, the base type of TuningLess, so its
            // handler is removed before the new context is wired up.
            tc = e.OldValue as TuningCore;
            if (tc != null)
            {
                tc.PropertyChanged -= TuningLess_PropertyChanged;
            }

            // A null new context only unsubscribes, and the hosted editor stays until a later
            // refresh or Dispose.
            tc = this.Context;
            if (tc != null)
            {
                tc.PropertyChanged += TuningLess_PropertyChanged;
                RefreshParameterEditor();
            }
        }
        private void TuningLess_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterEditor")
            {
                RefreshParameterEditor();
            }
        }

        private void RefreshParameterEditor()
        {
            if (_refreshDispatched)
            {
                return;
            }

            _refreshDispatched = true;

            // Background priority lets pending higher-priority work run first. For example, three
            // ParameterEditor changes in a row lead to a single rebuild.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is cleared before the work runs, so a change raised during the refresh
                // queues a new refresh instead of being lost.
                _refreshDispatched = false;
                RefreshParameterEditorCore();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void RefreshParameterEditorCore()
        {
            // The rebuild runs through CancelableOperation.ExecuteInUIContext, with 500 as its
            // last argument.
            CancelableOperation.ExecuteInUIContext(delegate (CommunicationsLibrary.ICommunicationsContext oc)
            {
                if (this.Context != null && this.Context.ParameterEditor != null)
                {
                    // An existing editor is replaced when the context now holds a different editor
                    // object.
                    if (_parametersEditor != null && !ReferenceEquals(_parametersEditorSource, this.Context.ParameterEditor))
                    {
                        _parametersEditor.Dispose();
                        _parametersEditor = null;
                        __gbAdvancedMode.Content = null;
                    }

                    // The editor is built only when none exists, so a refresh with the same source
                    // object keeps the current control.
                    if (_parametersEditor == null)
                    {
                        _parametersEditorSource = this.Context.ParameterEditor;
                        // The source is recorded so that the next refresh can compare it by
                        // reference.
                        _parametersEditor = new ParameterEditor(this.Context.ParameterEditor);

                        // The new editor starts with its info panel collapsed.
                        _parametersEditor.__expandableInfoPanel.IsExpanded = false;

                        __gbAdvancedMode.Content = _parametersEditor;
                    }
                }
                else
                {
                    // With no context or no editor, the hosted control is disposed and the group
                    // box is emptied.
                    if (_parametersEditor != null)
                    {
                        _parametersEditor.Dispose();
                    }

                    _parametersEditor = null;
                    __gbAdvancedMode.Content = null;
                }
            }, 500);
        }

        private void OnApplyAdvancedParametersClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.Context != null)
                {
                    // Exceptions from applying the parameters are reported to the user, not
                    // rethrown.
                    this.Context.ApplyAdvancedParameters();
                }
            }
            catch (Exception exc)
            {
                MPErrorReport.ReportError(sender, Localizable.StrError, exc);
            }
        }

        /// <summary>
        /// Respond to changes in the online vibration suppression setting by dispatching the command to the
        /// Context object for processing.
        /// If this command causes an exception to be thrown, the error is reported.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOnlineVibrationChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // The event is marked handled so it does not bubble further up the element tree.
            e.Handled = true;

            try
            {
                if (this.Context != null)
                {
                    this.Context.ApplyOnlineVibrationSuppresion();
                }
            }
            catch (Exception exc)
            {
                MPErrorReport.ReportError(sender, Localizable.StrError, exc);
            }
        }

        #region Method ->TuningCore
        /// <summary>
        /// Releases the parameter editor and the tuning context.
        /// </summary>
        public override void Dispose()
        {
            // The editor is disposed before the context it was built from.
            if (_parametersEditor != null)
            {
                _parametersEditor.Dispose();
                _parametersEditor = null;
            }

            TuningLess tv = this.Context;
            if (tv != null)
            {
                tv.Dispose();

                // The handler is removed after tv.Dispose(). Clearing DataContext next raises
                // DataContextChanged with a null new value, which only unsubscribes the old
                // context once more.
                tv.PropertyChanged -= TuningLess_PropertyChanged;
            }
            this.DataContext = null;

            base.Dispose();
        }
        #endregion Method ->TuningCore
    }
}
