/*
 * A radio button that keeps a two-way bindable robot-type Value in step with its own DataContext.
 * Checking the button copies its DataContext, when that is a robot type, into Value. Any Value
 * change checks the button only if the new value equals its DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.PlugIns.RoboTool
{
	class RadioButtonRobotType : RadioButton
	{
		public static readonly DependencyProperty ValueProperty;

		public RadioButtonRobotType()
		{
		}

		static RadioButtonRobotType()
		{
			// Value defaults to Standard and binds two-way by default, so a checked button's
			// choice flows back to the bound source.
			ValueProperty = DependencyProperty.Register("Value",
				typeof(Jalvador.CommunicationsLibrary.robo_data.RobotType), typeof(RadioButtonRobotType),
			new FrameworkPropertyMetadata(Jalvador.CommunicationsLibrary.robo_data.RobotType.Standard, OnValueProperty_Changed) { BindsTwoWayByDefault = true });

			ToggleButton.IsCheckedProperty.OverrideMetadata(typeof(RadioButtonRobotType),
				 new FrameworkPropertyMetadata { PropertyChangedCallback = new PropertyChangedCallback(IsCheckedChanged) });
		}

		private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var radioButton = d as RadioButtonRobotType;
			if (radioButton != null)
			{
				// Unchecking is ignored, and a DataContext that is not a RobotType leaves Value as
				// it was.
				if ((bool)e.NewValue == true)
				{
					if (radioButton.DataContext is Jalvador.CommunicationsLibrary.robo_data.RobotType)
					{
						radioButton.Value = (Jalvador.CommunicationsLibrary.robo_data.RobotType)radioButton.DataContext;
					}
				}
			}
		}

		private static void OnValueProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var radioButton = d as RadioButtonRobotType;
			if (radioButton != null)
			{
				// With DataContext Standard, a new Value of Standard checks the button, while any
				// other value or a null DataContext unchecks it.
				radioButton.IsChecked = radioButton.DataContext != null &&
					 e.NewValue.Equals(radioButton.DataContext);
			}
		}

		public Jalvador.CommunicationsLibrary.robo_data.RobotType Value
		{
			get { return (Jalvador.CommunicationsLibrary.robo_data.RobotType)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
	}
}
