/*
 * Shows encoder information for a drive component through a private view model set as the
 * DataContext. Reading the view model's encoder list first runs a cancelable fill operation on the
 * component, then returns the component's stored list. Two command handlers clear encoder errors
 * or the multi-turn error through the view model. Each refuses with an error report while the
 * module state's IsSON flag is set.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views
{
    public partial class Encoder : UserControl, IDisposable
    {
        /// <summary>
        /// Static command instances owned by this control type. Their Executed handlers are the two
        /// Cmd_..._Executed methods below.
        /// </summary>
        public static RoutedCommand Cmd_ClearCircleCommand = new RoutedCommand("Cmd_ClearCircleCommand", typeof(Encoder));
        public static RoutedCommand Cmd_ClearAlarmCommand = new RoutedCommand("Cmd_ClearAlarmCommand", typeof(Encoder));

        public Encoder(Models.Component_Encoder model)
        {
            DataContext = new EncoderViewModel(model);
            InitializeComponent();
        }

        private EncoderViewModel Context
        {
            get
            {
                return (DataContext as EncoderViewModel);
            }
        }
        class EncoderViewModel
        {
            #region Private components
            Models.Component_Encoder _model;
            #endregion //Private components

            public EncoderViewModel(Models.Component_Encoder model)
            {
                _model = model;
            }
            public IEnumerable<Models.Encoder> EncoderInfos
            {
                get
                {
                    // Every read of this property repeats the fill step. It runs
                    // FillEncoderInformation with a fresh SimpleCommunicationsContext through
                    // ExecuteInThread, so each binding refresh triggers a new read. The caller
                    // gets whatever GetEncoderInfos holds once that call returns.
                    CancelableOperation.ExecuteInThread<CommunicationsLibrary.SimpleCommunicationsContext>(new Action<CommunicationsLibrary.SimpleCommunicationsContext>((oc) =>
                    {
                        _model.FillEncoderInformation(oc, 2);
                    }), new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
                    return _model.GetEncoderInfos();
                }
            }

            public string ClearEncoderErrors()
            {
                return _model.ClearEncoderErrors();
            }

            public string ClearMultiTurnError()
            {
                return _model.ClearMultiTurnError();
            }

            internal bool CanExecuteClear()
            {
                // Clearing is allowed only while IsSON is false; both command handlers check this.
                return !_model.Module.State.IsSON;
            }
            public IModuleState State { get { return _model.Module.State; } }
        }


        public void Dispose()
        {
            // Clearing the DataContext detaches the view model from the control's bindings.
            DataContext = null;
        }

        private void Cmd_ClearCircleCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EncoderViewModel encoder = Context;
            // When IsSON is set, the user sees a localized error and nothing is sent to the
            // component.
            if (!encoder.CanExecuteClear()) {
                MPErrorReport.ReportError(sender,
                                          Properties.Localizable.StrServoIsInOperationState,
                                          Properties.Localizable.StrClearAllErrorsNoPossible);
                return;
            }
            encoder.ClearEncoderErrors();
        }

        private void Cmd_ClearAlarmCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EncoderViewModel encoder = Context;
            if (!encoder.CanExecuteClear())
            {
                MPErrorReport.ReportError(sender,
                                          Properties.Localizable.StrServoIsInOperationState,
                                          Properties.Localizable.StrClearMultiTurnErrorsNotPossible);
                return;
            }
            encoder.ClearMultiTurnError();
        }
    }
}
