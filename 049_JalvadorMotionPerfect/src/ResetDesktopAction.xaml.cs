/*
 * Dialog content that offers two resets, desktop alone or desktop and tool, and records which
 * button closed its task dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ResetDesktopAction.xaml
    /// </summary>
    public partial class ResetDesktopAction : UserControl
    {
        public enum ResetOption
        {
            Cancel,
            Desktop,
            DesktopAndTool
        }

        readonly TaskDialogWindow _parentWindow;
        public ResetDesktopAction(TaskDialogWindow parentWindow)
        {
            // Cancel stays the answer when the dialog closes any other way, since only the two
            // buttons set Option.
            Option = ResetOption.Cancel;
            _parentWindow = parentWindow;
            InitializeComponent();

            __buttonDesktop.Click += delegate
            {
                Option = ResetOption.Desktop;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonBoth.Click += delegate
            {
                Option = ResetOption.DesktopAndTool;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        public ResetOption Option { get; private set; }
    }
}
