/*
 * Gives the two choices a task dialog offers when a directory is corrupted. Either button sets
 * RecoverContent, then closes the parent window with a true dialog result. The caller can tell
 * which choice was made once the dialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    public partial class CorruptedDirectoryRecoveryAction : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;



        /// <summary>
        /// Stays false unless the recover button was pressed, including when the window is closed
        /// some other way.
        /// </summary>
        public bool RecoverContent { get; private set; }

        public CorruptedDirectoryRecoveryAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;

            InitializeComponent();

            _buttonNewAll.Click += (a, b) =>
                {
                    this.RecoverContent = false;
                    _parentWindow.DialogResult = true;
                    _parentWindow.Close();
                };

            _buttonRecover.Click += (a, b) =>
            {
                this.RecoverContent = true;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }
    }
}
