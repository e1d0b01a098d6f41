/*
 * Reads the drive part of a controller STARTUP program and rewrites it, and runs a wizard page on
 * which the user picks which drive parameters that program stores. At construction the existing
 * section is parsed into DriveMetadata entries, one per axis and drive series, each mapping a
 * parameter address to a ParamMetadata. The newer single section is tried first, and the older
 * per-series sections are parsed only when it is absent. AssignDevicesForProcessing links those
 * entries to the axes and drives being processed, and FetchValues then reads every writable
 * parameter of each linked drive in a cancelable operation. ProcessSubState walks the fetch,
 * per-series selection and summary stages, and ApplyChanges writes the selected values back as the
 * single section, followed by a template taken from the assembly's resources.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.WizardAssistant;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Text.RegularExpressions;
using System.Text;
using Logger = Jalvador.SharedLibrary.Logger;
using XSD = Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Each instance keeps the DriveMetadata list parsed from the section, the axes assigned for
    /// processing, the current wizard sub-stage and the three page contexts. The summary context
    /// also holds the vr_var and err_chan numbers that are read from the section and written back
    /// to it.
    /// </summary>
    class STARTUPProgramEditor : NotifyPropertyChangedBase, IStartupProgramEditor, CancelableOperation.IUIHelper
    {
        /// <summary>
        /// Pattern for section name used in model IV version
        /// </summary>
        private const string _patternSectionNameV1 = "Panasonic {0} Section";
        /// <summary>
        /// Section name used in model V version
        /// </summary>
        private const string _sectionNameV2 = "Panasonic RTEX Section";
        /// <summary>
        /// Matches a line that starts, after optional whitespace, with "naxis=" and digits, and
        /// captures the digits as "ai". In the per-series sections such lines list the axes that
        /// call the shared subroutine.
        /// </summary>
        private static readonly Regex _regex_naxis_value = new Regex(@"^\s*naxis=(?'ai'\d+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Also captures an optional ":class=N" placed directly after the number. For example,
        /// "naxis=3:class=0:changed=FALSE" gives ai 3 with class 0, while "naxis=3:changed=FALSE"
        /// gives ai 3 and no class.
        /// </summary>
        private static readonly Regex _regex_naxis_value_V2 = new Regex(@"^\s*naxis=(?'ai'\d+)(?:\s*:\s*class\s*=\s*(?'class'\d+))?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Matches lines such as "DRIVE_WRITE($1a,-5) AXIS(naxis)" or "DRIVE_WRITE($1a,5) AXIS(2)".
        /// Here "adrx" is the hexadecimal address after "$" and "val" is a signed decimal. Exactly
        /// one of "an" (the literal naxis) or "ai" (an axis number) succeeds.
        /// </summary>
        private static readonly Regex _regex_DRIVE_WRITE = new Regex(@"^\s*DRIVE_WRITE\(\$(?'adrx'[\da-f]+),(?'val'-?\d+)\)\s+AXIS\((?:(?'an'naxis)|(?'ai'\d+))\)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Matches a parameter line of the single section: an optional "class=N:" prefix, then
        /// index, then nr as true, false or digits, then a signed integer value, all separated by
        /// colons. The pattern is not anchored at the end, so the ":GOSUB do_param..." tail that
        /// AddDriveInfoV2 appends is ignored.
        /// </summary>
        private static readonly Regex _regex_param_definition_V2 = new Regex(@"^(?:\s*class\s*=\s*(?'class'\d+)\s*:)?\s*index\s*=\s*(?'index'\d+)\s*:\s*nr\s*=\s*(?'nr'(true|false|\d+))"
            + @"\s*:\s*value\s*=\s*(?'value'-?\d+)\s*",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Finds "vr_var=N:err_chan=M" anywhere in a line, which is how the header line written by
        /// UpdateDriveSectionV2 is recognised during parsing.
        /// </summary>
        private static readonly Regex _regex_vr_errchan = new Regex(@"vr_var\s*=\s*(?'vr'\d+)\s*:\s*err_chan\s*=\s*(?'ec'\d+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);


        #region Model metadata

        /// <summary>
        /// Holds one parameter value for one drive entry: the value text and whether the user chose
        /// to store it. Once values are read from the drive, it also holds the parameter
        /// description that supplies the name, default and reset flag.
        /// </summary>
        public class ParamMetadata
        {
            /// <summary>
            /// The entry this value belongs to, fixed at construction.
            /// </summary>
            public DriveMetadata DriveMetadata
            {
                get;
                private set;
            }

            public string Value
            {
                get;
                set;
            }
            public string SelectionHint
            {
                get;
                set;
            }
            public XSD.deviceParameter_t Info
            {
                get;
                set;
            }

            /// <summary>
            /// Reads Info.name directly, so Info must be set before Name is read. Values parsed
            /// from a section have no Info until FetchValues fills it in.
            /// </summary>
            public string Name
            {
                get { return Info.name; }
            }

            /// <summary>
            /// Null when Info is missing or its Item is not a value info; otherwise the
            /// description's default as text.
            /// </summary>
            public string DefaultValue
            {
                get
                {
                    var nifo = Info == null ? null : Info.Item as XSD.valueInfo_i;

                    return nifo == null ? null : nifo.defaultAsString;
                }
            }

            /// <summary>
            /// Once Info is set, the description's requiresReset wins. A value given to the setter
            /// shows through only while Info is null, as for entries parsed from a single section
            /// with an nr flag.
            /// </summary>
            public bool ChangeRequiresReset
            {
                get
                {
                    return Info == null ? _needsReset : Info.requiresReset;
                }
                set
                {
                    _needsReset = value;
                }
            }

            public bool _needsReset;

            public bool IsSelected
            {
                get;
                set;
            }

            /// <summary>
            /// FetchValues uses this for a newly read value: not selected and with no reset flag of
            /// its own, since Info supplies one.
            /// </summary>
            public ParamMetadata(DriveMetadata dm, string value, XSD.deviceParameter_t info)
                : this(dm, value, false, false, info)
            {
            }

            /// <summary>
            /// The section parsers call this with isSelected true, because every value found in a
            /// stored section was chosen earlier.
            /// </summary>
            public ParamMetadata(DriveMetadata dm, string value, bool isSelected, bool needsReset = false, XSD.deviceParameter_t info = null)
            {
                DriveMetadata = dm;
                Value = value;
                Info = info;
                IsSelected = isSelected;
                ChangeRequiresReset = needsReset;
            }
        }

        /// <summary>
        /// Holds all stored or read parameter values for one axis and drive series, keyed by
        /// parameter address, plus the axis and drive the entry is currently linked to. Enumerating
        /// it yields address and value pairs.
        /// </summary>
        public class DriveMetadata : IEnumerable<KeyValuePair<UInt32, ParamMetadata>>
        {
            /// <summary>
            /// The axis number as written after naxis=; together with DriveSeries it identifies the
            /// entry in DriveMetadatas.
            /// </summary>
            public int AxisIndex
            {
                get;
                private set;
            }

            /// <summary>
            /// Exact drive series, e.g., "A6ND", "A5N"... Null for an entry that a V2 section gives
            /// for a drive other than A4N, until the drive on its axis is linked.
            /// </summary>
            public string DriveSeries
            {
                get;
                set;
            }

            /// <summary>
            /// Null while AssignDevicesForProcessing has not linked the entry. Fetching, selection
            /// and both section writers skip entries without a linked drive.
            /// </summary>
            public PanasonicRTEXAxis Axis
            {
                get;
                set;
            }
            public PanasonicRTEXDrive Drive
            {
                get;
                set;
            }

            /// <summary>
            /// Maps each address to its value. For the single section an address is class * 256 +
            /// index.
            /// </summary>
            Dictionary<uint, ParamMetadata> _values = new Dictionary<uint, ParamMetadata>();

            /// <summary>
            /// True only when the address is present with a non-null value.
            /// </summary>
            public bool HasValueForAddress(uint address)
            {
                return _values.ContainsKey(address) && _values[address] != null;
            }
            public bool RemoveValueForAddress(uint address)
            {
                return _values.Remove(address);
            }

            /// <summary>
            /// FetchValues sets this after every writable parameter of the linked drive was read
            /// without cancellation. AllValuesFetched and the fetch query test it, so values are
            /// read only once per entry.
            /// </summary>
            public bool AllParamsFetched { get; set; }

            public DriveMetadata(int axisIndex, string driveSeries, PanasonicRTEXAxis axis = null, PanasonicRTEXDrive drive = null)
            {
                AxisIndex = axisIndex;
                DriveSeries = driveSeries;
                Axis = axis;
                Drive = drive;
            }

            /// <summary>
            /// Clears the values only; AllParamsFetched keeps its state.
            /// </summary>
            public void Reset()
            {
                _values.Clear();
            }

            /// <summary>
            /// The getter throws KeyNotFoundException for an unknown address, so check
            /// HasValueForAddress first. The setter adds or replaces.
            /// </summary>
            public ParamMetadata this[uint address]
            {
                get
                {
                    return _values[address];
                }
                set
                {
                    _values[address] = value;
                }
            }

            public IEnumerator<KeyValuePair<uint, ParamMetadata>> GetEnumerator()
            {
                return _values.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _values.GetEnumerator();
            }
        }

        /// <summary>
        /// Holds all entries, linked or not, and is shared by parsing, linking, fetching, the page
        /// contexts and the section writers. This class only adds entries to it.
        /// </summary>
        public List<DriveMetadata> DriveMetadatas { get { return _driveMetadatas; } }
        List<DriveMetadata> _driveMetadatas = new List<DriveMetadata>();
        #endregion // Model metadata

        /// <summary>
        /// Writable parameters per drive series string, built on first request and shared by all
        /// instances.
        /// </summary>
        private static readonly Dictionary<string, ParamValue[]> _driveParams = new Dictionary<string, ParamValue[]>();
        /// <summary>
        /// The variables the generated program text uses, with their types, handed out through
        /// Variables.
        /// </summary>
        private readonly VarNameAndType[] _variables = new VarNameAndType[]
        {
            new VarNameAndType("need_reset", "BOOLEAN"),
            new VarNameAndType("vr_var", "INTEGER"),
            new VarNameAndType("err_chan", "INTEGER"),
            new VarNameAndType("naxis", "INTEGER"),
            new VarNameAndType("changed", "BOOLEAN"),
            new VarNameAndType("wr_err", "BOOLEAN"),
            new VarNameAndType("class", "INTEGER"),
            new VarNameAndType("index", "INTEGER"),
            new VarNameAndType("nr", "BOOLEAN"),
            new VarNameAndType("value", "FLOAT"),
            new VarNameAndType("retval", "INTEGER"),
            new VarNameAndType("paramno", "INTEGER")
        };

        /// <summary>
        /// Both arguments are required. The page contexts are created before parsing because
        /// ParseDriveSectionV2 writes the vr_var and err_chan numbers into the summary context.
        /// When the single section is absent, the older "A5N" and "A4N" sections are parsed
        /// instead, in that order.
        /// </summary>
        public STARTUPProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper)
        {
            if (dialog == null)
            {
                throw new ArgumentNullException("dialog");
            }
            _dialog = dialog;

            if (startupProgramEditHelper == null)
            {
                throw new ArgumentNullException("startupProgramEditHelper");
            }
            _startupProgramEditHelper = startupProgramEditHelper;

            _collectValuesContext = new ProgressAndRemainingTimeWithErrorControl.MyModel();
            _selectParamsContext = new PanasonicRTEXModifyStartupProgramSelectParamsControl.MyContext(this);
            _summaryContext = new PanasonicRTEXModifyStartupProgramSummaryControl.MyContext(this);

            if (!ParseDriveSectionV2())
            {
                ParseDriveSectionsV1("A5N");
                ParseDriveSectionsV1("A4N");
            }
        }

        /// <summary>
        /// Raises the change notice only when the reference actually changes, so the page swaps its
        /// content only on a real switch between the fetch, select and summary contexts.
        /// </summary>
        public object ActiveContext
        {
            get { return _activeContext; }
            set
            {
                if (_activeContext != value)
                {
                    _activeContext = value;

                    NotifyPropertyChanged("ActiveContext");
                }
            }
        }

        public PanasonicRTEXAxis[] Axes { get { return _axes; } }

        #region Drive params

        /// <summary>
        /// Checks the cache first. "A4N", "A5N", "A6N" and "A6ND" each have their own description.
        /// Any other string falls back to the unknown-drive description and is cached under that
        /// string.
        /// </summary>
        public static ParamValue[] GetParamValues(string driveSeries)
        {
            if (_driveParams.ContainsKey(driveSeries))
            {
                return _driveParams[driveSeries];
            }

            IEnumerable<XSD.deviceParameter_t> driveParams;
            switch (driveSeries)
            {
                case "A4N":
                    driveParams = PanasonicRTEXDrive._A4NData.parameters;
                    break;
                case "A5N":
                    driveParams = PanasonicRTEXDrive._A5NData.parameters;
                    break;
                case "A6N":
                    driveParams = PanasonicRTEXDrive._A6NData.parameters;
                    break;
                case "A6ND":
                    driveParams = PanasonicRTEXDrive._A6NDualData.parameters;
                    break;
                default:
                    driveParams = PanasonicRTEXDrive._UnknownData.parameters;
                    break;
            }

            return _driveParams[driveSeries] = GetParamValues(driveParams);
        }

        /// <summary>
        /// Keeps only parameters whose type is write, so read-only parameters never appear for
        /// fetching or selection.
        /// </summary>
        private static ParamValue[] GetParamValues(IEnumerable<XSD.deviceParameter_t> driveParams)
        {
            return (from dp in driveParams where dp.type == XSD.deviceParameterType_t.write select new ParamValue(dp)).ToArray();
        }

        #endregion // Drive params

        #region IStartupProgramEditor member

        /// <summary>
        /// Returns a separate ModuleId for Panasonic RTEX drives.
        /// </summary>
        public int ModuleId
        {
            get { return 37; }
        }

        public IEnumerable<VarNameAndType> Variables
        {
            get { return _variables; }
        }

        /// <summary>
        /// Keeps only axes of the plug-in's own axis type and first unlinks every entry, so entries
        /// for drives no longer assigned end up with a null Drive and later steps ignore them.
        /// Returns whether any axis was kept.
        /// </summary>
        public bool AssignDevicesForProcessing(IEnumerable<Tuple<IIntelligentDevice, IIntelligentAxis>> devices)
        {
            _axes = (from d in devices select new { d, ra = d.Item2 as PanasonicRTEXAxis } into a where a.ra != null select a.ra).ToArray();

            foreach (var dm in _driveMetadatas)
            {
                dm.Axis = null;
                dm.Drive = null;
            }

            foreach (var axis in _axes)
            {
                int axisIndex = axis.Axis.Index;
                var drive = axis.Drive;
                string series = drive.Series;

                // Example: axis 2 holding an "A6N" drive matches an entry (2, "A6N") or (2, null),
                // while an "A4N" drive on axis 2 matches only (2, "A4N"). If several entries
                // match, FirstOrDefault takes the first in list order.
                var dm = _driveMetadatas.FirstOrDefault(x => x.AxisIndex == axisIndex && (x.DriveSeries == series || x.DriveSeries == null && series != "A4N"));
                // If the same axis now has a drive of a different series, a new entry is added and
                // the old one stays unlinked. Its values then never mix with the new series'
                // parameters. An entry without a series (from a V2 section) is taken by the drive
                // on its axis, unless that is an A4N, and gets the drive's series.
                if (dm == null)
                {
                    _driveMetadatas.Add(new DriveMetadata(axisIndex, series, axis, drive));
                }
                else
                {
                    dm.DriveSeries = series;
                    dm.Axis = axis;
                    dm.Drive = drive;
                }
            }

            return _axes.Length > 0;
        }

        /// <summary>
        /// Notifies only on an actual change. ProcessSubState sets this to true whenever selections
        /// are copied back, whether or not any value differs.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;

                    NotifyPropertyChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Applies changes when done through user interface (Wizard)
        /// </summary>
        public void ApplyChanges()
        {
            // Writes only the single-section form. UpdateDriveSectionV2 also removes both
            // per-series sections, so applying converts a program that used them.
            UpdateDriveSectionV2();
        }

        /// <summary>
        /// Created on first access. The sub-stage code uses _wizardPage directly, so this getter
        /// must be read before any page event reaches ProcessSubState.
        /// </summary>
        public WizardPageBase WizardPage
        {
            get
            {
                if (_wizardPage == null)
                {
                    _wizardPage = new PanasonicRTEXModifyStartupProgramWizardPage(_dialog, this);
                }
                return _wizardPage;
            }
        }

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
        }

        /// <summary>
        /// Lets the wizard leave the page only after Next was pressed on the summary, because that
        /// step sets After.
        /// </summary>
        public bool OnNextPage()
        {
            ProcessSubState(true);

            return _subStage == SubStage.After;
        }

        /// <summary>
        /// Returns true only once the machine is back at Before. That happens from the fetch stage,
        /// or when no earlier select stage has linked drives.
        /// </summary>
        public bool OnPrevPage()
        {
            ProcessSubState(false);

            return _subStage == SubStage.Before;
        }

        /// <summary>
        /// Entering the page moves forward from the current stage: from Before it starts fetching,
        /// and from After it shows the summary again.
        /// </summary>
        public void OnActivatePage()
        {
            ProcessSubState(true);
        }
        #endregion

        /// <summary>
        /// Prepares the fetch page, and stops with an error text when no axis is assigned or no
        /// parameter can be read. Otherwise it queues the reading on the dialog dispatcher, so this
        /// method returns at once. Only linked entries not yet fully fetched are read, in axis
        /// order.
        /// </summary>
        void FetchValues()
        {
            var context = _collectValuesContext;

            _wizardPage.SetTitle(Jalvador.SharedLibrary.Properties.Localizable.StrCollectingValues);
            _wizardPage.SetDescription(Properties.Localizable.StrCollectingValuesForAllParameters___);

            _wizardPage.NextButtonText = WizardPageBase.DefaultNextButtonText;

            // disable moving to next page as long as the values aren't fetched
            _wizardPage.EnableMoveToNextPage(false);
            _wizardPage.EnableMoveToPrevPage(true);
            _dialog.EnableCancelButton = true;

            context.Reset();
            ActiveContext = context;

            if (_axes == null || _axes.Length == 0)
            {
                context.ErrorMessage = Properties.Localizable.StrNoPanasonicRTEXIsDriveSelectedForProcessing;
                return;
            }

            // The query is deferred, so Sum, Count and the foreach below each run it again.
            // GetParamValues answers the repeat calls from its cache.
            var driveMetadata4Processing = (from dm in _driveMetadatas let drive = dm.Drive where (drive != null) && !dm.AllParamsFetched orderby dm.AxisIndex select new { dm, drive, @params = GetParamValues(drive.Series) });

            var allParamsCount = driveMetadata4Processing.Sum(dp => dp.@params.Length);
            // Zero means every linked entry is already complete or its series has no writable
            // parameters.
            if (allParamsCount <= 0)
            {
                context.ErrorMessage = Properties.Localizable.StrNoParametersCanBeSelected;
                return;
            }

            _dialog.Dispatcher.BeginInvoke(new Action(() => // starts the operation on the UI thread
                {
                    // percentage for the overall progress bars...
                    var progressDenominator = 100.0d / (double)allParamsCount;

                    try
                    {
                        _isFetching = true;

                        // While reading, Next carries the cancel text and stays enabled, and Back
                        // and the dialog's cancel button are disabled. Pressing Next then reaches
                        // the FetchingValues branch of ProcessSubState with _isFetching set.
                        _dialog.EnableCancelButton = false;
                        _wizardPage.NextButtonText = Properties.Localizable.StrCancel;

                        _wizardPage.EnableMoveToNextPage(true);
                        _wizardPage.EnableMoveToPrevPage(false);

                        // Routes CancelableOperation UI requests to this instance for the duration
                        // of the run; the finally block resets it to null.
                        CancelableOperation.UIHelper = this;
                        CancelableOperation.ExecuteInThread((oc) =>
                        {
                            int drivesCount = driveMetadata4Processing.Count();
                            double progressDenominatorSection = 10.0d / drivesCount;

                            int processedDrivesCounter = 0;
                            int processedParamsCount = 0;

                            int lastTick = Environment.TickCount;

                            foreach (var dpv in driveMetadata4Processing)
                            {
                                // A cancellation between drives ends the run, and the remaining
                                // entries keep their state.
                                if (oc.Cancel)
                                {
                                    return;
                                }

                                var dm = dpv.dm;
                                var drive = dm.Drive;
                                var axisIndex = dm.Axis.Axis.Index;

                                var cq = drive.ModuleControl.Module.Controller.CommandQueue;

                                context.Message = string.Format(Properties.Localizable.StrProcessingDrive_0_Axis_1_2_3_, drive.ProductName ?? drive.Series, axisIndex, ++processedDrivesCounter, drivesCount);

                                // Cleared before reading, so an entry interrupted by a failed read
                                // or a cancel counts as unfetched.
                                dm.AllParamsFetched = false;

                                foreach (var p in dpv.@params)
                                {
                                    // Inside a drive, a cancellation leaves this loop, and the
                                    // line after it then records the entry as not fetched.
                                    if (oc.Cancel)
                                    {
                                        break;
                                    }

                                    context.UpdateProgressAndRemainingTime(++processedParamsCount * progressDenominator);

                                    // A successful read updates an existing value in place and
                                    // keeps its IsSelected flag, but a value parsed from the
                                    // section is replaced by the one now on the drive. An unknown
                                    // address gets a new, unselected value. A failed read throws
                                    // and ends the whole run.
                                    if (p.ReadValue(cq, axisIndex, oc))
                                    {
                                        var address = p._valueAddress;
                                        if (dm.HasValueForAddress(address))
                                        {
                                            var pm = dm[address];
                                            pm.Info = p.Info;
                                            pm.Value = p.Value;
                                        }
                                        else
                                        {
                                            dm[address] = new ParamMetadata(dm, p.Value, p.Info);
                                        }
                                    }
                                    else
                                    {
                                        throw new ApplicationException(oc.Error.ErrorString);
                                    }
                                }

                                dm.AllParamsFetched = !oc.Cancel;
                            }
                        }, new SimpleCommunicationsContext(), 0);
                    }
                    catch (CancelableOperationException)
                    {
                        // A cancellation is reported with its own text and is not logged.
                        context.ErrorMessage = Jalvador.SharedLibrary.Properties.Localizable.StrCollectingValuesWasCancelled;
                    }
                    catch (Exception e)
                    {
                        // Any other exception that reaches here, such as the ApplicationException
                        // from a failed read, shows its message after the failure text and is
                        // logged.
                        context.ErrorMessage = Jalvador.SharedLibrary.Properties.Localizable.StrCollectingValuesFailed + ": " + e.Message;
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                    }
                    finally
                    {
                        _isFetching = false;

                        // Next stays enabled only when every linked entry is complete, and in that
                        // case the machine moves on by itself to the first select stage with
                        // drives.
                        var allValuesFetched = AllValuesFetched();

                        CancelableOperation.UIHelper = null;

                        _wizardPage.NextButtonText = WizardPageBase.DefaultNextButtonText;
                        _wizardPage.EnableMoveToPrevPage(true);
                        _wizardPage.EnableMoveToNextPage(allValuesFetched);
                        _dialog.EnableCancelButton = true;
                        context.RemainingTime = TimeSpan.FromTicks(-1L);

                        if (allValuesFetched)
                        {
                            ProcessSubState(true);
                        }
                    }
                })
            );
        }

        /// <summary>
        /// Entries without a linked drive count as done. An empty list gives true, because All over
        /// no items is true. The Before stage uses this to skip fetching.
        /// </summary>
        public bool AllValuesFetched()
        {
            var fetchedAllValues = from dm in _driveMetadatas select (dm.Drive == null) || dm.AllParamsFetched;
            var res = fetchedAllValues.All(t => t);
            return res;
        }

        #region Wizard support

        /// <summary>
        /// The stages appear in the order Next walks them. Customize is entered only through
        /// CustomizeDrive and leads back to Summary.
        /// </summary>
        enum SubStage
        {
            /// <summary>
            /// Substage before the first page
            /// </summary>
            Before,
            /// <summary>
            /// Substage for collecting values for all the parameters
            /// </summary>
            FetchingValues,
            /// <summary>
            /// Substage for selecting parameters to store on A6ND drives
            /// </summary>
            SelectParamsA6ND,
            /// <summary>
            /// Substage for selecting parameters to store on A6N drives
            /// </summary>            
            SelectParamsA6N,
            /// <summary>
            /// Substage for selecting parameters to store on A5N drives
            /// </summary>
            SelectParamsA5N,
            /// <summary>
            /// Substage for selecting parameters to store on A4N drives
            /// </summary>
            SelectParamsA4N,
            /// <summary>
            /// Substage for summary (which can appear after any select parameter pages or customize drive page)
            /// </summary>
            Summary,
            /// <summary>
            /// Substage for customizing just one drive
            /// </summary>
            Customize,
            /// <summary>
            /// Substage after the last page.
            /// </summary>
            After
        }

        /// <summary>
        /// First copies the selections from the select page into the entries, except when going
        /// back from a customize page, which discards its edits. The switch then picks the next
        /// stage, and a select stage whose series has no linked drive is passed by recursing in the
        /// same direction. Example with only "A5N" drives: forward from FetchingValues sets A6ND,
        /// finds none, recurses to A6N, finds none, then shows the A5N page. Back from there sets
        /// A6N, then A6ND, then reaches Before.
        /// </summary>
        private void ProcessSubState(bool forward)
        {
            if (ActiveContext == _selectParamsContext)
            {
                if (forward || _subStage != SubStage.Customize)
                {
                    _selectParamsContext.UpdateDriveMetadatas();
                    HasChanges = true;
                }
            }

            switch (_subStage)
            {
                case SubStage.Before:
                    _subStage = SubStage.FetchingValues;
                    // When every entry was already fetched, as on a second visit, reading is
                    // skipped and the recursion goes straight to the select stages.
                    if (AllValuesFetched())
                    {
                        ProcessSubState(true);
                    }
                    else
                    {
                        FetchValues();
                    }
                    break;
                case SubStage.FetchingValues:
                    if (forward)
                    {
                        // Next is acting as cancel here. The call only shows the message for
                        // running operations, and the stage stays FetchingValues until the run
                        // ends.
                        if (_isFetching)
                        {
                            // in the middle of fetching...
                            // this means we're in cancel mode...
                            CancelableOperation.DisplayMessageIfAnyOperationsInProgress(_dialog); // keep dialog open
                        }
                        else
                        {
                            if (!SetupSelectParamsControlForDriveType("A6ND"))
                            {
                                ProcessSubState(true);
                            }
                        }
                    }
                    else
                    {
                        // Going back from fetching returns to Before, so a later visit checks
                        // AllValuesFetched again.
                        _subStage = SubStage.Before;
                    }
                    break;
                case SubStage.SelectParamsA6ND:
                    if (forward)
                    {
                        if (!SetupSelectParamsControlForDriveType("A6N"))
                        {
                            ProcessSubState(true);
                        }
                    }
                    else
                    {
                        // Back from the first select stage skips the fetch stage and goes directly
                        // to Before.
                        _subStage = SubStage.Before;
                    }
                    break;
                case SubStage.SelectParamsA6N:
                    if (forward)
                    {
                        if (!SetupSelectParamsControlForDriveType("A5N"))
                        {
                            ProcessSubState(true);
                        }
                    }
                    else if (!SetupSelectParamsControlForDriveType("A6ND"))
                    {
                        ProcessSubState(false);
                    }
                    break;
                case SubStage.SelectParamsA5N:
                    if (forward)
                    {
                        if (!SetupSelectParamsControlForDriveType("A4N"))
                        {
                            ProcessSubState(true);
                        }
                    }
                    else if (!SetupSelectParamsControlForDriveType("A6N"))
                    {
                        ProcessSubState(false);
                    }
                    break;
                case SubStage.SelectParamsA4N:
                    if (forward)
                    {
                        // After the last select stage, Next always shows the summary, even when no
                        // series had a page.
                        SetSumaryControl();
                    }
                    else if (!SetupSelectParamsControlForDriveType("A5N"))
                    {
                        ProcessSubState(false);
                    }
                    break;
                case SubStage.Summary:
                    if (forward)
                    {
                        // After is what makes OnNextPage return true and leave this page.
                        _subStage = SubStage.After;
                    }
                    else if (!SetupSelectParamsControlForDriveType("A4N"))
                    {
                        ProcessSubState(false);
                    }
                    break;
                case SubStage.Customize:
                    // From Customize either direction ends on the summary; the copy step above has
                    // already run, but only for forward.
                    SetSumaryControl();
                    break;
                case SubStage.After:
                    // Re-entering the page after leaving it shows the summary again instead of
                    // restarting the stages.
                    SetSumaryControl();
                    break;
            }
        }

        private void SetSumaryControl()
        {
            // Setting the stage to Summary makes the next move follow the Summary branch. The
            // summary context is rebuilt from the current entries on every call.
            _subStage = SubStage.Summary;
            ActiveContext = _summaryContext;
            _summaryContext.Initialize();

            _wizardPage.SetTitle(Properties.Localizable.StrParameterSelectionSummary);
            _wizardPage.SetDescription(Properties.Localizable.StrSummaryOfSelectedParametersToStore___);
        }

        /// <summary>
        /// Sets the stage for the series even when it returns false, which is what lets
        /// ProcessSubState recurse from that stage. An unknown series returns false and leaves the
        /// stage unchanged. Only linked entries of exactly that series are shown.
        /// </summary>
        private bool SetupSelectParamsControlForDriveType(string driveSeries)
        {
            switch (driveSeries)
            {
                case "A4N":
                    _subStage = SubStage.SelectParamsA4N;
                    break;
                case "A5N":
                    _subStage = SubStage.SelectParamsA5N;
                    break;
                case "A6N":
                    _subStage = SubStage.SelectParamsA6N;
                    break;
                case "A6ND":
                    _subStage = SubStage.SelectParamsA6ND;
                    break;
                default:
                    return false;
            }

            var driveMetadatas = (from dm in _driveMetadatas where dm.Axis != null && dm.Drive != null && dm.DriveSeries == driveSeries select dm).ToArray();
            if (driveMetadatas.Length > 0)
            {
                SetupSelectParamsPage(driveMetadatas);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs at least one entry, which both callers provide. The title names either the single
        /// axis or all drives of the series, taking the series from the first entry.
        /// </summary>
        private void SetupSelectParamsPage(params DriveMetadata[] driveMetadatas)
        {
            ActiveContext = _selectParamsContext;

            bool driveCountIs1 = driveMetadatas.Length == 1;
            var series = driveMetadatas[0].DriveSeries;

            if (driveCountIs1)
            {
                var axisIndex = driveMetadatas[0].Axis.Axis.Index;

                _wizardPage.SetTitle(string.Format(Properties.Localizable.StrSelectParameters_0_Axis_1_, series, axisIndex));
                _wizardPage.SetDescription(string.Format(Properties.Localizable.StrSelectTheParametersToStoreForThe_0_DriveOnAxis_1____, series, axisIndex));
            }
            else
            {
                _wizardPage.SetTitle(string.Format(Properties.Localizable.StrSelectParametersAll_0_, series));
                _wizardPage.SetDescription(string.Format(Properties.Localizable.StrSelectTheParametersToStoreForAll_0___, series));
            }

            _selectParamsContext.Initialize(driveMetadatas);
        }

        internal void CustomizeDrive(DriveMetadata driveMetadata)
        {
            // Opens the select page for this one entry in the Customize stage. Either direction
            // then returns to the summary, and the edits are copied back only on Next.
            _subStage = SubStage.Customize;
            SetupSelectParamsPage(driveMetadata);
        }

        #endregion

        #region Fields

        private IProgramSectionEditHelper _startupProgramEditHelper;
        private WizardDialog _dialog;
        PanasonicRTEXModifyStartupProgramWizardPage _wizardPage;
        /// <summary>
        /// The three kinds of content the page shows; ActiveContext points to one of them.
        /// </summary>
        private ProgressAndRemainingTimeWithErrorControl.MyModel _collectValuesContext;
        private PanasonicRTEXModifyStartupProgramSelectParamsControl.MyContext _selectParamsContext;
        private PanasonicRTEXModifyStartupProgramSummaryControl.MyContext _summaryContext;

        /// <summary>
        /// Identifies active context (UI)
        /// </summary>
        private object _activeContext;

        /// <summary>
        /// Axes assigned for processing
        /// </summary>
        private PanasonicRTEXAxis[] _axes;

        /// <summary>
        /// Has changes been made to STARTUP?
        /// </summary>
        private bool _hasChanges;

        /// <summary>
        /// Starts as Before, the default value of the enum.
        /// </summary>
        private SubStage _subStage;

        /// <summary>
        /// Is the fetching process ongoing?
        /// (May also indicate a cancel process).
        /// </summary>
        bool _isFetching;

        #endregion // Fields

        #region Section handling

        /// <summary>
        /// Parsing drive section for A5N and A4N
        /// </summary>
        private void ParseDriveSectionsV1(string driveSeries)
        {
            if (String.IsNullOrEmpty(driveSeries))
            {
                return;
            }

            // The section name is built from the per-series pattern. A missing section leaves the
            // list unchanged.
            string[] section = _startupProgramEditHelper.GetSectionContent(string.Format(_patternSectionNameV1, driveSeries));
            if (section == null)
            {
                return;
            }

            // First pass: every naxis= line creates an entry for that axis and series. This lets
            // the second pass apply shared values to all axes that call the subroutine, wherever
            // those lines sit in the section.
            foreach (var match in from line in section
                                  select new { line, match = _regex_naxis_value.Match(line) } into a
                                  where a.match.Success
                                  select a.match)
            {
                var groups = match.Groups;

                if (groups["ai"].Success)
                {
                    var axisIndex = 0;
                    if (Int32.TryParse(groups["ai"].Value, out axisIndex))
                    {
                        if (_driveMetadatas.FirstOrDefault(dm => dm.AxisIndex == axisIndex && dm.DriveSeries == driveSeries) == null)
                        {
                            _driveMetadatas.Add(new DriveMetadata(axisIndex, driveSeries));
                        }
                    }
                }
            }

            // Second pass: each DRIVE_WRITE line becomes a selected value with no reset flag,
            // stored as the text written. A line for a numbered axis creates its entry when no
            // naxis line did.
            foreach (var match in from line in section
                                  select new { line, match = _regex_DRIVE_WRITE.Match(line) } into a
                                  where a.match.Success
                                  select a.match)
            {
                var groups = match.Groups;

                if (groups["adrx"].Success && groups["val"].Success)
                {
                    if (groups["an"].Success || groups["ai"].Success)
                    {
                        var address = 0U;
                        // The address is read as hexadecimal, so "$1a" gives 26. A line whose
                        // address does not parse is skipped.
                        if (UInt32.TryParse(groups["adrx"].Value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out address))
                        {
                            string value = groups["val"].Value;

                            if (groups["an"].Success)
                            {
                                // A DRIVE_WRITE aimed at naxis belongs to the shared pan_xxx_set
                                // subroutine, so it is applied to every drive metadata of this
                                // series known so far.
                                foreach (var dm in _driveMetadatas.Where(d => d.DriveSeries == driveSeries))
                                {
                                    dm.HasValueForAddress(address);
                                    dm[address] = new ParamMetadata(dm, value, true);
                                }
                            }
                            else if (groups["ai"].Success)
                            {
                                int axisIndex;
                                if (Int32.TryParse(groups["ai"].Value, out axisIndex))
                                {
                                    var dm = _driveMetadatas.FirstOrDefault(d => d.AxisIndex == axisIndex && d.DriveSeries == driveSeries);
                                    if (dm == null)
                                    {
                                        dm = new DriveMetadata(axisIndex, driveSeries);
                                        _driveMetadatas.Add(dm);
                                    }

                                    dm.HasValueForAddress(address);
                                    dm[address] = new ParamMetadata(dm, value, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one per-series section from the selected values only. With several drives, values
        /// equal on all of them are written once in a subroutine called per axis, and the rest are
        /// written per axis. Example for "A5N" on axes 1 and 2: "naxis=1", "GOSUB pan_a5n_set",
        /// "naxis=2", "GOSUB pan_a5n_set", "GOTO pan_a5n_setend", "pan_a5n_set:", the DRIVE_WRITE
        /// lines with AXIS(naxis), "RETURN", "pan_a5n_setend:", then the per-axis lines.
        /// </summary>
        private void UpdateSectionV1(string driveSeries, IEnumerable<DriveMetadata> driveMetadatas)
        {
            if (String.IsNullOrEmpty(driveSeries))
            {
                return;
            }

            var lc = driveSeries.ToLower(); // lower case drive name for the labels

            var section = new List<string>();

            IEnumerable<KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>> superfluousParams = null; // params to be stored locally (overriding the assumed same value for all drives)

            // Shared values are only looked for with more than one entry; a single drive gets all
            // its values written per axis.
            if (driveMetadatas.Count() > 1)
            {
                // see if there are params that this drive series share the same value for all drives selected...
                IEnumerable<KeyValuePair<uint, ParamMetadata>> paramsWithSameValue = driveMetadatas.First();
                foreach (var dm in driveMetadatas.Skip(1))
                {
                    // An empty intersection or an entry without values ends the search early,
                    // since nothing can then be common to all entries.
                    if (paramsWithSameValue.Count() == 0)
                    {
                        break;
                    }

                    if (dm.Count() == 0)
                    {
                        break;
                    }

                    // Keeps the pairs of the first entry that also occur as equal pairs in each
                    // later entry. The query is deferred and chains one join per entry.
                    paramsWithSameValue = from di1 in paramsWithSameValue join di2 in dm on di1 equals di2 select di1;
                }

                if (paramsWithSameValue.Count() > 0)
                {
                    // if there are params that are the same on all drives, store these first...
                    section.Add("' Parameters the same on all drives");
                    foreach (var dm in driveMetadatas)
                    {
                        section.Add(string.Format("naxis={0}", dm.AxisIndex));
                        section.Add(string.Format("GOSUB pan_{0}_set", lc));
                    }

                    section.Add(string.Format("GOTO pan_{0}_setend", lc));

                    section.Add(string.Format("pan_{0}_set:", lc));
                    foreach (var dphv in paramsWithSameValue)
                    {
                        var dmi = dphv.Value;
                        if (dmi.IsSelected)
                        {
                            section.Add(string.Format("DRIVE_WRITE(${0:x},{1}) AXIS(naxis)", dphv.Key, dmi.Value));
                        }
                    }
                    section.Add("RETURN");

                    section.Add(string.Format("pan_{0}_setend:", lc));

                    // these are the params that are not the same on all drives...
                    superfluousParams = from dm in driveMetadatas select new { dm, paramsWithNotSameValue = dm.Except(paramsWithSameValue) } into a select new KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>(a.dm.AxisIndex, a.paramsWithNotSameValue);
                }
            }

            // Without shared values, every value of every entry is written per axis.
            if (superfluousParams == null)
            {
                // all params are not the same, assume everything is storable as at this stage superfluous params are caught...
                superfluousParams = from dm in driveMetadatas select new KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>(dm.AxisIndex, dm);
            }

            // The count is above zero whenever there is at least one entry, so the header comment
            // line is written even when no value is selected, and the section is then kept rather
            // than removed.
            if (superfluousParams.Count() > 0)
            {
                section.Add("' Parameters not the same on all drives");
                foreach (var ecs in superfluousParams)
                {
                    var ai = ecs.Key;
                    foreach (var dphv in ecs.Value)
                    {
                        var dmi = dphv.Value;
                        if (dmi.IsSelected)
                        {
                            // Uses the same hexadecimal address format as the shared lines. For
                            // example, address 26 on axis 3 with value 5 gives "DRIVE_WRITE($1a,5)
                            // AXIS(3)", which the parse pattern reads back.
                            section.Add(string.Format("DRIVE_WRITE(${0:x},{1}) AXIS({2})", dphv.Key, dmi.Value, ai));
                        }
                    }
                }
            }

            var driveSeriesSectionName = string.Format(_patternSectionNameV1, driveSeries);

            // An empty section is removed instead of written. The single section is removed in
            // both cases.
            if (section.Count() > 0)
            {
                _startupProgramEditHelper.SetSectionContent(driveSeriesSectionName, section);
            }
            else
            {
                _startupProgramEditHelper.RemoveSection(driveSeriesSectionName);
            }

            _startupProgramEditHelper.RemoveSection(_sectionNameV2);
        }

        private void UpdateDriveSectionsV1()
        {
            // create sections for drives...
            var z = from dm in _driveMetadatas select new { dm, driveSeries = dm.DriveSeries } into a where a.dm.Drive != null select a;
            // Writes one per-series section for each series among the linked entries, in
            // descending string order, so "A5N" comes before "A4N". Series without linked entries
            // keep their existing sections.
            var dsc = from a in z orderby a.driveSeries descending group a.dm by a.driveSeries;
            foreach (var driveSeriesMetadata in dsc)
            {
                UpdateSectionV1(driveSeriesMetadata.Key, driveSeriesMetadata);
            }
        }

        private bool ParseDriveSectionV2()
        {
            // Returns false only when the single section is missing, which makes the constructor
            // fall back to the per-series sections. Lines are read in order: a naxis line selects
            // the current entry, and each parameter line after it is added to that entry.
            // Parameter lines before any naxis line, or after one whose number does not parse, are
            // ignored.
            string[] section = _startupProgramEditHelper.GetSectionContent(_sectionNameV2);
            if (section == null)
            {
                return false;
            }

            DriveMetadata dm = null;

            foreach (var line in section)
            {
                var match = _regex_vr_errchan.Match(line);
                if (match.Success)
                {
                    // Copies vr_var and err_chan from the header line into the summary context,
                    // which supplies them again in UpdateDriveSectionV2.
                    _summaryContext.VR = int.Parse(match.Groups["vr"].Value);
                    _summaryContext.ErrorChannel = int.Parse(match.Groups["ec"].Value);
                    continue;
                }

                match = _regex_naxis_value_V2.Match(line);
                if (match.Success)
                {
                    GroupCollection groups = match.Groups;
                    int axisIndex;
                    if (Int32.TryParse(groups["ai"].Value, out axisIndex))
                    {
                        // V2 lines carry a class part only for A4N drives, because AddDriveInfoV2
                        // writes ":class=0" after naxis just for A4N. So the presence of the class
                        // group picks A4N; every other line, written alike for A5N, A6N and A6ND
                        // drives, leaves the series to the drive that AssignDevicesForProcessing
                        // finds on the axis.
                        var driveSeries = groups["class"].Success ? "A4N" : null;

                        dm = _driveMetadatas.FirstOrDefault(x => x.AxisIndex == axisIndex && x.DriveSeries == driveSeries);
                        if (dm == null)
                        {
                            dm = new DriveMetadata(axisIndex, driveSeries);
                            _driveMetadatas.Add(dm);
                        }
                    }
                    else
                    {
                        dm = null;
                    }
                }
                else if (dm != null)
                {
                    match = _regex_param_definition_V2.Match(line);
                    if (match.Success)
                    {
                        GroupCollection groups = match.Groups;

                        UInt32 @class = 0;
                        // Without a class part, as in "A4N" lines, the class stays 0 and the
                        // address is just the index.
                        var isClassParameter = groups["class"].Success && UInt32.TryParse(groups["class"].Value, out @class);

                        var index = UInt32.Parse(groups["index"].Value);

                        var nr = false;
                        var reset = groups["nr"].Value;
                        // nr accepts true or false in any case, and digits, where any non-zero
                        // number means true. AddDriveInfoV2 writes the flag as "True" or "False".
                        if (string.Equals(reset, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            nr = true;
                        }

                        var nri = 0;
                        if (Int32.TryParse(reset, out nri))
                        {
                            nr = nri != 0;
                        }

                        var value = groups["value"].Value;

                        // Worked example: class 3 and index 5 give 773, and AddDriveInfoV2 splits
                        // 773 back into 3 and 5. A later line with the same address on the same
                        // entry replaces the earlier value.
                        dm[@class * 256 + index] = new ParamMetadata(dm, value, true, nr);
                    }
                }
            }

            return true;
        }

        private void UpdateDriveSectionV2()
        {
            // Replaces both per-series sections with the single section. Only linked entries with
            // at least one selected value are written, sorted by series descending and then by
            // axis, so "A6ND" drives come before "A6N", "A5N" and "A4N". With no such entry, the
            // single section is removed as well.
            _startupProgramEditHelper.RemoveSection(string.Format(_patternSectionNameV1, "A4N"));
            _startupProgramEditHelper.RemoveSection(string.Format(_patternSectionNameV1, "A5N"));

            var drives = from dm in _driveMetadatas
                         let axisIndex = dm.AxisIndex
                         let driveSeries = dm.DriveSeries
                         where dm.Drive != null && dm.Any(pmi => pmi.Value.IsSelected)
                         orderby driveSeries descending, axisIndex
                         select dm;

            if (!drives.Any())
            {
                _startupProgramEditHelper.RemoveSection(_sectionNameV2);
                return;
            }

            var section = new StringBuilder();

            // This header line is what the vr_var and err_chan pattern reads back; the two numbers
            // come from the summary context.
            section.AppendFormat("need_reset=FALSE:vr_var={0}:err_chan={1}\n\n", _summaryContext.VR, _summaryContext.ErrorChannel);

            foreach (var dm in drives)
            {
                AddDriveInfoV2(section, dm);
            }

            // add the template file which resides in resources
            const string templateRes = "Jalvador.PlugIns.ModulePanasonicRTEX.STARTUP.STARTUPProgramTemplateV2.txt";
            // The template, an embedded resource of this assembly, is appended unchanged after the
            // drive blocks.
            using (Stream s = GetType().Assembly.GetManifestResourceStream(templateRes))
            using (StreamReader sr = new StreamReader(s))
            {
                section.Append(sr.ReadToEnd());
            }

            _startupProgramEditHelper.SetSectionContent(_sectionNameV2, section.ToString());
        }

        private void AddDriveInfoV2(StringBuilder section, DriveMetadata dm)
        {
            // Writes one drive block: a comment, the naxis line with its flags cleared, then one
            // line per selected value that calls do_param and jumps to the end label on wr_err.
            // The store_to_eprom call sits before that label, so a write error skips the rest of
            // that axis, the store included. Example for axis 2, not "A4N", address 773, reset
            // true, value 100: "class=3:index=5:nr=True:value=100:GOSUB do_param:IF wr_err THEN
            // GOTO end_axis_2".
            var ai = dm.AxisIndex;
            bool isA4N = dm.DriveSeries == "A4N";
            var na = "naxis";

            section.AppendFormat("' Begin drive on AXIS {0}\n{1}={0}", ai, na);
            // Only "A4N" blocks carry ":class=0" on the naxis line, and their parameter lines
            // leave the class out.
            if (isA4N)
            {
                section.Append(":class=0");
            }
            section.Append(":changed=FALSE:wr_err=FALSE\n'   Begin storing parameters\n");

            foreach (var pmi in dm)
            {
                var pm = pmi.Value;
                if (pm.IsSelected)
                {
                    var pa = pmi.Key;
                    // Only the low 16 bits of the address are used: bits 8 to 15 give the class
                    // and bits 0 to 7 give the index.
                    var c = (pa & 0xFF00) >> 8;
                    var i = pa & 0xFF;
                    var v = pm.Value;
                    // The bool ChangeRequiresReset is formatted as "True" or "False", which the nr
                    // group of the parse pattern accepts.
                    section.AppendFormat(isA4N ? "index={1}:nr={2}:value={3}" : "class={0}:index={1}:nr={2}:value={3}", c, i, pm.ChangeRequiresReset, v);
                    section.AppendFormat(":GOSUB do_param:IF wr_err THEN GOTO end_axis_{0}\n", ai);
                }
            }

            section.AppendFormat("'   End storing parameters\nGOSUB store_to_eprom\nend_axis_{0}:\n' End drive on AXIS {0}\n\n", ai);
        }
    }
    #endregion // Section handling
}
