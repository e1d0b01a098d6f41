/*
 * Supplies the content of a task dialog about an image that already exists, bound to that
 * HMIImage. The Rename and Replace buttons each record the choice in Action and set the parent
 * dialog's DialogResult to true. If neither is clicked, Action stays None. Replace can only be
 * clicked when canReplace is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.HMIComponents;


namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ExistingImageAction : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;
        public UserChoice Action { get; private set; }

        public ExistingImageAction(TaskDialogWindow parentWindow, HMIImage existing, bool canReplace)
        {
            _parentWindow = parentWindow;
            this.Action = UserChoice.None;
            this.DataContext = existing;

            InitializeComponent();
            __buttonRename.Click += (a, b) =>
                {
                    this.Action = UserChoice.Rename;
                    _parentWindow.DialogResult = true;
                };
            __buttonReplace.Click += (a, b) =>
                {
                    this.Action = UserChoice.Replace;
                    _parentWindow.DialogResult = true;
                };
            // when no media is referenced, we do not allow replace, because the displayed media may not match the replace
            __buttonReplace.IsEnabled = canReplace;
        }

        public enum UserChoice
        {
            None,
            Rename,
            Replace
        }
    }
}
