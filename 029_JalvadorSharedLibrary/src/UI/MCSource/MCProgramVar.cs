/*
 * Defines a templated WPF control that carries a program name, a variable name, an array index, a
 * bit number and three validity flags as bindable dependency properties. Each property's static
 * change callback casts the sender to this control and forwards the event to a protected virtual
 * method that does nothing here, so subclasses react by overriding rather than by registering new
 * metadata. The validity flags are plain stored values: nothing in this class derives them from
 * the names or numbers.
 */
namespace Jalvador.SharedLibrary.UI.MCSource
{
	using System.Windows;
	using System.Windows.Controls;
	using System.ComponentModel;

	public class MCProgramVar : Control, IBitNumber
	{
		/// <summary>
		/// Defaults to null. The change callback runs only when the stored value actually changes,
		/// so assigning the same string again does not call OnVariableNameChanged.
		/// </summary>
		public static readonly DependencyProperty VariableNameProperty =
			DependencyProperty.Register(nameof(VariableName), typeof(string), typeof(MCProgramVar), new FrameworkPropertyMetadata(null, OnVariableNameChanged));

		/// <summary>
		/// Defaults to false until a binding or caller sets it. It is not recomputed when
		/// VariableName changes.
		/// </summary>
		public static readonly DependencyProperty IsVariableNameValidProperty =
			DependencyProperty.Register(nameof(IsVariableNameValid), typeof(bool), typeof(MCProgramVar), new FrameworkPropertyMetadata(false, OnIsVariableNameValidChanged));

		public static readonly DependencyProperty ProgramNameProperty =
			DependencyProperty.Register(nameof(ProgramName), typeof(string), typeof(MCProgramVar), new FrameworkPropertyMetadata(null, OnProgramNameChanged));

		public static readonly DependencyProperty IsProgramNameValidProperty =
			DependencyProperty.Register(nameof(IsProgramNameValid), typeof(bool), typeof(MCProgramVar), new FrameworkPropertyMetadata(false, OnIsProgramNameValidChanged));

		/// <summary>
		/// Defaults to 0. There is no coercion or validation callback, so negative or out-of-range
		/// indexes are stored as given.
		/// </summary>
		public static readonly DependencyProperty ArrayIndexProperty =
			DependencyProperty.Register(nameof(ArrayIndex), typeof(int), typeof(MCProgramVar), new FrameworkPropertyMetadata(0, OnArrayIndexChanged));

		/// <summary>
		/// Defaults to 0 and, like ArrayIndex, is not clamped. IsBitNumberValid must be set
		/// separately to reflect any range rule.
		/// </summary>
		public static readonly DependencyProperty BitNumberProperty =
			DependencyProperty.Register(nameof(BitNumber), typeof(int), typeof(MCProgramVar), new FrameworkPropertyMetadata(0, OnBitNumberChanged));

		public static readonly DependencyProperty IsBitNumberValidProperty =
			DependencyProperty.Register(nameof(IsBitNumberValid), typeof(bool), typeof(MCProgramVar), new FrameworkPropertyMetadata(false, OnIsBitNumberValidChanged));

		/// <summary>
		/// The static constructor runs once, before the first instance is created.
		/// </summary>
		static MCProgramVar()
		{
			// Points the default style key at this type, so WPF looks for a theme style whose
			// TargetType is MCProgramVar to supply the control's template. Without it the control
			// would use the base Control style and render nothing of its own.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MCProgramVar), new FrameworkPropertyMetadata(typeof(MCProgramVar)));
		}

		[Bindable(true), Description("Gets/sets the program variable name.")]
		public string VariableName
		{
			get { return (string)this.GetValue(VariableNameProperty); }
			set { this.SetValue(VariableNameProperty, value); }
		}
		/// <summary>
		/// WPF requires a static callback. This one forwards to the instance method so that
		/// per-instance logic and overrides apply.
		/// </summary>
		private static void OnVariableNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnVariableNameChanged(e);
		}
		/// <summary>
		/// Empty hook. In overrides, e.OldValue and e.NewValue are boxed strings and either may be
		/// null.
		/// </summary>
		protected virtual void OnVariableNameChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the program variable name validity state.")]
		public bool IsVariableNameValid
		{
			get { return (bool)this.GetValue(IsVariableNameValidProperty); }
			set { this.SetValue(IsVariableNameValidProperty, value); }
		}
		private static void OnIsVariableNameValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnIsVariableNameValidChanged(e);
		}
		protected virtual void OnIsVariableNameValidChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the program name.")]
		public string ProgramName
		{
			get { return (string)this.GetValue(ProgramNameProperty); }
			set { this.SetValue(ProgramNameProperty, value); }
		}
		private static void OnProgramNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnProgramNameChanged(e);
		}
		protected virtual void OnProgramNameChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the program name validity state.")]
		public bool IsProgramNameValid
		{
			get { return (bool)this.GetValue(IsProgramNameValidProperty); }
			set { this.SetValue(IsProgramNameValidProperty, value); }
		}
		private static void OnIsProgramNameValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnIsProgramNameValidChanged(e);
		}
		protected virtual void OnIsProgramNameValidChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the variable array index.")]
		public int ArrayIndex
		{
			get { return (int)this.GetValue(ArrayIndexProperty); }
			set { this.SetValue(ArrayIndexProperty, value); }
		}
		private static void OnArrayIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnArrayIndexChanged(e);
		}
		protected virtual void OnArrayIndexChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the variable bit number.")]
		public int BitNumber
		{
			get { return (int)this.GetValue(BitNumberProperty); }
			set { this.SetValue(BitNumberProperty, value); }
		}
		private static void OnBitNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnBitNumberChanged(e);
		}
		/// <summary>
		/// Empty hook. e.NewValue is a boxed int, for example 3 after BitNumber = 3.
		/// </summary>
		protected virtual void OnBitNumberChanged(DependencyPropertyChangedEventArgs e) { }

		[Bindable(true), Description("Gets/sets the BitNumber validity state.")]
		public bool IsBitNumberValid
		{
			get { return (bool)this.GetValue(IsBitNumberValidProperty); }
			set { this.SetValue(IsBitNumberValidProperty, value); }
		}
		private static void OnIsBitNumberValidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MCProgramVar)d).OnIsBitNumberValidChanged(e);
		}
		protected virtual void OnIsBitNumberValidChanged(DependencyPropertyChangedEventArgs e) { }
	}
}
