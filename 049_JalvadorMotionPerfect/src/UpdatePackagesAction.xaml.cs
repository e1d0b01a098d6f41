using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using TM = Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for UpdatePackagesAction.xaml
    /// </summary>
    public partial class UpdatePackagesAction : System.Windows.Controls.UserControl
    {
        public enum Action { UpdateOnline, UpdateFromFile, Cancel }

        private TaskDialogWindow _parent;

        /// <summary>
        /// Indicate the action that the the user chose. This property is set before the parent dialog is closed
        /// </summary>
        public Action UserChoice { get; private set; }

        /// <summary>
        /// The Title of the button
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Panel that lets the user pick an online update or an update from a file.
        /// </summary>
        public UpdatePackagesAction(TaskDialogWindow parent, string title)
        {
            _parent = parent;
            // Cancel stays the result unless one of the two update buttons is pressed.
            UserChoice = Action.Cancel;
            Title = title;

            // Set the datacontext to this so that we can bind to properties like the title etc
            DataContext = this;

            InitializeComponent();
            // Both update choices close the dialog with true, so UserChoice is the only way to
            // tell online from file update.
            this.__btnOnlineUpdate.Click += (o, e) => { UserChoice = Action.UpdateOnline; _parent.DialogResult = true; };
            this.__btnFileUpdate.Click += (o, e) => { UserChoice = Action.UpdateFromFile; _parent.DialogResult = true; };
        }

    }
}
