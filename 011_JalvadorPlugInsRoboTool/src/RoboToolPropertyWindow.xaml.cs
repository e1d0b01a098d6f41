using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for RoboToolPropertyWindow.xaml
    /// </summary>
    partial class RoboToolPropertyWindow : TWindow, IHelp
    {
        private RoboDataService _data;
        private RoboData.ToolOffset[] _tools;
        private RoboData.ToolOffset _result;

        /// <summary>Local reference to active error tooltip.</summary>
        private ErrorTooltip _errorTooltip;

        //-------------------------------------------------------------------
        // Dependency Properties
        private static Type _myType = typeof(RoboToolPropertyWindow);

        /// <summary><see cref="EnableTeach"/></summary>
        public static readonly DependencyProperty EnableTeachProperty =
                DependencyProperty.Register("EnableTeach", typeof(bool), _myType, new PropertyMetadata(false));


        //-------------------------------------------------------------------
        // Dependency Properties

        /// <summary><see cref="BtnOKContent"/></summary>
        public static readonly DependencyProperty BtnOKContentProperty =
                DependencyProperty.Register("BtnOKContent", typeof(Object), _myType, new PropertyMetadata(Localizable.StrOK));

        //-------------------------------------------------------------------
        // Accessors

        public string HelpKeyword => "MotionPerfect/Robot_Tool";

        /// <summary>Gets or sets if the Teach button is enable; default is DISABLED.</summary>
        public bool EnableTeach
        {
            get => (bool)GetValue(EnableTeachProperty);
            set => SetValue(EnableTeachProperty, value);
        }

        /// <summary>Gets or sets the OK button's Content.</summary>
        /// <seealso cref="BtnOKContentProperty"/>
        public object BtnOKContent
        {
            get => GetValue(BtnOKContentProperty);
            set => SetValue(BtnOKContentProperty, value);
        }

        public RoboData.ToolOffset Result => _result;



        //-------------------------------------------------------------------
        // Constructor

        /// <summary>
        /// Construct a new tool property window editing a copy of the tool at <paramref name="index"/>.
        /// </summary>
        /// <param name="data">The robot data service.</param>
        /// <param name="tools">All tool offsets; used to check the name is unique.</param>
        /// <param name="index">Index of the tool to edit.</param>
        /// <param name="focusField">Name of the field to focus initially; null focuses the name.</param>
        public RoboToolPropertyWindow(RoboDataService data, RoboData.ToolOffset[] tools, int index, string focusField)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            _data = data;

            if (tools == null) throw new ArgumentNullException(nameof(tools));
            _tools = tools;

            // The dialog edits a copy, so Cancel leaves tools[index] untouched; it must be the
            // DataContext before InitializeComponent so the bindings resolve against it. An
            // out-of-range index throws here.
            DataContext = _result = new RoboData.ToolOffset(tools[index]);

            InitializeComponent();

            IInputElement focused = __pointControl.__propName;

            if (focusField != null)
            {
                // Field names map to "__prop" + name, searched first in this window and then
                // inside the point control, so "Name" or "CX" both work; an unmatched name keeps
                // focus on the name box.
                var tb = (FindName("__prop" + focusField) ?? __pointControl.FindName("__prop" + focusField)) as IInputElement;
                if (tb != null) focused = tb;

                if (focused is DependencyObject dependencyObject)
                {
                    // A field inside the collapsed Advanced expander cannot take keyboard focus,
                    // so the expander is opened first.
                    var expander = dependencyObject.FindLogicalParent<Expander>();
                    if (expander != null) expander.IsExpanded = true;
                }
            }

            Loaded += (s, e) =>
            {
                // Focus is deferred until after Loaded finishes layout; focusing directly in
                // Loaded can be overridden by the window's own initial focus handling.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(focused);
                    if (focused is System.Windows.Controls.Primitives.TextBoxBase txtBox) txtBox.SelectAll();
                }));
            };
        }

        //-------------------------------------------------------------------
        // Base Overrides

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Return is intercepted in preview so OK runs from any field; the key is only marked
            // handled when validation passes, leaving it to flow on otherwise.
            if (e.Key == Key.Return)
            {
                // press the OK button
                e.Handled = OnOK();
            }

            base.OnPreviewKeyDown(e);
        }


        //===================================================================
        // Button Click Handlers

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        private bool OnOK()
        {
            var msg = ValidateName();
            // On a validation failure the dialog stays open and the message stays shown until
            // hidden, since an auto-close of 0 means no limit.
            if (!string.IsNullOrEmpty(msg)) 
            {
                ShowErrorTooltipFor(__btnOK, msg, 0);
                return false;
            }

            // IsValid is set only on a successful OK, so callers can tell an accepted result from
            // one left by Cancel.
            Result.IsValid = true;

            DialogResult = true;

            return true;
        }

        private void OnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            var win = new ToolCalibrationWindow(_data, Result.Index);

            win.Owner = GetWindow(this);
            if (MPSingletons.MainWindow.ShowChildDialog(sender as FrameworkElement, win, true) == true)
            {
                // Calibration values are copied into the edited copy, not saved; they take effect
                // only if the user then presses OK.
                Result.Set(win.Result);
            }
        }


        private string ValidateName()
        {
            var result = Result;
            if (result == null) return string.Empty;

            // The tool's own entry is excluded by Index so keeping its current name is not
            // reported as a duplicate.
            return RoboDataProviderN.ValidateName(result.Name, _tools?.Where(x => result.Index != x.Index).Select(x => x.Name), true, false);
        }

        #region Error Tooltip

        /// <summary>Hides the tooltip if it is open otherwise does nothing.</summary>
        protected void HideErrorTooltip()
        {
            if (_errorTooltip != null) _errorTooltip.Hide();
        }

        /// <summary>Show the error tooltip for placement target to display content.</summary>
        /// <param name="placementTarget">Where to show the error tooltip.</param>
        /// <param name="errorTooltipContent">The content to display in the error tooltip.</param>
        /// <param name="millisecondsAutoClose">Time in milliseconds to auto close; 0 is no limit.</param>
        protected void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, int millisecondsAutoClose)
        {
            // One tooltip instance is created lazily and reused, so repeated failures replace the
            // message rather than stacking tooltips.
            if (_errorTooltip == null) _errorTooltip = new ErrorTooltip();
            _errorTooltip.Show(placementTarget, errorTooltipContent, staysOpen: false, placementMode: System.Windows.Controls.Primitives.PlacementMode.Bottom, millisecondsAutoClose: millisecondsAutoClose);
        }

        #endregion Error Tooltip
    }
}
