/*
 * Shows one eight-bit window of a 32-bit value as eight toggle buttons plus a two-digit hex
 * readout. StartRange picks the window's lowest bit, and its change callback relabels and retags
 * the buttons, re-masks Selection and refreshes the readout. Selection is coerced to the window's
 * bits, and each change rechecks the buttons and raises SelectionChanged. A toggled button sets or
 * clears its own bit in Selection. The button tags must be assigned before any Selection change
 * unboxes them.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for BitOctetControl.xaml
    /// </summary>
    public partial class BitOctetControl : UserControl
    {
        private static readonly Type Mytype = typeof(BitOctetControl);

        static BitOctetControl()
        {
            // Gives this control a default border brush of the system inactive caption brush.
            Border.BorderBrushProperty.AddOwner(Mytype, new FrameworkPropertyMetadata(SystemColors.InactiveCaptionBrush));
        }

        #region DependencyProperty Selection
        /// <summary>
        /// Two-way by default, so a bound source receives bits toggled here; every stored value
        /// first passes the coercion below.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("Selection",
            typeof(uint),
            Mytype,
            new FrameworkPropertyMetadata(0U,
                OnSelectedValue_Changed,
                OnSelectedValue_CoerseValue)
            { BindsTwoWayByDefault = true });

        public uint Selection
        {
            get => (uint)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        /// <summary>
        /// Keeps only the eight bits from StartRange upward; for example, StartRange 8 and
        /// 0x12345678 give 0x5600.
        /// </summary>
        private static object OnSelectedValue_CoerseValue(DependencyObject d, object baseValue)
        {
            return (uint)((uint)baseValue & (0xFF << (int)((BitOctetControl)d).StartRange));
        }
        /// <summary>
        /// Syncs the buttons before raising SelectionChanged, so handlers see buttons that match
        /// the new value.
        /// </summary>
        private static void OnSelectedValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BitOctetControl b8c = (BitOctetControl)d;
            b8c.UpdateButtons((uint)e.NewValue);

            b8c.SelectionChanged?.Invoke(b8c, EventArgs.Empty);
        }
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Checks the buttons whose Tag bit is set in newVal and unchecks the others.
        /// </summary>
        private void UpdateButtons(uint newVal)
        {
            // Each button's Tag holds the single-bit mask assigned in OnStartRangeChanged; the
            // unboxing cast fails if a tag was never set.
            foreach (var b in __btnStack.Children)
            {
                if (b is ToggleButton tb)
                {
                    uint tag = (uint)(tb.Tag);
                    bool newState = (newVal & tag) != 0;
                    if (tb.IsChecked != newState)
                    {
                        tb.IsChecked = newState;

                    }
                }
            }
        }
        #endregion

        #region DependencyProperty StartRange
        public static readonly DependencyProperty StartRangeProperty = DependencyProperty.Register("StartRange",
            typeof(uint),
            Mytype,
            new PropertyMetadata(0U, OnStartRangeChanged)
            );

        public uint StartRange
        {
            get => (uint)GetValue(StartRangeProperty);
            set => SetValue(StartRangeProperty, value);
        }

        /// <summary>
        /// Relabels the buttons for the new window. The first child gets bit StartRange+7 and each
        /// later one the next lower bit, so with StartRange 8 they read 15 down to 8, with tags
        /// 0x8000 down to 0x100.
        /// </summary>
        private static void OnStartRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BitOctetControl b8c = (BitOctetControl)d;
            uint newVal = (uint)(e.NewValue);
            uint msk = (1U << (int)newVal);
            int disabledBtns = 7;

            foreach (var b in b8c.__btnStack.Children)
            {
                if (b is ToggleButton tb)
                {
                    tb.Content = (newVal + disabledBtns).ToString();
                    tb.Tag = msk << (disabledBtns--);
                }
            }

            // Re-masks the stored Selection to the new window, then rechecks the buttons
            // explicitly, because the change callback does not run when coercion leaves the value
            // unchanged even though the tags moved.
            b8c.CoerceValue(SelectionProperty);
            b8c.UpdateButtons(b8c.Selection);
            // The readout's binding path is Selection only, so a StartRange change alone would not
            // rerun the converter; this forces it. Before the binding exists, as during
            // construction, the expression is null and the call is skipped.
            b8c.__valueStr.GetBindingExpression(TextBlock.TextProperty)?.UpdateTarget();
        }
        #endregion

        public BitOctetControl()
        {
            // The StartRange callback is run by hand because the default 0 never fires it; it
            // gives the buttons their labels and tags before the readout binding is attached.
            InitializeComponent();

            // init butons
            OnStartRangeChanged(this, new DependencyPropertyChangedEventArgs(BitOctetControl.StartRangeProperty, uint.MaxValue, 0U));

            //init text

            __valueStr.SetBinding(TextBlock.TextProperty, new Binding("Selection")
            {
                Source = this,
                StringFormat = "{0:X2}",
                Converter = new ByteValueConverter(this),
            });
        }

        /// <summary>
        /// Turns Selection into the byte value of the current window; for example, 0x5600 with
        /// StartRange 8 gives 0x56, which the binding's X2 format shows as 56.
        /// </summary>
        private class ByteValueConverter : IValueConverter
        {
            readonly BitOctetControl _owner;

            public ByteValueConverter(BitOctetControl owner)
            {
                _owner = owner;
            }
            object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                try
                {
                    return (((uint)value >> (int)_owner.StartRange) & 0xFF);
                }
                catch (Exception)
                {
                    // On any exception the readout keeps its previous text instead of throwing.
                    return Binding.DoNothing;
                }
            }

            /// <summary>
            /// The readout is display-only, so nothing converts back.
            /// </summary>
            object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }

        #region DependencyProperty IsExpanded
        /// <summary>
        /// Defaults to true and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), Mytype,
            new FrameworkPropertyMetadata(BoxedBool.True) { BindsTwoWayByDefault = true }
            );

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }
        #endregion

        /// <summary>
        /// Sets or clears this button's Tag bit in Selection; the tag lies inside the window, so
        /// coercion keeps it and the change callback then raises SelectionChanged.
        /// </summary>
        private void OnBtnStateChanged(object sender, RoutedEventArgs e)
        {
            var tb = (ToggleButton)sender;
            if (tb.IsChecked == true)
            {
                Selection |= (uint)tb.Tag;
            }
            else
            {
                Selection &= ~(uint)tb.Tag;
            }
        }
    }
}
