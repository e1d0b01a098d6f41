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
    /// Interaction logic for CompileItemsAction.xaml
    /// </summary>
    public partial class CompileItemsAction : System.Windows.Controls.UserControl
    {
        public enum Action { Compile, Skip, Cancel }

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
        /// The additional text for the compile action 
        /// </summary>
        public string DetailsCompileAction { get; private set; }

        /// <summary>
        /// The additional text for the skip action
        /// </summary>
        public string DetailsSkipAction { get; private set; }

        /// <summary>
        /// The visibility of the skip button
        /// </summary>
        public Visibility SkipButtonVisibility { get; private set; }

        /// <summary>
        /// Builds the compile/skip choice panel hosted in the given task dialog window; the skip
        /// button can be hidden through skipButtonVisibility.
        /// </summary>
        public CompileItemsAction(string title, TaskDialogWindow parent, string detailsCompileAction, Visibility skipButtonVisibility, string detailsSkipAction)
        {
            _parent = parent;
            // Cancel is the default so that closing the dialog without pressing a button is
            // reported as a cancel.
            UserChoice = Action.Cancel;
            Title = title;
            DetailsCompileAction = detailsCompileAction;
            DetailsSkipAction = detailsSkipAction;
            SkipButtonVisibility = skipButtonVisibility;

            // Set the datacontext to this so that we can bind to properties like the title etc
            DataContext = this;

            InitializeComponent();
            // Setting DialogResult on the parent window closes it, so UserChoice must be assigned
            // first for the caller to read it afterwards.
            this.__btnCompile.Click += (o, e) => { UserChoice = Action.Compile; _parent.DialogResult = true; };
            // Skip closes the dialog with a false result, so callers must check UserChoice rather
            // than DialogResult to tell Skip from Cancel.
            this.__btnSkip.Click += (o, e) => { UserChoice = Action.Skip; _parent.DialogResult = false; };
        }

    }
}
