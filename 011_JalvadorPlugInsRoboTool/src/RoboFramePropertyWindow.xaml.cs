/*
 * Edits one robot or object frame in a modal dialog. The constructor clones the chosen entry of
 * the frames array and binds the clone as both DataContext and Result. After load, keyboard focus
 * goes to a requested field, or to the name field by default. Enter or the OK button checks the
 * name against the other frames in the same array. A failure shows an error tooltip on the OK
 * button and keeps the dialog open; success marks Result valid and sets a true DialogResult. The
 * wizard button can overwrite the bound frame with one built by FrameWizardWindow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class RoboFramePropertyWindow : TWindow, IHelp
    {
        /// <summary>
        /// Owner type for the registrations below. Static initializers run in textual order, so
        /// this field must stay above them, or they would register with a null owner.
        /// </summary>
        private static Type _myType = typeof(RoboFramePropertyWindow);

        public string HelpKeyword => "MotionPerfect/Robot_Tool";

        /// <summary>
        /// Identifies the <see cref="EditAttached"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditAttachedProperty =
            DependencyProperty.Register("EditAttached", typeof(bool), _myType,
            new PropertyMetadata(false));

        /// <summary>
        /// Identifies the EnableTeach dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableTeachProperty =
            DependencyProperty.Register("EnableTeach", typeof(bool), _myType,
            new PropertyMetadata(false));

        public bool EditAttached
        {
            get { return (bool)GetValue(EditAttachedProperty); }
            set { SetValue(EditAttachedProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TitleWithIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleWithIndexProperty =
            DependencyProperty.Register("TitleWithIndex", typeof(string), _myType);

        public string TitleWithIndex
        {
            get { return (string)GetValue(TitleWithIndexProperty); }
            set { SetValue(TitleWithIndexProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="BtnOKContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BtnOKContentProperty =
        DependencyProperty.Register("BtnOKContent", typeof(object), _myType,
            new PropertyMetadata(Jalvador.SharedLibrary.Properties.Localizable.StrOK));

        public object BtnOKContent
        {
            get { return (object)GetValue(BtnOKContentProperty); }
            set { SetValue(BtnOKContentProperty, value); }
        }

        RoboDataService _data;
        /// <summary>
        /// The array the edited frame came from. ValidateName checks names against it, and
        /// OnWizard_Click compares it by reference with the controller's robot frames.
        /// </summary>
        RoboData.ToolOrFrame[] _frames;
        RoboData.ToolOrFrame _result;
        ErrorTooltip _errorTooltip;

        public RoboData.ToolOrFrame Result { get { return _result; } }

        public RoboFramePropertyWindow(RoboDataService data, RoboData.ToolOrFrame[] frames, int index, string focusField)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            _data = data;
            if (frames == null)
                throw new ArgumentNullException("frames");
            _frames = frames;
            // index must address an element of frames, or construction fails before anything is
            // bound.
            if (index < 0 || index >= frames.Length)
                throw new ArgumentNullException("index");
            // The dialog binds to and edits whatever Clone returns, and Result exposes that same
            // object.
            DataContext = _result = frames[index].Clone();

            InitializeComponent();

            this.Loaded += delegate(object s, RoutedEventArgs e)
            {
                // Focus is deferred through the dispatcher so it runs after the Loaded pass, when
                // the named elements can take keyboard focus.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    IInputElement md = __pointControl.__propName; // Default is to focus the name
                    // A focusField of IsAttached always targets __propIsAttached. Any other name
                    // is tried only while the frame is not an attached ObjectFrame. For example,
                    // "X" looks up __propX first in this window and then in __pointControl. It is
                    // used only if it is focusable and enabled; otherwise the name field keeps
                    // focus.
                    if (focusField != null) // If empty of null, focus the point name which is the default
                    {
                        if (focusField == "IsAttached")
                            md = __propIsAttached;
                        else if (!((_result as RoboData.ObjectFrame)?.IsAttached ?? false))
                        {
                            string fieldName = "__prop" + focusField;
                            if ((FindName(fieldName) ?? __pointControl.FindName(fieldName)) is IInputElement other && other.Focusable && other.IsEnabled)
                                md = other;
                        }
                    }
                    Keyboard.Focus(md);
                    // Text boxes get their whole content selected, so typing replaces the value.
                    if (md is System.Windows.Controls.Primitives.TextBoxBase)
                        ((System.Windows.Controls.Primitives.TextBoxBase)md).SelectAll();
                }));
            };
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter is caught in the preview phase, so it reaches OnOK even while a child text box
            // has focus. The base handler still runs after Handled is set.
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
            // Any non-empty message from ValidateName is an error. Null or empty means the name is
            // acceptable.
            if (!string.IsNullOrEmpty(error = ValidateName()))
            {
                ShowErrorTooltipFor(__btnOK, error);
                return false;
            }
            // IsValid is set only after validation passes, before DialogResult ends the dialog.
            Result.IsValid = true;
            DialogResult = true;
            return true;
        }

        private void OnWizard_Click(object sender, RoutedEventArgs e)
        {
            RoboData.ToolOrFrame now = (DataContext as RoboData.ToolOrFrame);
            RoboData rc = _data.ControllerData;
            string itemType = Properties.Localizable.StrObjectFrameConstructor;
            // This is a reference comparison. The robot frame label is used only when this dialog
            // was given the controller's own RobotFrames array; any other array gets the object
            // frame label.
            if (_frames == rc.RobotFrames)
                itemType = Properties.Localizable.StrRobotFrameConstructor;

            FrameWizardWindow wiz = new FrameWizardWindow(_data, _frames, now.Index, itemType) { Owner = Window.GetWindow(this) };
            // The wizard starts from the current frame's Index. Its Result is copied into the
            // bound frame only on a true dialog result, so cancelling leaves the edits as they
            // were.
            if (MPSingletons.MainWindow.ShowChildDialog(this, wiz, true, WindowLocation.Center) == true)
                now.Set(wiz.Result);
        }

        private string ValidateName()
        {
            var mm = Result;
            if (mm != null)
                return RoboDataProviderN.ValidateName(mm.Name, _frames?.Where(x => mm.Index != x.Index).Select(x => x.Name), true, false);
            return string.Empty;
        }

        protected void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, int millisecondsAutoClose = 0)
        {
            // One ErrorTooltip is created on first use and reused for later errors.
            // HideErrorTooltip does nothing if none was ever created.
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
