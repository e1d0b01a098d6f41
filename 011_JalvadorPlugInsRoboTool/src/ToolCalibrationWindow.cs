/*
 * Calibrates a robot tool offset from 4 to 6 robot poses taught in base coordinates, all touching
 * one fixed point. Each capture or change in point count calls CalculateCalibration. That method
 * flags coinciding poses, then, once every point is Ok, reserves a range of controller TABLE
 * entries through the shared TableRangeHeap. It hands the points to
 * RoboDataProvider.CalcToolOffset, which fills Result, and releases the range in a finally block.
 * After a successful result, CalcStdDevs measures how far each pose's computed tool tip lies from
 * their common centre. Static fields carry the last point count and TABLE start address from one
 * opening to the next.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Jalvador.Themes;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using CoordSpace = Jalvador.PlugIns.RoboTool.RoboData.CoordSpace;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for ToolCalibrationWindow.xaml
    /// </summary>
    internal partial class ToolCalibrationWindow : TWindow, IDataErrorInfo, IHelp
    {
        private static readonly Type _myType = typeof(ToolCalibrationWindow);
        public static readonly DependencyProperty ToolNameProperty = DependencyProperty.Register(
            "ToolName", typeof(string), _myType, new PropertyMetadata(null));
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register(
            "StatusText", typeof(string), _myType, new PropertyMetadata(null));
        /// <summary>
        /// The change callback adds or removes CalibPoints, resizes the TABLE range and
        /// recalculates, so setting this property is how the point list changes size.
        /// </summary>
        public static readonly DependencyProperty PointCountProperty = DependencyProperty.Register(
            "PointCount", typeof(int), _myType, new PropertyMetadata(0, OnPointCountChanged));
        public static readonly DependencyProperty UseOrientationProperty = DependencyProperty.Register(
            "UseOrientation", typeof(bool), _myType, new PropertyMetadata(BoxedBool.False));
        /// <summary>
        /// Nullable: null means no orientation is passed to the calculation, which happens when the
        /// robot lists no supported orientations.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(ToolOrientation?), _myType);
        public static readonly DependencyProperty CalibrationOkProperty = DependencyProperty.Register(
            "CalibrationOk", typeof(bool), typeof(ToolCalibrationWindow), new PropertyMetadata(false));

        /// <summary>
        /// The allowed point counts run from 4 to 6 and are enforced only in OnPointCount_Click.
        /// </summary>
        private const int MinPoints = 4;
        private const int MaxPoints = 6;
        /// <summary>
        /// Static and used as the initial PointCount, so a new window opens with the count chosen
        /// last time.
        /// </summary>
        private static int s_LastPointCount = 4;
        private static int s_LastTableStartAddress = 0;

        #region IHelp Members

        /// <summary>
        /// The keyword used for Help (e.g. F1)
        /// </summary>
        public string HelpKeyword => "MotionPerfect/Robot_Tool";

        #endregion

        private RoboDataService _data;
        private System.Collections.ObjectModel.ObservableCollection<CalibPoint> _points = new System.Collections.ObjectModel.ObservableCollection<CalibPoint>();
        /// <summary>
        /// Points removed when the count drops are kept here and reused when it rises again, so
        /// their captured data is not lost.
        /// </summary>
        private List<CalibPoint> _sparePoints = new List<CalibPoint>();
        private CalibResult _result;
        public ObservableCollection<CalibPoint> Points => this._points;
        public CalibResult Result => this._result;

        public ToolCalibrationWindow(RoboDataService data, int toolIndex)
        {
            if (data  == null) throw new System.ArgumentNullException("data");
            // The tool index must address an entry of the controller's RobotTools array, whose
            // entry seeds Result.
            if (toolIndex < 0 || toolIndex >= data.ControllerData.RobotTools.Length) throw new System.ArgumentOutOfRangeException("toolIndex");
            this._data = data;
            this._result = new CalibResult(data.ControllerData.RobotTools[toolIndex]);
            // The binding has no Source, so it resolves against DataContext, which is set to this
            // window two lines later.
            this.SetBinding(
                ToolNameProperty, 
                new Binding("Result.Name") 
                {
                    Mode = BindingMode.TwoWay
                });
            base.DataContext = this;
            this.InitializeComponent();
            // Must follow InitializeComponent: the default is 0, so this change fires
            // OnPointCountChanged, which creates the points and uses __SelectTableRange.
            this.PointCount = s_LastPointCount;
            RoboData.RuntimeRobotDef robotDef = data.SelectedRobot;
            System.Collections.Generic.IEnumerable<Jalvador.CommunicationsLibrary.ToolOrientation> toolOrientations = (robotDef == null) ? null : robotDef.SupportedToolOrientations;
            if (RoboToolPlugIn.IsToolOrientationSupportedByToolCalibration() && robotDef != null && toolOrientations != null && toolOrientations.Any<Jalvador.CommunicationsLibrary.ToolOrientation>())
            {
                // The orientation choice is shown only when there is more than one orientation to
                // pick from. Each radio button is enabled only if the robot supports that axis,
                // and the first supported one is preselected.
                this.UseOrientation = toolOrientations.Count<Jalvador.CommunicationsLibrary.ToolOrientation>() > 1;
                this.__rbTOX.IsEnabled = toolOrientations.Contains<Jalvador.CommunicationsLibrary.ToolOrientation>(Jalvador.CommunicationsLibrary.ToolOrientation.X);
                this.__rbTOY.IsEnabled = toolOrientations.Contains<Jalvador.CommunicationsLibrary.ToolOrientation>(Jalvador.CommunicationsLibrary.ToolOrientation.Y);
                this.__rbTOZ.IsEnabled = toolOrientations.Contains<Jalvador.CommunicationsLibrary.ToolOrientation>(Jalvador.CommunicationsLibrary.ToolOrientation.Z);
                this.Orientation = toolOrientations.FirstOrDefault<Jalvador.CommunicationsLibrary.ToolOrientation>();
            }
            else
            {
                this.UseOrientation = false;
                this.Orientation = null;
            }
            Jalvador.SharedLibrary.IController controller = MPSingletons.Controller;
            // Without a controller or its memory data, the table size is 0. The unchecked cast
            // turns a count above int.MaxValue into a negative number instead of throwing.
            this.__SelectTableRange.TableSize = 
                unchecked((int)(controller != null && controller.StaticData != null && ((Jalvador.SharedLibrary.XSD.baseController_t)controller.StaticData).Memory != null ? ((Jalvador.SharedLibrary.XSD.baseController_t)controller.StaticData).Memory.MaxTableEntries : 0u));
            this.__SelectTableRange.StartAddress = s_LastTableStartAddress;
            this.CalcTableRangeSize();
        }

        private void CalcTableRangeSize()
        {
            // A 4-entry header plus 6 entries per point. For example, 4 points need 28 entries and
            // 6 points need 40.
            __SelectTableRange.RangeSize
                //     Header    |          Points
                = 4         + PointCount * 6;
        }

        #region Property-System Basics

        public string ToolName
        {
            get { return (string)GetValue(ToolNameProperty); }
            set { SetValue(ToolNameProperty, value); }
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        public int PointCount
        {
            get { return (int)GetValue(PointCountProperty); }
            set { SetValue(PointCountProperty, value); }
        }

        public bool UseOrientation
        {
            get { return (bool)GetValue(UseOrientationProperty); }
            set { SetValue(UseOrientationProperty, value); }
        }

        public ToolOrientation? Orientation
        {
            get { return (ToolOrientation?)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnPointCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolCalibrationWindow window = d as ToolCalibrationWindow;
            int n = (int)e.NewValue;
            // Example: going from 6 to 4 moves point 6 and then point 5 into the spares. Going
            // back to 5 takes the last spare, point 5, so numbering stays in order.
            if (n != window._points.Count)
            {
                if (n > window._points.Count)
                {
                    for (int k = window._points.Count; k < n; k++)
                    {
                        if (window._sparePoints != null && window._sparePoints.Count > 0)
                        {
                            CalibPoint p = window._sparePoints.Last<CalibPoint>();
                            window._sparePoints.Remove(p);
                            window._points.Add(p);
                        }
                        else
                        {
                            // New points are numbered from 1 to match their place in the list.
                            window._points.Add(new CalibPoint(k + 1));
                        }
                    }
                }
                else
                {
                    for (int k = window._points.Count; k > n; k--)
                    {
                        if (window._sparePoints == null)
                        {
                            window._sparePoints = new List<CalibPoint>();
                        }
                        CalibPoint p = window._points[k - 1];
                        window._points.Remove(p);
                        window._sparePoints.Add(p);
                    }
                }
                // Remembers the count for the next window, then resizes the TABLE range and
                // recalculates, because a changed point set invalidates the previous result.
                s_LastPointCount = n;
                window.CalcTableRangeSize();
                window.CalculateCalibration();
            }
        }

        private void OnDefinePoint_Click(object sender, RoutedEventArgs e)
        {
            CalibPoint calibPoint = ((Button)sender).Content as CalibPoint;

            JogRobotWindow.RunTeach(
                this._data,
                sender as FrameworkElement,
                delegate(JogRobotWindow d, bool j)
                {
                    // Tool calibration poses are read in Base coordinates, unlike the
                    // world-coordinate frame wizard.
                    if (d.GetData(calibPoint, CoordSpace.Base))
                    {
                        d.DialogResult = true;
                        calibPoint.Status = PointStatus.Ok;
                    }
                },
                Jalvador.PlugIns.RoboTool.Properties.Localizable.StrCapture,
                null, null,
                WindowLocation.Owner);

            // Runs after RunTeach returns, whether or not a point was captured.
            CalculateCalibration();
        }

        private void CalculateCalibration()
        {
            for (int i = 0; i < this._points.Count; i++)
            {
                if (this._points[i].Status != PointStatus.Invalid)
                {
                    for (int j = i + 1; j < this._points.Count; j++)
                    {
                        if (this._points[j].Status != PointStatus.Invalid)
                        {
                            double deltaX = this._points[i].X - this._points[j].X;
                            double deltaY = this._points[i].Y - this._points[j].Y;
                            double deltaZ = this._points[i].Z - this._points[j].Z;
                            double deltaU = this._points[i].U - this._points[j].U;
                            double deltaV = this._points[i].V - this._points[j].V;
                            double deltaW = this._points[i].W - this._points[j].W;
                            // The distance mixes position and angle differences across all six
                            // axes, so two poses count as distinct if either the position or the
                            // orientation differs.
                            double delta = System.Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ + deltaU * deltaU
                                + deltaV * deltaV + deltaW * deltaW);
                            // The threshold is the smallest positive single-precision value, so in
                            // effect only identical poses are flagged. Only the later point of
                            // such a pair becomes Problem.
                            if (delta <= 1.401298464324817E-45)
                            {
                                this._points[j].Status = PointStatus.Problem;
                                this._points[j].StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrTooCloseToAnotherPoint;
                            }
                        }
                    }
                }
            }
            bool calibrationOk = false;
            // A not-yet-taught or Problem point blocks the calculation and shows the
            // not-enough-data message.
            if (this._points.All((CalibPoint p) => p.Status == PointStatus.Ok))
            {
                int tableStartIndex = -1;
                int tableSize0 = (int)this.__SelectTableRange.RangeSize;
                try
                {
                    if (this.__SelectTableRange.IsAutoRange)
                    {
                        // In auto mode the heap picks a free range of the needed size. A negative
                        // index means allocation failed and no calculation is made.
                        tableStartIndex = Singleton<TableRangeHeap>.Instance.ProtectOrGetStartIndexOfRange(tableSize0, true);
                        if (tableStartIndex < 0)
                        {
                            this.StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrFailedToAllocateTABLERangeForDataCalculation;
                        }
                    }
                    else
                    {
                        // In manual mode the chosen start address is used only if that span is
                        // free. Otherwise the index is reset to −1 so that nothing runs and
                        // nothing is released.
                        tableStartIndex = this.__SelectTableRange.StartAddress;
                        if (!Singleton<TableRangeHeap>.Instance.CheckIfAvailable(tableStartIndex, tableSize0, true))
                        {
                            tableStartIndex = -1;
                            this.StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrInvalidOrOverlappingTABLERangeSelectedForDataCalculation;
                        }
                    }
                    if (tableStartIndex >= 0)
                    {
                        calibrationOk = RoboDataProvider.CalcToolOffset(this._points, tableStartIndex, this.Orientation, this._result);
                    }
                }
                finally
                {
                    // The range removed here ends at start + size - 1, the last entry that was
                    // reserved.
                    if (tableStartIndex >= 0 && Singleton<TableRangeHeap>.Instance.CheckShouldBeRemoved(tableStartIndex, tableStartIndex + tableSize0 - 1, true))
                    {
                        // Runs inside finally, so the reserved entries are handed back even if
                        // CalcToolOffset throws.
                        Singleton<TableRangeHeap>.Instance.RemoveRange(tableStartIndex, tableStartIndex + tableSize0 - 1);
                    }
                }
            }
            else
            {
                this.StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrNoEnoughInputData;
            }
            // Result.IsValid and CalibrationOk always end up equal here, and a failure clears
            // both.
            this.CalibrationOk = (this.Result.IsValid = calibrationOk);
            if (calibrationOk)
            {
                this.CalcStdDevs();
            }
        }

        /// <summary>
        /// Each pose is used to place the computed tool tip in base space; with a good calibration
        /// all of them land on the same fixed point. Example: two tips at (0,0,0) and (2,0,0) give
        /// centre (1,0,0), a deviation of 1 for each point, and a Result.Deviation of √(2/2)=1.
        /// </summary>
        private void CalcStdDevs()
        {
            if (CalibrationOk)
            {
                DVector3 toolPoint = new DVector3(Result.X, Result.Y, Result.Z);
                DVector3 average = DVector3.Zero;
                int count = _points.Count;
                DVector3[] planePoints = new DVector3[count];
                for (int i = 0; i < count; i++)
                {
                    CalibPoint p = _points[i];
                    // Pose angles are in degrees and are turned into radians, then combined as
                    // RotX·RotY·RotZ to rotate the tool offset into base orientation.
                    DMatrix3x3 rotation = DMatrix3x3.RotationX((PI_DIV_180) * p.U) * DMatrix3x3.RotationY((PI_DIV_180) * p.V) * DMatrix3x3.RotationZ((PI_DIV_180) * p.W);
                    DVector3 tp = DVector3.Zero;
                    DVector3.Transform(ref toolPoint, ref rotation, ref tp);
                    // Adding the flange position gives where the tool tip lies for this pose.
                    tp += new DVector3(p.X, p.Y, p.Z);
                    planePoints[i] = tp;
                    average += tp;
                }
                average /= count;
                double variance = 0;
                for (int i = 0; i < count; i++)
                {
                    DVector3 diff = planePoints[i] - average;
                    variance += diff.LengthSquared();
                    // Each point's deviation is its distance from the centre of all tips. The
                    // overall deviation below is the root mean square of these distances.
                    _points[i].Deviation = diff.Length();
                }
                this._result.Deviation = System.Math.Sqrt(variance / count);
            }
        }

        public bool CalibrationOk
        {
            get { return (bool)GetValue(CalibrationOkProperty); }
            set { SetValue(CalibrationOkProperty, value); }
        }

        #endregion
        #region -- Calibrate --

        /// <summary>
        /// π/180, used to convert degrees to radians.
        /// </summary>
        private const double PI_DIV_180 = 0.017453292519943295;

        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog only after a successful calculation and a name that passes
            // validation. The name and validity are written to Result before returning.
            if (this.CalibrationOk)
            {
                string err = ((IDataErrorInfo)this).Error;
                if (err != null)
                {
                    this.ShowErrorTooltipFor(sender as UIElement, err, 0);
                    return;
                }
                Result.Name = this.ToolName;
                Result.IsValid = true;

                this.DialogResult = true;
            }
        }

        #endregion

        private void OnPointCount_Click(object sender, RoutedEventArgs e)
        {
            Binding bn = BindingOperations.GetBinding((RadioButton)sender, ToggleButton.IsCheckedProperty);
            if (bn != null)
            {
                // The radio button's binding ConverterParameter carries the count it stands for
                // and must be a boxed int, or the cast throws. Values outside 4 to 6 are ignored.
                int n = (int)bn.ConverterParameter;
                if (MinPoints <= n && n <= MaxPoints)
                {
                    this.PointCount = n;
                }
            }
        }

        private void OnOrientation_Click(object sender, RoutedEventArgs e)
        {
            Binding bn = BindingOperations.GetBinding((RadioButton)sender, ToggleButton.IsCheckedProperty);
            // The type test skips buttons whose parameter is not a ToolOrientation. Changing it
            // does not recalculate by itself.
            if (bn != null && bn.ConverterParameter is ToolOrientation)
            {
                this.Orientation = (ToolOrientation)bn.ConverterParameter;
            }
        }

        #region Validation With ErrorInfo

        string IDataErrorInfo.Error
        {
            get { return ((IDataErrorInfo)this)[ToolNameProperty.Name]; }
        }

        string IDataErrorInfo.this[string propName]
        {
            get
            {
                if (propName == ToolNameProperty.Name)
                {
                    CalibResult tool = this.Result;
                    // The name is compared against every other tool on the controller. The tool
                    // being edited is left out by Index.
                    return RoboDataProviderN.ValidateName(
                        this.ToolName,
                        this._data.ControllerData.RobotTools.Where((x => x.Index != tool.Index)).Select<RoboData.ToolOffset, string>((x => x.Name)),
                        true, false
                    );
                }

                return string.Empty;
            }
        }

        protected void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, int millisecondsAutoClose)
        {
            // The tooltip is created on first use and then reused for later errors.
            if (null == _errorTooltip)
            {
                _errorTooltip = new ErrorTooltip();
            }
            _errorTooltip.Show(placementTarget, errorTooltipContent, false, false, millisecondsAutoClose, System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }

        protected void HideErrorTooltip()
        {
            if (null != _errorTooltip)
            {
                _errorTooltip.Hide();
            }
        }

        ErrorTooltip _errorTooltip;

        #endregion

    }
}
