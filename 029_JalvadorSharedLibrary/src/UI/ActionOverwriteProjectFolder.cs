using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// Content of the Yes/No/Cancel task dialog asked before a project is written into a folder
    /// that is not empty. Once the dialog closes, Action holds the answer: Yes wipes the folder
    /// out, No keeps its files (minimal cleanup), Cancel or closing the dialog gives null.
    /// </summary>
    public class ActionOverwriteProjectFolder : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;

        public FolderCleanupMode? Action { get; private set; }

        public ActionOverwriteProjectFolder(TaskDialogWindow parentWindow, string folder)
        {
            _parentWindow = parentWindow;
            var text = new StackPanel { Margin = new Thickness(8) };
            text.Children.Add(new TextBlock { Text = folder, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
            text.Children.Add(new TextBlock { Text = "Yes: delete the content of the folder.\nNo: keep the files of the folder.", TextWrapping = TextWrapping.Wrap });
            Content = text;

            // The window is the task dialog's own; its content is the TaskDialog whose Result is
            // set when the window closes.
            _parentWindow.Closed += OnParentWindowClosed;
        }

        private void OnParentWindowClosed(object sender, System.EventArgs e)
        {
            _parentWindow.Closed -= OnParentWindowClosed;
            switch ((_parentWindow.Content as TaskDialog)?.Result)
            {
                case TaskDialogResult.Yes:
                    Action = FolderCleanupMode.WipeOut;
                    break;
                case TaskDialogResult.No:
                    Action = FolderCleanupMode.Minimal;
                    break;
                default:
                    Action = null;
                    break;
            }
        }
    }
}
