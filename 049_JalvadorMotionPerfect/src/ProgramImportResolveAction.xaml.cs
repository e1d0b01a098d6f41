/*
 * A task dialog's content that lets the user resolve an import name clash by renaming or
 * overwriting a program. Each button records its choice in Action, sets the parent window's
 * DialogResult to true and closes it, so the caller reads Action after the dialog returns.
 */
using Pelrorix.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    public partial class ProgramImportResolveAction : UserControl
    {
        public enum ActionType { Rename, Overwrite, Cancel };
        private readonly TaskDialogWindow _parentWindow;
        private string _programName;

        /// <summary>
        /// Stays Rename, the enum's default value, until a button sets it.
        /// </summary>
        public ActionType Action { get; private set; }

        /// <summary>
        /// Set once from the constructor argument and not changed here.
        /// </summary>
        public bool AllowRename { get; private set; }
        public ProgramImportResolveAction(TaskDialogWindow parentWindow, string programName, bool allowRename)
        {
            _parentWindow = parentWindow;
            _programName = programName;
            AllowRename = allowRename;
            InitializeComponent();
            __buttonRename.Click += (a, b) =>
            {
                Action = ActionType.Rename;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            __buttonOverwrite.Click += (a, b) =>
            {
                Action = ActionType.Overwrite;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        public string ProgramName { get { return _programName; } }
    }
}
