/*
 * Runs the STORE step of the firmware-load wizard and records its outcome in the shared Context
 * that the reconnect page reads. OnActivatePage resets the page, installs it as
 * CancelableOperation's UI helper and progress sink, and queues StoreSystem on the dispatcher;
 * OnDeactivatePage undoes that. StoreSystem runs STORE on a worker thread with a timeout, sets
 * FlashProgrammed and WasInBootMode, and tells a boot-mode controller to run its system. Unless
 * the user cancels, it then jumps to the finish page.
 */
using System;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.CancelableOperation;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for LoadFirmwareWizardPage_Store.xaml
    /// </summary>
    public partial class LoadFirmwareWizardPage_Store: LoadFirmwareWizardPage, IUIHelper
    {
        /// <summary>
        /// Gets the progress information
        /// </summary>
        public ProgressIndicator Progress { get; private set; } = new ProgressIndicator();

        /// <summary>
        /// Event called when a message is logged in the Progress.SubProgress
        /// </summary>
        /// <param name="message">The message logged</param>
        void OnMessageLogged(string message)
        {
            // Forwards progress messages to the log; the handler is attached only while the page
            // is active.
            Logger.LogMessage(LogMessageType.Info, message);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadFirmwareWizardPage_Store"/> class.
        /// </summary>
        /// <param name="dlg">The Wizard Dialog.</param>
        public LoadFirmwareWizardPage_Store(WizardDialog dlg): base(LocalResources.StringTable.StrStore, LocalResources.StringTable.MsgStoringSystemSoftware, dlg)
        {
            DataContext = this;
            InitializeComponent();

            PromptText = null;
        }

        ProgressIndicator nullProgress = new ProgressIndicator();

        void IUIHelper.ShowUIAndContinue()
        {
        }

        /// <see cref="WizardPageBase.CanMoveToNextPage"/>
        public override bool CanMoveToNextPage { get { return _isReady; } }

        /// <see cref="WizardPageBase.CanMoveToPrevPage"/>
        public override bool CanMoveToPrevPage { get { return _isReady; } }

        /// <see cref="LoadFirmwareWizardPage.SkipBackward"/>
        public override bool SkipBackward { get { return true; } }

        /// <summary>
        /// Set only after STORE succeeds, so navigation stays off after a failure or cancel.
        /// </summary>
        private bool _isReady;

        /// <see cref="WizardPageBase.OnResetPage"/>
        public override void OnResetPage()
        {
            // Before, together with FlashProgrammed set to false, means the reconnect page sees no
            // stored firmware until StoreSystem succeeds.
            Context.StoringPhase = LoadFirmwareContext.StorePhase.Before;
            Context.FlashProgrammed = false;
            Description = LocalResources.StringTable.MsgStoringSystemSoftware;
            __TextBox.Text = string.Empty;
            _isReady = false;
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CanMoveToPrevPage");
        }

        #region Page Activation
        bool _oldDisplayReadyAtTheEnd;

        /// <see cref="WizardPageBase.OnActivatePage"/>
        public override void OnActivatePage()
        {
            OnResetPage();

            CancelableOperation.UIHelper = this;
            // Saved here and restored in OnDeactivatePage, so other pages keep their own setting.
            _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
            CancelableOperation.DisplayReadyAtTheEnd = false;
            CancelableOperation.Progress = Progress;
            Progress.MessageLogged += OnMessageLogged;

            // Queued so activation completes before the blocking store starts.
            Dispatcher.BeginInvoke(new Action(StoreSystem));
        }

        /// <see cref="WizardPageBase.OnDeactivatePage"/>
        public override void OnDeactivatePage()
        {
            Progress.MessageLogged -= OnMessageLogged;
            CancelableOperation.Progress = null;
            CancelableOperation.UIHelper = null;

            CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
        }
        #endregion

        void StoreSystem()
        {
            // Store
            __TextBox.AsyncAppendMessage(LocalResources.StringTable.MsgStoringInEPROM___);

            Description = LocalResources.StringTable.MsgStoringInEPROM___;
            // Cancel stays disabled while STORE runs and is re-enabled in the finally block.
            Wizard.EnableCancelButton = false;

            var oc = new TimeoutCommunicationsContext();
            try
            {
                Progress.IsVisible = true;
                Progress.IsIndeterminate = true;
                ReconnectHelper.IsDumping = true;

                // During marks a store in progress; the finally block always moves it to After,
                // even on failure or cancel, so the reconnect page may then run NEW ALL.
                Context.StoringPhase = LoadFirmwareContext.StorePhase.During;
                oc.InitTimeout(StoreTimeoutMS);
                CancelableOperation.ExecuteInThread(oc0 =>
                {
                    bool ok = STORE.Execute(Connection.CommandQueue, oc0);
                    // oc is the same context passed in as oc0, so its IsExpired tells a timeout
                    // apart from a plain failure.
                    __TextBox.AsyncAppendMessage((ok ? LocalResources.StringTable.StrDone : (oc.IsExpired ? LocalResources.StringTable.StrTimedOut : Jalvador.SharedLibrary.Properties.Localizable.StrFailed)) + "\n");
                    if (ok)
                    {
                        Context.FlashProgrammed = true;
                        // If we've been in boot mode and get a store, write runsystem
                        if (Connection.CommandQueue.IsInBootMode)
                        {
                            Context.WasInBootMode = true;
                            __TextBox.AsyncAppendMessage("\n");
                            Connection.WriteDataAndWaitForTerminator("RUN_SYSTEM", oc0, new[] { "RUN_SYSTEM" });
                        }
                        else
                        {
                            // Outside boot mode there is only a fixed half-second pause before
                            // moving on.
                            System.Threading.Thread.Sleep(500);
                        }
                        Context.InBootMode = false;
                    }
                    else
                    {
                        // The failure message falls back to a generic error. Error number 142
                        // selects the message naming the product, and any other error uses the
                        // controller's own text. Throwing passes the message to the outer catch.
                        var err = Jalvador.SharedLibrary.Properties.Localizable.StrError;
                        if (oc0.Error != null)
                        {
                            if (oc0.Error.ErrorNumber == 142)
                            {
                                err = string.Format(LocalResources.StringTable.ErrFirmwareNotForXController, Context.ProductName);
                            }
                            else
                            {
                                err = oc0.Error.ErrorString;
                            }
                        }
                        throw new ApplicationException(err);
                    }
                }, oc, 0);

                _isReady = true;
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
            catch (Exception ex)
            {
                __TextBox.AsyncAppendMessage("\n" + ex.Message + "\n");
                // A user cancel returns without recording an error or going to the finish page;
                // the finally block still runs.
                if (ex.GetType() == typeof(CancelableOperationException))
                {
                    return;
                }

                // Stored as the general error so that ShowFinalResult on the reconnect page shows
                // it instead of a success result.
                Context.GeneralError = ex.Message;
                MPErrorReport.ReportError(Wizard, LocalResources.StringTable.TitleLoadSystemSoftware, ex);
            }
            finally
            {
                Wizard.EnableCancelButton = true;
                Progress.IsVisible = false;
                Context.StoringPhase = LoadFirmwareContext.StorePhase.After;
            }

            // Move to finish
            Wizard.GotoFinishPage();
        }
    }
}
