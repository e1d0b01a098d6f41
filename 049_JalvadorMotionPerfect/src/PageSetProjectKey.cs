/*
 * Wizard page where the user types or pastes a project key. On Wizard.Finish, StoreKey either
 * sends the trimmed key to the controller with the key type or locks it into ProjectEncryptor;
 * _onlyEnterKey decides which. OnActivatePage first detaches StoreKey through OnResetPage and then
 * attaches it, so repeated activation keeps a single subscription. Next is enabled only while the
 * trimmed key text is non-empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSetProjectKey.xaml
    /// </summary>
    public partial class PageSetProjectKey : ProjectEncryptWizardPage
    {
        #region Member

        /// <summary>
        /// When true, Finish locks the key locally through ProjectEncryptor and does not send it to
        /// the controller.
        /// </summary>
        private bool _onlyEnterKey;

        #endregion

        #region Properties

        public bool ShowControllerSecurityCode
        {
            get { return this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.ControllerKey; }
        }

        #endregion

        #region Constructors

        public PageSetProjectKey(WizardDialog wiz, string helpTopic)
            : this(wiz, false, helpTopic)
        {
            InitializeComponent();
        }

        public PageSetProjectKey(WizardDialog wiz, bool onlyEnterKey, string helpTopic)
            : base(StringTable.StrProjectKey, StringTable.StrPleaseEnterControllerKey, helpTopic, wiz)
        {
            _onlyEnterKey = onlyEnterKey;

            InitializeComponent();
        }

        public PageSetProjectKey()
            : base()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public override void OnActivatePage()
        {
            OnResetPage();

            base.OnActivatePage();

            // StoreKey was detached by OnResetPage just above, so this leaves exactly one
            // subscription, however many times the page is activated.
            Wizard.Finish += new EventHandler(StoreKey);
            this.controllerSecurityCode.Text = ProjectEncryptor.ControllerSecurityCode;
            NotifyPropertyChanged("ShowControllerSecurityCode");

            // Key caching is turned off for every key type except ControllerKey. The flag is not
            // changed when the type is ControllerKey.
            if (ProjectEncryptor.ProjectKeyType != PROJECT_ENCRYPTION.KeyType_t.ControllerKey)
                ProjectEncryptor.CacheKey = false;
        }

        public override void OnResetPage()
        {
            Wizard.Finish -= StoreKey;
        }

        private void StoreKey(object sender, EventArgs e)
        {
            // Leading and trailing whitespace is removed, so a pasted key with stray spaces is
            // stored without them.
            string projectKey = this.controllerKey.Text.Trim();

            // A NoKey type is sent as zero; any other type is passed unchanged. After either
            // branch, setting DialogResult to true closes the wizard.
            if (!_onlyEnterKey)
                ProjectEncryptor.MainWindow.Controller.SetProjectKey(projectKey, ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.NoKey ? 0 : ProjectEncryptor.ProjectKeyType);
            else
                ProjectEncryptor.LockProjectKey(projectKey);
            ((Window)Wizard).DialogResult = true;
        }

        public override bool CanMoveToNextPage
        {
            // Whitespace-only input counts as empty. For example, "   " trims to "" and keeps Next
            // disabled.
            get { return (!string.IsNullOrEmpty(this.controllerKey.Text.Trim())); }
        }

        #endregion

        #region Event Handlers

        private void Botton_PasteControllerKey(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    this.controllerKey.SelectAll();
                    this.controllerKey.Paste();
                    // The paste replaced all the text, which is then trimmed so that copied
                    // surrounding spaces do not end up in the key.
                    this.controllerKey.Text = this.controllerKey.Text.Trim(); // remove any space at the end and start
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void Botton_CopyControllerCodeToClipboard(object sender, RoutedEventArgs e)
        {
            ClipboardHelper.SafeSetText(this.controllerSecurityCode.Text);
        }

        private void controllerKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-raising CanMoveToNextPage on every edit keeps the Next state in line with the
            // current trimmed key text.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        #endregion
    }
}
