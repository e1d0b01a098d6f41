using System;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Wizard page to check if controller is locked
    /// and to unlock controller if it is.
    /// </summary>
    public partial class LoadFirmwareWizardPage_UnlockController : LoadFirmwareWizardPage
    {
        #region Constructor

        /// <summary>
        /// Constructs instance.
        /// </summary>
        /// <param name="dlg">The wizard dialog window that contains this wizard page.</param>
        public LoadFirmwareWizardPage_UnlockController(WizardDialog dlg)
            : base(LocalResources.StringTable.TitleUnlockController,
                   LocalResources.StringTable.MsgControllerIsLocked, dlg)
        {
            InitializeComponent();
            // CanMoveToNextPage depends on the lock control's CanStoreCode, so the page must relay
            // the control's change notifications or the Unlock button would never enable.
            __lockCode.PropertyChanged += OnLockCodePropertyChanged;
        }

        /// <summary>
        /// Constructs instance without a wizard dialog.
        /// </summary>
        public LoadFirmwareWizardPage_UnlockController()
        {
            InitializeComponent();
            // Same hookup as the other constructor; without it the Unlock button stays disabled
            // whatever is typed.
            __lockCode.PropertyChanged += OnLockCodePropertyChanged;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles LockCode PropertyChanged events.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnLockCodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanStoreCode affects navigation; other property changes from the lock control
            // are ignored.
            if (e.PropertyName == @"CanStoreCode")
            {
                this.NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        #endregion // Event Handlers

        #region WizardPageBase Overrides

        /// <summary>
        /// Called by wizard when page is activated
        /// </summary>
        public override void OnActivatePage()
        {
            string lockHint = string.Empty;

            //By default password will be clear so the text can be shown.
            __lockCode.LockMode = false;

            // The cast assumes the wizard context always holds a Controller; any other type throws
            // here.
            Controller controller = (Controller)Context.Controller;
            try
            {
                // With static data the controller object reads the hint itself; without it the raw
                // LOCK query is sent on the command queue instead.
                if (controller.StaticData != null)
                {
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        lockHint = controller.GetLockCode(oc);
                    }, new SimpleCommunicationsContext(), 500);
                }
                else
                {
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        string lockCode = string.Empty;
                        // A failed query becomes an ApplicationException carrying the device error
                        // text, so the catch below shows it as the hint.
                        if (LOCK.ExecuteGetLockCode(controller.CommandQueue, out lockCode, oc) == false)
                        {
                            throw new ApplicationException(oc.Error.ErrorString);
                        }

                        lockHint = lockCode;
                    }, new SimpleCommunicationsContext(), 500);
                }
            }
            catch (ApplicationException e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message, e);
                // The error text is shown in place of the hint so the user sees why no hint is
                // available.
                lockHint = e.Message;
            }
            
            // An empty hint in direct mode is replaced by an explanatory message rather than
            // leaving the hint blank.
            if (string.IsNullOrEmpty(lockHint) && controller.ConnectionState == ConnectionState.ConnDirect)
            {
                lockHint = LocalResources.StringTable.MsgNotAvailableInDirectMode;
            }

            __lockCode.LockHint = lockHint;

            // Always start with a blank lock code box
            __lockCode.ClearCode();

            base.OnActivatePage();
            // Re-raised after ClearCode because the blank box normally makes CanStoreCode false
            // and the button state must match.
            NotifyPropertyChanged(@"CanMoveToNextPage");
        }

        /// <summary>
        /// Called by wizard when the next button is pressed.
        ///
        /// Stores the entered lock code and unlocks the controller with it.
        /// If the code cannot be stored or the unlock fails then the wizard can't progress.
        /// </summary>
        /// <returns>True if the next page can be navigated to, or false to abort the page navigation.</returns>
        public override bool OnNextPage()
        {
            Controller controller = (Controller)Context.Controller;
            try
            {
                // StoreCode returning false keeps the wizard on this page without contacting the
                // controller.
                if(__lockCode.StoreCode() == false)
                {
                    return false;
                }

                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(LocalResources.StringTable.StrUnlockingController);
                    // The first argument false asks LockController to unlock using the entered
                    // code.
                    controller.LockController(false, __lockCode.LockCode, oc);
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                // A user cancel ends navigation silently; any other failure is reported, and both
                // keep the wizard on this page.
                if (ex.IsCancel() == false)
                {
                    MPErrorReport.ReportError(Wizard, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                }
                return false;
            }
            if (PagePassed != null)
            {
                // Raised only after a successful unlock; the wizard uses it to remove this page.
                PagePassed(this, EventArgs.Empty);
            }
            return true;
        }

        /// <summary>
        /// Gets/Sets the next button on the wizard for the page should say,
        /// Next or Finish
        /// </summary>
        public override string NextButtonText
        {
            get
            {
                return LocalResources.StringTable.StrUnlock;
            }
            // The button text is fixed, so assignments are ignored.
            set
            {

            }
        }

        /// <summary>
        /// Gets whether the wizard can move onto the next page.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                // Guards against a query before InitializeComponent has created the lock control.
                if (__lockCode == null) return false;
                return __lockCode.CanStoreCode;
            }
        }

        /// <summary>
        /// Gets/Sets the text to display in the wizard prompt area.
        /// </summary>
        public override string PromptText
        {
            get
            {
                return LocalResources.StringTable.StrPressUnlockToUnlockController;
            }
            // The prompt is fixed, so assignments are ignored.
            set
            {

            }
        }

        #endregion // Overrides

        #region Public events

        /// <summary>
        /// Hook to register for when the wizard page has been passed
        /// </summary>
        public event EventHandler PagePassed;

        #endregion // Public events
    }
}
