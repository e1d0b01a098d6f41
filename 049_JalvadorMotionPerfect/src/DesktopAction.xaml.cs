/*
 * Hosts the choice content of a task dialog that asks whether a desktop-settings load or reset
 * should apply to the desktop only or to the desktop and tool settings. The constructor fills in
 * the prompt and the two choice descriptions for the given mode. It then wires the two buttons so
 * that each records its choice in Option, sets the owning window's DialogResult to true and closes
 * that window; callers read Option after the dialog returns.
 */
using Pelrorix.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DesktopAction.xaml
    /// </summary>
    public partial class DesktopAction : UserControl
    {
        /// <summary>
        /// Cancel is the value left in Option when the window closes without either button being
        /// pressed.
        /// </summary>
        public enum ActionOption
        {
            Cancel,
            Desktop,
            DesktopAndTool,
        }

        public enum Mode
        {
            Load = 0,
            Reset = 1,
        }

        private readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// InitializeComponent must run before ConfigureDependsDesktopAction, because the named
        /// text block and task dialog elements it writes to exist only after the markup is loaded.
        /// </summary>
        public DesktopAction(TaskDialogWindow parentWindow, Mode desktopAction)
        {
            Option = ActionOption.Cancel;
            _parentWindow = parentWindow;

            InitializeComponent();
            ConfigureDependsDesktopAction(desktopAction);

            __buttonDesktop.Click += (a, b) =>
            {
                Option = ActionOption.Desktop;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonBoth.Click += (a, b) =>
            {
                Option = ActionOption.DesktopAndTool;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        public ActionOption Option { get; private set; }

        private void ConfigureDependsDesktopAction(Mode desktopAction)
        {
            switch(desktopAction)
            {
                case Mode.Load:
                    _tbChooseAction.Text = StringTable.StrPleaseChooseLoadDesktopSettingsOption;
                    _taskDlgDesktop.Details = StringTable.StrLoadDesktopDescription;
                    _taskDlgBoth.Details = StringTable.StrLoadAllDescription;
                    break;
                case Mode.Reset:
                    _tbChooseAction.Text = StringTable.StrPleaseChooseResetDesktopSettingsOption;
                    _taskDlgDesktop.Details = StringTable.StrResetDesktopDescription;
                    _taskDlgBoth.Details = StringTable.StrResetAllDescription;
                    break;
            }
        }
    }
}
