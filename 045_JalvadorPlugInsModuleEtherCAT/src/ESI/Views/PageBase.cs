/*
 * Serves as the shared base for the ESI import wizard pages. It takes the wizard's data context as
 * an ESIImportContext and drives an extra button that toggles between simple and advanced mode.
 * DoStore is the single entry for storing: it clears the previous outcome, then either writes an
 * EC_EXTEND profile (to a file the user picks, or into the open project) or stores the object
 * dictionary. The result, the error text and an optional open-target action are left on the
 * context for the pages to show, and the navigation properties are re-announced afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    public class PageBase : WizardPageBase, IHelp
    {
        public PageBase(string title, string description, WizardDialog parent) 
            : base(title, description, parent)
        {
            // The page shares the wizard's data context, so every page reads and writes the same
            // ESIImportContext. That context must already be set here, because Context is
            // dereferenced a few lines below.
            DataContext = (parent as FrameworkElement).DataContext;
            
            HasExtraButton = true;

            UpdateExtraButtonText();

            Context.PropertyChanged += OnContextPropertyChanged;
        }

        void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two context properties that affect the extra button are handled; any other
            // notification is ignored.
            switch (e.PropertyName)
            {
                case "IsSimpleMode":
                    UpdateExtraButtonText();
                    break;

                case "SimpleModeSupported":
                    // Hides the mode toggle when the context does not support simple mode.
                    HasExtraButton = Context.SimpleModeSupported;
                    break;
            }
        }

        protected void UpdateExtraButtonText()
        {
            // The label names the mode the button switches to: in simple mode it reads advanced
            // mode, otherwise simple mode, including when no context is set.
            ExtraButtonText = Context != null && Context.IsSimpleMode ? Properties.Localizable.StrAdvancedMode : Properties.Localizable.StrSimpleMode;
        }

        public override void OnExtraAction()
        {
            // Only flips the flag; the button is relabelled when the context reports IsSimpleMode
            // through the handler above.
            if (Context != null)
                Context.IsSimpleMode = !Context.IsSimpleMode;
        }

        protected void InitAutoCompleteBox(AutoCompleteTextBox element, System.Collections.Generic.IEnumerable<string> suggestions)
        {
            // Suggestions are copied into the box's own list, replacing any earlier ones, and then
            // refreshed at once without animation so filtering works on the new set.
            element.EnableFiltering = true;
            element.ItemsStyle = null;
            element.AutoSuggestionList.Clear();
            foreach (var suggestion in suggestions)
                element.AutoSuggestionList.Add(suggestion);
            element.UpdateSuggestions(forceUpdate: true, animate: false);
        }

        protected void InitAutoCompleteBox(ComboBox element, System.Collections.Generic.IEnumerable<string> suggestions)
        {
            // The combo box overload binds the sequence directly instead of copying it.
            element.ItemsSource = suggestions;
        }

        /// <summary>
        /// Data context
        /// </summary>
        public ESIImportContext Context { get { return DataContext as ESIImportContext; } }


        /// <summary>
        /// Stores data in associated dictionary
        /// </summary>
        private void StoreDictionary()
        {
            Context.StoreDictionary();
        }

        
        /// <summary>
        /// Stores profile file.
        /// </summary>
        private void StoreProfile()
        {
            // In the project branch the name stays empty and is passed to Context.StoreProfile as
            // is.
            var fileName = string.Empty;
            IProjectItem ec_extend = null;
            // True when there is no project, or when the project reports IsProject as false; in
            // that case the profile goes to a file the user picks, otherwise it goes into the
            // project.
            var isProject = Context.Project == null || Context.Project.IsProject == false;
            var ec_extendProject = false;

            if (isProject)
            {
                fileName = GetFileName(Context.Device.ProductNameUpperCaseEscaped);

                if (string.IsNullOrEmpty(fileName))
                    return;
            }
            else
            {
                // Looked up before storing, so that the result message can tell a newly added
                // EC_EXTEND item from a merge into an existing one.
                ec_extend = Context.Project.FindItemByName<EC_EXTENDItem>("EC_EXTEND");

                ec_extendProject = ec_extend != null;
            }

            Context.StoreProfile(fileName);
            
            if (isProject)
            {
                Context.Result = string.Format(Properties.Localizable.StrFileSuccessfullySavedTo_0_, fileName);
                // The open action shows the saved file selected in Explorer by passing "/select,
                // <path>".
                Context.OpenTargetAction = () => {
                    var arguments = string.Format("/select, {0}", fileName);
                    System.Diagnostics.Process.Start("explorer.exe", arguments);
                };
            }
            else
            {
                if (ec_extendProject == false)
                {
                    Context.Result = Properties.Localizable.StrEC_EXTENDFileSuccessfullyAddedToTheProject;
                }
                else
                {
                    Context.Result = string.Format(Properties.Localizable.StrMergeOf_0_FileWasSuccessful_, Context.Device.ProfileName);
                }
                Context.OpenTargetAction = () => {
                    // The editor is opened on the item found before storing; when none was found
                    // the item added by storing is looked up.
                    IProjectItem target = ec_extend ?? Context.Project.FindItemByName<EC_EXTENDItem>("EC_EXTEND");
                    Context.Project.MainWindow.OpenDefaultEditor(target, true);
                };
            }
        }

        /// <summary>
        /// Gets file name.
        /// </summary>
        /// <param name="productName"></param>
        /// <returns></returns>
        private string GetFileName(string productName)
        {
            // The suggested name is built from the device's ProductNameUpperCaseEscaped; for
            // example, ABC gives EC_EXTEND_ABC.txt.
            var fileSaveDialog = new FileSaveDialog("txt") 
            { 
                Title = Properties.Localizable.StrSelectFile,
                Filter = ESIImportContext.ResultFileNameFilter,
                FileName = $"EC_EXTEND_{productName}.txt",
                FilterIndex = 0,
                DefaultExt = "txt"
            };

            if (fileSaveDialog.ShowDialog(Wizard) == true)
            {
                return fileSaveDialog.FileName;
            }

            // Cancelling the dialog throws instead of returning, which unwinds StoreProfile;
            // DoStore catches it as a cancellation.
            throw new OperationCanceledException();
        }

        /// <summary>
        /// Common store method
        /// </summary>
        protected void DoStore()
        {
            try
            {
                // Clearing the result, the error and the open action first keeps an earlier run's
                // outcome from being shown or opened after this one.
                Context.Result = Context.LastError = string.Empty;
                Context.OpenTargetAction = null;

                if (Context.IsEC_EXTENDMode)
                    StoreProfile();
                else
                    StoreDictionary();
            }
            catch (Exception ex1)
            {
                Context.LastError = ex1.Message;
                // The message is kept in LastError in every case, but a cancellation returns
                // without an error report.
                if (ex1.IsCancel()) return;
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex1);
            }
            finally
            {
                // Runs after success, failure or cancel, so pages whose navigation depends on
                // Result and the error state refresh their buttons.
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
                NotifyPropertyChanged(nameof(CanMoveToPrevPage));
            }
        }

        #region Interface IHelp

        /// <summary>
        /// A help keyword
        /// </summary>
        public override string HelpKeyword
        {
            get { return @"MotionPerfect/EtherCAT_ESI_Import"; }
        }

        /// <summary>
        /// Supports online help
        /// </summary>
        public override bool SupportsHelp
        {
            get { return true; }
        }

        #endregion
    }
}
