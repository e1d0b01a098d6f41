/*
 * Lets the user pick the PC-side path for a file transfer and stores it in the SendFileContext
 * that the wizard shares as its DataContext. One page serves both directions: an open dialog is
 * shown when the context is sending, and a save dialog otherwise. The picker opens by itself when
 * the page is shown with no path yet, and again on each Browse click. The wizard can move on only
 * once a path is set.
 */
using System;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// Interaction logic for Page_LocalFile.xaml
    /// </summary>
    public partial class Page_LocalFile : SharedLibrary.WizardPageBase
    {
        /// <summary>
        /// Passed unchanged to the constructors of both the open and the save dialog.
        /// </summary>
        private const string _foe = "FOE";

        public Page_LocalFile( SharedLibrary.WizardDialog parent, bool isSend )
        : base( Properties.Localizable.StrLocalFile, isSend ? Properties.Localizable.StrBrowseForFileToSendToDevice : Properties.Localizable.StrSelectWhereToStoreTheFileOnThePC, parent )
        {
            // Copied before InitializeComponent so the XAML bindings see the shared context from
            // the start.
            DataContext = parent.DataContext;
            this.InitializeComponent();
        }

        private SendFileContext Context { get { return this.DataContext as SendFileContext; } }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // Assumes DataContext is a SendFileContext. A path chosen earlier, for example when
            // coming back with Back, is not asked for again.
            if ( string.IsNullOrEmpty( Context.LocalFileName ) )
            {
                GetFileName();
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return Context != null && !string.IsNullOrEmpty( Context.LocalFileName );
            }
        }

        public override void OnResetPage()
        {
            base.OnResetPage();
            // Clears the chosen path so the next activation opens the picker again.
            Context.LocalFileName = string.Empty;
        }

        private void OnBrowseClick( object sender, RoutedEventArgs e )
        {
            GetFileName();
        }

        private void GetFileName()
        {
            try
            {
                if ( Context.IsSend )
                {
                    FileOpenDialog dialog = new FileOpenDialog(_foe);
                    dialog.Title = Properties.Localizable.StrSelectFile;
                    if ( !string.IsNullOrEmpty( this.Context.LocalFileName ) )
                        dialog.FileName = this.Context.LocalFileName;
                    // A cancelled or closed dialog (false or null) returns early and leaves the
                    // stored path unchanged.
                    if ( !( dialog.ShowDialog( this.Wizard ) ?? false ) )
                        return;
                    Context.LocalFileName = dialog.FileName;
                }
                else
                {
                    var dialog = new FileSaveDialog(_foe)
                    {
                        Title = Properties.Localizable.StrSelectFile
                    };
                    if ( !string.IsNullOrEmpty( this.Context.LocalFileName ) )
                        dialog.FileName = this.Context.LocalFileName;
                    if ( !( dialog.ShowDialog( this.Wizard ) ?? false ) )
                        return;
                    Context.LocalFileName = dialog.FileName;
                }
                if ( base.CanMoveToNextPage )
                    this.PromptText = DefaultPromptText;
                else
                    this.PromptText = string.Empty;
                // Raised by hand because CanMoveToNextPage is computed from the context. Without
                // it the wizard would not query the value again after the path changes.
                NotifyPropertyChanged( "CanMoveToNextPage" );
            }
            catch( Exception ex )
            {
                // Any exception from the dialogs is logged and swallowed, and the page stays on
                // screen.
                Logger.LogMessage( LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None );
            }
        }
    }
}
