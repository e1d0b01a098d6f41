using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Wizard page for the feature enable code that goes with a user (or OEM) security code. The
    /// wizard's DataContext is the encryption context, whose FeatureEnableCode the box edits.
    /// </summary>
    public class PageFEC : WizardPageWithErrorToolTipBase
    {
        private readonly string _helpTopic;
        private readonly TextBox _textFEC = new TextBox();

        public PageFEC(WizardDialog wizard, bool isUserSecurityCode, string helpTopic)
            : base(isUserSecurityCode ? Localizable.StrUserSecurityCode : Localizable.StrOemSecurityCode, string.Empty, wizard)
        {
            _helpTopic = helpTopic;
            _textFEC.SetBinding(TextBox.TextProperty, new Binding("FeatureEnableCode") { Source = wizard.DataContext, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            _textFEC.TextChanged += (s, e) => NotifyPropertyChanged("CanMoveToNextPage");
            Content = _textFEC;
        }

        public override bool SupportsHelp => !string.IsNullOrEmpty(_helpTopic);

        public override string HelpKeyword => _helpTopic;

        /// <summary>
        /// Null when the code is usable; otherwise why not.
        /// </summary>
        public static string ValidateFEC(string fec)
        {
            if (string.IsNullOrWhiteSpace(fec))
                return Localizable.ErrFECCanNotBeWhiteSpaces;
            if (fec.IndexOf('\n') >= 0 || fec.IndexOf('\r') >= 0)
                return Localizable.ErrFECCanNotContainLF;
            if (char.IsWhiteSpace(fec[0]))
                return Localizable.ErrFECWhiteSpacesStart;
            if (char.IsWhiteSpace(fec[fec.Length - 1]))
                return Localizable.ErrFECWhiteSpacesEnd;
            return null;
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                string error = ValidateFEC(_textFEC.Text);
                if (error != null && !string.IsNullOrEmpty(_textFEC.Text))
                    ShowProblemTooltip(error, _textFEC);
                else
                    HideProblemTooltip();
                return error == null;
            }
        }
    }
}
