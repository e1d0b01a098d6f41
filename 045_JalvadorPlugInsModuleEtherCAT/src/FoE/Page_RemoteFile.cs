/*
 * Collects the device-side file name and an optional password for the transfer, sharing the
 * wizard's SendFileContext. The name is bound to the context, while the password is copied by hand
 * when the page opens and when Next is pressed. Next is allowed only while a remote name is set.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// Interaction logic for Page_RemoteFile.xaml
    /// </summary>
    public partial class Page_RemoteFile : SharedLibrary.WizardPageBase
    {
        public Page_RemoteFile( SharedLibrary.WizardDialog parent, bool isSend )
        : base( Properties.Localizable.StrRemoteFile, isSend ? Properties.Localizable.StrSpecifyFileNameForTheFileToSendOnTheDevice : Properties.Localizable.StrSpecifyTheFileNameOfTheFileToTransferFromTheDevice, parent )
        {
            DataContext = parent.DataContext;
            // Assumes the wizard's DataContext is a SendFileContext, because a null one throws
            // here. The subscription lets the Next button follow the remote name as it is typed.
            Context.PropertyChanged += OnContextPropertyChanged;
            this.InitializeComponent();
        }

        private void OnContextPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "RemoteFileName" )
                NotifyPropertyChanged( "CanMoveToNextPage" );
        }

        private SendFileContext Context { get { return this.DataContext as SendFileContext; } }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // WPF's PasswordBox.Password is not a dependency property and cannot be bound, so it
            // is copied in here and copied back out in OnNextPage.
            __pswrdBox.Password = Context.Password;
        }

        public override bool OnNextPage()
        {
            // Saved before the base call so the context holds the typed password when the wizard
            // leaves the page.
            Context.Password = __pswrdBox.Password;
            return base.OnNextPage();
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return Context != null && !string.IsNullOrEmpty( Context.RemoteFileName );
            }
        }
    }
}
