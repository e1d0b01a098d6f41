using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramPowerUpWindow.xaml
    /// </summary>
    public partial class ProgramPowerUpWindow : TWindow, IHelp
    {
        #region Sub-Types

        /// <summary>
        /// One program row. StartupProcess is -65535 when the program does not autorun, and
        /// ProcessItems feeds that row's process combo.
        /// </summary>
        public class ProgramItem : NotifyPropertyChangedBase
        {
            int _startupProcess;
            List<ProcessAffinityItem> _processItems = new List<ProcessAffinityItem>();

            public ProgramItem(ProgramRemoteState prs)
            {
                RemoteState = prs;
                StartupProcess = (prs.IsAutorun ? prs.AutorunProcess : -65535);
            }

            public ProgramRemoteState RemoteState
            { get; private set; }

            public int StartupProcess
            {
                get
                { return (_startupProcess); }

                set
                {
                    if (value != _startupProcess)
                    {
                        _startupProcess = value;
                        NotifyPropertyChanged("StartupProcess");
                    }
                }
            }

            public List<ProcessAffinityItem> ProcessItems
            {
                get { return (_processItems); }
                set { _processItems = value; }
            }
        }

        #endregion

        #region Construction and Data

        public ProgramPowerUpWindow(Controller ctrl, ProgramRemoteState selectedProgram)
        {
            DataContext = this;
            Controller = ctrl;
            Loaded += (s, e) => { HideMinimizeAndMaximizeButtons(); };
            ProgramItems = new List<ProgramItem>();
            foreach (ProgramRemoteState prs in ctrl.RemoteStates.OfType<ProgramRemoteState>())
            {
                if (prs.IsAutoRunnableType)
                {
                    ProgramItem item = new ProgramItem(prs);
                    ProgramItems.Add(item);
                    if (prs == selectedProgram)
                    { SelectedItem = item; }
                    // Each row gets its own generated process list, so IsUsed and ProgramName
                    // flags on one row's items are refreshed separately from the others.
                    item.ProcessItems = ProcessAffinityItem.GenerateProcessList
                        (((Jalvador.SharedLibrary.XSD.baseController_t)Controller.StaticData).Programs, string.Empty).ToList();
                }
            }
            // Rows are sorted after SelectedItem is chosen. This is safe because the selection
            // holds a reference to the row, not an index.
            ProgramItems.Sort((a, b) => (string.Compare(a.RemoteState.ItemName, b.RemoteState.ItemName)));

            InitializeComponent();
        }

        #endregion

        public Controller Controller { get; private set; }
        public List<ProgramItem> ProgramItems { get; private set; }

        public ProgramItem SelectedItem { get; set; }

        #region Buttons Handling and Startup Process Handling

        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ProgramItems)
            {
                // Each row's items are refreshed right after its own reset. Rows not yet reset can
                // still mark a process as used until the loop reaches them.
                item.StartupProcess = -65535; // default value for no startup process
                foreach (var processItem in item.ProcessItems)
                    UpdateComboListItem(processItem);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Marks a process as used by the first program, in list order, whose startup process
        /// equals it. Negative process numbers are never marked used, so many programs can share
        /// "no startup process".
        /// </summary>
        private void UpdateComboListItem(ProcessAffinityItem pai)
        {
            string programName = null;
            foreach (var item in ProgramItems)
            {
                if ((item.StartupProcess == pai.ProcessNum) && pai.ProcessNum >= 0)
                {
                    programName = item.RemoteState.ItemName;
                    break;
                }
            }
            pai.IsUsed = (programName != null);
            pai.ProgramName = programName;
        }

        private void OnDropDownOpened(object sender, EventArgs e)
        {
            var combo = sender as System.Windows.Controls.ComboBox;
            if (combo != null)
            {
                var programItem = combo.DataContext as ProgramItem;
                if (programItem != null)
                {
                    foreach (var processItem in programItem.ProcessItems)
                    {
                        UpdateComboListItem(processItem);
                    }
                }
            }
        }

        /// <summary>
        /// When any combo gets a new selection, every row's process list is refreshed so the
        /// used-by marks follow the change.
        /// </summary>
        private void OnSelectionChnaged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // code to handle availablity of each enumartion item from other dropdowns
            if (((sender as System.Windows.Controls.ComboBox).SelectedValue != null) && (e.AddedItems != null))
            {
                if (e.AddedItems.Count > 0)
                {
                    foreach (var item in ProgramItems)
                    {
                        foreach (var processItem in item.ProcessItems)
                            UpdateComboListItem(processItem);
                    }
                }
            }
        }

        #endregion

        #region IHelp Members
        public string HelpKeyword => "MotionPerfect/Memory_Card_Manager";
        #endregion

        /// <summary>
        /// On load, counts programs per non-negative startup process. For example, two programs both on
        /// process 3 give a count of 2 and lead to the reset prompt. Process 0 is counted as well,
        /// as UpdateComboListItem also marks it used.
        /// </summary>
        private void __Window_Loaded(object sender, RoutedEventArgs e)
        {
            var dictionary = new Dictionary<int, int>();
            foreach (var item in ProgramItems)
            {
                if (item.StartupProcess >= 0) // only 1 can flag as the boot startup process - however no-startup process is supported with multiple settings to that option (less than zero)
                {
                    if (dictionary.Keys.Contains(item.StartupProcess))  // identify the duplicate process flags on item.StartupProcess
                    {
                        dictionary[item.StartupProcess] += 1;  // running total of the key, as this should be 1 atmost using a keyvalue pair
                    }
                    else
                    {
                        dictionary[item.StartupProcess] = 1;  // keyvalue pair with the initial value setting of 1 - as this process value has not been seen before
                    }
                }
            }

            bool hasDuplicates = false;  // code to determine if any duplicate exists in the list of programs requesting control as the "desired" process to boot
            foreach (var key in dictionary.Keys)
            {
                if (dictionary[key] > 1)
                {
                    hasDuplicates = true;
                    break;
                }
            }

            if (hasDuplicates)  // there are duplicates in the list
            {
                string title = SharedLibrary.Properties.Localizable.StrError;
                string meassge = LocalResources.StringTable.StrDuplicateProcessesFoundDoYouWantToResetAll;
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question,
                    this,
                    title,
                    meassge,
                    Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                    Pelrorix.Windows.Controls.TaskDialogResult.Yes,
                    true) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                {
                    // Reuses the Reset All handler. Its sender and event arguments are not read,
                    // so passing nulls is enough.
                    ResetAllButton_Click(null, null); // default value for no startup process
                }
            }
        }
    }
}
