/*
 * Settings page that lets the user pick which diagnostic events are enabled and manage log files.
 * Every event from DiagnosticEventsRegistry is wrapped once in a DiagnosticEventWithState. Each
 * wrapper's Enabled flag is filled from the stored list of enabled event IDs and shown in
 * __EventsList. Save turns the checked wrappers back into that ID list, while Reload and Reset
 * refresh the stored settings first and then recompute the flags. Click handlers choose a log
 * folder after a write test, open or reset log files, and pick a viewer executable.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_Diagnostics.xaml
    /// </summary>
    public partial class PageSettings_Diagnostics : PageSettingsBase
    {
        /// <summary>
        /// One wrapper per registered event, built in the constructor. The same array is the list's
        /// ItemsSource, so flag changes reach the UI through each wrapper's notifications.
        /// </summary>
        private DiagnosticEventWithState[] _eventsList;  

        public override string HelpKeyword
        {
            get { return "MotionPerfect/Options_Diagnostics"; }
        }

        public PageSettings_Diagnostics()
        {
            TreePath = StringTable.TitleDiagnostics; 
            _eventsList = DiagnosticEventsRegistry.Instance.Events.Select(dc => new DiagnosticEventWithState(dc)).ToArray(); 
 
            // Flags are set before the XAML loads, and the array becomes ItemsSource afterwards.
            UpdateEnableStates();         
            InitializeComponent();
            __EventsList.ItemsSource = _eventsList; 
        }

        void UpdateEnableStates()
        {
            var alreadyEnabledEvents = DiagnosticSettings.Default.EnabledEventsIDsList; 
            foreach (var d in _eventsList)
            {
                // An event is enabled only if its ID appears in the stored list. Stored IDs with
                // no registered event are simply not matched.
                d.Enabled = alreadyEnabledEvents.Contains(d.Info.EventID); 
            }
        }

        public override void SaveValues()
        {
            var list = DiagnosticSettings.Default; 
            // The saved list holds the IDs of the checked wrappers, in the registry's order.
            list.EnabledEventsIDsList = _eventsList.Where(des => des.Enabled).Select(des => des.Info.EventID); 
            list.Save();

            // With file logging on, the log files are reset right after saving, passing the owning
            // window and true.
            if (list.EnableLogToFile)
            {
                list.ResetLogFiles(Window.GetWindow(this), true); 
            }
        }

        public override void ReloadValues()
        {
            DiagnosticSettings.Default.Reload();
            UpdateEnableStates();
        }

        public override void ResetValues()
        {
            DiagnosticSettings.Default.Reset();
            UpdateEnableStates();
        }


        private void ChangeLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // Loops until the user cancels or picks a folder that passes the write test. A failed
            // test reports the error and reopens the dialog.
            while(true)
            {
                var fbd = new FolderBrowserDialog(string.Empty);
                fbd.SelectedPath = DiagnosticSettings.Default.LogFilesPathOrDefault;
                if (fbd.ShowDialog() == true)
                {
                    var testfi = new FileInfo(Path.Combine(fbd.SelectedPath, "test.log"));
                    try
                    {
                        // Checks that the folder is writable by opening or creating test.log there
                        // and then deleting it. A test.log that was already present is deleted
                        // too.
                        if (testfi.Exists)
                        {
                            using (var f = testfi.AppendText()) { }
                        }
                        else
                        {
                            using (var f = testfi.CreateText()) { }
                        }
                        testfi.Delete(); //////wipe the file out and have to create new ones later.                        

                    }
                    catch (Exception exc)
                    {
                        MPErrorReport.ReportError(Window.GetWindow(this), string.Format(StringTable.ErrWriteFileXPermission, testfi.FullName), exc);                        
                        continue;                        
                    }
                    // The new path is stored only after the write test succeeded.
                    DiagnosticSettings.Default.LogFilesPathOrDefault = fbd.SelectedPath;
                }                
                break;
            }
        }

        private void ViewLogFiles_Click(object sender, RoutedEventArgs e)
        {
            DiagnosticSettings.Default.ViewLogFiles();
        }

        private void ResetLogFiles_Click(object sender, RoutedEventArgs e)
        {
            DiagnosticSettings.Default.ResetLogFiles(Window.GetWindow(this), false); 
        }

        private void SetLogFileViewer_Click(object sender, RoutedEventArgs e)
        {
            // Starts at the current viewer path and lists only .exe files. A cancelled dialog
            // leaves the setting unchanged.
            var ofd = new FileOpenDialog("exe");
            ofd.FileName = DiagnosticSettings.Default.LogFileViewer;
            ofd.Filter = StringTable.MsgExecutableFiles + "|*.exe";
            ofd.DefaultExt = "exe";
            if (ofd.ShowDialog(Window.GetWindow(this)) == true)
            {
                DiagnosticSettings.Default.LogFileViewer = ofd.FileName; 
            }
        }

        /// <summary>
        /// Pairs a registered event with a check state. Enabled notifies only on a real change, so
        /// the list refreshes when UpdateEnableStates reassigns it.
        /// </summary>
        class DiagnosticEventWithState : NotifyPropertyChangedBase
        {
            bool _enabled; 

            public DiagnosticEvent Info { get; private set; }

            public bool Enabled
            {
                get { return _enabled; }
                set {
                    if (_enabled != value)
                    {
                        _enabled = value;
                        NotifyPropertyChanged("Enabled"); 
                    }
                }
            }

            public DiagnosticEventWithState(DiagnosticEvent info)
            {
                Info = info; 
            }
        }
    }
}
