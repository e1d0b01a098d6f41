/*
 * Edits an integer flag value through four boolean anchor properties (left, right, top, bottom)
 * and keeps both views in step. InitEnumFlags must run first: it reads the bit of each anchor from
 * an enum type, and until then every mask is zero, so the booleans stay false and cannot change
 * Value. Setting Value copies each bit into its boolean. Setting a boolean sets or clears its bit
 * in Value. A change check on each side stops the two from updating each other in a loop.
 * ValueModified is raised only by the click handler, not by setting Value in code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for AnchorEditorControl.xaml
	/// </summary>
	public partial class AnchorEditorControl : UserControl, INotifyPropertyChanged
	{
		int _Left, _Right, _Top, _Bottom;

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters can call this without
		/// arguments.
		/// </summary>
		protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public AnchorEditorControl()
		{
			this.InitializeComponent();
		}

		public void InitEnumFlags(Type type)
		{
			// Enum.Parse throws if the type has no member with this name, and the unboxing cast
			// throws if the enum's underlying type is not int.
			_Left = (int)Enum.Parse(type, "Left");
			_Right = (int)Enum.Parse(type, "Right");
			_Top = (int)Enum.Parse(type, "Top");
			_Bottom = (int)Enum.Parse(type, "Bottom");
		}

		int _value;
		public int Value 
		{
			get => _value;
			set
			{
				// Skipping equal values stops the loop: the anchor setters assign Value again, but
				// by then it already holds that bit, so nothing changes.
				if (value != _value)
				{
					_value = value;
					NotifyPropertyChanged();
					// For example, if Left is 1 and Top is 4, setting Value to 5 makes AnchorLeft
					// and AnchorTop true and the other two false.
					AnchorLeft = (value & _Left) != 0;
					AnchorRight = (value & _Right) != 0;
					AnchorTop = (value & _Top) != 0;
					AnchorBottom = (value & _Bottom) != 0;
				}
			}
		}

		public event EventHandler ValueModified;
		private void OnAnchor_Click(object sender, RoutedEventArgs e)
		{
			ValueModified?.Invoke(this, EventArgs.Empty);
		}

		bool _anchorLeft;
		public bool AnchorLeft
		{
			get => _anchorLeft;
			set
			{
				if (_anchorLeft != value)
				{
					_anchorLeft = value;
					// Only this anchor's bit changes, so the other anchors keep their state.
					if(value) Value |= _Left; else Value &= ~_Left;
					NotifyPropertyChanged();
				}
			}
		}

		bool _anchorRight;
		public bool AnchorRight
		{
			get => _anchorRight;
			set
			{
				if (_anchorRight != value)
				{
					_anchorRight = value;
					if (value) Value |= _Right; else Value &= ~_Right;
					NotifyPropertyChanged();
				}
			}
		}

		bool _anchorTop;
		public bool AnchorTop
		{
			get => _anchorTop;
			set
			{
				if (_anchorTop != value)
				{
					_anchorTop = value;
					if (value) Value |= _Top; else Value &= ~_Top;
					NotifyPropertyChanged();
				}
			}
		}

		bool _anchorBottom;
		public bool AnchorBottom
		{
			get => _anchorBottom;
			set
			{
				if (_anchorBottom != value)
				{
					_anchorBottom = value;
					if (value) Value |= _Bottom; else Value &= ~_Bottom;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
