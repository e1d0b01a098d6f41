/*
 * Polls the controller's memory card while this page is shown, and keeps the Next button disabled
 * until the user confirms whenever a card is found or the check reports a message. OnActivatePage
 * clears both flags, runs one check on a worker thread, then starts a dispatcher timer that queues
 * CheckMemoryCard on an AsyncActionHelper every tick unless the helper is busy. CheckMemoryCard
 * sets NeedsConfirmation, the icon and the message. NeedsConfirmation and ConfirmationDone both
 * re-raise CanMoveToNextPage and recompute the prompt. OnDeactivatePage stops the timer and drops
 * the helper, and OnNextPage raises PagePassed so the wizard can remove the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Wizard page to check for inserted SD Card
    /// </summary>
    public partial class LoadFirmwareWizardPage_SDCardCheck : LoadFirmwareWizardPage
    {
        #region Fields
        /// <summary>
        /// Used both as the timer interval and as the last argument of the first ExecuteInThread
        /// check in OnActivatePage.
        /// </summary>
        private const int UPDATE_SDCARD_MILLISECONDS = 500;
        /// <summary>
        /// Stays the warning icon until the first check sets an icon.
        /// </summary>
        private ResourceKey _currentImageKey = WizardPageBase.IconWarningKey;
        private bool _confirmationDone = false;
        private bool _needsConfirmation = false;
        private string _memoryCardMessage = string.Empty;
        private readonly DispatcherTimer _timerPeriodicUpdate = new DispatcherTimer();
        private AsyncActionHelper _sdCardPollHelper = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs instance of the page.
        /// </summary>
        /// <param name="dlg">The wizard dialog window that contains this wizard page.</param>
        public LoadFirmwareWizardPage_SDCardCheck(WizardDialog dlg)
            : base(Jalvador.SharedLibrary.Properties.Localizable.StrSDCard, Jalvador.MotionPerfect.LocalResources.StringTable.StrMakeSureSDCardNotInserted, dlg)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructs instance of the page without a wizard dialog.
        /// </summary>
        public LoadFirmwareWizardPage_SDCardCheck()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        public bool ConfirmationDone
        {
            get
            {
                return _confirmationDone;
            }
            set
            {
                // Change events fire only on a real change, so re-setting the same value does not
                // refresh the Next button or the prompt.
                if (value != _confirmationDone)
                {
                    _confirmationDone = value;
                    NotifyPropertyChanged("ConfirmationDone");
                    NotifyPropertyChanged("CanMoveToNextPage");
                    UpdatePromptText();
                }
            }
        }

        private void UpdatePromptText()
        {
            // Same as "!NeedsConfirmation || ConfirmationDone": the default prompt shows unless a
            // confirmation is still pending, and then it is blanked.
            if (!NeedsConfirmation || (NeedsConfirmation && ConfirmationDone))
            {
                PromptText = DefaultPromptText;
            }
            else
            {
                PromptText = string.Empty;
            }
        }

        /// <summary>
        /// Gets/Sets the image to display in the wizard window (on the left).
        /// </summary>
        public ResourceKey CurrentImageKey
        {
            get
            {
                return _currentImageKey;
            }
            set
            {
                if (_currentImageKey != value)
                {
                    _currentImageKey = value;
                    NotifyPropertyChanged("CurrentImageKey");
                }
            }
        }

        public bool NeedsConfirmation
        {
            get
            {
                return _needsConfirmation;
            }
            set
            {
                if (value != _needsConfirmation)
                {
                    _needsConfirmation = value;
                    NotifyPropertyChanged("NeedsConfirmation");
                    NotifyPropertyChanged("CanMoveToNextPage");
                    UpdatePromptText();
                }
            }
        }

        #endregion

        #region WizardPageBase Overrides
        /// <summary>
        /// Called when this page is being activated.
        /// </summary>
        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Both flags are reset on every activation, so a confirmation from an earlier visit
            // does not carry over. After this, one check runs at once rather than waiting for the
            // first timer tick.
            ConfirmationDone = false;
            NeedsConfirmation = false;

            //Check memory card to avoid delay on first polling event
            CancelableOperation.ExecuteInThread((oc) => CheckMemoryCard(oc), 
                new TimeoutCommunicationsContext(Context.Controller.ConnectionSettings.TimeoutCommand * 3),
                UPDATE_SDCARD_MILLISECONDS);
            //off we go to start polling
            StartSDCardPolling();
        }

        /// <summary>
        /// Called when this page is being deactivated.
        /// </summary>
        public override void OnDeactivatePage()
        {
            // Polling stops before the base deactivation, so no further checks are queued once the
            // page is left.
            StopSDCardPolling();

            base.OnDeactivatePage();
        }

        /// <summary>
        /// Check the Memory Card for validity
        /// </summary>
        /// <param name="oc">Communications context</param>
        private void CheckMemoryCard(ICommunicationsContext oc)
        {
            string message = string.Empty;

            bool memoryCardFound = false;
            try
            {
                // Any exception from the check becomes the shown message, which in turn forces a
                // confirmation below.
                message = LoadFirmwareContext.CheckMemoryCard(Controller, Context.InBootMode, out memoryCardFound, oc);

                if (!string.IsNullOrEmpty(message))
                {
                    // The appendix is added only when the check returned a message, never to an
                    // empty result.
                    message += "\r\n\r\n" + Jalvador.MotionPerfect.LocalResources.StringTable.StrSDCardFirmwareWarningAppendix;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                memoryCardFound = false;
            }

            // For example, a card found with an empty message still needs confirmation. No card
            // and an empty message means no confirmation: the message becomes the removed text and
            // the icon turns to information.
            NeedsConfirmation = memoryCardFound || !string.IsNullOrEmpty(message);

            if (!NeedsConfirmation)
            {
                message = Jalvador.MotionPerfect.LocalResources.StringTable.StrMemoryCardHasBeenRemoved;
                CurrentImageKey = WizardPageBase.IconInformationKey;
            }
            else
            {
                CurrentImageKey = WizardPageBase.IconWarningKey;
            }

            MemoryCardMessage = message;
        }

        /// <summary>
        /// Getter/setter for MemoryCardMessage
        /// </summary>
        public string MemoryCardMessage
        {
            get
            {
                return _memoryCardMessage;
            }
            private set
            {
                if (_memoryCardMessage != value)
                {
                    _memoryCardMessage = value;
                    NotifyPropertyChanged("MemoryCardMessage");
                }
            }
        }

        /// <summary>
        /// Determine whether to enable next button
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                // Next is disabled only while a confirmation is needed and not yet given.
                if (NeedsConfirmation && !ConfirmationDone) return false;

                return true;
            }
            set
            {
                // The value is passed to the base, but the getter above ignores it and always
                // derives the result from the two flags.
                base.CanMoveToNextPage = value;
            }
        }

        /// <summary>
        /// Called by wizard when the next button is pressed.
        /// </summary>
        /// <returns>True if the next page can be navigated to, or false to abort the page navigation.</returns>
        public override bool OnNextPage()
        {
            // In CreateLoadFirmwareWizard, the PagePassed handler removes this page from the
            // dialog, so navigation carries on without it.
            if (PagePassed != null)
            {
                PagePassed(this, EventArgs.Empty);
            }

            return true;
        }
        #endregion // Overrides

        #region Public events
        /// <summary>
        /// Hook to register for when the wizard page has been passed
        /// </summary>
        public event EventHandler PagePassed;
        #endregion // Public events

        #region Private Methods
        private void StartSDCardPolling()
        {
            // The handler is removed before being added, so activating the page again does not
            // subscribe it twice and make each tick run two checks.
            _timerPeriodicUpdate.Tick -= this.PeriodicUpdate_Tick;
            _timerPeriodicUpdate.Interval = TimeSpan.FromMilliseconds(UPDATE_SDCARD_MILLISECONDS);
            _timerPeriodicUpdate.Tick += this.PeriodicUpdate_Tick;
            if (false == _timerPeriodicUpdate.IsEnabled)
            {
                _timerPeriodicUpdate.Start();
            }

            // A helper is created only when none exists. StopSDCardPolling sets it back to null,
            // so each activation starts a new helper.
            if (_sdCardPollHelper == null)
            {
                _sdCardPollHelper = new AsyncActionHelper();
                _sdCardPollHelper.Start();            
            }
        }

        private void StopSDCardPolling()
        {
            if (_timerPeriodicUpdate.IsEnabled)
            {
                _timerPeriodicUpdate.Stop();
            }

            if (_sdCardPollHelper != null)
            {
                _sdCardPollHelper.Stop();
                _sdCardPollHelper = null;
            }
        }


        private void PeriodicUpdate_Tick(object sender, EventArgs e)
        {
            // A tick is skipped while the previous check is still running, so slow controller
            // replies do not pile up queued checks.
            if (_sdCardPollHelper.IsBusy) return;

            // The same CheckMemoryCard used for the first check runs here through the helper, with
            // whatever context the helper passes it.
            _sdCardPollHelper.AddAction(new AsyncActionHelper.CancelableAction(CheckMemoryCard));
        }
        #endregion
    }
}
