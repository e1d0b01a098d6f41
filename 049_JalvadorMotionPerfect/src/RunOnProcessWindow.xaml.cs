/*
 * A dialog for choosing the process each runnable controller program runs on. The constructor
 * wraps every runnable ProgramRemoteState in a ProgramItem that records its starting affinity, and
 * builds the process combo items. Edits go straight onto the remote states. Whenever a drop-down
 * opens or a selection is made, every combo item is updated to show which program, if any, holds
 * that process. On closing without OK the recorded affinities are put back. After OK, if the
 * controller is synchronized and a project is open, each program's affinity is copied to the
 * project item with the same name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Themes;

using static System.Net.Mime.MediaTypeNames;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for RunOnProcessWindow.xaml
    /// </summary>
    public partial class RunOnProcessWindow : TWindow, IHelp
    {
        ProcessAffinityItem[] _comboItems;
        /// <summary>
        /// Processes numbered below this index are never shown as used by UpdateComboListItem.
        /// </summary>
        int _firstProcessIndex;
        /// <summary>
        /// Hides the base HelpKeyword with this window's own keyword.
        /// </summary>
        public new string HelpKeyword { get { return "MotionPerfect/Controller_Tree"; } }
        public List<ProgramItem> ProgramItems { get; private set; }

        public RunOnProcessWindow(ProgramRemoteState selectedProgram)
        {
            InitializeComponent();
            DataContext = this;

            Controller controller = MainWindow.Instance.Controller;
            _firstProcessIndex = controller.StaticData.Programs.FirstProcessIndex;

            ProgramItems = new List<ProgramItem>();
            foreach (ProgramRemoteState prs in controller.RemoteStates.OfType<ProgramRemoteState>().Where(prs => prs.IsRunnableType))
            {
                ProgramItem pi = new ProgramItem(prs);
                ProgramItems.Add(pi);
                // SelectedItem stays null if selectedProgram is not among the runnable programs.
                if (prs == selectedProgram) SelectedItem = pi;
            }

            _comboItems = ProcessAffinityItem.GenerateProcessList(controller.StaticData.Programs, null);

            Loaded += (s, e) =>
            {
                HideMinimizeAndMaximizeButtons();
                // Sorted by program name in ascending order.
                __ProgramItemsView.Items.SortDescriptions.Add(new SortDescription("RemoteState.ItemName", ListSortDirection.Ascending));
            };
        }

        public class ProgramItem : NotifyPropertyChangedBase
        {
            /// <summary>
            /// The starting affinity is kept so that OnWindowClosing can restore it if the dialog
            /// is cancelled.
            /// </summary>
            public ProgramItem(ProgramRemoteState prs) { RemoteState = prs; ProcessAffinityOriginal = prs.ProcessAffinity; }
            public ProgramRemoteState RemoteState { get; private set; }
            int _processAfinityOriginal;
            /// <summary>
            /// Raises a change notification only when the value actually changes.
            /// </summary>
            public int ProcessAffinityOriginal { get => _processAfinityOriginal; set { if (value != _processAfinityOriginal) { _processAfinityOriginal = value; NotifyPropertyChanged("ProcessAffinityOriginal"); } } }

        }
        public Project Project { get; private set; }
        public ProgramItem SelectedItem { get; set; }

        public IEnumerable<ProcessAffinityItem> ComboItems { get { return _comboItems; } }

        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Sets every program to -1 on the remote state itself; cancelling still restores the
            // recorded values.
            foreach (ProgramItem pi in ProgramItems) { pi.RemoteState.ProcessAffinity = -1; }
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and raises Closing, where OnWindowClosing
            // commits the changes.
            DialogResult = true;
        }
        /// <summary>
        /// Takes the first program, in ProgramItems order, whose affinity equals pai.ProcessNum,
        /// but only if ProcessNum is at least _firstProcessIndex. For example, with
        /// _firstProcessIndex 2, process 1 is never marked used. Process 3 is marked used with
        /// program "A" if "A" has affinity 3.
        /// </summary>
        private void UpdateComboListItem(ProcessAffinityItem pai)
        {
            string programName = null;
            foreach (ProgramItem pi in ProgramItems)
            {
                if (pi.RemoteState.ProcessAffinity == pai.ProcessNum && pai.ProcessNum >= _firstProcessIndex)
                {
                    programName = pi.RemoteState.ItemName;
                    break;
                }
            }
            pai.IsUsed = (programName != null);
            pai.ProgramName = programName;
        }

        private void OnDropDownOpened(object sender, EventArgs e)
        {
            foreach (ProcessAffinityItem pai in _comboItems) UpdateComboListItem(pai);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The refresh runs only when the combo has a value and an item was added, so a change
            // that only removes a selection is skipped.
            if ((sender as ComboBox).SelectedValue != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (ProcessAffinityItem pai in _comboItems) UpdateComboListItem(pai);
            }
        }



        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Covers both false and null, so closing from the title bar also restores the recorded
            // affinities.
            if (DialogResult != true)
            {
                foreach (ProgramItem pi in ProgramItems) pi.RemoteState.ProcessAffinity = pi.ProcessAffinityOriginal;
            }
            else
            {
                MainWindow mw = MainWindow.Instance;
                Project project = mw.Project;
                // If the controller is not synchronized or no project is open, the new affinities
                // stay only on the remote states.
                if (mw.Controller.IsSynchronized && project != null)
                {
                    foreach (ProgramItem pi in ProgramItems)
                    {
                        // Project items are matched by name; names with no match, or items that
                        // are not IRunnableItem, are skipped.
                        IProjectItem pro = mw.Controller.FindItemByName<IProjectItem>(pi.RemoteState.ItemName);
                        if (pro != null)
                        {
                            IRunnableItem prt = pro as IRunnableItem;
                            if (prt != null) prt.ProcessAffinity = pi.RemoteState.ProcessAffinity;
                        }
                    }
                }
            }

        }
    }
    /// <summary>
    /// FriendlyName and IsUsed raise change notifications only when their values change. ProcessNum
    /// and ProgramName raise none.
    /// </summary>
    public class ProgramProcessAffinityItem : NotifyPropertyChangedBase
    {
        public int ProcessNum { get; set; }
        string _friendlyName;
        bool _isUsed;
        public string FriendlyName { get => _friendlyName; set { if (_friendlyName != value) { _friendlyName = value; NotifyPropertyChanged("FriendlyName"); } } }
        public bool IsUsed { get => _isUsed; set { if (_isUsed != value) { _isUsed = value; NotifyPropertyChanged("IsUsed"); } } }
        public string ProgramName { get; set; }
    }
}
