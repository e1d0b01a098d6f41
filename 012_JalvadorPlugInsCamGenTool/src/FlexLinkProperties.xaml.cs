/*
 * Implements a WPF control that edits the link settings of a BaseSinCurve supplied as its
 * DataContext. The constructor registers proxy channels for five curve properties, hooks
 * DataContext changes and fills two separate axis lists for the combo boxes. While a curve is
 * attached, a change to its LinkOptions re-raises LinkRepeat and DisableVELink, and a change to
 * either axis refreshes which axis each combo marks as used. The start-option handlers edit
 * LinkOptions inside an EditableObjectScopeHelper scope and keep at most one of the four start
 * bits set. Some of these handlers also give LinkStartPos a default and focus an edit box.
 * LinkRepeat and DisableVELink each toggle a single bit.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for FlexLinkProperties.xaml
    /// </summary>
    public partial class FlexLinkProperties : UserControlWithBindingProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// The move and link lists hold separate AxisItem instances, so each combo can carry its
        /// own IsUsed flags.
        /// </summary>
        ObservableCollection<AxisItem> _moveAxes = new ObservableCollection<AxisItem>();
        ObservableCollection<AxisItem> _linkAxes = new ObservableCollection<AxisItem>();
        public FlexLinkProperties()
        {
            Proxy.AddChannel(new BindingTargetProxyChannel<LinkOptionsValues>(nameof(BaseSinCurve.LinkOptions), typeof(BaseSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<int>(nameof(BaseSinCurve.MoveAxis), typeof(BaseSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(nameof(BaseSinCurve.LinkDistance), typeof(BaseSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<int>(nameof(BaseSinCurve.LinkAxis), typeof(BaseSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(nameof(BaseSinCurve.LinkStartPos), typeof(BaseSinCurve)));

            DataContextChanged += OnDataContextChanged;

            InitializeComponent();

            // Falls back to 63 as the maximum axis index when the controller, its static data or
            // its axes are not available.
            foreach (var axis in AxisItem.GetAxisList(MPSingletons.Controller?.StaticData?.Axes?.MaxAxisIndex ?? 63))
            {
                _moveAxes.Add(new AxisItem(axis.DisplayName, axis.Axis));
                _linkAxes.Add(new AxisItem(axis.DisplayName, axis.Axis));
            }

            __cbMoveAxis.ItemsSource = _moveAxes;
            __cbLinkAxis.ItemsSource = _linkAxes;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes from the old context so a replaced curve no longer drives this control.
            if (e.OldValue is INotifyPropertyChanged)
                (e.OldValue as INotifyPropertyChanged).PropertyChanged -= OnDataContextPropertyChanged;

            if (e.NewValue is INotifyPropertyChanged)
                (e.NewValue as INotifyPropertyChanged).PropertyChanged += OnDataContextPropertyChanged;

            UpdateAxesCombos();
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // LinkRepeat and DisableVELink are computed from LinkOptions, so bindings learn of
            // their change through this re-raise.
            if (e.PropertyName == nameof(BaseSinCurve.LinkOptions))
            {
                NotifyPropertyChanged(nameof(LinkRepeat));
                NotifyPropertyChanged(nameof(DisableVELink));
            }
            if (e.PropertyName == nameof(BaseSinCurve.LinkAxis) ||
                e.PropertyName == nameof(BaseSinCurve.MoveAxis))
            {
                UpdateAxesCombos();
            }
        }

        /// <summary>
        /// Clears every IsUsed flag, then marks in each list the axis chosen in the other. For
        /// example, MoveAxis 2 and LinkAxis 5 mark axis 5 in the move list and axis 2 in the link
        /// list. If the DataContext is not a BaseSinCurve, all flags are left as they were.
        /// </summary>
        private void UpdateAxesCombos()
        {
            if (DataContext is BaseSinCurve)
            {
                BaseSinCurve profile = DataContext as BaseSinCurve;

                foreach (var axis in _linkAxes)
                    axis.IsUsed = false;

                foreach (var axis in _moveAxes)
                    axis.IsUsed = false;

                foreach (var axis in _moveAxes)
                {
                    if (axis.Axis == profile.LinkAxis)
                    {
                        axis.IsUsed = true;
                        break;
                    }
                }
                foreach (var axis in _linkAxes)
                {
                    if (axis.Axis == profile.MoveAxis)
                    {
                        axis.IsUsed = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checking selects start_on_mark and clears the other three start bits. Unchecking clears
        /// all four, leaving no start condition set.
        /// </summary>
        private void StartOptionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (toggleButton != null)
            {
                var profile = DataContext as BaseSinCurve;
                if (profile != null)
                {
                    using (new EditableObjectScopeHelper(profile))
                    {
                        if (toggleButton.IsChecked == true)
                        {
                            profile.LinkOptions |= LinkOptionsValues.start_on_mark;
                            profile.LinkOptions &= ~(LinkOptionsValues.start_on_pos | LinkOptionsValues.start_on_markb | LinkOptionsValues.start_on_r_mark);
                        }
                        else
                        {
                            profile.LinkOptions &= ~(LinkOptionsValues.start_on_mark | LinkOptionsValues.start_on_pos | LinkOptionsValues.start_on_markb | LinkOptionsValues.start_on_r_mark);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the text, moves the caret to the end when there is text, and then focuses the
        /// box.
        /// </summary>
        private void FocusEditBox(TextBox tb)
        {
            tb.SelectAll();
            if (!string.IsNullOrEmpty(tb.Text))
            {
                tb.CaretIndex = tb.Text.Length;
            }
            tb.Focus();
        }

        /// <summary>
        /// Acts only when the button is checked and the bit is not already set. It clears the four
        /// start bits, keeps every other bit, and returns true only in that case. Starting from
        /// start_on_pos plus repeat, choosing start_on_markb leaves repeat plus start_on_markb.
        /// </summary>
        private bool SetStartOptionIfChecked(ToggleButton btn, LinkOptionsValues valueToSet)
        {
            if (btn != null)
            {
                var profile = DataContext as BaseSinCurve;
                if (profile != null)
                {
                    if (btn.IsChecked == true && (profile.LinkOptions & valueToSet) == 0)
                    {
                        profile.LinkOptions &= ~(LinkOptionsValues.start_on_mark | LinkOptionsValues.start_on_pos | LinkOptionsValues.start_on_markb | LinkOptionsValues.start_on_r_mark);
                        profile.LinkOptions |= valueToSet;
                        return true;
                    }
                }
            }
            return false;
        }

        private void StartOnRegistrationRadioButton_Click(object sender, RoutedEventArgs e)
        {
            using (new EditableObjectScopeHelper(DataContext))
            {
                SetStartOptionIfChecked(sender as ToggleButton, LinkOptionsValues.start_on_mark);
            }
        }

        private void StartOnAxisPositionRadioButton_Click(object sender, RoutedEventArgs e)
        {
            using (new EditableObjectScopeHelper(DataContext))
            {
                // The default of 100 is applied only when this option is newly selected, so
                // clicking it again keeps the value the user entered.
                if (SetStartOptionIfChecked(sender as ToggleButton, LinkOptionsValues.start_on_pos))
                {
                    var profile = DataContext as BaseSinCurve;
                    if (profile != null)
                    {
                        profile.LinkStartPos = 100;
                    }
                }
            }

            // The position box gets focus even when the option did not change.
            FocusEditBox(__tbAxisPos);
        }

        private void StartOnMarkBRadioButton_Click(object sender, RoutedEventArgs e)
        {
            using (new EditableObjectScopeHelper(DataContext))
            {
                SetStartOptionIfChecked(sender as ToggleButton, LinkOptionsValues.start_on_markb);
            }
        }

        private void StartOnRMarkRadioButton_Click(object sender, RoutedEventArgs e)
        {
            using (new EditableObjectScopeHelper(DataContext))
            {
                // LinkStartPos is set to 1 only when this option is newly selected.
                if (SetStartOptionIfChecked(sender as ToggleButton, LinkOptionsValues.start_on_r_mark))
                {
                    var profile = DataContext as BaseSinCurve;
                    if (profile != null)
                    {
                        profile.LinkStartPos = 1;
                    }
                }
            }

            FocusEditBox(__tbChannel);
        }

        /// <summary>
        /// Reads false when no curve is attached. The setter does nothing if the value is unchanged
        /// or no curve is attached, and otherwise toggles only the repeat bit.
        /// </summary>
        public bool LinkRepeat
        {
            get
            {
                var profile = DataContext as BaseSinCurve;
                return profile != null && (profile.LinkOptions & LinkOptionsValues.repeat) == LinkOptionsValues.repeat;
            }
            set
            {
                if (value != LinkRepeat)
                {
                    var profile = DataContext as BaseSinCurve;
                    if (profile != null)
                    {
                        using (new EditableObjectScopeHelper(profile))
                        {
                            if (value)
                            {
                                profile.LinkOptions |= LinkOptionsValues.repeat;
                            }
                            else
                            {
                                profile.LinkOptions &= ~(LinkOptionsValues.repeat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if velocity and acceleration are disabled in link moves
        /// </summary>
        public bool DisableVELink
        {
            // The getter follows the same pattern as LinkRepeat: false without a curve. The setter
            // changes only the disable_ve_link bit and leaves the other options alone.
            get
            {
                var profile = DataContext as BaseSinCurve;
                return profile != null && LinkOptionsValues.disable_ve_link == (profile.LinkOptions & LinkOptionsValues.disable_ve_link);
            }
            set
            {
                if (value != DisableVELink)
                {
                    var profile = DataContext as BaseSinCurve;
                    if (profile != null)
                    {
                        using (new EditableObjectScopeHelper(profile))
                        {
                            if (value)
                            {
                                profile.LinkOptions |= LinkOptionsValues.disable_ve_link;
                            }
                            else
                            {
                                profile.LinkOptions &= ~(LinkOptionsValues.disable_ve_link);
                            }
                        }
                    }
                }
            }
        }

    }
}
