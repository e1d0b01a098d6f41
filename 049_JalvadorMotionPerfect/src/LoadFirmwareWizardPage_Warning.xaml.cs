/*
 * Two firmware-load wizard pages. The warning page only hands its title and description strings to
 * the wizard base page. Each time the confirm page is activated, it asks the wizard context to
 * validate the firmware file. A non-empty message keeps Next disabled and the prompt hidden until
 * ConfirmationDone is set; an empty message lets the user go on at once. NeedsConfirmation and
 * ConfirmationDone share one rule: Next is allowed when no confirmation is needed or it has been
 * given.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for LoadFirmwareWizardPage_Warning.xaml
	/// </summary>
	public partial class LoadFirmwareWizardPage_Warning : LoadFirmwareWizardPage
    {
        public LoadFirmwareWizardPage_Warning(WizardDialog dlg)
			: base(StringTable.StrWarning, StringTable.StrReadCarefully, dlg)
		{
			InitializeComponent();
		}

        /// <summary>
        /// Builds the page without a dialog or title and description strings, running only the XAML
        /// setup.
        /// </summary>
        public LoadFirmwareWizardPage_Warning()
        {
            InitializeComponent();
        }
	}

    public partial class LoadFirmwareWizardPage_Confirm : LoadFirmwareWizardPage
	{
        private string _bodyText = string.Empty;
        private bool _needsConfirmation = false;
        private bool _confirmationDone = false;

		public LoadFirmwareWizardPage_Confirm(WizardDialog dlg)
			: base(StringTable.StrConfirm, StringTable.StrConfirmLoadFirmwareDescription, dlg)
		{
			InitializeComponent();
		}

        public string BodyText
        {
            get
            {
                return _bodyText;
            }
            set
            {
                // Notification is raised only on a real change, so assigning the same text again
                // leaves bindings untouched.
                if (_bodyText != value)
                {
                    _bodyText = value;
                    NotifyPropertyChanged("BodyText");
                    return;
                }
            }
        }

        public override bool SkipBackward
        {
            get
            {
                return true;
            }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // Check if the folder contains a file ready to be loaded
            bool expectTISeries;
            // A null or empty message means the file passed validation.
            var message = Context.ValidateFile(out expectTISeries);

            // If the folder contains invalid file, warn the user
            if (!string.IsNullOrEmpty(message))
            {
                NeedsConfirmation = true;
                BodyText = string.Format(StringTable.StrFimwareLoadConfirmation_Warning, message);
                // Set explicitly because the NeedsConfirmation setter above still sees the
                // previous ConfirmationDone; if that was true from an earlier visit, Next would
                // stay enabled until the reset below.
                CanMoveToNextPage = false;
            }
            // Otherwise allow continue
            else
            {
                NeedsConfirmation = false;
                BodyText = StringTable.StrFimwareLoadConfirmation;
            }
            // Resetting last makes every activation start unconfirmed; when the flag was already
            // false its setter does nothing, so the state set above stands.
            ConfirmationDone = false;
        }

        public bool NeedsConfirmation
        {
            get
            {
                return _needsConfirmation;
            }
            // Unlike the ConfirmationDone setter, this recomputes the Next and prompt state on
            // every assignment, even when the value is unchanged, using the current
            // ConfirmationDone.
            private set
            {
                if (_needsConfirmation != value)
                {
                    _needsConfirmation = value;
                    NotifyPropertyChanged("NeedsConfirmation");
                }

                if (CanMoveToNextPage = !_needsConfirmation || ConfirmationDone)
                    PromptText = DefaultPromptText;
                else
                    PromptText = string.Empty;
            }
        }

        public bool ConfirmationDone
        {
            get
            {
                return _confirmationDone;
            }
            set
            {
                if (_confirmationDone != value)
                {
                    _confirmationDone = value;
                    NotifyPropertyChanged("ConfirmationDone");

                    // Assigns and tests at once: clearing the confirmation disables Next and hides
                    // the prompt again, unless no confirmation is needed.
                    if (CanMoveToNextPage = !_needsConfirmation || _confirmationDone)
                        PromptText = DefaultPromptText;
                    else
                        PromptText = string.Empty;
                }
            }
        }
    }
}
