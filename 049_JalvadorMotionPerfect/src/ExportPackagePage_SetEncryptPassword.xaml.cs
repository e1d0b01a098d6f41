/*
 * Wizard page where the user enters the package encryption password: it hands the wizard's context
 * to the embedded password control as its encryptor, copies every password change back into that
 * context, and relays the control's ability to advance so the wizard can update its next button.
 */
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportPackagePage_SetEncryptPassword.xaml
    /// </summary>
    public partial class ExportPackagePage_SetEncryptPassword : ExportPackagePage_Base
    {
        public ExportPackagePage_SetEncryptPassword(WizardDialog dlg) :
            base(LocalResources.StringTable.TitlePassword, LocalResources.StringTable.StrEnterAPasswordForPackageEncryption_TheMinimumPasswordLengthIs4_ButAPasswordWithMoreThan4SymbolsIsRecommendedForStrongerSecurity, dlg)
        {
            
            // Must run before the next two lines, because the named password control only exists
            // once the markup is loaded.
            InitializeComponent();
            
            __SetPasswordControl.Encryptor = this.Context;
            __SetPasswordControl.PropertyChanged += OnSetPasswordControl_PropertyChanged;
        }

        private void OnSetPasswordControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "CanMoveToNextPage")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
            else if (e.PropertyName == "Password")
            {
                this.Context.Password = __SetPasswordControl.Password;
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return __SetPasswordControl.CanMoveToNextPage;
            }
        }

    }
}
