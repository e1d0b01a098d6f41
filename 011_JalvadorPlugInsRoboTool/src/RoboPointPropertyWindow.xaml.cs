/*
 * Edits a single robot point in a modal dialog. The constructor binds a new RobotTarget built from
 * the given point as DataContext and Result, then resolves which control takes focus after load.
 * Enter or OK checks the point name against the controller's other robot points. A failure shows
 * an error tooltip on the OK button; success marks Result valid and sets a true DialogResult. The
 * teach button opens a jog session whose callback has GetData write into Result, choosing joint
 * coordinates only when the controller supports them and the callback asks for them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using CoordSpace = Jalvador.PlugIns.RoboTool.RoboData.CoordSpace;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class RoboPointPropertyWindow : TWindow, IHelp
    {
        /// <summary>
        /// Owner type for the registrations below. It must stay declared before the
        /// DependencyProperty fields, which read it during static initialization.
        /// </summary>
        private static Type _myType = typeof(RoboPointPropertyWindow);

        public string HelpKeyword => "MotionPerfect/Robot_Tool";

        /// <summary>
        /// Identifies the <see cref="EnableTeach"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableTeachProperty =
            DependencyProperty.Register("EnableTeach", typeof(bool), _myType,
            new PropertyMetadata(Jalvador.BaseLib.BoxedBool.False));

        /// <summary>
        /// Identifies the <see cref="CanModifyIsJoint"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanModifyIsJointProperty =
            DependencyProperty.Register("CanModifyIsJoint", typeof(bool), _myType,
            new PropertyMetadata(Jalvador.BaseLib.BoxedBool.True));

        /// <summary>
        /// Identifies the <see cref="BtnOKContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BtnOKContentProperty =
        DependencyProperty.Register("BtnOKContent", typeof(object), _myType,
            new PropertyMetadata(Jalvador.SharedLibrary.Properties.Localizable.StrOK));

        RoboDataService _data;
        RoboData.RobotTarget _result;
        ErrorTooltip _errorTooltip;

        public RoboData.RobotTarget Result { get { return _result; } }

        public bool EnableTeach
        {
            get { return (bool)GetValue(EnableTeachProperty); }
            set { SetValue(EnableTeachProperty, value); }
        }

        public bool CanModifyIsJoint
        {
            get { return (bool)GetValue(CanModifyIsJointProperty); }
            set { SetValue(CanModifyIsJointProperty, value); }
        }

        public object BtnOKContent
        {
            get { return (object)GetValue(BtnOKContentProperty); }
            set { SetValue(BtnOKContentProperty, value); }
        }

        public RoboPointPropertyWindow(RoboDataService data, RoboData.RobotTarget pt, string focusField)
        {
            _data = data;
            // Result is a new RobotTarget constructed from pt, so the fields are bound to that new
            // object rather than to pt.
            DataContext = _result = new RoboData.RobotTarget(pt);

            InitializeComponent();

            // The focus target is resolved here, right after InitializeComponent, with no
            // focusable or enabled check. For example, focusField "Speed" gives __propSpeed,
            // searched in this window and then in __pointControl. An unknown name falls back to
            // the name field.
            IInputElement idle = __pointControl.__propName;
            if (focusField != null)
            {
                string fieldName = "__prop" + focusField;
                if ((FindName(fieldName) ?? __pointControl.FindName(fieldName)) is IInputElement other)
                    idle = other;
            }

            this.Loaded += delegate(object s, RoutedEventArgs e)
            {
                // Deferred through the dispatcher so focus is applied after loading finishes.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    Keyboard.Focus(idle);
                    if (idle is System.Windows.Controls.Primitives.TextBoxBase)
                        ((System.Windows.Controls.Primitives.TextBoxBase)idle).SelectAll();
                }));
            };
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handled in the preview phase, so Enter reaches OnOK before a focused text box
            // consumes it.
            if (e.Key == Key.Return)
            {
                OnOK();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        private void OK_Click(object sender, RoutedEventArgs e) => OnOK();

        private bool OnOK()
        {
            string error;
            // Success requires ValidateName to return null. Any other string is shown as the
            // error, and the dialog stays open.
            if ((error = ValidateName()) != null)
            {
                ShowErrorTooltipFor(__btnOK, error);
                return false;
            }

            DialogResult = true;
            _result.IsValid = true;

            return true;
        }

        private void OnTeach_Click(object sender, RoutedEventArgs e)
        {
            // With the GTAJMAP token, RunTeach gets separate Cartesian and joint labels plus the
            // joint brush resource; otherwise it gets only the teach-point label and nulls. In the
            // callback, GetData uses CoordSpace.Joint only when doJ and j are both true, and 0
            // otherwise. A true return sets the jog window's DialogResult.
            bool doJ = RoboToolPlugIn.IsGTAJSupported;
            JogRobotWindow.RunTeach(_data, this,
                (d, j) => {
                    if (d.GetData(_result, doJ && j ? CoordSpace.Joint : 0))
                        d.DialogResult = true;
                },
                doJ ? Localizable.StrTeachCartesian : Localizable.StrTeachPoint,
                doJ ? Localizable.StrTeachJoint : null,
                doJ ? TryFindResource("RoboTool.BrushJointGTAs") as SolidColorBrush : null);
        }

        private string ValidateName()
        {
            var pt = Result;
            // Compares against every controller robot point except those sharing this point's
            // Index, so keeping the current name is not a conflict.
            if (pt != null)
                return RoboDataProviderN.ValidateName(pt.Name, _data.ControllerData.RobotPoints.Where(x => pt.Index != x.Index).Select(x => x.Name), true, true);

            return string.Empty;
        }

        protected void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, int millisecondsAutoClose = 0)
        {
            // Creates the tooltip lazily and reuses the same instance for later messages.
            if (_errorTooltip == null)
                _errorTooltip = new ErrorTooltip();
            _errorTooltip.Show(placementTarget, errorTooltipContent, false, false, millisecondsAutoClose);
        }

        protected void HideErrorTooltip()
        {
            _errorTooltip?.Hide();
        }
    }
}
