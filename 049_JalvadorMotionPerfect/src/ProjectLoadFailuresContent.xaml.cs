/*
 * Content for a task dialog that reports project load failures. Both buttons close the dialog with
 * DialogResult true, so the caller can tell the two choices apart only through ContinueLoad.
 */
using System.Windows;
using System.Windows.Controls;

using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProjectLoadFailuresContent.xaml
    /// </summary>
    public partial class ProjectLoadFailuresContent : UserControl
    {
        readonly TaskDialogWindow _parentWindow;

        public bool ContinueLoad { get; private set; }

        public ProjectLoadFailuresContent(TaskDialogWindow parentWindow, string message)
        {
            _parentWindow = parentWindow;
            InitializeComponent();
            
            __Message.Text = message; 

            __buttonExcludeItems.Click += (a, b) =>
            {
                // Set before closing, so the flag is already in place when the code that showed
                // the dialog resumes.
                ContinueLoad = true;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();          
            };

            __buttonCancel.Click += (a, b) =>
            {
                ContinueLoad = false;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();          
            };
        }
    }
}
