using System.Windows;
using Pelrorix.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the dialog shown for a project item of an unsupported type: remove it from the
    /// project, load it anyway (when allowed) or cancel the project load.
    /// </summary>
    public partial class ProjectItemUnsupportedContent
    {
        public enum UnsupportedItemAction
        {
            Cancel,
            Remove,
            Load
        }

        /// <summary>
        /// Cancel until a button is chosen, so closing the dialog cancels.
        /// </summary>
        public UnsupportedItemAction Action { get; private set; }

        public string ErrorMessage { get; private set; }

        public string RemoveMessage { get; private set; }

        public ProjectItemUnsupportedContent(TaskDialogWindow parentWindow, string errorMessage, string removeMessage, bool allowLoading)
        {
            ErrorMessage = errorMessage;
            RemoveMessage = removeMessage;
            DataContext = this;
            Action = UnsupportedItemAction.Cancel;

            InitializeComponent();

            __btnLoad.Visibility = allowLoading ? Visibility.Visible : Visibility.Collapsed;
            __btnRemove.Click += (o, e) =>
            {
                Action = UnsupportedItemAction.Remove;
                parentWindow.DialogResult = true;
            };
            __btnLoad.Click += (o, e) =>
            {
                Action = UnsupportedItemAction.Load;
                parentWindow.DialogResult = true;
            };
            __btnCancel.Click += (o, e) =>
            {
                Action = UnsupportedItemAction.Cancel;
                parentWindow.DialogResult = false;
            };
        }
    }
}
