/*
 * An integer editor that switches between a read-only view and a TextBox named __Editor through
 * IsInEditMode. Its click and focus handlers enter edit mode. Losing keyboard focus, or pressing
 * Return, Escape or Tab, calls EndEditMode. That method pushes the TextBox text to its binding
 * source, clears HasValue if the binding reports an error, closes the tooltip and raises
 * EditingEnded. Every text change, and each time the editor loads or becomes visible, runs the
 * VerifyValue handler. Its result sets HasValue, and any error message it returns is shown as a
 * tooltip below the editor. When HasValue becomes false, FallbackValue (if set) is copied into
 * Value. Brackets is split into LeftBracket and RightBracket.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for InPlaceIntEditorControl.xaml
	/// </summary>
	public partial class InPlaceIntEditorControl : UserControl
	{
		/// <summary>
		/// Holds the message last shown, so the tooltip is rebuilt only when the message changes or
		/// no tooltip exists.
		/// </summary>
		private string _lastValueErrorMessage = null;
		public InPlaceIntEditorControl()
		{
			this.InitializeComponent();
		}

		#region Dependency Properties

		/// <summary>
		/// This property is used together with Value.
		/// If this property is false then Value holds no valid value and if this property is true, then Value contains the actual value.
		/// </summary>
		public static readonly DependencyProperty HasValueProperty =
			DependencyProperty.Register("HasValue", typeof(Boolean), typeof(InPlaceIntEditorControl), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnHasValueChanged)));

		private static void OnHasValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = d as InPlaceIntEditorControl;

			if (editor != null)
			{
				editor.OnHasValueChanged();
			}
		}

		private void OnHasValueChanged()
		{
			// Acts only on a change to false, because the callback fires only when the value
			// really changes. Example: with FallbackValue 0, setting HasValue from true to false
			// sets Value to 0. With FallbackValue null, Value is left as it was.
			if (!HasValue)
			{
				if (FallbackValue.HasValue)
				{
					Value = FallbackValue.Value;
				}
			}
		}

		/// <summary>
		/// This property defines the value that should be set on Value if HasValue becomes false.
		/// If it is null, Value remains unaffected if HasValue becomes false.
		/// </summary>
		public static readonly DependencyProperty FallbackValueProperty =
			DependencyProperty.Register("FallbackValue", typeof(Int32?), typeof(InPlaceIntEditorControl), new FrameworkPropertyMetadata(null));

		public Int32? FallbackValue
		{
			get { return (Int32?)GetValue(FallbackValueProperty); }
			set { SetValue(FallbackValueProperty, value); }
		}

		/// <summary>
		/// This property is used together with Value.
		/// If this property is false then Value holds no valid value and if this property is true, then Value contains the actual value.
		/// </summary>
		public Boolean HasValue
		{
			get { return (Boolean)GetValue(HasValueProperty); }
			set { SetValue(HasValueProperty, (Boolean?)value); }
		}

		/// <summary>
		/// This is the value of the item.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(Int32), typeof(InPlaceIntEditorControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		/// <summary>
		/// Binds two-way by default, so edits flow back to the bound source without extra binding
		/// settings.
		/// </summary>
		public Int32 Value
		{
			get { return (Int32)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public static readonly DependencyProperty InvalidValueTextProperty =
			DependencyProperty.Register("InvalidValueText", typeof(String), typeof(InPlaceIntEditorControl));
		public String InvalidValueText
		{
			get { return (String)GetValue(InvalidValueTextProperty); }
			set { SetValue(InvalidValueTextProperty, value); }
		}

		public static readonly DependencyProperty IsInEditModeProperty =
			DependencyProperty.Register("IsInEditMode", typeof(Boolean), typeof(InPlaceIntEditorControl), new PropertyMetadata(false, new PropertyChangedCallback(OnIsInEditModeChanged)));

		private static void OnIsInEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
		}
		public Boolean IsInEditMode
		{
			get { return (Boolean)GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		public event VerifyValueHandler VerifyValue;
		/// <summary>
		/// Returns whether the value is valid and may set errorString. With several subscribers,
		/// the ref string passes through each in turn, and only the last handler's return value
		/// reaches HasValue.
		/// </summary>
		public delegate Boolean VerifyValueHandler(object sender, int value, ref string errorString);

		public event EventHandler EditingEnded;

		#region Bracket stuff
		static void BracketsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var o = d as InPlaceIntEditorControl;
			var value = e.NewValue as string;

			// Example: "[]" gives LeftBracket "[" and RightBracket "]" with InBrackets true. "<"
			// gives "<" and a null RightBracket. Null or "" clears both and sets InBrackets false.
			// Characters after the second are ignored.
			var hasBrackets = !string.IsNullOrEmpty(value);

			if (hasBrackets)
			{
				o.SetValue(LeftBracketProperty, value[0].ToString());
				if (value.Length > 1)
				{
					o.SetValue(RightBracketProperty, value[1].ToString());
				}
				else
				{
					o.SetValue(RightBracketProperty, null);
				}
			}
			else
			{
				o.SetValue(LeftBracketProperty, null);
				o.SetValue(RightBracketProperty, null);
			}
			o.SetValue(InBracketsProperty, hasBrackets);
		}

		public static readonly DependencyProperty BracketsProperty =
			DependencyProperty.Register("Brackets", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null, BracketsPropertyChanged));
		/// <summary>
		/// To surround the text box with varying brackets, set this property to "[]", "()", or "&lt;&gt;"
		/// </summary>
		public string Brackets
		{
			get { return (string)GetValue(BracketsProperty); }
			set { SetValue(BracketsProperty, value); }
		}

		public static readonly DependencyProperty InBracketsProperty =
			DependencyProperty.Register("InBrackets", typeof(bool), typeof(InPlaceIntEditorControl), new PropertyMetadata(null));
		/// <summary>
		/// Has no public setter. InBrackets, LeftBracket and RightBracket are only written by
		/// BracketsPropertyChanged.
		/// </summary>
		public bool InBrackets
		{
			get { return (bool)GetValue(InBracketsProperty); }
		}

		public static readonly DependencyProperty LeftBracketProperty =
			DependencyProperty.Register("LeftBracket", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null));
		public string LeftBracket
		{
			get { return (string)GetValue(LeftBracketProperty); }
		}

		public static readonly DependencyProperty RightBracketProperty =
			DependencyProperty.Register("RightBracket", typeof(string), typeof(InPlaceIntEditorControl), new PropertyMetadata(null));
		public string RightBracket
		{
			get { return (string)GetValue(RightBracketProperty); }
		}
		#endregion

		public static readonly DependencyProperty EditorBorderThicknessProperty =
			DependencyProperty.Register("EditorBorderThickness", typeof(Thickness), typeof(InPlaceIntEditorControl), new PropertyMetadata(new Thickness()));

		public Thickness EditorBorderThickness
		{
			get { return (Thickness)GetValue(EditorBorderThicknessProperty); }
			set { SetValue(EditorBorderThicknessProperty, value); }
		}

		public static readonly DependencyProperty EditorPaddingProperty =
			DependencyProperty.Register("EditorPadding", typeof(Thickness), typeof(InPlaceIntEditorControl), new PropertyMetadata(new Thickness(2, 0, 2, 0)));

		public Thickness EditorPadding
		{
			get { return (Thickness)GetValue(EditorPaddingProperty); }
			set { SetValue(EditorPaddingProperty, value); }
		}

		#endregion

		public TextBox Editor { get { return __Editor; } }
		#region Events
		#region Edit Mode handlers
		private void EditableInt_Click(object sender, RoutedEventArgs e)
		{
			this.IsInEditMode = true;
		}

		private void EndEditMode()
		{
			// The TextBox text is pushed explicitly here. If the conversion to Int32 fails, the
			// binding expression reports HasError and the value is marked invalid.
			this.IsInEditMode = false;
			var be = __Editor.GetBindingExpression(TextBox.TextProperty);
			be.UpdateSource();

			if (be.HasError)
				HasValue = false;

			if (__Editor.ToolTip is ToolTip t)
				t.IsOpen = false;

			// With no tooltip left, the next InvokeVerifyValue rebuilds one even if the message
			// matches _lastValueErrorMessage.
			__Editor.ToolTip = null;

			// Raised only after edit mode, HasValue and the tooltip have been updated, so
			// listeners see the final state.
			if (EditingEnded != null)
				EditingEnded(this, EventArgs.Empty);
		}

		private void EditableInt_TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			EndEditMode();
		}

		private void EditableInt_TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Tab)
			{
				EndEditMode();
			}
		}

		private void EditableInt_Activate(object sender)
		{
			// Queued on the dispatcher, so the select, focus and verify run after the current
			// Loaded or visibility handling has finished. Verification still runs if the sender is
			// not a TextBox.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					if (sender is TextBox tb)
					{
						tb.SelectAll();
						tb.Focus();
					}
					InvokeVerifyValue();
				}));
		}

		private void EditableInt_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to visible activates the editor; becoming hidden does nothing here.
			if ((Boolean)e.NewValue)
				EditableInt_Activate(sender);
		}

		private void EditableInt_TextBox_Loaded(object sender, RoutedEventArgs e)
		{
			EditableInt_Activate(sender);
		}
		#endregion

		private void OnThisGotFocus(object sender, RoutedEventArgs e)
		{
			IsInEditMode = true; // This is to support tabstop based editing
		}

		void EditableInt_TextChanged(object sender, TextChangedEventArgs args)
		{
			InvokeVerifyValue();
		}

		private void InvokeVerifyValue()
		{
			// With no subscriber, HasValue and the tooltip are left untouched.
			if (VerifyValue != null)
			{
				var toolTip = __Editor.ToolTip as ToolTip;
				string msg = null;
				HasValue = VerifyValue(this, Value, ref msg);
				// Example: the same non-empty message with an existing tooltip skips the rebuild
				// and goes straight to reopening it. A new message replaces the tooltip. An empty
				// message removes it.
				if (_lastValueErrorMessage != msg || toolTip == null)
				{
					if (!string.IsNullOrEmpty(msg))
					{
						if (toolTip != null)
						{
							toolTip.IsOpen = false;
						}
						toolTip = new ToolTip();
						toolTip.Content = msg;
						__Editor.ToolTip = toolTip;
						toolTip.PlacementTarget = __Editor;
						toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
						// Opened only while the editor is visible, so a hidden editor does not pop
						// a stray tooltip.
						toolTip.IsOpen = __Editor.IsVisible;
					}
					else
					{
						if (toolTip != null)
						{
							toolTip.IsOpen = false;
						}
						__Editor.ToolTip = null;
					}
					_lastValueErrorMessage = msg;
				}
				// Read again because the branch above may have replaced or removed the tooltip. An
				// existing tooltip that was closed is reopened if the editor is visible.
				toolTip = __Editor.ToolTip as ToolTip;
				if (toolTip != null && toolTip.IsOpen == false)
				{
					toolTip.IsOpen = __Editor.IsVisible;
				}
			}
		}
		#endregion

	}
}
