using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Asks for the encryption password twice; the password counts only when both entries match
    /// and it has at least the encryptor's minimum length.
    /// </summary>
    public partial class SetEncryptPasswordControl : UserControl, INotifyPropertyChanged
    {
        private string _password = string.Empty;

        public SetEncryptPasswordControl()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The encryption context whose minimum password length applies.
        /// </summary>
        public ProjectEncryptor Encryptor { get; set; }

        /// <summary>
        /// The password, empty while the two entries differ or it is too short.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            private set
            {
                if (_password != value)
                {
                    _password = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
        }

        public bool CanMoveToNextPage
        {
            get { return !string.IsNullOrEmpty(Password); }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            int minLength = Encryptor != null ? Encryptor.MinPasswordLength : 0;
            string error = null;
            if (__Password.Password.Length < minLength)
            {
                error = StringTable.StrPasswordTooShort;
            }
            else if (__Password.Password != __Confirm.Password)
            {
                error = StringTable.StrPasswordsMismatch;
            }

            __Error.Text = error ?? string.Empty;
            Password = error == null ? __Password.Password : string.Empty;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
