/*
 * Shows a controller's process list in a data grid and keeps it refreshed by polling. MyTool
 * queues UpdateProcesses, which fetches the list and matches each entry to an existing ProcessItem
 * by process number and program name, ignoring case. It updates matched items in place, marks the
 * rest dead, then on the dispatcher drops dead or hidden rows and adds new ones. The current
 * UpdateScheme sets the poll period and picks the ProgramLineMonitor that decides which program
 * line a running process shows. _updatePendingCount keeps at most one non-full update queued, and
 * controller feature flags read at construction decide which grid columns exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

using Pelrorix.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PROCESS;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.MotionPerfect
{
    #region ControllerProcessesControl

    public partial class ControllerProcessesControl : UserControl, IToolControl, IHelp, INotifyPropertyChanged
    {
        /// <summary>
        /// Static initializers run in textual order, so this field is set before Factory below
        /// reads it.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);
        public static ControllerProcessesToolFactory Factory { get; } = new ControllerProcessesToolFactory(_defaultPosition);
        /// <summary>
        /// Together with the two constants below, these keys tie the Processes menu item to the
        /// resource dictionary and to its place under the Controller menu.
        /// </summary>
        private const string MenuControllerKey = "MainWindow.Menu.Controller.MWTarget.MenuController";
        private const string MenuItemResourceKey = "miProcesses";
        private const string LocationMenuController = "MainWindow.Menu.Controller";

        private MyTool _tool;

        public ControllerProcessesControl()
        {
            // Created before InitializeComponent, and its feature flags must be known before the
            // columns that the XAML just built are pruned below.
            _tool = new MyTool(this);
            InitializeComponent();
            // Without extended process info the controller never supplies CPU time or percentage,
            // so both columns go.
            if (!_tool.ExtendedInfo)
            {
                _dgProcesses.Columns.Remove(_dgcolCPUPercentage);
                _dgProcesses.Columns.Remove(_dgcolProcessTime);
            }

            if (!_tool.CoreInfo)
            {
                _dgProcesses.Columns.Remove(_dgcolCore);
            }

            if (!_tool.ModuleInfo)
            {
                _dgProcesses.Columns.Remove(_dgcolModule);
            }


            // Resizes only after columns are removed, so the floating window fits the narrower
            // grid.
            DeferredResizeToContent();
        }

        /// <summary>
        /// Pairs a poll period with the kind of line monitor each ProcessItem gets; UpdateProcess
        /// is shared by both speeds.
        /// </summary>
        public abstract class UpdateScheme
        {
            public abstract UpdateSpeed UpdateSpeed { get; }
            public abstract long PeriodicUpdateRateMS { get; }
            public abstract void InitProcess(ProcessItem pi);
            /// <summary>
            /// Copies a fresh ProcessEntry into an existing row, creating a monitor first if the
            /// row has none yet.
            /// </summary>
            public void UpdateProcess(ProcessItem pi, ProcessEntry process, ProcessEntry.ExtendedProperty propertiesToUpdate)
            {
                pi.ProcessStatus = process.processStatus;
                ProgramLineMonitor? progLinesMonitor = pi.ProgramLineMonitor;
                if (progLinesMonitor == null)
                {
                    InitProcess(pi);
                    progLinesMonitor = pi.ProgramLineMonitor;
                }
                // The monitor receives the raw line and status and alone decides what text is
                // shown, so one sample may not change the display.
                progLinesMonitor!.UpdateLine(process.programLineNumber, process.processStatus);

                //Reset all properties (IMPORTANT) in case of recycled ProcessItem
                pi.ProcessCore = -1;//Not 0
                pi.ModuleName = process.programName;//Equivalent to ProcessItem.UpdateProgramInfo()

                // The levels are cumulative: each richer level copies everything the previous one
                // does plus one field. NONE leaves only status, line and program name.
                if (propertiesToUpdate == ProcessEntry.ExtendedProperty.CPU_TIME_AND_PERCENTAGE)
                {
                    pi.ProcessTime = process.processTime;
                    pi.CPUPercentage = process.processPercent;
                }
                else if (propertiesToUpdate == ProcessEntry.ExtendedProperty.CPU_TIME_PERCENTAGE_AND_CORE)
                {
                    pi.ProcessTime = process.processTime;
                    pi.CPUPercentage = process.processPercent;
                    pi.ProcessCore = process.core;
                }
                else if (propertiesToUpdate == ProcessEntry.ExtendedProperty.MODULE_NAME)
                {
                    pi.ProcessTime = process.processTime;
                    pi.CPUPercentage = process.processPercent;
                    pi.ProcessCore = process.core;
                    pi.ModuleName = process.moduleName;
                }

                // The monitor's internal state changed without any property setter running, so the
                // binding must be told explicitly.
                pi.RaiseProgramLineChangedEvent();
                // Runs after ProcessStatus is set above, because the call stack check depends on
                // the new status.
                pi.UpdateCallStackInfo(process);
            }

            /// <summary>
            /// Only High and Normal map to a scheme; any other speed yields null.
            /// </summary>
            public static UpdateScheme CreateScheme(UpdateSpeed speed)
            {
                switch (speed)
                {
                    case UpdateSpeed.High:
                        return new UpdateSchemeHigh();
                    case UpdateSpeed.Normal:
                        return new UpdateSchemeNormal();
                    default:
                        return null!;
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms and uses the basic monitor, seeded with -1 so no line is shown until
        /// one arrives.
        /// </summary>
        private class UpdateSchemeNormal : UpdateScheme
        {
            public override UpdateSpeed UpdateSpeed => UpdateSpeed.Normal;
            public override long PeriodicUpdateRateMS => 500;
            public override void InitProcess(ProcessItem pi)
            {
                pi.ProgramLineMonitor = new ProgramLineMonitorBasic(-1, pi.ProcessStatus, ProgramLineMonitor.GetNAStringForProcess(pi));
            }
        }

        /// <summary>
        /// Polls every 100 ms and uses the history monitor, which needs several samples before it
        /// shows a line.
        /// </summary>
        private class UpdateSchemeHigh : UpdateScheme
        {
            public override UpdateSpeed UpdateSpeed => UpdateSpeed.High;
            public override long PeriodicUpdateRateMS => 100;

            public override void InitProcess(ProcessItem pi)
            {
                pi.ProgramLineMonitor = new ProgramLineMonitorWithHistory(pi.ProcessStatus, ProgramLineMonitor.GetNAStringForProcess(pi));
            }
        }

        /// <summary>
        /// Base for filters that turn sampled program line numbers into display text, falling back
        /// to NA_string when no line can be trusted.
        /// </summary>
        public abstract class ProgramLineMonitor
        {
            protected ProgramLineMonitor(string _NA_string)
            {
                NA_string = _NA_string;
            }

            public abstract void UpdateLine(int line, ProcessEntry.ProcessStatus status);

            public abstract string ProgramLineNumberToDisplay
            {
                get;
            }

            public string NA_string { get; private set; }

            public static string GetNAStringForProcess(ProcessItem pi)
            {
                // System processes show an empty cell; all others show "-".
                return pi.IsSystemProcess ? string.Empty : "-";
            }

        }

        /// <summary>
        /// Shows a line once two consecutive samples agree, or at once when the process is not
        /// running.
        /// </summary>
        private class ProgramLineMonitorBasic : ProgramLineMonitor
        {
            private int _programLineNumber = -1;
            /// <summary>
            /// Starts at 1 because the constructor's value counts as the first sample.
            /// </summary>
            private int _countSameValue = 1;
            private ProcessEntry.ProcessStatus _status;

            public ProgramLineMonitorBasic(int programLineNumber, ProcessEntry.ProcessStatus status, string _NA_String) : base(_NA_String)
            {
                _programLineNumber = programLineNumber;
                _status = status;
            }

            /// <summary>
            /// Example: samples 12 then 12 give a count of 2 and "12" is shown; a following 13
            /// resets the count to 1 and hides the line again while running.
            /// </summary>
            public override void UpdateLine(int line, ProcessEntry.ProcessStatus status)
            {
                _status = status;
                if (line != _programLineNumber)
                {
                    _countSameValue = 1;
                    _programLineNumber = line;
                }
                else
                {
                    _countSameValue++;
                }
            }

            public override string ProgramLineNumberToDisplay
            {
                get
                {
                    return IsProgramLineValid() ? _programLineNumber.ToString() : NA_string;
                }
            }

            /// <summary>
            /// -1 never counts as a line. A stopped process shows its line directly, while a
            /// running one must repeat the same line in at least two polls in a row.
            /// </summary>
            private bool IsProgramLineValid()
            {
                return _programLineNumber != -1 &&
                    (_status != ProcessEntry.ProcessStatus.RUNNING ||
                    _countSameValue >= 2);
            }

        }

        /// <summary>
        /// Keeps the last five running samples and shows a line only if it makes up more than two
        /// of them.
        /// </summary>
        private class ProgramLineMonitorWithHistory : ProgramLineMonitor
        {
            const int BUFFER_SIZE = 5;
            /// <summary>
            /// -2 differs from every sample value, including the -1 used to fill the buffer, so
            /// free slots in the tally are never mistaken for a real line.
            /// </summary>
            const int UNSET_VALUE = -2;
            /// <summary>
            /// Lines below 0 are never displayed, which excludes -1 samples as well as UNSET_VALUE.
            /// </summary>
            const int VALID_LINE = 0;
            const int LINE_INDEX = 0;
            const int FREQ_INDEX = 1;

            /// <summary>
            /// Five-slot circular buffer created with -1; any -1 it yields is rejected by the
            /// VALID_LINE check.
            /// </summary>
            private CircularBufferT<int> _lineHistory = new CircularBufferT<int>(BUFFER_SIZE, -1);
            /// <summary>
            /// Up to five [line, count] pairs, one per distinct value in the history; five slots
            /// always suffice since the buffer holds five values.
            /// </summary>
            private int[][] _lineFrequencies = new int[BUFFER_SIZE][];
            /// <summary>
            /// Computed once per sample so the display getter does no work.
            /// </summary>
            private string _lineToDisplay = string.Empty;
            ProcessEntry.ProcessStatus _status;

            public ProgramLineMonitorWithHistory(ProcessEntry.ProcessStatus status, string _NA_string) : base(_NA_string)
            {
                _lineToDisplay = NA_string;
                _status = status;
                for (int i = 0; i < BUFFER_SIZE; i++)
                {
                    _lineFrequencies[i] = new int[2];
                }
            }

            /// <summary>
            /// Only running samples enter the history. A stopped process's line is shown as
            /// received, without filtering.
            /// </summary>
            public override void UpdateLine(int line, ProcessEntry.ProcessStatus status)
            {
                _status = status;
                if (status == ProcessEntry.ProcessStatus.RUNNING)
                {
                    _lineHistory.Next(line);
                    _lineToDisplay = CheckFrequencies();
                }
                else
                {
                    _lineToDisplay = line.ToString();
                }
            }

            public override string ProgramLineNumberToDisplay => _lineToDisplay;

            /// <summary>
            /// Rebuilds the tally from scratch each time. CheckHistory is handed to the buffer's
            /// Peek to count each value, then the first valid line counted more than twice, that is
            /// three of five, is returned.
            /// </summary>
            private string CheckFrequencies()
            {
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    _lineFrequencies[i][LINE_INDEX] = UNSET_VALUE;
                    _lineFrequencies[i][FREQ_INDEX] = 0;
                }
                _lineHistory.Peek(CheckHistory);

                string lineToDisplay = NA_string;

                const int frequency_Threshold = 2;

                // Example: history 7,7,9,7,8 tallies (7,3),(9,1),(8,1) and shows "7". History
                // 7,9,7,9,8 has no count above 2 and shows NA_string. Only one line can reach
                // three of five, so stopping at the first match loses nothing.
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    if ((_lineFrequencies[i][LINE_INDEX] >= VALID_LINE) && (_lineFrequencies[i][FREQ_INDEX] > frequency_Threshold))
                    {
                        lineToDisplay = _lineFrequencies[i][LINE_INDEX].ToString();
                        break;
                    }
                }

                return lineToDisplay;
            }

            /// <summary>
            /// Finds the value's slot and increments it, or claims the first unset slot with a
            /// count of 1; slots fill in order, so the first unset slot ends the search.
            /// </summary>
            private void CheckHistory(int value)
            {
                for (int i = 0; i < BUFFER_SIZE; ++i)
                {
                    if (_lineFrequencies[i][LINE_INDEX] == value)
                    {
                        _lineFrequencies[i][FREQ_INDEX]++;
                        break;
                    }
                    else if (_lineFrequencies[i][LINE_INDEX] == UNSET_VALUE)
                    {
                        _lineFrequencies[i][LINE_INDEX] = value;
                        _lineFrequencies[i][FREQ_INDEX] = 1;//default value is 0
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Periodic-update tool behind the control: holds the rows, the current scheme, the display
        /// filter and the feature flags.
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<ControllerProcessesControl>
        {
            #region ---------------------------------------------------------------------------Private stuff
            /// <summary>
            /// Used both as the property-change name and as the XML attribute name.
            /// </summary>
            private const string _keyDisplaySystemProcesses = "DisplaySystemProcesses";

            private bool _displaySystemProcesses;
            /// <summary>
            /// Starts at Normal, so if the constructor later assigns the saved speed Normal, the
            /// setter sees no change and does nothing.
            /// </summary>
            private UpdateScheme _updateScheme = UpdateScheme.CreateScheme(UpdateSpeed.Normal);
            /// <summary>
            /// Set whenever rows or the system-process filter change, then consumed once at the end
            /// of a dispatcher pass so the window is resized a single time.
            /// </summary>
            private bool _deferredResize = false;
            /// <summary>
            /// 0 when idle, 1 while an update is queued or running; changed only through
            /// Interlocked because scheduling and completion run on different threads.
            /// </summary>
            private int _updatePendingCount = 0;

            public ObservableCollectionEx<ProcessItem> Processes { get; private set; }

            /// <summary>
            /// The monitor is installed before the item joins the collection, so a new row shows a
            /// filtered line from its first display.
            /// </summary>
            void AddProcess(ProcessItem pi)
            {
                _updateScheme.InitProcess(pi);
                Processes.Add(pi);
                _deferredResize = true;
            }

            void RemoveProcess(int index)
            {
                Processes.RemoveAt(index);
                _deferredResize = true;
            }
            #endregion ------------------------------------------------------------------------------------

            #region Properties

            /// <summary>
            /// Error last encountered trying to get process list
            /// </summary>
            public string Error { get; private set; } = null!;

            /// <summary>
            /// Changing the filter does not touch rows immediately; the next update pass removes or
            /// admits system processes.
            /// </summary>
            public bool DisplaySystemProcesses
            {
                get
                {
                    return _displaySystemProcesses;
                }
                set
                {
                    if (_displaySystemProcesses != value)
                    {
                        _displaySystemProcesses = value;
                        NotifyPropertyChanged(_keyDisplaySystemProcesses);
                        _deferredResize = true;
                    }
                }
            }

            public UpdateSpeed UpdateSpeed
            {
                get
                {
                    return _updateScheme.UpdateSpeed;
                }
                set
                {
                    // Swaps the scheme, applies its poll period, and gives every existing row a
                    // fresh monitor, so line history restarts under the new rules.
                    if (_updateScheme.UpdateSpeed != value)
                    {
                        _updateScheme = UpdateScheme.CreateScheme(value);
                        PeriodicUpdateRateMS = _updateScheme.PeriodicUpdateRateMS;
                        InitProcesses();
                        NotifyPropertyChanged("UpdateSpeed");
                    }
                }
            }

            public bool ExtendedInfo { get; private set; }

            public bool CoreInfo { get; private set; }

            public bool ModuleInfo { get; private set; }

            #endregion

            #region Constructors
            internal MyTool(ControllerProcessesControl control)
                : base(control, ControllerProcessesControl.Factory)
            {
                this.Title = LocalResources.StringTable.TitleControllerProcesses;
                this.Processes = new ObservableCollectionEx<ProcessItem>();

                // Feature support is read once here; the control's constructor removes columns
                // based on these flags.
                ExtendedInfo = this.Controller.SupportsFeature("PROCESS_X_Supported");
                // Core info also requires static controller data that reports a multi-core
                // controller.
                CoreInfo = this.Controller.SupportsFeature("PROCESS_X1_Supported")
                    && (this.Controller.StaticData != null)
                    && ((Jalvador.SharedLibrary.XSD.baseController_t)this.Controller.StaticData).IsMultiCore;
                ModuleInfo = this.Controller.SupportsFeature("PROCESS_X2_Supported");

                // Applies the saved speed, which also sets the poll period unless it equals the
                // initial Normal scheme.
                UpdateSpeed = Properties.Settings.Default.ProcessViewerUpdateSpeed;
            }
            #endregion

            #region Overrides

            /// <summary>
            /// Starts polling and resets every monitor, then listens for settings changes so a
            /// speed chosen in another process viewer reaches this one; OnHibernate undoes these
            /// steps in reverse order.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                ActivatePeriodicUpdate();
                InitProcesses();
                Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            }

            protected override void OnHibernate()
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
                DeactivatePeriodicUpdate();
                base.OnHibernate();
            }

            void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Property names are compared ignoring case.
                if (String.Compare(e.PropertyName, nameof(Properties.Settings.ProcessViewerUpdateSpeed), true) == 0)
                {
                    UpdateSpeed = Properties.Settings.Default.ProcessViewerUpdateSpeed;
                }
            }

            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool ret = base.ToXml(xeContent, userSettings);
                // Only non-user settings carry the filter. The attribute is written only when
                // true, because FromXML falls back to false when it is absent.
                if (!userSettings)
                {
                    if (DisplaySystemProcesses)
                    {
                        xeContent.Add(new XAttribute(_keyDisplaySystemProcesses, this.DisplaySystemProcesses));
                        ret = true;
                    }
                }

                return (ret);
            }

            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (!userSettings)
                {
                    DisplaySystemProcesses = xeToolContent.GetAttributeValueOrDefault<bool>(_keyDisplaySystemProcesses, false);
                }
            }

            #endregion

            /// <summary>
            /// A program state change asks for a normal update, which the pending flag drops if one
            /// is already queued.
            /// </summary>
            protected override void OnProgramStateChanged(ProgramStateEvent e)
            {
                AsyncUpdate(false);
            }

            /// <summary>
            /// Replaces every row's monitor with a new one from the current scheme, discarding
            /// previous line history.
            /// </summary>
            private void InitProcesses()
            {
                foreach (var process in Processes)
                {
                    _updateScheme.InitProcess(process);
                }
            }

            /// <summary>
            /// While the flag is 1, further AsyncUpdate(false) calls are dropped. A full update is
            /// queued anyway, with priority 0 instead of -1. The flag returns to 0 after the
            /// dispatcher pass or when fetching fails.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                //A new update task is added only if:
                // - no update is scheduled yet
                // - piority is less than the pending one (lower value means higher priority)
                if ((Interlocked.CompareExchange(ref _updatePendingCount, 1, 0) == 0)
                    || fullUpdate)
                {
                    this.AsyncHelper.AddAction(
                            (ICommunicationsContext context) =>
                            {
                                this.UpdateProcesses(this.Controller as Controller, context);
                            },
                            fullUpdate ? 0 : -1);
                }
            }

            /// <summary>
            /// Later checks overwrite earlier ones, so the richest supported level wins. For
            /// example, ModuleInfo true yields MODULE_NAME even if ExtendedInfo is false, and that
            /// level also copies time, percentage and core.
            /// </summary>
            private ProcessEntry.ExtendedProperty GetPropertiesToUpdate()
            {
                ProcessEntry.ExtendedProperty propertiesToUpdate = ProcessEntry.ExtendedProperty.NONE;
                if (ExtendedInfo)
                {
                    propertiesToUpdate = ProcessEntry.ExtendedProperty.CPU_TIME_AND_PERCENTAGE;
                }
                if (CoreInfo)
                {
                    propertiesToUpdate = ProcessEntry.ExtendedProperty.CPU_TIME_PERCENTAGE_AND_CORE;
                }
                if (ModuleInfo)
                {
                    propertiesToUpdate = ProcessEntry.ExtendedProperty.MODULE_NAME;
                }
                return propertiesToUpdate;
            }

            /// <summary>
            /// Two phases: existing rows are updated in place on the calling thread, then
            /// collection edits run on the control's dispatcher. Matched entries are removed from
            /// the fetched list, so whatever remains is new.
            /// </summary>
            public void UpdateProcesses(Controller c, ICommunicationsContext context)
            {
                List<ProcessEntry> processes;
                try
                {
                    processes = c.GetProcessList(context, GetPropertiesToUpdate());
                    Error = null;
                    foreach (var pi in Processes)
                    {
                        //First compore process name and number
                        var ship = processes.FirstOrDefault(pr => (pr.processNumber == pi.ProcessNumber) && (String.Compare(pr.programName, pi.ProgramName, true) == 0));
                        if (ship != null)
                        {
                            _updateScheme.UpdateProcess(pi, ship, this.GetPropertiesToUpdate());
                            processes.Remove(ship);
                        }
                        else
                        {
                            // Dead rows stay in the collection until the dispatcher pass below
                            // removes them.
                            pi.IsDead = true;
                        }
                    }
                    // Every Add and RemoveAt on Processes happens inside this dispatcher callback.
                    _control.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            bool displaySystemProcs = this.DisplaySystemProcesses;
                            // The index advances only when nothing was removed, so the item
                            // shifted into slot i is not skipped.
                            for (int i = 0; i < Processes.Count;)
                            {
                                ProcessItem pi = Processes[i];
                                // When the filter is off, system rows already in the list are
                                // removed too, not just left out of new additions.
                                if (pi.IsDead || (!displaySystemProcs && pi.IsSystemProcess))
                                {
                                    RemoveProcess(i);
                                }
                                else
                                {
                                    ++i;
                                }
                            }

                            foreach (var process in processes)
                            {
                                // Programs with no remote state get ProgramType_t.invalid.
                                var ps = c.FindRemoteStateByName(process.programName);
                                // Programs without a remote state get ProgramType_t.invalid as
                                // their type.
                                ProcessItem pi = new ProcessItem(process, ps != null ?  ps.Type : ProgramType_t.invalid, this);
                                // The filter counts only PROCESS_SYS as system, so SYSTEM_OPTIONAL
                                // processes are always added.
                                if (displaySystemProcs || !ProcessItem.IsSystemProcessType(process.processType))
                                    AddProcess(pi);
                            }
                            // One resize per pass, however many rows were added or removed.
                            if (_deferredResize)
                            {
                                _deferredResize = false;
                                _control.DeferredResizeToContent();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            Interlocked.CompareExchange(ref _updatePendingCount, 0, 1);

                        }
                    }));
                }
                catch (Exception e)
                {
                    // On failure the rows keep their last state, and the flag is cleared here
                    // because no dispatcher pass was queued.
                    Error = e.Message;
                    Interlocked.CompareExchange(ref _updatePendingCount, 0, 1);
                }
            }
            /// <summary>
            /// Treats both PROCESS_SYS and SYSTEM_OPTIONAL as system types, which is broader than
            /// ProcessItem.IsSystemProcessType.
            /// </summary>
            private static bool IsSystemType(ProcessEntry.ProcessType processType)
            {
                return ((processType == ProcessEntry.ProcessType.PROCESS_SYS) || processType == ProcessEntry.ProcessType.SYSTEM_OPTIONAL);
            }

        }

        /// <summary>
        /// Registers the tool as a controller functionality and installs its menu item when
        /// configuration applies.
        /// </summary>
        public class ControllerProcessesToolFactory : ToolFactory<ControllerProcessesControl>
        {
            #region Constructors

            public ControllerProcessesToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition, KnownFunctionalities.Bound)
            {
                this.RegisterFunctionality(CreateToolName(), LocalResources.StringTable.TitleControllerProcesses,
                    LocalResources.StringTable.TitleControllerProcesses, null, FunctionalityPath.Controller);
            }
            #endregion

            #region override methods
            /// <summary>
            /// Installs the menu item only when settings exist for this key; otherwise nothing is
            /// added.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var functionalityAndConfiguration = this.GetFunctionalitySettings(key);
                if (functionalityAndConfiguration != null)
                {
                    InstallUIComponents(functionalityAndConfiguration.Item1, functionalityAndConfiguration.Item2);
                }
            }

            /// <summary>
            /// Describes the one UI component this functionality contributes: the Processes item
            /// under the Controller menu.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                var f = new FunctionalityItem();
                f.AddUIComponent(MenuControllerKey, null, MyResources[MenuItemResourceKey] as MenuItem, LocationMenuController, null, true);
                return f;
            }

            #endregion

        }

        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // The creator delegate looks up the menu item in the resources each time it runs.
            Factory.AddUICreator(LocationMenuController, MenuControllerKey, () => MyResources[MenuItemResourceKey], fConfiguration, settings);
        }

        private static ResourceDictionary MyResources => ControllerProcessesResourceDictionary.Instance;

        public ITool Tool => _tool;
        public IInputElement DefaultFocusedElement => null!;
        public string HelpKeyword => "MotionPerfect/Process_Viewer";

        /// <summary>
        /// Row model for the grid; each setter raises a change only when the value actually
        /// differs.
        /// </summary>
        public class ProcessItem : NotifyPropertyChangedBase
        {
            private ITool _tool;
            /// <summary>
            /// Copies every field whatever the feature flags say, but sets no line monitor;
            /// AddProcess or UpdateProcess supplies one.
            /// </summary>
            public ProcessItem(ProcessEntry process, ProgramType_t programType, ITool tool)
            {
                _tool = tool;
                ProcessNumber = process.processNumber;
                ProcessType = process.processType;
                ProgramName = process.programName;
                ProgramType = programType;
                ProcessStatus = process.processStatus;
                ProcessTime = process.processTime;
                CPUPercentage = process.processPercent;
                ProcessCore = process.core;
                ModuleName = process.moduleName;

                IsDead = false;
                UpdateCallStackInfo(process);
            }

            public int ProcessNumber { get; private set; }

            public string ProgramName { get; private set; }
            public ProgramType_t ProgramType { get; private set; }
            public ProcessEntry.ProcessType ProcessType { get; private set; }
            private ProcessEntry.ProcessStatus _processStatus;
            public ProcessEntry.ProcessStatus ProcessStatus
            {
                get
                {
                    return _processStatus;
                }
                set
                {
                    if (value != _processStatus)
                    {
                        _processStatus = value;
                        NotifyPropertyChanged("ProcessStatus");

                    }
                }
            }

            private ProgramLineMonitor _programLineMonitor;
            /// <summary>
            /// A new monitor changes the shown line too, so both notifications are raised.
            /// </summary>
            public ProgramLineMonitor ProgramLineMonitor
            {
                get
                {
                    return _programLineMonitor;
                }
                set
                {
                    if (_programLineMonitor != value)
                    {
                        _programLineMonitor = value;
                        NotifyPropertyChanged("ProgramLineMonitor");
                        RaiseProgramLineChangedEvent();
                    }
                }
            }

            public void RaiseProgramLineChangedEvent()
            {
                NotifyPropertyChanged("ProgramLineNumberToDisplay");
            }

            public string ProgramLineNumberToDisplay
            {
                get
                {
                    // Empty until a monitor is assigned.
                    return this.ProgramLineMonitor is not null ? ProgramLineMonitor.ProgramLineNumberToDisplay : string.Empty;
                }
            }

            private TimeSpan _processTime;
            public TimeSpan ProcessTime
            {
                get
                {
                    return _processTime;
                }
                set
                {
                    if (_processTime != value)
                    {
                        _processTime = value;
                        NotifyPropertyChanged("ProcessTime");

                    }
                }
            }

            public bool IsSystemProcess
            {
                get
                {
                    return IsSystemProcessType(this.ProcessType);
                }
            }

            public static bool IsSystemProcessType(ProcessEntry.ProcessType procType)
            {
                // Only PROCESS_SYS counts here; UpdateCallStackInfo also excludes SYSTEM_OPTIONAL.
                return (procType == ProcessEntry.ProcessType.PROCESS_SYS);
            }

            private float _cpuPercentage;
            public float CPUPercentage
            {
                get
                {
                    return _cpuPercentage;
                }
                set
                {
                    if (_cpuPercentage != value)
                    {
                        _cpuPercentage = value;
                        NotifyPropertyChanged("CPUPercentage");
                    }
                }
            }

            /// <summary>
            /// -1 means no core is known; UpdateProcess resets it to -1 when the controller does
            /// not report cores.
            /// </summary>
            private int _processCore = -1;
            /// <summary>
            /// CORE on which process is running
            /// </summary>
            public int ProcessCore
            {
                get
                {
                    return _processCore;
                }
                set
                {
                    if (_processCore != value)
                    {
                        _processCore = value;
                        NotifyPropertyChanged("ProcessCore");
                    }
                }
            }
            private string _moduleName;
            public string ModuleName
            {
                get
                {
                    return _moduleName;
                }
                set
                {
                    if (_moduleName != value)
                    {
                        _moduleName = value;
                        NotifyPropertyChanged("ModuleName");
                    }
                }
            }

            public bool IsDead { get; set; }

            private bool _hasCallStackInfo;
            public bool HasCallStackInfo
            {
                get
                {
                    return _hasCallStackInfo;
                }
                private set
                {
                    if (_hasCallStackInfo != value)
                    {
                        _hasCallStackInfo = value;
                        NotifyPropertyChanged("HasCallStackInfo");
                        // Clearing the flag also drops the stored call stack.
                        if (!HasCallStackInfo)
                        {
                            CallStack = null!;
                        }
                    }
                }
            }

            private IEnumerable<ILocationPresentation> _callStack;
            public IEnumerable<ILocationPresentation> CallStack
            {
                get
                {
                    return _callStack;
                }
                private set
                {
                    if (_callStack != value)
                    {
                        _callStack = value;
                        NotifyPropertyChanged("CallStack");
                    }
                }
            }

            /// <summary>
            /// Call stacks exist only for the four statuses listed and for non-firmware processes.
            /// A project item that can supply one is tried first, then the remote state of the same
            /// name; otherwise the flag is cleared.
            /// </summary>
            public void UpdateCallStackInfo(ProcessEntry processEntry)
            {
                if (ProcessStatus != ProcessEntry.ProcessStatus.ATTACH_STEP_OUT
                    && ProcessStatus != ProcessEntry.ProcessStatus.EXCEPTION_THROWN
                    && ProcessStatus != ProcessEntry.ProcessStatus.HALT
                    && ProcessStatus != ProcessEntry.ProcessStatus.RUNNING)
                {
                    HasCallStackInfo = false;
                    return;
                }

                // Filter out firmware processes
                if (ProcessType == ProcessEntry.ProcessType.PROCESS_SYS ||
                    ProcessType == ProcessEntry.ProcessType.SYSTEM_OPTIONAL)
                {
                    HasCallStackInfo = false;
                    return;
                }

                // Project items are consulted only when a project is open.
                if (_tool.MainWindow is not null && _tool.MainWindow.Project is not null && _tool.MainWindow.Project.IsProject)
                {
                    IProjectItem ptItem = _tool.Controller.FindItemByName<IProjectItem>(this.ProgramName);
                    if (ptItem is not null)
                    {
                        // first check if project items can deal with it
                        ICallStackInfo callStacked = ptItem as ICallStackInfo;
                        if (callStacked is not null && callStacked.HasCallStackInfo(processEntry))
                        {
                            this.CallStack = callStacked.CallStack(processEntry);
                            HasCallStackInfo = true;
                            return;
                        }
                    }
                }

                if (_tool.Controller is not null)
                {
                    // Matches ItemName exactly, with case, unlike the case-insensitive name
                    // matching in UpdateProcesses.
                    var remState = _tool.Controller.RemoteStates.FirstOrDefault(i => i.ItemName == ProgramName);
                    if (remState is not null)
                    {
                        ICallStackInfo callStacked = remState as ICallStackInfo;
                        if (callStacked is not null && callStacked.HasCallStackInfo(processEntry))
                        {
                            this.CallStack = callStacked.CallStack(processEntry);
                            HasCallStackInfo = true;
                            return;
                        }
                    }
                }

                HasCallStackInfo = false;
            }
        }

        internal void DeferredResizeToContent()
        {
            // Background priority lets pending layout finish first, so the content size being
            // measured is current.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ResizeToContent));
        }

        private void ResizeToContent()
        {
            _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
        }


        public static RoutedUICommand Cmd_SetSpeed = new RoutedUICommand(LocalResources.StringTable.StrSetSpeed, "Cmd_SetSpeed", typeof(ControllerProcessesControl));

        /// <summary>
        /// Ignores unparsable or unchanged speeds. Switching to High may show a warning. The new
        /// speed is applied to this tool, saved, and pushed to the other domains so every viewer
        /// follows.
        /// </summary>
        private void Cmd_SetSpeed_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateSpeed? speed = UpdateSpeedToBooleanConverter.ParseParameter(e.Parameter);

            if (speed.HasValue)
            {
                //No need to change the setting if current is already the same than the new one
                if (speed == _tool.UpdateSpeed)
                {
                    return;
                }

                // The warning appears only for High and only while the user has not turned it off.
                if (speed == UpdateSpeed.High && Properties.Settings.Default.DisplayHighSpeedWarningForProcessViewer)
                {
                    TaskDialog dialog = new TaskDialog();
                    MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Normal);
                    dialog.Header = LocalResources.StringTable.StrDoYouWantToChangeUpdateRate;
                    dialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;
                    dialog.TaskDialogWindow.Owner = Window.GetWindow(this);

                    dialog.TaskDialogButton = TaskDialogButton.None;
                    object content = InitializeWarningContent(dialog);
                    dialog.Content = content;
                    dialog.Show();
                    // DialogResult is set by the two command buttons; anything but true, including
                    // closing without choosing, cancels the change.
                    if (dialog.TaskDialogWindow.DialogResult != true)
                    {
                        return;
                    }
                }

                // Applied here first; when the setting changes below, this tool's settings handler
                // sees the same speed and does nothing.
                _tool.UpdateSpeed = speed.Value;//Changing the tool property

                //saving the speed setting and updating all other opened Process Viewers
                Properties.Settings.Default.ProcessViewerUpdateSpeed = speed.Value;
                Properties.Settings.Default.Save();//The settings are not systematically saved when the app is closed, the property changed event is not fired neither, better to save now
                Solution.PropagateSettingsChangesCrossDomains<Properties.Settings>();
            }
        }

        /// <summary>
        /// Builds the dialog body: two command buttons that set DialogResult and close, plus a
        /// checkbox that writes the warning setting.
        /// </summary>
        private object InitializeWarningContent(TaskDialog dialog)
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Vertical };
            TaskDialogCommandButton cmdButton = new TaskDialogCommandButton();
            TaskDialogCommandButtonHeader buttonHeader = new TaskDialogCommandButtonHeader();
            buttonHeader.Title = LocalResources.StringTable.StrYesChangeRefreshRate;
            buttonHeader.Details = LocalResources.StringTable.StrThisOptionWillImpactSpeed;
            cmdButton.Content = buttonHeader;
            cmdButton.Click += new RoutedEventHandler((o, e) =>
            {
                dialog.TaskDialogWindow.DialogResult = true;
                dialog.TaskDialogWindow.Close();
            });
            AlignedImage img = new AlignedImage();
            img.Source = Theme.Instance[IconSet.GreenArrow] as ImageSource;
            img.VerticalAlignment = VerticalAlignment.Center;
            img.Margin = new Thickness(5);
            buttonHeader.Icon = img;
            panel.Children.Add(cmdButton);
            cmdButton = new TaskDialogCommandButton();
            buttonHeader = new TaskDialogCommandButtonHeader();
            buttonHeader.Title = LocalResources.StringTable.StrNoKeepCurrentRate;
            buttonHeader.Details = LocalResources.StringTable.StrKeepCurrentUpdateRate;
            cmdButton.Content = buttonHeader;
            cmdButton.Click += new RoutedEventHandler((o, e) =>
            {
                dialog.TaskDialogWindow.DialogResult = false;
                dialog.TaskDialogWindow.Close();
            });
            img = new AlignedImage();
            img.Source = Theme.Instance[IconSet.GreenArrow] as ImageSource;
            img.VerticalAlignment = VerticalAlignment.Center;
            img.Margin = new Thickness(5);
            buttonHeader.Icon = img;
            panel.Children.Add(cmdButton);

            CheckBox checkBox = new CheckBox();
            checkBox.Content = Jalvador.SharedLibrary.Properties.Localizable.StrDoNotDisplayThisMessageInTheFuture;
            checkBox.Margin = new Thickness(5, 5, 5, 0);
            // Bound two-way through BooleanInverter, so ticking the box sets
            // DisplayHighSpeedWarningForProcessViewer to false.
            Binding binding = new Binding(nameof(Properties.Settings.DisplayHighSpeedWarningForProcessViewer));
            binding.Mode = BindingMode.TwoWay;
            binding.Source = Properties.Settings.Default;
            binding.Converter = new BooleanInverter();
            checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);
            panel.Children.Add(checkBox);

            return panel;
        }

        /// <summary>
        /// Double-clicking a non-system row in a project opens its main module in the debugger
        /// editor and navigates to the running process.
        /// </summary>
        private void OnRowMouseDoubleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DataGridRow? dataRow = sender as DataGridRow;
            if (dataRow is not null)
            {
                ProcessItem? process = dataRow.DataContext as ProcessItem;
                if (process is not null && !ProcessItem.IsSystemProcessType(process.ProcessType))
                {
                    if (MainWindow.Instance.Project is not null && MainWindow.Instance.Project.IsProject)
                    {
                        // Passed by ref, so the editor receives whatever number
                        // FindProcessOrDefault leaves in it.
                        int procRunningNo = process.ProcessNumber;
                        var row = Tool.Controller.FindProcessOrDefault(ref procRunningNo);
                        if (row is not null)
                        {
                            IProjectItem progType = Tool.Controller.FindItemByName<IProjectItem>(row.MainModule. ItemName);
                            if (progType is not null)
                            {
                                IDocumentControl ? docControl = MainWindow.Instance.OpenProgramEditor(progType, new DebuggerEditorOpenArgs(procRunningNo), null);
                                if (docControl is not null)
                                {
                                    INavigator<IRunningProcess>? navigator = docControl as INavigator<IRunningProcess>;
                                    if (navigator is not null)
                                    {
                                        navigator.NavigateTo(row);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Double-clicking a call stack entry selects that location.
        /// </summary>
        private void OnCallStackListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var list = sender as Selector;
            if (list is not null)
            {
                var locationPres = list.SelectedItem as ILocationPresentation;
                if (locationPres is not null)
                {
                    locationPres.Select();
                }
            }
        }
    }
    #endregion
}
