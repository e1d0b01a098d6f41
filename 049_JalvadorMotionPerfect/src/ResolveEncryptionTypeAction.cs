/*
 * Dialog content that asks which key type to use for encryption. Each of the three buttons records
 * its key type in ProjectKeyType, sets the parent window's DialogResult to true and closes it. The
 * caller reads ProjectKeyType after the dialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class ResolveEncryptionTypeAction : UserControl
    {
        public ResolveEncryptionTypeAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            // Must run before the handlers are attached, because it creates the buttons they refer
            // to.
            InitializeComponent();

            // Set up variable values

            _buttonController.Click += (a, b) =>
            {
                ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.ControllerKey;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            _buttonOEM.Click += (a, b) =>
            {
                ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.OemKey;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            _buttonUser.Click += (a, b) =>
            {
                ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.UserKey;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        private readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// Keeps its default value when the window is closed without pressing a button.
        /// </summary>
        public PROJECT_ENCRYPTION.KeyType_t ProjectKeyType { get; private set; }
    }
}
