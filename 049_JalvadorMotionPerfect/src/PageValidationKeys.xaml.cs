/*
 * Lets the user generate a batch of validation keys for the current project key type, then copy
 * them or save them to a text file. NumKeys sets how many keys one Generate click asks for.
 * GenerateValidationKeys picks the OEM or user key function and the matching security code from
 * ProjectEncryptor. It fills the observable ValidationKeys list, which the page's list control
 * shows. The list selection drives the copy commands. Save writes the whole list, not just the
 * selection.
 */
#region using directives

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.IO;
using Pelrorix.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

using Jalvador.MotionPerfect.LocalResources;

#endregion

namespace Jalvador.MotionPerfect
{
    #region  Class PageValidationKeys

    public partial class PageValidationKeys : ProjectEncryptWizardPage
    {
        // ValidationKeys
        public uint NumKeys
        {
            // Returns the count that GenerateValidationKeys loops over; it starts at 20.
            get
            {
                return _numKeys;
            }
            set
            {
                // Raises the change notification only on a real change, so bindings are not
                // refreshed when the same number is typed again.
                if (_numKeys != value)
                {
                    _numKeys = value;
                    NotifyPropertyChanged("NumKeys");
                }
            }
        }
        /// <summary>
        /// Exposes only a getter, so the collection instance never changes; generation clears and
        /// refills it, and bindings see the updates through collection-change events.
        /// </summary>
        public ObservableCollection<string> ValidationKeys
        {
            get { return _validationKeys; }
        }

        public PageValidationKeys(WizardDialog wiz, string helpTopic)
            : base(helpTopic, wiz)
        {
            // The DataContext is set before InitializeComponent so the XAML bindings to NumKeys
            // and ValidationKeys resolve against this page when the markup loads.
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// This constructor sets no DataContext and passes no wizard or help topic to the base.
        /// </summary>
        public PageValidationKeys()
        {
            InitializeComponent();
        }

        // Properties
        #region Properties
        public override string Title
        {
            get
            {
                return StringTable.StrValidationKeys;
            }
        }

        public override string Description
        {
            get
            {
                // The wording follows the key type chosen earlier in the wizard: OEM keys get
                // their own text, and every other key type falls back to the user-key text.
                if (this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey)
                    return StringTable.StrGenerateOemValidationKeys;
                else
                    return StringTable.StrGenerateUserValidationKeys;
            }
        }

        private void OnSaveToFile(object sender, RoutedEventArgs e)
        {
            try
            {
                FileSaveDialog fsd = new FileSaveDialog("ValidationKeys");
                fsd.Filter = StringTable.FilterAllFiles;
                fsd.FileName = "ValidationKeys.txt";

                // File.CreateText replaces an existing file of that name. Each key goes on its own
                // line, in list order.
                if (fsd.ShowDialog(this.ProjectEncryptor.MainWindow.Window) == true)
                {
                    using (TextWriter writer = File.CreateText(fsd.FileName))
                    {
                        foreach (string s in this.ValidationKeys)
                        {
                            writer.WriteLine(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the dialog or from file I/O, is shown to the user
                // instead of being thrown out of the click handler.
                MPErrorReport.ReportError(this.ProjectEncryptor.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        private void OnGenerateKeys(object sender, RoutedEventArgs e)
        {
            try
            {
                // Generation runs through CancelableOperation. A CancelableOperationException is
                // swallowed silently below, while any other error is reported.
                CancelableOperation.ExecuteInUIContext((oc) =>
                {
                    GenerateValidationKeys();
                }, 1000);
            }
            catch(CancelableOperationException) { }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this.ProjectEncryptor.MainWindow.Window, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

       
        private void GenerateValidationKeys()
        {
            // The old keys are cleared first, so each click replaces the list rather than adding
            // to it. If no security code is set, the list is left empty.
            ValidationKeys.Clear();
            string code = string.Empty;
            FileEncryptor.GetValidationKeyDelegate pfn = null;

            // If the key type is neither OEM nor user, pfn stays null and code stays empty, so the
            // guard below skips the loop and pfn is never called.
            if (ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey)
            {
                pfn = FileEncryptor.GetOemValidationKey;
                code = this.ProjectEncryptor.OemSecurityCode;
            }
            else if (ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.UserKey)
            {
                pfn = FileEncryptor.GetUserValidationKey;
                code = this.ProjectEncryptor.UserSecurityCode;
            }

            if (!string.IsNullOrEmpty(code))
            {
                // Each pass asks for one new key. A call that returns false adds nothing, so
                // NumKeys = 20 with two failed calls leaves 18 keys.
                for (uint k = 0; k < NumKeys; k++)
                {
                    StringBuilder sb = new StringBuilder(256);
                    // The builder's capacity is passed as the buffer size the key function may
                    // write into.
                    if (pfn(sb, (uint)sb.Capacity, code, null))
                    {
                        ValidationKeys.Add(sb.ToString());
                    }
                    sb = null;
                }
            }
        }

        private uint _numKeys = 20;

        ObservableCollection<string> _validationKeys = new ObservableCollection<string>();
        #endregion


        #region Commands. Static

        static public RoutedUICommand Cmd_SelectAll = new RoutedUICommand(StringTable.CmdSelectAll, "Cmd_SelectAll", typeof(PageValidationKeys));
        static public RoutedUICommand Cmd_Copy = new RoutedUICommand(StringTable.CmdCopy, "Cmd_Copy", typeof(PageValidationKeys));

        private void Cmd_SelectAll_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            __listKeys.SelectAll();
        }

        private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled only while at least one key is selected.
            e.CanExecute = (this.__listKeys.SelectedItems != null) && (this.__listKeys.SelectedItems.Count > 0);
        }

        private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            bool newLine = false;
                // Joins the selected keys with CRLF and adds no trailing break: selecting "A" and
                // "B" gives "A\r\nB".
                foreach (var v in this.__listKeys.SelectedItems.OfType<string>())
            {
                if (newLine)
                    sb.Append("\r\n");

                newLine = true;
                sb.Append(v);
            }
            ClipboardHelper.SafeSetText(sb.ToString());
        }

        #endregion
    }
    #endregion
}
