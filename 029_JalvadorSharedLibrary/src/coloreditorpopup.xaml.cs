/*
 * Popup editor for a WPF Color, with a tab control whose recent-colors tab appears only while
 * RecentColors has items. Color reuses SolidColorBrush.ColorProperty, and any change to it marks
 * the popup modified. Every close goes through CloseSelf, which may invoke OnApply with the
 * current Color and TargetOnApply, can hand focus back to LogicalParent, and then calls
 * ForceClose. OnClosed clears both delegate fields, so a handler attached for one opening is never
 * called on a later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.SharpDevelop.Widgets;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ColorEditorPopup.xaml
    /// </summary>
    public partial class ColorEditorPopup : EditorPopup
    {
        public override IInputElement FocusTarget => __TabControl;

        public static readonly DependencyProperty RecentColorsProperty = DependencyProperty
            .Register("RecentColors", typeof(ColorCollection), typeof(ColorEditorPopup),
            new PropertyMetadata(RecentColorsPropertyChanged));


        static ColorEditorPopup()
        {
            // AddOwner reuses the existing brush Color property on this type and attaches
            // OnColorPropertyChanged; the Color wrapper below reads and writes this property.
            SolidColorBrush.ColorProperty.AddOwner(typeof(ColorEditorPopup),
                new FrameworkPropertyMetadata(OnColorPropertyChanged));
        }

        private static void OnColorPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ColorEditorPopup popup)
            {
                popup.IsModified = true;
            }
        }

        public Color Color
        {
            get => (Color)GetValue(SolidColorBrush.ColorProperty);
            set => SetValue(SolidColorBrush.ColorProperty, value);
        }

        private static void RecentColorsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colors = e.NewValue as IEnumerable<Color>;
            if (d is ColorEditorPopup popup)
            {
                popup.ShowHideRecentColors(colors);
            }
        }
        private void ShowHideRecentColors(IEnumerable<Color> colors)
        {
            // The named elements do not exist before InitializeComponent, so this returns quietly
            // then; the TabControl Loaded handler repeats the call once they exist.
            if (__tabRecentColors == null || __TabControl == null) return;

            if (colors == null || !colors.Any())
            {
                __TabControl.Items.Remove(__tabRecentColors);
            }
            else
            {
                if (!__TabControl.Items.Contains(__tabRecentColors))
                {
                    // Index 0 makes the recent-colors tab the first tab whenever it is shown.
                    __TabControl.Items.Insert(0, __tabRecentColors);
                }
            }
        }

        public ColorCollection RecentColors
        {
            get => (ColorCollection)GetValue(RecentColorsProperty);
            set => SetValue(RecentColorsProperty, value);
        }
        public ColorEditorPopup()
        {
            DataContext = this;

            StaysOpen = false;
            Focusable = true;
            SetDefaultLockedState(false, true);
            Title = Properties.Localizable.StrColorEditor;
            InitializeComponent();
            __TabControl.Loaded += (s, a) =>
            {
                ShowHideRecentColors(RecentColors);
                // Measuring with infinite space gives the picker its natural size, which then
                // becomes the minimum for every other tab's content, so switching tabs keeps the
                // popup at least that large.
                __Picker.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                foreach (var o in __TabControl.Items)
                {
                    if (o is TabItem item)
                    {
                        if (item.Content != __Picker)
                        {
                            if (item.Content is FrameworkElement fe)
                            {
                                fe.MinWidth = __Picker.DesiredSize.Width;
                                fe.MinHeight = __Picker.DesiredSize.Height;
                            }
                        }
                    }
                }
            };

            __TabControl.SelectionChanged += (s, a) =>
            {
                // SelectionChanged bubbles up from selectors nested inside the tabs, so the Source
                // check limits this to real tab switches.
                if (a.Source == __TabControl && __TabControl.SelectedItem != null && IsOpen)
                {
                    UIElement elm = (__TabControl.SelectedItem as TabItem).Content as UIElement;
                    elm.Focus();
                    Keyboard.Focus(elm);
                }
            };
        }

        protected override void OnClosed(EventArgs e)
        {
            OnApply = null;
            TargetOnApply = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// Escape closes without applying; every other key-up is marked handled.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ForceClose(true);
            }
            else
            {
                e.Handled = true;
            }
        }
        protected override void OnEnterPressed(KeyEventArgs e)
        {
            CloseSelf(true, true);
            e.Handled = true;
        }
        public override void ApplyAndClose()
        {
            CloseSelf(true, false);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Losing keyboard focus outside FocusTarget closes without applying, unless the popup
            // is Locked.
            if (!FocusTarget.IsKeyboardFocusWithin && IsOpen && !Locked)
            {
                CloseSelf(false, false);
            }
        }

        private void CloseSelf(bool applyValue, bool byKey)
        {
            if (IsOpen)
            {
                if (applyValue)
                {
                    OnApply?.Invoke(this, Color, TargetOnApply);
                }
                if (byKey)
                {
                    // Focus returns to the parent popup only after a keyboard close, while that
                    // parent is still open and focus is still inside this popup.
                    if (LogicalParent != null && LogicalParent.IsOpen)
                    {
                        if (IsKeyboardFocusWithin)
                        {
                            LogicalParent.Focus();
                            Keyboard.Focus(LogicalParent);
                        }
                    }
                }
                ForceClose(byKey);
            }
        }

        private void TabItem_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            GrabFocus(false);
        }

        /// <summary>
        /// Tick count recorded at the second press of a double click; zero means none is pending.
        /// </summary>
        private int _lastDoubleClickTickCount;

        private void OnColorListItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Example: if the system double-click time were 500 ms, a second press recorded at
            // tick 10000 and a release at 10200 gives 200 < 500, so the item's color is applied
            // and the popup closes.
            if (_lastDoubleClickTickCount != 0 &&
                    (Environment.TickCount - _lastDoubleClickTickCount < System.Windows.Forms.SystemInformation.DoubleClickTime))
            {
                _lastDoubleClickTickCount = 0;
                e.Handled = true;
                ApplySelectedAndClose(sender as FrameworkElement);
            }
        }

        private void OnColorListItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single press clears any pending double click; a repeated press is marked handled
            // and its time is stored for the release handler.
            if (e.ClickCount == 1)
            {
                _lastDoubleClickTickCount = 0;
            }
            else if (e.ClickCount > 1)
            {
                e.Handled = true;
                _lastDoubleClickTickCount = Environment.TickCount;
            }
        }

        private void ApplySelectedAndClose(FrameworkElement fe)
        {
            // A list item's DataContext may be a ColorWithName or a bare Color. Any other
            // DataContext leaves the color unchanged and the popup open.
            var cwn = fe.DataContext as ColorWithName;
            Color? color = null;
            if (cwn != null)
            {
                color = cwn.Color;
            }
            else if (fe.DataContext is Color col)
            {
                color = col;
            }
            if (color != null)
            {
                // Color is set before CloseSelf so that OnApply receives the chosen value.
                Color = color.Value;
                CloseSelf(true, false);
            }
        }
        /// <summary>
        /// Delegate which is called upon applying the selected color
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="color">Selected Color</param>
        /// <param name="target">Target to manupulate</param>
        public delegate void ApplySelectedColorHandler(ColorEditorPopup sender, Color color, object target);
        /// <summary>
        /// Delegate of type <see cref="ApplySelectedColorHandler"/> to apply the color to target
        /// <para>Subscrubed delegates which require to change the target color should
        /// expose this property so that we can unsubscribed the delegate if popup is
        /// locked or second time invoked</para>
        /// </summary>
        public ApplySelectedColorHandler OnApply;
        /// <summary>
        /// The function object invoked by <see cref="OnApply"/> whenever user invokes
        /// in given <see cref="ColorEditorPopup"/>
        /// </summary>
        public object TargetOnApply;
    }
}
