/*
 * Dialog for choosing a robot model preset and the controller axes given to one robot slot, with a
 * check of the selection before it is applied. The constructor resolves the slot index and the
 * preset, marks axes that other robots already use, and seeds the axis selector either with a
 * suggested list (new robot) or with the list it was given. Changing the preset or the selection
 * can rebuild the list through SuggestAxisList, renumbers and renames the robot axes, and then
 * calls UpdateValidity, which sets ErrorString. OK applies the changes only while ErrorString is
 * null. A remote project-data modification lock is held from construction until the window closes.
 */
using Jalvador.SharedLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.SharedLibrary.AxisSelectControl;
using static Jalvador.PlugIns.RoboTool.ROBOT_DEFINITIONS_ContentModel;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.Themes;
using Jalvador.BaseLib;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    partial class NewRobotWindow : TWindow, IHelp
    {
        /// <summary>
        /// Supplies the existing robots, the presets and the axes already assigned to robots; the
        /// reservation and validity checks all read it.
        /// </summary>
        private ROBOT_DEFINITIONS_ContentModel _context;

        public delegate string BuildDefaultAxisNameDelegate(int axisIndex);
        /// <summary>
        /// Bound in the constructor to an AxisNameBuilder for this robot's index, so generated
        /// names carry the robot slot.
        /// </summary>
        private BuildDefaultAxisNameDelegate _axisDefaultNameBuilder;

        public delegate bool CheckDefaultAxisNameDelegate(string name);
        /// <summary>
        /// Used when an axis is deselected to decide whether its name was generated and should fall
        /// back to the axis's friendly name.
        /// </summary>
        private CheckDefaultAxisNameDelegate _axisDefaultNameCheck;

        /// <summary>
        /// Holds the lock returned by CreateRemoteProjectDataModifiedEventLock; the Closed handler
        /// disposes it.
        /// </summary>
        private IDisposable _controllerProjectDataWriteOptimizer;

        public static string EnumRobotTypePrefix = "StrRobotType_";

        public string HelpKeyword { get => "MotionPerfect/Robot_Tool_Robot_Definition"; }

        #region Robot properties.

        #region ErrorString property.

        /// <summary>
        /// A null value means the current selection is valid; OK_Click refuses to close otherwise.
        /// </summary>
        public static readonly DependencyProperty ErrorStringProperty = DependencyProperty.Register("ErrorString", typeof(string), typeof(NewRobotWindow), new PropertyMetadata((PropertyChangedCallback)null));

        public string ErrorString { get => (string)GetValue(ErrorStringProperty); set => SetValue(ErrorStringProperty, value); }

        #endregion ErrorString property.

        #region AxisList property.

        /// <summary>
        /// Axis numbers of the selector items marked Used, in the selector's order; null until
        /// InitializeComponent has created the selector.
        /// </summary>
        public int[] AxisList
        {
            get
            {
                if (__axisSelector == null)
                    return null;
                return __axisSelector.AxesInUseItems.Where(i => i.Used).Select(i => i.Axis.Index).ToArray();
            }
        }

        #endregion AxisList property.

        #region ChooseType property.

        /// <summary>
        /// Defaults to true; the constructor sets it true only for an empty slot opened without a
        /// model reference.
        /// </summary>
        public static readonly DependencyProperty ChooseTypeProperty = DependencyProperty.Register("ChooseType", typeof(bool), typeof(NewRobotWindow), new PropertyMetadata(BoxedBool.True));

        public bool ChooseType { get => (bool)GetValue(ChooseTypeProperty); set => SetValue(ChooseTypeProperty, value); }

        #endregion ChooseType property.

        #region PredefinedConfigFile property.

        public static readonly DependencyProperty PredefinedConfigFileProperty = DependencyProperty.Register("PredefinedConfigFile", typeof(RoboPreset), typeof(NewRobotWindow), new PropertyMetadata((RoboPreset)null, PredefinedConfigFile_Changed));

        public RoboPreset PredefinedConfigFile { get => GetValue(PredefinedConfigFileProperty) as RoboPreset; set => SetValue(PredefinedConfigFileProperty, value); }

        #endregion PredefinedConfigFile property.

        /// <summary>
        /// Does nothing while the selector does not exist yet, so the assignment made in the
        /// constructor before InitializeComponent is skipped. Otherwise the list is rebuilt when
        /// the axis count or robot type changes, or when the current selection size differs from
        /// the new count. For example, switching from a 4-axis preset to a 6-axis one rebuilds the
        /// list from the first axis, because initialAxisList is null.
        /// </summary>
        private static void PredefinedConfigFile_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NewRobotWindow window = (NewRobotWindow)d;
            if (window.__axisSelector != null)
            {
                RoboPreset oldData = (RoboPreset)e.OldValue;
                RoboPreset newData = (RoboPreset)e.NewValue;

                if (SafeGetAxisCount(oldData) != SafeGetAxisCount(newData)
                    || SafeGetRobotType(oldData) != SafeGetRobotType(newData)
                    || window.__axisSelector.AxesInUseItems.Count() != SafeGetAxisCount(newData))
                {
                    var axisLists = window.SuggestAxisList(null, window.__axisSelector.AllAxisItems, newData);
                    window.__axisSelector.AxesInUse = window.ItemsToAxisNumbers(axisLists);
                }

                window.UpdateValidity();
            }
        }

        /// <summary>
        /// A null preset counts as zero axes, so UpdateValidity then demands an empty selection.
        /// </summary>
        private static int SafeGetAxisCount(RoboPreset data)
        {
            return data == null ? 0 : RobotStaticData.GetAxisCount(data.RobotType);
        }

        private static RobotType SafeGetRobotType(RoboPreset data)
        {
            return data == null ? RobotType.None : data.RobotType;
        }

        public List<RoboPreset> PredefinedRobotTemplates { get => RoboDataService.GetSingleton().PredefinedRobotTemplates; }

        private int _robotIndex = -1;
        public int RobotIndex { get => _robotIndex; }
        #endregion Robot properties.

        /// <summary>
        /// A negative robotIndex asks the context for the next free slot, and the result must lie
        /// in [0, MaxRobots). The model reference is taken from the slot's existing robot first,
        /// then from selectedRobotModelRef, then from the saved default setting.
        /// </summary>
        public NewRobotWindow(ROBOT_DEFINITIONS_ContentModel context, int robotIndex, string selectedRobotModelRef, int[] initialAxisList)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _robotIndex = robotIndex;
            if (_robotIndex < 0)
            {
                _robotIndex = context.NextFreeRobotIndex();
            }
            if (_robotIndex < 0 || _robotIndex >= RoboData.MaxRobots)
                throw new ArgumentOutOfRangeException(nameof(robotIndex));
            _axisDefaultNameBuilder = new BuildDefaultAxisNameDelegate(new AxisNameBuilder(_robotIndex).GenerateDefaultRobotAxisName);
            _axisDefaultNameCheck = AxisNameBuilder.IsDefaultRobotAxisName;

            RobotDef robot = context.Robots.FirstOrDefault(x => x.Index == _robotIndex);
            string modelRef = selectedRobotModelRef;
            if (robot != null)
                modelRef = robot.RefModelName;
            if (string.IsNullOrEmpty(modelRef))
                modelRef = Settings.Default.DefaultNewRobot;
            PredefinedConfigFile = context.GetRobotPreset(modelRef);

            ChooseType = robot == null && string.IsNullOrEmpty(selectedRobotModelRef);

            // Set before InitializeComponent so that the XAML bindings resolve against this
            // window.
            DataContext = this;

            InitializeComponent();

            var controller = MPSingletons.Controller;

            // Indexed by controller axis number and filled from the axes already assigned to
            // robots; the axis factory below looks entries up by axis index.
            TupleRobotAxis[] alreadyInUse = new TupleRobotAxis[controller.Axes.Count];
            foreach (var already in _context.EnumAxesInUse)
            {
                alreadyInUse[already.Axis.MCAxis] = already;
            }

            // Must be disposed in Closed event handler
            _controllerProjectDataWriteOptimizer = controller.CreateRemoteProjectDataModifiedEventLock();
            // Disposes the lock once and clears the field, so a second run of the handler does
            // nothing.
            Closed += (s, e) => {
                if (_controllerProjectDataWriteOptimizer != null)
                {
                    _controllerProjectDataWriteOptimizer.Dispose();
                    _controllerProjectDataWriteOptimizer = null;
                }
            };

            // Inserting at position 0 shifts the first existing selected-axes column to index 1,
            // which is why that header is set on Columns[1].
            __axisSelector.SelectedAxesContainer.Columns.Insert(0, (DataGridColumn)Resources["dgcRobotAxisNumber"]);
            __axisSelector.SelectedAxesContainer.Columns[1].Header = Localizable.StrMCAxis;
            __axisSelector.AvailableAxesContainer.Columns[0].Header = Localizable.StrMCAxis;

            // Each controller axis is wrapped in an AxisIntEx; axes that belong to another robot
            // get ReservedBy text, while this robot's own axes stay unreserved.
            __axisSelector.InitAxes(controller, (iaxis) =>
            {
                AxisIntEx newItem = new AxisIntEx(iaxis);

                TupleRobotAxis axisInUse = alreadyInUse[iaxis.Index];
                if (axisInUse.Axis != null)
                {
                    if (axisInUse.Robot != _robotIndex)
                    {
                        newItem.ReservedBy = string.Format(Localizable.StrRobot_0_axis_1, axisInUse.Robot, axisInUse.Axis.Index);
                    }
                }

                return newItem;
            });
            // If this is a NEW robot and robot file was provided to use, provide default list of axes to be used.
            if (ChooseType)
            {
                // A new robot with a known preset starts from a suggested list grown from
                // initialAxisList.
                if (PredefinedConfigFile is RoboPreset preset)
                {
                    var tempAxesItems = SuggestAxisList(initialAxisList, __axisSelector.AllAxisItems, preset);
                    __axisSelector.AxesInUse = ItemsToAxisNumbers(tempAxesItems);
                }
            }
            else
            {
                // An existing robot, or one opened with a given model, keeps initialAxisList
                // exactly as passed.
                __axisSelector.AxesInUse = initialAxisList;
            }
        }

        /// <summary>
        /// Opens the window for slot robotIndex of the controller's robot data (the older robot
        /// definitions editor); the suggested axes start at firstAxis.
        /// </summary>
        public NewRobotWindow(int robotIndex, int firstAxis, RoboData data)
            : this(new ROBOT_DEFINITIONS_ContentModel(), robotIndex, null, new[] { firstAxis })
        {
            // This check runs only after the chained constructor has finished.
            if (data == null) throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// The kinematic type of the chosen robot model.
        /// </summary>
        public RobotType RobotType => SafeGetRobotType(PredefinedConfigFile);

        /// <summary>
        /// The checks run in this order: the selection size must equal the preset's axis count;
        /// then each axis must not be used by another robot, must not be duplicated, must be
        /// strictly ascending, and must be contiguous unless the controller supports non-contiguous
        /// axes. The first failure sets ErrorString and stops. Example: a 3-axis preset with
        /// [2,3,5] and no feature support passes 2 and 3, then 5-3=2 fails with
        /// StrOnlyAscendingContiguousAxes.
        /// </summary>
        private void UpdateValidity()
        {
            int axisCount = SafeGetAxisCount(PredefinedConfigFile);
            var axes = this.AxisList;
            if (axes is null || axes.Length != axisCount)
            {
                ErrorString = string.Format(Localizable.StrRobotTypeDemandsXAxes, axisCount);
                return;
            }

            var controller = MPSingletons.Controller;
            // Do we support "non-contiguous" axes in robots?
            bool supportsNonContiguous = FeaturesHelper.IsFeatureSupported("Robot_Axis_Non_Contiguous", controller.FirmwareVersion, controller.ProductId);

            int lastAxis = -1; // There's no axis -1
            foreach (int ax in axes)
            {
                if (_context.EnumAxesInUse.Any(x => x.Axis.MCAxis == ax && _robotIndex != x.Robot))
                {
                    ErrorString = string.Format(Localizable.StrAxesXAlreadyInUse, ax);
                    return;
                }
                // Checked before ordering, so [2,2] reports a duplicate on the first 2 rather than
                // an ordering error.
                if (axes.Count(x => x == ax) > 1)
                {
                    ErrorString = string.Format(Localizable.StrAxisXIsDuplicated, ax);
                    return;
                }

                if (lastAxis >= ax)
                {
                    ErrorString = Localizable.StrNotInAscendingOrder;
                    return;
                }
                // The lastAxis >= 0 guard exempts the first axis from the contiguity test.
                if (!supportsNonContiguous && lastAxis >= 0 && (ax - lastAxis) != 1)
                {
                    ErrorString = Localizable.StrOnlyAscendingContiguousAxes;
                    return;
                }

                lastAxis = ax;
            }
            ErrorString = null;
        }

        /// <summary>
        /// Commits the selector's edits, and stores the chosen model reference as the default for
        /// the next new robot.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (ErrorString == null)
            {
                __axisSelector.ApplyChanges();
                if (PredefinedConfigFile != null)
                {
                    Settings.Default.DefaultNewRobot = PredefinedConfigFile.ModelRef;
                    Settings.Default.Save();
                }
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Axis item carrying the robot-axis position, the reservation text and a dummy flag; each
        /// setter notifies only when the value actually changes.
        /// </summary>
        public class AxisIntEx : AxisInt
        {
            private int _index;
            public int Index
            {
                get => _index;
                set
                {
                    if (_index == value) return;
                    _index = value;
                    NotifyPropertyChanged(nameof(Index));
                }
            }

            private string _reservedBy;
            public string ReservedBy
            {
                get => _reservedBy;
                set
                {
                    if (_reservedBy == value) return;
                    _reservedBy = value;
                    NotifyPropertyChanged(nameof(ReservedBy));
                }
            }

            private bool _dummy;
            public bool Dummy
            {
                get => _dummy;
                set
                {
                    if (_dummy == value) return;
                    _dummy = value;
                    NotifyPropertyChanged(nameof(Dummy));
                }
            }

            public AxisIntEx(IAxis axis) : base(axis) { }

            /// <summary>
            /// A shallow reset clears Name and notifies only if it was set; a deep reset clears it
            /// and then assigns the axis's default friendly name.
            /// </summary>
            public void ResetName(bool deep)
            {
                if (!deep)
                {
                    if (Name != null)
                    {
                        Name = null;
                        NotifyPropertyChanged(nameof(Name));
                    }
                }
                else
                {
                    Name = null;
                    Name = Axis.DefaultFriendlyName;
                }
            }

            public override void ApplyChange()
            {
                base.ApplyChange();
            }
        }

        /// <summary>
        /// Null sorts before non-null: a null with b set gives 0-1 = -1, and two nulls compare
        /// equal. Otherwise items order by axis index.
        /// </summary>
        private static int AxisSortComparer(AxisIntEx a, AxisIntEx b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            return a.Axis.Index.CompareTo(b.Axis.Index);
        }

        /// <summary>
        /// Uses reference equality and returns -1 when the item is absent.
        /// </summary>
        private static int IndexOf(AxisInt item, IReadOnlyList<AxisInt> all)
        {
            int count = all.Count;
            for (int i = 0; i < count; i++)
                if (all[i] == item)
                    return i;
            return -1;
        }

        /// <summary>
        /// The count comes from PredefinedConfigFile rather than presets; every call here passes
        /// that same preset. The list is built in three passes: a forward scan over free axes, a
        /// fill from the end of the axis list when non-contiguous axes are supported, and a final
        /// forward scan for positions that remain.
        /// </summary>
        private List<AxisIntEx> SuggestAxisList(int[] initialAxisList, IReadOnlyList<AxisInt> allAxes, RoboPreset presets)
        {
            RobotType robotType = SafeGetRobotType(presets);
            int robotAxisCount = SafeGetAxisCount(PredefinedConfigFile);

            List<AxisIntEx> selectedAxes = new List<AxisIntEx>(robotAxisCount);

            if (robotType != RobotType.None)
            {
                int physicalAxis = 0; // Start "scanning" with physical axis despite this not necessarily points to an actual axis .SEE: RobotStaticData.SetAxes

                // Do we need to preserve existing axes as we are adding new ones. question may arise... I believe we can remove this requirement, especially if robot's axis placement is persisted elsewhere.
                if (initialAxisList != null)
                {
                    // Entries of initialAxisList beyond the robot's axis count are ignored.
                    int knownAxisCount = Math.Min(initialAxisList.Length, robotAxisCount);
                    var oldItems = AxisNumbersToItems(initialAxisList, allAxes);
                    for (int i = 0; i < knownAxisCount; i++)
                    {
                        selectedAxes.Add(oldItems[i] as AxisIntEx);
                    }
                    selectedAxes.Sort(AxisSortComparer);
                    // Scanning resumes just after the highest seeded axis; for example, seed [3]
                    // with all axes numbered 0..7 resumes at position 4.
                    physicalAxis = IndexOf(selectedAxes.Last(), allAxes) + 1;
                }

                // Search for now not reserved axes by other robots starting at given robot's first available axis
                var tupleRobotAxes = _context.EnumAxesInUse;
                int maxAllAxes = allAxes.Count - 1;
                // Stops at the first robot position that RobotStaticData says is not a real axis,
                // leaving those positions to the last loop.
                while (selectedAxes.Count < robotAxisCount && RobotStaticData.IsRealAxis(robotType, selectedAxes.Count) && physicalAxis <= (maxAllAxes))
                {
                    var physicalAxisItem = allAxes[physicalAxis];
                    if (!tupleRobotAxes.Any(x => x.Axis.MCAxis == physicalAxisItem.Axis.Index))
                    {
                        selectedAxes.Add(physicalAxisItem as AxisIntEx);
                    }
                    physicalAxis++;
                }

                // Search for now not reserved axes by other robots starting at the back of available axes
                var controller = MPSingletons.Controller;
                if (selectedAxes.Count < robotAxisCount && FeaturesHelper.IsFeatureSupported("Robot_Axis_Non_Contiguous", controller.FirmwareVersion, controller.ProductId))
                {
                    int tailAppending = selectedAxes.Count;
                    while (selectedAxes.Count < robotAxisCount && physicalAxis <= maxAllAxes)
                    {
                        // Walks down from the last axis. Each free axis is inserted at
                        // tailAppending, so items found earlier shift right and the order stays
                        // ascending. For example, with axes 6 and 7 free, 7 goes in first and 6 is
                        // then inserted ahead of it. The walk stops once it meets physicalAxis.
                        var physicalAxisItem = allAxes[maxAllAxes];
                        if (!tupleRobotAxes.Any(x => x.Axis.MCAxis == physicalAxisItem.Axis.Index))
                        {
                            selectedAxes.Insert(tailAppending, physicalAxisItem as AxisIntEx);
                        }
                        maxAllAxes--;
                    }
                }

                // Fills any remaining positions forward, up to a maxAllAxes that the backward pass
                // may have lowered.
                while (selectedAxes.Count < robotAxisCount && physicalAxis <= maxAllAxes)
                {
                    var physicalAxisItem = allAxes[physicalAxis];
                    if (!tupleRobotAxes.Any(x => x.Axis.MCAxis == physicalAxisItem.Axis.Index))
                    {
                        selectedAxes.Add(physicalAxisItem as AxisIntEx);
                    }
                    physicalAxis++;
                }

                selectedAxes.RemoveAll(x => x == null); // If axis isn't available from given 'allAxes' don't add it.
            }

            return selectedAxes;
        }

        /// <summary>
        /// Exactly one added axis, with it being the only axis in use, counts as a first click: the
        /// selection is replaced by a list suggested from that axis. After that, the items are
        /// renumbered 0, 1, 2… in selector order and flagged as dummy or real.
        /// </summary>
        private void OnAxisSelection_Changed(object sender, AxisSelectControl.SelectionChangedEventArgs e)
        {
            RobotType robotType = PredefinedConfigFile == null ? RobotType.None : PredefinedConfigFile.RobotType;
            AxisSelectControl senderSelector = (AxisSelectControl)sender;
            if (e.Added.Count == 1 && __axisSelector.AxesInUse.Length == 1 && (MPSingletons.Controller.Axes?.Count ?? 0) > 0) // If first axis was Click
            {
                var newAxes = SuggestAxisList(new int[] { senderSelector.AxesInUseItems.First().Axis.Index }, senderSelector.AllAxisItems, PredefinedConfigFile);
                senderSelector.AxesInUse = ItemsToAxisNumbers(newAxes);
            }


            // Let's only make changes if Robot_Type is other than Robot Type None
            if (robotType != RobotType.None)
            {
                int robotAxis = 0; // Start "scanning" with physical axis despite this not necessarily points to an actual axis .SEE: RobotStaticData.SetAxes

                foreach (AxisIntEx item in __axisSelector.AxesInUseItems)
                {
                    item.Dummy = !RobotStaticData.IsRealAxis(robotType, robotAxis);

                    if (_axisDefaultNameBuilder != null)
                        item.Name = _axisDefaultNameBuilder(robotAxis);
                    item.Index = robotAxis;

                    robotAxis++;
                }

                AxisUnSelectionHandling(e);
            }

            UpdateValidity();

            // Local functions.


            void AxisUnSelectionHandling(AxisSelectControl.SelectionChangedEventArgs eventArgs)
            {
                foreach (AxisIntEx removedItem in eventArgs.Removed)
                {
                    // Acts only on items that are really no longer used. The name check is made
                    // before clearing, so generated names fall back to the friendly name while
                    // custom names are just cleared.
                    if (removedItem != null && !removedItem.Used)
                    {
                        bool wasDefaultName = _axisDefaultNameCheck != null && _axisDefaultNameCheck(removedItem.Name);
                        removedItem.ResetName(false);
                        if (wasDefaultName)
                            removedItem.ResetName(true);
                    }
                }

            }
        }

        /// <summary>
        /// Two-pointer merge that needs both axes and sortedAll ascending by axis index; numbers
        /// with no match stay null. Example: axes [1,4] against indices [0,1,2,3,5] finds 1 at
        /// position 1, then advances to 5 for 4, so items[1] stays null. Returns null when axes is
        /// null.
        /// </summary>
        private AxisInt[] AxisNumbersToItems(int[] axes, IReadOnlyList<AxisInt> sortedAll)
        {
            AxisInt[] items = null;
            if (axes != null)
            {
                items = new AxisInt[axes.Length];

                int allIndex = 0;
                for (int item = 0; item < axes.Length; item++)
                {
                    while (sortedAll[allIndex].Axis.Index < axes[item])
                        allIndex++;
                    if (sortedAll[allIndex].Axis.Index == axes[item])
                        items[item] = sortedAll[allIndex];
                }
            }
            return items;
        }

        /// <summary>
        /// Preserves the item order.
        /// </summary>
        private int[] ItemsToAxisNumbers(IReadOnlyList<AxisInt> items)
        {
            return items.Select(a => a.Axis.Index).ToArray();
        }
    }
}
