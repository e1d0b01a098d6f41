/*
 * The last wizard page, which runs the transfer as soon as it is shown and then replaces its
 * content with the success text or the error message. It handles the wizard's Finish event to
 * close the dialog with a true result. It also blocks Back, so a transfer that has started cannot
 * be stepped back from.
 */
using System;
using System.Windows;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// Interaction logic for Page_Transmit.xaml
    /// </summary>
    public partial class Page_Transmit : SharedLibrary.WizardPageBase
    {
        public Page_Transmit( SharedLibrary.WizardDialog parent, bool isSend )
        : base( Properties.Localizable.StrTransmit, isSend ? Properties.Localizable.StrSendingFileToDevice_ : Properties.Localizable.StrReceivingFileFromDevice_, parent )
        {
            DataContext = parent.DataContext;
            // Finish closes the dialog with DialogResult true, whatever the outcome of the
            // transfer.
            parent.Finish += OnFinish;
            this.InitializeComponent();
        }

        private void OnFinish( object sender, EventArgs e )
        {
            Wizard.DialogResult = true;
        }

        private SendFileContext Context
        {
            get
            {
                return this.DataContext as SendFileContext;
            }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // Queued on the dispatcher instead of called directly, so OnActivatePage returns and
            // the page is shown before the transfer starts.
            Dispatcher.BeginInvoke( new Action( DoTransmit ) );
        }

        public override bool CanMoveToPrevPage
        {
            get
            {
                return false;
            }
        }

        private void DoTransmit()
        {
            try
            {
                Context.TransmitFile();
                Content = Properties.Localizable.StrFileTransmittedSuccessfully_;
            }
            catch (Exception ex)
            {
                // Any failure shows the exception message as the page content instead of
                // propagating.
                Content = ex.Message;
            }
        }
    }
}
