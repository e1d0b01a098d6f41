/*
 * Finishes the import. Activating the page stores the data at once through DoStore, and the
 * navigation properties then follow the stored Result and the error state. When only one profile
 * is allowed, a successful store closes the dialog; otherwise Finish restarts the wizard at its
 * first page for another profile.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.EtherCATLib.Models;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageFinish.xaml
    /// </summary>
    public partial class PageFinish : PageBase
    {
        public PageFinish(WizardDialog parent, bool isEC_EXTENDMode)
            : base(SharedLibrary.Properties.Localizable.StrDone, isEC_EXTENDMode ? Properties.Localizable.StrStoreImportedDataToEC_EXTENDFile : Properties.Localizable.StrStoreObjectDictionaryData, parent)
        {
            InitializeComponent();

            parent.Finish += OnWizardFinish;
            // In EC_EXTEND mode the button reads import another profile or finish, depending on
            // AllowMultipleProfiles; in dictionary mode it reads import another dictionary.
            FinishButtonText = isEC_EXTENDMode ? Context.AllowMultipleProfiles ? Properties.Localizable.StrImportAnotherProfile : SharedLibrary.Properties.Localizable.StrFinish : Properties.Localizable.StrImportAnotherDictionary;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            DoStore();

            if (Context.HasError == false && Context.AllowMultipleProfiles == false)
                (Wizard as Window).DialogResult = true;
        }

        public override bool HasExtraButton
        {
            get
            {
                return false;
            }
            set
            {
                base.HasExtraButton = value;
            }
        }

        /// <summary>
        /// Denotes whether it's possible to move to previous page
        /// </summary>
        public override bool CanMoveToPrevPage
        {
            // Going back is only offered after a failure that left no result.
            get { return Context.HasError && string.IsNullOrEmpty(Context.Result); }
        }

        /// <summary>
        /// Denotes whether it's possible to move to next page
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get { return Context.HasError == false && string.IsNullOrEmpty(Context.Result) == false; }
            // Assignments are ignored; the value always comes from the context.
            set { }
        }

        private void OnWizardFinish(object sender, EventArgs e) 
        {
            if (Context.AllowMultipleProfiles)
            {
                Wizard.SetCurrentPage(Wizard.Pages.First(), true);
            }
            else
            {
                (Wizard as Window).DialogResult = true;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            (Wizard as Window).DialogResult = true;
            // The dialog result is set before the stored open-target action runs.
            Context.ExecuteOpenTargetAction();
        }
    }
}
