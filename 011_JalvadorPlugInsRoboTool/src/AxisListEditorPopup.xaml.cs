/*
 * Shows a robot's controller axis numbers as editable separated text and writes them back to the
 * robot's axes. The constructor copies the robot's axis numbers into AxisList, renders them into
 * __editor and can preselect one axis's number in the text. Every change to AxisList runs
 * UpdateValidity through the property callback, which fills ErrorString with the first rule
 * broken, or clears it. ApplyAndClose writes the list back only while ErrorString is empty, then
 * flags each axis view model whose number changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.RoboTool.Properties;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Pop up for editing the list of controller axes assigned to a robot.
    /// </summary>
    internal partial class AxisListEditorPopup : EditorPopup
    {
        private RobotVM _robot;
        private int[] _axisMemo = null;

        internal AxisListEditorPopup(RobotVM robot, int axisIndex = -1)
        {
            _robot = robot;
            DataContext = _robot;
            AxisList = robot.Robot.AxisNumbers.ToArray();
            // Records each AxisVM's axis number before editing; ApplyAndClose reads it by
            // AxisVM.Index to detect changes.
            _axisMemo = robot.Children.OfType<AxisVM>().Select((avm) => { return avm.MCAxis; }).ToArray();

            this.InitializeComponent();

            __content.Title = string.Format(Localizable.StrRobotNo_0, _robot.Robot.Index);

            // Only the first character of the default separator is used to find element boundaries
            // in the text.
            char sepchar = SharedLibrary.Converters.IntArrayToStringConverter.DefaultElementSeparator[0];

            __editor.Text = SharedLibrary.Converters.IntArrayToStringConverter.ArrayToString(AxisList, sepchar);
            string text = __editor.Text;
            if (axisIndex >= 0 && axisIndex < AxisList.Length &&
                !string.IsNullOrEmpty(text))
            {
                // search in text[] for the axisIndex-th element
                int pos = 0;
                // Jumps past axisIndex separators. For "1,2,3" and axisIndex 2, pos goes 0 → 1 →
                // 3, so the element starts just after position 3.
                for (int ai = 0; ai < axisIndex; ai++)
                    pos = text.IndexOf(sepchar, pos + 1);
                if (pos >= 0)
                {
                    // For axisIndex 0, pos stays at 0, which is a digit rather than a separator,
                    // so pos is not moved.
                    if (text[pos] == sepchar) pos++;

                    int posend = text.IndexOf(sepchar, pos + 1);
                    // The last element has no trailing separator, so the end of the text closes
                    // it. In the "1,2,3" case, posend becomes 5, giving length 1 and selecting
                    // "3".
                    if (posend < 0) posend = text.Length;

                    int length = posend - pos;
                    if (length > 0)
                        __editor.Select(pos, length);
                }
            }
        }

        private void UpdateValidity()
        {
            // The robot type fixes how many axes the list must hold. A null or wrongly sized list
            // fails first.
            int axes = RobotStaticData.GetAxisCount(_robot.Robot.RobotType);
            if (AxisList == null || AxisList.Length != axes)
            {
                ErrorString = string.Format(Localizable.StrRobotTypeDemandsXAxes, axes);
                return;
            }

            // Each number must be strictly greater than the previous one, so equal neighbours also
            // fail. Starting from -32768 lets any realistic first number pass.
            int prev = -32768;
            for (int i = 0; i < AxisList.Length; i++)
            {
                if (AxisList[i] <= prev)
                {
                    var sb = new StringBuilder(20);
                    foreach (int axno in AxisList)
                    {
                        sb.Append(axno);
                        sb.Append(',');
                    }
                    // ToString(0, Length - 1) drops the trailing comma, turning 3,1,2, into 3,1,2.
                    ErrorString = string.Format(Localizable.StrNotAscendingMCAxisNumber_X, sb.ToString(0, sb.Length - 1));
                    return;
                }
                prev = AxisList[i];
            }

            foreach (int check_axis in AxisList)
            {
                // An axis already assigned to any other robot in the same context is rejected.
                foreach (RobotDef otherRobot in _robot.Robot.Context.Robots)
                {
                    if (otherRobot != _robot.Robot && otherRobot.AxisNumbers.Contains<int>(check_axis))
                    {
                        ErrorString = string.Format(Localizable.StrAxesXAlreadyInUse, check_axis);
                        return;
                    }
                }

                // check duplicates inside of our new axis list
                if (AxisList.Count<int>((x) => { return x == check_axis; }) > 1)
                {
                    ErrorString = string.Format(Localizable.StrAxisXIsDuplicated, check_axis);
                    return;
                }
            }
            
            // A null ErrorString marks the list as valid. ApplyAndClose requires this.
            ErrorString = null;
        }

        /// <summary>
        /// Applies changes to data and closes this editor.
        /// </summary>
        public override void ApplyAndClose()
        {
            if (string.IsNullOrEmpty(ErrorString))
            {
                int ap = 0;
                foreach (RobotDef.AxisBase axd in _robot.Robot.Axes)
                {
                    // Assigns the list positionally, so the i-th axis gets the i-th number.
                    axd.MCAxis = AxisList[ap++];
                }

                // mark axes with a changed axis number as modified
                if (_axisMemo != null)
                    foreach (AxisVM avm in _robot.Children.OfType<AxisVM>())
                    {
                        if (_axisMemo[avm.Index] != avm.MCAxis)
                            avm.IsModified = true;
                    }

                // While an error is shown, nothing is written and the popup stays open.
                IsOpen = false;
            }
        }

        #region Dependency properties

        public static readonly DependencyProperty AxisListProperty =
            DependencyProperty.Register("AxisList", typeof(int[]), typeof(AxisListEditorPopup),
                new PropertyMetadata(null, OnAxisListProperty_Changed));

        public int[] AxisList
        {
            get { return (int[])GetValue(AxisListProperty); }
            // Every assignment goes through SetValue, so the change callback revalidates the list.
            private set
            {
                SetValue(AxisListProperty, value);
            }
        }

        private static void OnAxisListProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AxisListEditorPopup)d).UpdateValidity();
        }

        public static readonly DependencyProperty ErrorStringProperty =
            DependencyProperty.Register("ErrorString", typeof(string), typeof(AxisListEditorPopup),
                new PropertyMetadata(null));

        public string ErrorString
        {
            get { return (string)GetValue(ErrorStringProperty); }
            set { SetValue(ErrorStringProperty, value); }
        }

        #endregion

        #region IProvidesFocusTarget Members

        public override System.Windows.IInputElement FocusTarget
        {
            // Keyboard focus is given to the text editor.
            get { return __editor; }
        }
        #endregion
    }
}
