/*
 * Wizard page for choosing the device profile, or, outside EC_EXTEND mode, the object dictionary
 * to import. Its Next button reads as the create operation when the wizard is creating a new
 * device. Switching to simple mode while another page is active jumps the wizard forward through
 * Wizard.SetCurrentPage. Leaving the page forward applies boot mailbox and mailbox size settings
 * to the device, and the move is cancelled if that fails.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Shared = Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageProfile.xaml
    /// </summary>
    public partial class PageProfile : PageBase
    {
        /// <summary>
        /// The constructor flag picks the page title and subtitle; the context's IsEC_EXTENDMode
        /// later drives the button text and navigation rules.
        /// </summary>
        public PageProfile(WizardDialog parent, bool isEC_EXTENDMode) : base(isEC_EXTENDMode ? Localizable.StrProfile : Shared.Localizable.StrDevice, isEC_EXTENDMode ? Localizable.StrSetupProfile : Localizable.StrSelectTheDeviceObjectDictionaryToImport, parent)
        {
            // Need to call UpdateNextButtonText before InitializeComponent() first (no data is available at this time point)
            UpdateNextButtonText();

            InitializeComponent();

            // Only IsSimpleMode changes are handled, so after construction the button text follows
            // that flag alone.
            Context.PropertyChanged += OnContextPropertyChanged;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.IsSimpleMode) && Context != null && Context.IsSimpleMode && !Wizard.IsStartPage)
            {
                // Proceed to the "Create" page
                Wizard.SetCurrentPage(this, true);
            }

            if (e.PropertyName == nameof(Context.IsSimpleMode))
            {
                UpdateNextButtonText();
            }
        }

        private void UpdateNextButtonText()
        {
            // Create title when not in EC_EXTEND mode or when in simple mode; the default text
            // when there is no context or in EC_EXTEND full mode.
            if (Context != null && (!Context.IsEC_EXTENDMode || Context.IsSimpleMode))
            {
                // This wizard is for creating a new device
                NextButtonText = Context.CreateOperationTitle;
            }
            else
            {
                NextButtonText = DefaultNextButtonText;
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                // Requires a loaded device; outside EC_EXTEND mode it also needs an active
                // dictionary, so importing cannot proceed with no dictionary chosen.
                return
                    base.CanMoveToNextPage &&
                    (Context != null && Context.Device != null) &&
                    (Context.IsEC_EXTENDMode || (Context.Device.ActiveDictionary) != null);
            }
            set
            {
                base.CanMoveToNextPage = value;
            }
        }

        private void OnCopyDictionaryClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Context.CopyDictionaryToClipboard();
                // The confirmation only appears if the copy did not throw; a thrown exception goes
                // to the error report instead.
                MPMessageBox.Show(MPMessageBox.Outlook.Information, sender, Shared.Localizable.StrCopyToClipboard, Localizable.StrObjectDictionaryHasBeenCopiedToClipboardSuccessfully_, true);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(sender, Shared.Localizable.StrError, ex);
            }
        }

        public override bool OnNextPage()
        {
            try
            {
                // With no context or device there is nothing to apply, and navigation goes
                // straight to the base behaviour.
                if (Context != null && Context.Device != null)
                {
                    // The boot mailbox is added or removed on every forward move, so toggling
                    // GenerateBootConfig and passing the page again keeps the device in step.
                    if (Context.GenerateBootConfig)
                    {
                        Context.Device.AddBootMBox();
                    }
                    else
                    {
                        Context.Device.RemoveBootMBox();
                    }

                    // Update MailboxSize of all upload/download syncManagers where there are no entries configured
                    foreach (SyncManager sm in Context.Device.SyncManagers)
                    {
                        sm.UpdateMailboxSize();
                    }
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, Shared.Localizable.StrError, ex);
                // Returning false keeps the wizard on this page after a failed update; the base
                // move runs only on success.
                return false;
            }
            return base.OnNextPage();
        }
    }
}
