using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PROCESS;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using ControllerExtensions = Jalvador.SharedLibrary.ControllerExtensions;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramsWithNameProblemsContent.xaml
    /// </summary>
    public partial class ProgramsWithNameProblemsContent : UserControl
    {
        private readonly TaskDialog _parent;
        private readonly IMainWindow _mw;
        private readonly IProject _project;
        
        /// <summary>
        /// The given items of the problem content
        /// </summary>
        public ObservableCollection<IItemBase> Items { get; private set; }

        /// <summary>
        /// True only when the box is checked; an indeterminate (null) state counts as unchecked.
        /// </summary>
        public bool DoNotDisplayWarning
        {
            get
            {
                return __checkDoNotDisplayWarning.IsChecked.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="items">Items for the problem list</param>
        /// <param name="parent">The parent task dialog window.</param>
        /// <param name="mw">Reference to the MainWindow to access.</param>
        public ProgramsWithNameProblemsContent(IEnumerable<IItemBase> items, TaskDialog parent, IProject project, IMainWindow mw) 
        {
            _project = project;
            _mw = mw;
            _parent = parent;
            
            // Convert the given list of items (which is not really observable) into a list which is observable
            Items = new ObservableCollection<IItemBase>();
            // Entries are copied, so removing resolved ones never changes the caller's sequence.
            foreach (IItemBase piri in items)
                Items.Add(piri);

            // Since this usercontrol is applied to a taskdialog, we need to use the UserControl's (ele)ment itself as the base to bind the databinding
            this.DataContext = this;

            // Removing first keeps this handler from being attached twice to the controller event.
            _mw.Controller.ConnectionStateChanged -= OnConnectionStateChanged;
            _mw.Controller.ConnectionStateChanged += OnConnectionStateChanged;
            // Detaches from the controller once the window closes, so the long-lived controller
            // stops calling into a closed dialog.
            parent.TaskDialogWindow.Closed += OnTaskDialogWindowClosed;

            InitializeComponent();
        }

        private void OnTaskDialogWindowClosed(object sender, EventArgs e)
        {
            _mw.Controller.ConnectionStateChanged -= OnConnectionStateChanged;
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            // Any state other than ConnTool closes the dialog, with the same result as the Close
            // button.
            if (e.NewState != ConnectionState.ConnTool)
            {
                _parent.TaskDialogWindow.DialogResult = true;
            }
        }

        private bool IsSystemProcess(ProcessEntry p)
        {
            return p.processType == ProcessEntry.ProcessType.PROCESS_SYS;
        }

        private bool ControllerHasRunningPrograms(Controller controller)
        {
            // HasProgramsRunning is checked first; the process list is fetched only when it
            // reports false, on a worker thread with a limit of 500. The extended property X is
            // requested only if the controller supports it; otherwise 0 is passed. System
            // processes do not count as running programs.
            return controller.HasProgramsRunning || (CancelableOperation.ExecuteWithResultInThread(
                (oc) => controller.GetProcessList(oc, controller.SupportsFeature("PROCESS_X_Supported") ? ProcessEntry.ExtendedProperty.X : 0), new SimpleCommunicationsContext(), 500)
                .FirstOrDefault(p => !IsSystemProcess(p)) != null);
        }

        /// <summary>
        /// Rename the given program
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Empty arguments</param>
        private void OnRenameClick(object sender, RoutedEventArgs e)
        {
            _mw.RunTryCatchBlock(() =>
            {
                // If the controller is not a Controller, the running-program check is skipped and
                // the rename goes ahead.
                Controller lconn = _mw.Controller as Controller;

                //
                // Stop currently running programs.
                //
                if (lconn != null &&
                    ControllerHasRunningPrograms(lconn))
                {
                    string lmessage = string.Format(StringTable.AskStopRunningProgramsOnControllerX, lconn.ConnectionInfo);
                    
                    if (MPMessageBox.Show(MPMessageBox.Outlook.OK, _mw.Window, StringTable.TitleRenameItem, lmessage,
                        TaskDialogButton.Yes, TaskDialogResult.None) != TaskDialogResult.Yes)
                    {
                        // Any answer other than Yes aborts the whole rename; nothing is halted or
                        // renamed.
                        return;
                    }

                    // Programs are halted before the new name is asked for, so they stay halted
                    // even if the name dialog is then cancelled.
                    lconn.HaltRunningPrograms(halt: true);
                }

                // Get the clicked PLC program
                FrameworkElement ldata = sender as FrameworkElement;
                // The sender is the row's Rename button, whose DataContext is the list entry from
                // the item template.
                if (ldata != null)
                {
                    // Handle item
                    IProjectItem lpiri = ldata.DataContext as IProjectItem;
                    // IProjectItem is tested first, so an entry that is also an ISubItem is
                    // renamed as a project item.
                    if (lpiri != null)
                    {
                        SelectItemGroupInfo itemsGroupinfo = new SelectItemGroupInfo(false, lpiri.Group);

                        string lname = lpiri.DisplayName;
                        ProgramStorage_t? lstorage = lpiri.Storage;
                        // Ask the user for a new name
                        // Take into account the project group.
                        if (_mw.SelectItemNameUI(sender as FrameworkElement, StringTable.TitleRenameItem, ref lname,
                            (new List<IItemDescriptorBase>() { lpiri.Descriptor }),
                            ref lstorage, false, itemsGroupinfo))
                        {
                            // Rename it within the project
                            _project.RenameItem(lpiri, lname);

                            // And update the list within the task dialog
                            Items.Remove(lpiri);
                        }
                    }
                    else
                    {
                        // Handle subitem
                        var lprogram = ldata.DataContext as ISubItem;
                        if (lprogram != null)
                        {
                            // With no parent, a null group, a null descriptor entry and null
                            // storage are passed on.
                            SelectItemGroupInfo itemsGroupinfo = new SelectItemGroupInfo(false, lprogram.Parent?.Group);

                            string lname = lprogram.DisplayName;
                            ProgramStorage_t? lstorage = lprogram.Parent?.Storage;
                            // Ask the user for a new name
                            if (_mw.SelectItemNameUI(sender as FrameworkElement, StringTable.TitleRenameItem, ref lname,
                                (new List<IItemDescriptorBase>() {lprogram.Parent?.Descriptor }), ref lstorage, false, itemsGroupinfo))
                            {
                                // Rename it within the project
                                lprogram.Rename(lname);

                                // And update the list within the task dialog
                                Items.Remove(lprogram);
                            }
                        }
                    }

                    // Close the dialog once no items are left to resolve
                    if (Items.Count == 0)
                        _parent.TaskDialogWindow.DialogResult = true;
                }
            });
        }

        /// <summary>
        /// Continue, although we have problems
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Empty arguments</param>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Returns the same result as when every entry is resolved, so callers cannot tell the
            // two apart.
            _parent.TaskDialogWindow.DialogResult = true;
        }

    }
}
