/*
 * A WPF user control for editing an unsigned extra timeout with a toggle and a text box. It tracks
 * whether the value has been edited. The first value it sees, from a property change or at load,
 * becomes the baseline. Each later change compares the current value with that baseline to set
 * IsModified, and a change to IsModified raises the IsModifiedChanged event. Unchecking the toggle
 * resets the timeout to 0, and checking it moves focus to the text box.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for ExtraTimeoutControl.xaml
	/// </summary>
	public partial class ExtraTimeoutControl : UserControl
	{
        /// <summary>
        /// Binds two-way by default, so edits made in the control flow back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ExtraTimeoutProperty = DependencyProperty.Register("ExtraTimeout", typeof(uint), typeof(ExtraTimeoutControl), new FrameworkPropertyMetadata((uint)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnExtraTimeoutChanged));
        public static readonly DependencyProperty ExtraTimeoutEnabledProperty = DependencyProperty.Register("ExtraTimeoutEnabled", typeof(bool), typeof(ExtraTimeoutControl), new PropertyMetadata(BoxedBool.False));

        /// <summary>
        /// Until this is set, UpdateIsModified does nothing, so IsModified stays false.
        /// </summary>
        bool _initialValueRemembered;
        uint _extraTimeoutIntialValue;

        public uint ExtraTimeout
        {
            get { return (uint)GetValue(ExtraTimeoutProperty); }
            set { SetValue(ExtraTimeoutProperty, value); }
        }

        static void OnExtraTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtraTimeoutControl objControl = d as ExtraTimeoutControl;
            if (objControl != null)
            {
                // The first change callback supplies the baseline for IsModified. Setting the
                // default 0 raises no callback, so a bound 0 is taken as the baseline when the
                // control loads.
                objControl.RememberInitialValue();

                objControl.UpdateIsModified();
            }
        }

        public bool ExtraTimeoutEnabled
        {
            get { return (bool)GetValue(ExtraTimeoutEnabledProperty); }
            set { SetValue(ExtraTimeoutEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsModifiedProperty = DependencyProperty.Register("IsModified", typeof(bool), typeof(ExtraTimeoutControl), new PropertyMetadata(BoxedBool.False, OnIsModifiedChanged));

        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); }
        }

        private void UpdateIsModified()
        {
            if (_initialValueRemembered)
            {
                // Example: with a baseline of 5, typing 8 gives true, and going back to 5 gives
                // false again.
                IsModified = ExtraTimeout != _extraTimeoutIntialValue;
            }
        }

        public event EventHandler IsModifiedChanged;

        static void OnIsModifiedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtraTimeoutControl objControl = d as ExtraTimeoutControl;
            // The dependency property only calls this when IsModified actually flips, so listeners
            // are not notified on repeated equal results.
            if ((objControl != null) && (objControl.IsModifiedChanged != null))
            {
                objControl.IsModifiedChanged(objControl, EventArgs.Empty);
            }
        }

		public ExtraTimeoutControl()
		{
			InitializeComponent();
			Loaded += OnControl_Loaded;
		}

        private void OnControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If a change callback already set the baseline, this call leaves it unchanged.
            RememberInitialValue();
        }

        /// <summary>
        /// Takes the first value seen, from a change or at load, as the baseline for IsModified.
        /// </summary>
        private void RememberInitialValue()
        {
            if (!_initialValueRemembered)
            {
                _initialValueRemembered = true;
                _extraTimeoutIntialValue = ExtraTimeout;
                // A nonzero baseline checks the toggle. This is done only once, so later value
                // changes do not re-sync the toggle.
                __enabled.IsChecked = _extraTimeoutIntialValue != 0;
            }
        }

        private void OnExtraTimeout_Clicked(object sender, RoutedEventArgs e)
        {
            ToggleButton objToggle = sender as ToggleButton;
            if (objToggle != null)
            {
                // A null (indeterminate) IsChecked counts as unchecked and clears the timeout.
                if (objToggle.IsChecked.GetValueOrDefault())
                {
                    __tbExtraTimeout.Focus();
                }
                else
                {
                    // This goes through the change callback, so IsModified becomes true when the
                    // baseline was nonzero.
                    this.ExtraTimeout = 0;
                }
            }
        }
	}
}
