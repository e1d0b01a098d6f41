/*
 * Edits a column width stored as one int in a property descriptor. short.MinValue means auto, any
 * other negative value is a star width given by its magnitude, and zero or more is a fixed width.
 * The constructor decodes the value into the radio buttons and the StarWidth or FixedWidth
 * dependency properties, and ApplyAndClose encodes them back the same way. IsModified is raised by
 * width or radio changes after construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.HMIDesigner
{

	/// <summary>
	/// Interaction logic for ColumnWidthEditorPopup.xaml
	/// </summary>
	public partial class ColumnWidthEditorPopup : EditorPopup
	{
		internal ColumnWidthEditorPopup (IHmiPropertyItemDescriptor pid)
		{
			// By default, this editor pop-up is not locked on mouse leave event for easy mouse selection
			SetDefaultLockedState (false, true);

			Title = pid != null ? pid.DisplayName : "Column Width";
			_pid = pid;
			DataContext = this;
			InitializeComponent ();

			// short.MinValue is tested before the general negative case because it is negative
			// too. For example, -3 becomes star with StarWidth 3, 120 becomes fixed 120, and
			// short.MinValue becomes auto.
			int iValue = (int)_pid.Value;
			if (iValue == short.MinValue)
			{
				__rbAuto.IsChecked = true;
			}
			else if (iValue < 0)
			{
				__rbStar.IsChecked = true;
				StarWidth = -iValue;
			}
			else
			{
				__rbFixed.IsChecked = true;
				FixedWidth = iValue;
			}

			// Checking a radio button and setting a width above both raise handlers that set
			// IsModified, so it is reset here to show the freshly loaded value as unchanged.
			IsModified = false;
		}

		public override string HelpKeyword
		{
			get
			{
				return "HMI";
			}
		}

		private static readonly Type MyType = typeof (ColumnWidthEditorPopup);

		public static readonly DependencyProperty StarWidthProperty =
			DependencyProperty.Register ("StarWidth", typeof (int), MyType, new PropertyMetadata (1));
		public int StarWidth
		{
			get { return (int)GetValue (StarWidthProperty); }
			set { SetValue (StarWidthProperty, value); }
		}
		public static readonly DependencyProperty FixedWidthProperty =
			DependencyProperty.Register ("FixedWidth", typeof (int), MyType, new PropertyMetadata (70));
		public int FixedWidth
		{
			get { return (int)GetValue (FixedWidthProperty); }
			set { SetValue (FixedWidthProperty, value); }
		}

		protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged (e);

			// Only the two width properties count as edits; other dependency property changes on
			// the popup leave IsModified alone.
			if (e.Property == StarWidthProperty || e.Property == FixedWidthProperty)
			{
				IsModified = true;
			}
		}
		void OnRadioChecked (object obj, EventArgs args)
		{
			IsModified = true;
		}

		public override IInputElement FocusTarget
		{
			get
			{
				// Focus goes to the auto radio button itself, or to the text box of whichever
				// width mode is checked; fixed is the fallback when neither auto nor star is
				// checked.
				return __rbAuto.IsChecked.GetValueOrDefault () ? (IInputElement)__rbAuto :
					__rbStar.IsChecked.GetValueOrDefault () ? (IInputElement)__tbStar : (IInputElement)__tbFixed; 
			}
		}
		public override void ApplyAndClose ()
		{
			// Encodes the checked mode as in the constructor. Star width 2 is stored as -2, and
			// auto as short.MinValue.
			if (__rbAuto.IsChecked.GetValueOrDefault ())
			{
				_pid.Value = short.MinValue;
			}
			else if (__rbStar.IsChecked.GetValueOrDefault ())
			{
				_pid.Value = -StarWidth;
			}
			else
			{
				_pid.Value = FixedWidth;
			}
			ForceClose (false);
		}

		protected override void OnEnterPressed (KeyEventArgs e)
		{
			// The flag is set before ApplyAndClose closes the popup, and marking the event handled
			// keeps Enter from being processed further.
			_isClosedByKey = true;
			ApplyAndClose ();
			e.Handled = true;
		}
		private IHmiPropertyItemDescriptor _pid;
	}
}
