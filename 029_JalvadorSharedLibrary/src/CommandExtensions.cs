/*
 * Provides four inheritable attached properties that add or remove command bindings and input
 * bindings on UI elements from XAML. Because each is registered with Inherits, setting one on a
 * container also runs its change handler on every descendant UIElement that inherits the value,
 * not only on the element it is set on. The handlers read only the new value, so clearing or
 * replacing a value does not undo an earlier add or remove.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
	public static class CommandExtensions {
		/// <summary>
		/// Collection of CommandBindings added to the extended UIElement
		/// </summary>
		public static readonly DependencyProperty AddCommandBindingsProperty = DependencyProperty.RegisterAttached("AddCommandBindings", typeof(CommandBinding[]), typeof(CommandExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAddCommandBindingsChanged) { Inherits = true });
		/// <summary>
		/// The array's binding objects themselves are added, so every element reached shares the
		/// same instances; setting a new array adds again without taking the previous bindings
		/// away.
		/// </summary>
		private static void OnAddCommandBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A DependencyObject that is not a UIElement, whether the property is set on it or
			// inherited by it (such as a text run), is skipped.
			if(d is UIElement element && e.NewValue is CommandBinding[] newbindings)
				element.CommandBindings.AddRange(newbindings);
		}
		/// <summary>
		/// Returns null while the property is unset.
		/// </summary>
		public static CommandBinding[] GetAddCommandBindings(DependencyObject obj) => obj.GetValue(AddCommandBindingsProperty) as CommandBinding[];
		public static void SetAddCommandBindings(DependencyObject obj, CommandBinding[] value) => obj.SetValue(AddCommandBindingsProperty, value);
		
		/// <summary>
		/// Collection of CommandBindings removed from the extended UIElement
		/// </summary>
		public static readonly DependencyProperty RemoveCommandBindingsProperty = DependencyProperty.RegisterAttached("RemoveCommandBindings", typeof(CommandBinding[]), typeof(CommandExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnRemoveCommandBindingsChanged) { Inherits = true });
		/// <summary>
		/// Removal matches by Command, not by reference: for each array entry, the first binding on
		/// the element with the same command is removed. One entry therefore removes at most one
		/// binding per element, and an entry with no match is ignored.
		/// </summary>
		private static void OnRemoveCommandBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(d is UIElement element && e.NewValue is CommandBinding[] oldbindings)
				foreach (var newBinding in oldbindings)
				{
					var removeBinding = element.CommandBindings.OfType<CommandBinding>().FirstOrDefault(x_ => x_.Command == newBinding.Command);
					if (removeBinding != null)
						element.CommandBindings.Remove(removeBinding);
				}
		}
		public static CommandBinding[] GetRemoveCommandBindings(DependencyObject obj) => obj.GetValue(RemoveCommandBindingsProperty) as CommandBinding[];
		public static void SetRemoveCommandBindings(DependencyObject obj, CommandBinding[] value) => obj.SetValue(RemoveCommandBindingsProperty, value);
		
		/// <summary>
		/// Collection of InputBindings added to the extended UIElement
		/// </summary>
		public static readonly DependencyProperty AddInputBindingsProperty = DependencyProperty.RegisterAttached("AddInputBindings", typeof(InputBinding[]), typeof(CommandExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnAddInputBindingsChanged) { Inherits = true });
		/// <summary>
		/// As with command bindings, the same binding instances are added to every element the
		/// value reaches.
		/// </summary>
		private static void OnAddInputBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(d is UIElement element && e.NewValue is InputBinding[] newbindings)
				element.InputBindings.AddRange(newbindings);
		}
		public static InputBinding[] GetAddInputBindings(DependencyObject obj) => obj.GetValue(AddInputBindingsProperty) as InputBinding[];
		public static void SetAddInputBindings(DependencyObject obj, InputBinding[] value) => obj.SetValue(AddInputBindingsProperty, value);


		/// <summary>
		/// Collection of InputBindings removed from the extended UIElement
		/// </summary>
		public static readonly DependencyProperty RemoveInputBindingsProperty = DependencyProperty.RegisterAttached("RemoveInputBindings", typeof(InputBinding[]), typeof(CommandExtensions), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnRemoveInputBindingsChanged) { Inherits = true });
		/// <summary>
		/// Matching is by Command alone, so the gesture is not compared, and any input binding for
		/// that command may be the one removed.
		/// </summary>
		private static void OnRemoveInputBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(d is UIElement element && e.NewValue is InputBinding[] oldbindings)
				foreach (var newBinding in oldbindings)
				{
					//Can only remove InputBindings they once belonged to the extended UIElement before
					var removeBinding = element.InputBindings.OfType<InputBinding>().FirstOrDefault(x_ => x_.Command == newBinding.Command);
					if(removeBinding != null)
						element.InputBindings.Remove(removeBinding);
				}
		}
		public static InputBinding[] GetRemoveInputBindings(DependencyObject obj) => obj.GetValue(RemoveInputBindingsProperty) as InputBinding[];
		public static void SetRemoveInputBindings(DependencyObject obj, InputBinding[] value) => obj.SetValue(RemoveInputBindingsProperty, value);
	}
}
