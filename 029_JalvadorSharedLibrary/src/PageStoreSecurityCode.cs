using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Last page of the store-security-code wizards: the user (or OEM) security code is entered
    /// and, on Finish, stored in the connected controller together with the feature enable code
    /// of the previous page.
    /// </summary>
    public class PageStoreSecurityCode : WizardPageWithErrorToolTipBase
    {
        private readonly string _helpTopic;
        private readonly bool _isUserSecurityCode;
        private readonly TextBox _textCode = new TextBox();

        public PageStoreSecurityCode(WizardDialog wizard, bool isUserSecurityCode, string helpTopic)
            : base(isUserSecurityCode ? Localizable.StrUserSecurityCode : Localizable.StrOemSecurityCode, string.Empty, wizard)
        {
            _helpTopic = helpTopic;
            _isUserSecurityCode = isUserSecurityCode;
            _textCode.SetBinding(TextBox.TextProperty, new Binding(isUserSecurityCode ? "UserSecurityCode" : "OemSecurityCode") { Source = wizard.DataContext, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            _textCode.TextChanged += (s, e) => NotifyPropertyChanged("CanMoveToNextPage");
            Content = _textCode;
        }

        private IEncryptionContext Context => Wizard?.DataContext as IEncryptionContext;

        public override bool SupportsHelp => !string.IsNullOrEmpty(_helpTopic);

        public override string HelpKeyword => _helpTopic;

        public override bool CanMoveToNextPage => !string.IsNullOrWhiteSpace(_textCode.Text);

        public override bool OnFinish()
        {
            var context = Context;
            if (context == null || context.MainWindow?.Controller == null)
                return false;
            context.MainWindow.Controller.SetSecurityCode(_textCode.Text.Trim(), context.FeatureEnableCode,
                _isUserSecurityCode ? PROJECT_ENCRYPTION.KeyType_t.UserKey : PROJECT_ENCRYPTION.KeyType_t.OemKey);
            if (Wizard is Window window)
                window.DialogResult = true;
            return true;
        }
    }
}
