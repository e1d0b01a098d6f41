/*
 * Builds a user frame (origin plus orientation) from robot positions taught in world coordinates,
 * then checks its name before the dialog closes. Each "define point" click runs the jog/teach
 * dialog for one of three CalibPoint objects and then calls CalculateFrame. CalculateFrame writes
 * the origin and U/V/W angles into Result and sets FrameOk. OK_Click closes the dialog only when
 * FrameOk is set and the name check through IDataErrorInfo passes. The definition method is
 * static, so it is shared by every instance and is kept between openings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Jalvador.Themes;
using Jalvador.MathLib;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using CoordSpace = Jalvador.PlugIns.RoboTool.RoboData.CoordSpace;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for FrameWizardWindow.xaml
    /// </summary>
    public partial class FrameWizardWindow : TWindow, IDataErrorInfo, IHelp
    {
        /// <summary>
        /// Static, so every wizard opened in the process starts with the method chosen last time.
        /// </summary>
        private static FrameWizardWindow.Method s_definitionMethod = FrameWizardWindow.Method.OriginOnly;

        /// <summary>
        /// When true (the default), the OriginXY calculation keeps the point 1 to point 2 direction
        /// exactly as the X axis and rebuilds Y from it. When false, it keeps the point 1 to point
        /// 3 direction as Y and rebuilds X.
        /// </summary>
        public static readonly DependencyProperty AlignAxisXProperty = DependencyProperty.Register(
            "AlignAxisX", typeof(bool), typeof(FrameWizardWindow), new PropertyMetadata(BoxedBool.True));

        /// <summary>
        /// Set only at the end of CalculateFrame and read by OK_Click to decide whether the dialog
        /// may close.
        /// </summary>
        public static readonly DependencyProperty FrameOkProperty = DependencyProperty.Register(
            "FrameOk", typeof(bool), typeof(FrameWizardWindow), new PropertyMetadata(BoxedBool.False));

        /// <summary>
        /// Bound two-way to Result.Name in the constructor, so an edited name goes straight into
        /// Result.
        /// </summary>
        public static readonly DependencyProperty FrameNameProperty = DependencyProperty.Register(
            "FrameName", typeof(string), typeof(FrameWizardWindow), new PropertyMetadata(null));

        #region IHelp Members

        /// <summary>
        /// The keyword used for Help (e.g. F1)
        /// </summary>
        public string HelpKeyword => "MotionPerfect/Robot_Tool";

        #endregion

        public FrameWizardWindow.Method DefinitionMethod
        {
            get => s_definitionMethod;
            // Only stores the value. The frame is recalculated on the next CalculateFrame call,
            // not when this is set.
            set => s_definitionMethod = value;
        }

        public bool AlignAxisX
        {
            get { return (bool)GetValue(AlignAxisXProperty); }
            set { SetValue(AlignAxisXProperty, value); }
        }

        private CalibPoint[] _points;

        private RoboDataService _data;
        private RoboData.ToolOrFrame[] _frames;

        public CalibPoint[] Points => this._points;
        /// <summary>
        /// The frame being edited: a ToolOrFrame built from frames[index]. The dialog changes this
        /// object, and the caller reads it after DialogResult is true.
        /// </summary>
        public RoboData.ToolOrFrame Result { get; private set; }

        /// <summary>
        /// frames is kept for the name check, which compares against every other entry's name.
        /// index picks the entry to start from and must lie within frames.
        /// </summary>
        internal FrameWizardWindow(RoboDataService data, RoboData.ToolOrFrame[] frames, int index, string header)
        {

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            _data = data;

            if (frames == null)
            {
                throw new ArgumentNullException("frames");
            }

            _frames = frames;

            if (index < 0 || index >= frames.Length)
            {
                throw new ArgumentNullException("index");
            }

            this.Result = new RoboData.ToolOrFrame(frames[index]);

            // Three points cover the largest method, OriginXY. OriginOnly reads only the first
            // one. They are numbered 1 to 3 for display.
            this._points = new CalibPoint[3];
            for (int i = 0; i < this._points.Length; i++)
			{
    			this._points[i] = new CalibPoint( i+1 );
			}

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window as soon as they are created.
            this.DataContext = this;
            this.InitializeComponent();
            // The binding is made after InitializeComponent, and __Header exists only once the
            // XAML has loaded.
            BindingOperations.SetBinding(this, FrameNameProperty, new Binding("Name") { Source = this.Result, Mode = BindingMode.TwoWay });
            this.__Header.Text = header;
        }

        private void OnDefinePoint_Click(object sender, RoutedEventArgs e)
        {
            // Each point button shows its CalibPoint as Content, so the clicked button identifies
            // which point to teach.
            CalibPoint calibPoint = ((Button)sender).Content as CalibPoint;

            JogRobotWindow.RunTeach(
                this._data,
                sender as FrameworkElement,
                delegate(JogRobotWindow d, bool j)
                {
                    // The pose is read in World coordinates. Only a successful read closes the jog
                    // dialog and marks the point Ok.
                    if (d.GetData(calibPoint, CoordSpace.World))
                    {
                        d.DialogResult = true;
                        calibPoint.Status = PointStatus.Ok;
                    }
                },
                Jalvador.PlugIns.RoboTool.Properties.Localizable.StrCapture,
                null, null,
                WindowLocation.Owner);
            
            // Runs after RunTeach returns, whether or not a point was captured, so FrameOk always
            // matches the current point states.
            CalculateFrame();
        }

        private void CalculateFrame()
        {
            // Euler angles in radians, filled by GetEulerAngles in the OriginXY case. OriginOnly
            // leaves them unused.
            double u = 0, v = 0, w = 0;
            // OriginOnly uses only point 1, so the pairwise check below has no pairs to compare
            // and the result depends only on that point's status.
            int numUsedPoints = (this.DefinitionMethod == Method.OriginOnly) ? 1 : 3;
            for (int i = 0; i < numUsedPoints; i++)
            {
                if (this._points[i].Status != PointStatus.Invalid)
                {
                    // Only the later point j of a coinciding pair is flagged. Nothing here moves a
                    // Problem point back to Ok; only a new successful capture does that.
                    for (int j = i + 1; j < numUsedPoints; j++)
                    {
                        if (this._points[j].Status != PointStatus.Invalid)
                        {
                            double deltaX = this._points[i].X - this._points[j].X;
                            double deltaY = this._points[i].Y - this._points[j].Y;
                            double deltaZ = this._points[i].Z - this._points[j].Z;
                            double delta = System.Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);
                            if (DMathUtil.IsZero(delta))
                            {
                                this._points[j].Status = PointStatus.Problem;
                                this._points[j].StatusText = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrTooCloseToAnotherPoint;
                            }
                        }
                    }
                }
            }
            // Every used point must be Ok. A point flagged Problem above, or one not yet taught,
            // leaves the frame rejected and Result unchanged.
            bool frameOk = true;
            for (int count = 0; count < numUsedPoints; count++)
            {
                frameOk &= (this._points[count].Status == PointStatus.Ok);
            }
            if (frameOk)
            {
                switch (this.DefinitionMethod)
                {
                    case FrameWizardWindow.Method.OriginOnly:
                        {
                            this.Result.X = this._points[0].X;
                            this.Result.Y = this._points[0].Y;
                            this.Result.Z = this._points[0].Z;
                            // An origin-only frame is a pure translation to point 1 with zero
                            // rotation.
                            this.Result.U = this.Result.V = this.Result.W = 0;
                            this.Result.IsValid = true;
                            frameOk = true;
                            break;
                        }
                    case FrameWizardWindow.Method.OriginXY:
                        {
                            // X direction from point 1 to point 2, and below, Y direction from
                            // point 1 to point 3. Both are unit length before the cross product.
                            DVector3 axis = new DVector3(this._points[1].X - this._points[0].X,
                                this._points[1].Y - this._points[0].Y,
                                this._points[1].Z - this._points[0].Z);
                            axis.Normalize();
                            DVector3 axis0 = new DVector3(this._points[2].X - this._points[0].X,
                                this._points[2].Y - this._points[0].Y,
                                this._points[2].Z - this._points[0].Z);
                            axis0.Normalize();
                            // If all three points lie on one line, the cross product has zero
                            // length, and normalizing it gives a normal that cannot be used.
                            // Such a frame is not accepted.
                            DVector3 normal = DVector3.Cross(axis, axis0);
                            if (DMathUtil.IsZero(normal.Length()))
                            {
                                frameOk = false;
                                break;
                            }
                            normal.Normalize();
                            // Example: P1=(0,0,0), P2=(10,0,0), P3=(3,5,0). Then axis=(1,0,0) and
                            // normal=(0,0,1). With AlignAxisX set, axis0 becomes
                            // normal×axis=(0,1,0), so the skew of P3 is dropped. Otherwise axis
                            // becomes axis0×normal=(5,−3,0)/√34 and Y keeps P3's direction.
                            if (this.AlignAxisX)
                            {
                                axis0 = DVector3.Cross(normal, axis);
                                axis0.Normalize();
                            }
                            else
                            {
                                axis = DVector3.Cross(axis0, normal);
                                axis.Normalize();
                            }
                            // Rows hold the frame's X, Y and Z axis directions in world
                            // coordinates, and the Euler angles are taken from this matrix.
                            DMatrix r = new DMatrix
                            {
                                Row1 = new DVector4(axis, 1.0),
                                Row2 = new DVector4(axis0, 1.0),
                                Row3 = new DVector4(normal, 1.0)
                            };
                            DMathUtil.GetEulerAngles(ref r, ref u, ref v, ref w);
                            this.Result.X = this._points[0].X;
                            this.Result.Y = this._points[0].Y;
                            this.Result.Z = this._points[0].Z;
                            // GetEulerAngles gives radians; Result stores U, V and W in degrees.
                            this.Result.U = u * 180.0 / System.Math.PI;
                            this.Result.V = v * 180.0 / System.Math.PI;
                            this.Result.W = w * 180.0 / System.Math.PI;
                            this.Result.IsValid = true;
                            frameOk = true;
                            break;
                        }
                    default:
                        // An unknown method value is rejected rather than producing a frame.
                        frameOk = false;
                        break;
                }
            }
            // When the frame is rejected, Result is left as it was and only FrameOk reports the
            // failure.
            this.FrameOk = frameOk;
        }

        internal bool FrameOk
        {
            get { return (bool)GetValue(FrameOkProperty); }
            set { SetValue(FrameOkProperty, value); }
        }

        public string FrameName
        {
            get { return (string)GetValue(FrameNameProperty); }
            set { SetValue(FrameNameProperty, value); }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a frame has been calculated. The name check then runs before the
            // dialog closes.
            if (this.FrameOk)
            {
                string err = ((IDataErrorInfo)this).Error;
                if (err != null )
                {
                    this.ShowErrorTooltipFor(sender as UIElement, err, 0);
                    return;
                }
                else
                {
                    this.DialogResult = true;
                }
            }
        }

        #region Validation With ErrorInfo

        string IDataErrorInfo.Error
        {
            // The only property validated is FrameName, so the whole-object error is its error.
            get { return ((IDataErrorInfo)this)[FrameNameProperty.Name]; }
        }
        string IDataErrorInfo.this[string propName]
        {
            get
            {
                if (propName == FrameNameProperty.Name)
                {
                    RoboData.ToolOrFrame frame = this.Result;
                    // The name is compared against every other frame's name. The frame being
                    // edited is left out by Index, so keeping its current name is not counted as a
                    // clash.
                    return RoboDataProviderN.ValidateName(
                        this.FrameName,
                        this._frames.Where<RoboData.ToolOrFrame>((x => x.Index != frame.Index)).Select<RoboData.ToolOrFrame, string>((x => x.Name)),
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

        public enum Method
        {
            /// <summary>
            /// Origin only: one taught point and no rotation. OriginXY: origin, a point along X,
            /// and a point in the XY plane.
            /// </summary>
            OriginOnly,
            OriginXY
        }

        #endregion
    }
}
