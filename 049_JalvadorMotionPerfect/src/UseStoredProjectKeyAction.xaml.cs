/*
 * Task-dialog content that shows a stored encryption authority and project key and lets the user
 * either use them or type a key in; the caller reads the choice from Action.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for UseStoredProjectKeyAction.xaml
    /// </summary>
    public partial class UseStoredProjectKeyAction
    {
        public enum ActionType
        {
            UseStored,
            TypeIn
        }

        public ActionType Action { get; private set; }

        public string EncryptionAuthority { get; private set; }

        public string ProjectKey { get; private set; }

        public UseStoredProjectKeyAction(TaskDialogWindow parentWindow, string encryptionAuthority, string projectKey)
        {
            EncryptionAuthority = encryptionAuthority;
            ProjectKey = projectKey;

            // Set before InitializeComponent, so XAML bindings resolve against these properties as
            // it loads.
            DataContext = this;

            // This default remains if no button is pressed, so check the dialog result before
            // trusting Action.
            Action = ActionType.UseStored;

            InitializeComponent();

            this.__btnUse.Click += (o, e) =>
            {
                Action = ActionType.UseStored;
                parentWindow.DialogResult = true;
            };

            this.__btnTypeIn.Click += (o, e) =>
            {
                Action = ActionType.TypeIn;
                parentWindow.DialogResult = true;
            };
        }
    }
}
