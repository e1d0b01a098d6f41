/*
 * Wizard page where the user enters or views a security code. The constructor fixes its mode:
 * project key (false) or validation keys (true). On Loaded, Init labels the field and binds
 * textSecurityCode two-way to the ProjectEncryptor code property that matches ProjectKeyType, and
 * the page subscribes to ProjectEncryptor changes; Unloaded removes that subscription. A key-type
 * change triggers a rebind and a refresh of Title and Description. A change to a code, the key or
 * Password re-evaluates CanMoveToNextPage and shows or hides the error tooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class PageSecurityKey : ProjectEncryptWizardPage
    {
        #region Properties

        /// <summary>
        /// Fixed at construction and exposed read-only. It selects both the validation rule and the
        /// heading text.
        /// </summary>
        private bool _isValidationKeys; // true for enterprise encrypted projects
        public bool IsValidationKeys
        {
            get { return _isValidationKeys; }
        }

        #endregion

        #region Constructors

        public PageSecurityKey(WizardDialog wiz, string helpTopic)
            : this(wiz, false, helpTopic)
        {
        }

        public PageSecurityKey(WizardDialog wiz, bool isValidationKeys, string helpTopic)
            : base(helpTopic, wiz)
        {
            _isValidationKeys = isValidationKeys;
            this.DataContext = this;
            InitializeComponent();
            // Binding and subscription wait for Loaded, and Unloaded removes the handler again, so
            // a page that has been taken out of view stops reacting to ProjectEncryptor.
            this.Loaded += (o, e) =>
                {
                    Init();
                    ProjectEncryptor.PropertyChanged += ProjectEncryptor_PropertyChanged;
                };
            this.Unloaded += (o, e) => ProjectEncryptor.PropertyChanged -= ProjectEncryptor_PropertyChanged;
        }

        /// <summary>
        /// This constructor attaches no Loaded handler, so a page created this way never binds the
        /// code field and never subscribes to changes.
        /// </summary>
        public PageSecurityKey()
            : base()
        {
            InitializeComponent();
        }

        #endregion

        public override bool CanMoveToNextPage
        {
            get
            {
                // In project-key mode, only a non-empty ProjectKey is required. The security-code
                // error properties are not consulted here.
                if (!IsValidationKeys)
                    return !string.IsNullOrEmpty(ProjectEncryptor.ProjectKey); // controller has user, OEM or Controller security code

                // In validation mode, UserKey checks the user code and its error; every other
                // type, ControllerKey included, checks the OEM pair. For example, OemKey with a
                // non-empty OemSecurityCode but a non-empty OemSecurityCodeError returns false.
                switch (ProjectEncryptor.ProjectKeyType)
                {
                    case PROJECT_ENCRYPTION.KeyType_t.UserKey:
                        return !string.IsNullOrEmpty(ProjectEncryptor.UserSecurityCode) && string.IsNullOrEmpty(ProjectEncryptor.UserSecurityCodeError);
                    default:
                        return !string.IsNullOrEmpty(ProjectEncryptor.OemSecurityCode) && string.IsNullOrEmpty(ProjectEncryptor.OemSecurityCodeError);
                }
            }
        }

        #region Methods

        public override string Title
        {
            get
            {
                if (IsValidationKeys == true)
                {
                    return StringTable.StrSecurityCodeBig;
                }
                else
                {
                    return (StringTable.StrProjectKey);
                }
            }
        }

        public override string Description
        {
            get
            {
                if (IsValidationKeys == true)
                {
                    // In validation mode there is no controller-specific text: ControllerKey falls
                    // through to the user-code message.
                    switch (ProjectEncryptor.ProjectKeyType)
                    {
                        case PROJECT_ENCRYPTION.KeyType_t.OemKey:
                            return StringTable.StrEnterOemSecurityCode;
                        default:
                            return StringTable.StrEnterUserSecurityCode;
                    }
                }
                else
                {
                    // In project-key mode, UserKey and any type other than ControllerKey or OemKey
                    // get the user-code description.
                    switch (ProjectEncryptor.ProjectKeyType)
                    {
                        case PROJECT_ENCRYPTION.KeyType_t.ControllerKey:
                            return StringTable.StrEnterControllerSecurityCodeDescription;
                        case PROJECT_ENCRYPTION.KeyType_t.OemKey:
                            return StringTable.StrEnterOemSecurityCodeDescription;
                        default:
                            return StringTable.StrEnterUserSecurityCodeDescription;
                    }
                }
            }
        }

        private void Init()
        {
            // Every branch below assigns a binding, so binding is never null when its Source is
            // set. Any type other than ControllerKey or OemKey binds to UserSecurityCode.
            Binding binding = null;
            // label
            if (ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.ControllerKey)
            {
                labelSecurityCode.Text = StringTable.StrControllerSecurityCode;
                binding = new Binding("ControllerSecurityCode");
            }
            else if (ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey)
            {
                labelSecurityCode.Text = StringTable.StrOemSecurityCode;
                binding = new Binding("OemSecurityCode");
            }
            else
            {
                labelSecurityCode.Text = StringTable.StrUserSecurityCode;
                binding = new Binding("UserSecurityCode");
            }

            //text
            binding.Source = ProjectEncryptor;
            binding.Mode = BindingMode.TwoWay;
            // The PropertyChanged trigger pushes each keystroke into ProjectEncryptor. That raises
            // the PropertyChanged event which re-evaluates CanMoveToNextPage and the error
            // tooltip.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            // SetBinding replaces any earlier binding on TextProperty, so calling Init again after
            // a key-type change leaves only the new binding in place.
            textSecurityCode.SetBinding(TextBox.TextProperty, binding);
        }

        #endregion

        #region Event Handlers

        void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the exact property name. A key-type change must rebind the field, because
            // Init picks the bound property from ProjectKeyType.
            if ((string.Compare(e.PropertyName, "ProjectKeyType")) == 0)
            {
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Description");
                Init();
            }
            if (e.PropertyName == "ControllerSecurityCode" || e.PropertyName == "OemSecurityCode" || e.PropertyName == "UserSecurityCode" || e.PropertyName == "ProjectKey" || e.PropertyName == "Password")
            {
                NotifyPropertyChanged("CanMoveToNextPage");

                ShowHideInvalidCodeMessage();
            }
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception during the clipboard check or the paste is swallowed, leaving the
                // field as it was.
                if (Clipboard.ContainsText())
                {
                    // Selecting all the text first makes the paste replace the whole code instead
                    // of inserting at the caret.
                    textSecurityCode.SelectAll();
                    textSecurityCode.Paste();
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies from textKey, not from the editable security-code field.
            ClipboardHelper.SafeSetText(textKey.Text);
        }

        #endregion

        private void ShowHideInvalidCodeMessage()
        {
            string errorMessage = string.Empty;
            // NoKey, or any type without a case here, leaves errorMessage empty, so the tooltip is
            // hidden.
            switch (ProjectEncryptor.ProjectKeyType)
            {
                case PROJECT_ENCRYPTION.KeyType_t.ControllerKey:
                    errorMessage = ProjectEncryptor.ControllerSecurityCodeError;
                    break;
                case PROJECT_ENCRYPTION.KeyType_t.OemKey:
                    errorMessage = ProjectEncryptor.OemSecurityCodeError;
                    break;
                case PROJECT_ENCRYPTION.KeyType_t.UserKey:
                    errorMessage = ProjectEncryptor.UserSecurityCodeError;
                    break;
            }

            if (!string.IsNullOrEmpty(errorMessage))
                ShowProblemTooltip(errorMessage, textSecurityCode);
            else
                HideProblemTooltip();
        }
    }
}
