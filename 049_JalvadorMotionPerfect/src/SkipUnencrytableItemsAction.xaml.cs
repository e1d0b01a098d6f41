using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using TM = Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for SkipUnencryptableItemsAction.xaml
    /// </summary>
    public partial class SkipUnencryptableItemsAction : System.Windows.Controls.UserControl
    {
        public enum Action  {  Skip, Cancel}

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
        /// Panel that offers to skip the items that cannot be encrypted; Skip is the only choice
        /// this panel sets.
        /// </summary>
        public SkipUnencryptableItemsAction(string title, TaskDialogWindow parent)
        {
            _parent = parent;
            // Cancel is the default so that closing the dialog without pressing Skip is reported
            // as a cancel.
            UserChoice = Action.Cancel;
            Title = title;
            
            // Set the datacontext to this so that we can bind to properties like the title etc
            DataContext = this;

            InitializeComponent();
            // UserChoice is assigned before DialogResult, because setting DialogResult closes the
            // parent window.
            this.__btnSkip.Click += (o, e) => { UserChoice = Action.Skip; _parent.DialogResult = true; };
        }
 
    }
}
