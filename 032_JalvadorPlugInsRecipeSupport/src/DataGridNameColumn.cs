/*
 * Adds an attached bool IsEditing for cell templates to set on a TextBox. Whenever its value
 * changes, the callback selects all of the box's text and gives it both logical and keyboard
 * focus, so typing replaces the whole name at once.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.RecipeSupport
{
	public class DataGridNameColumn : DataGridTemplateColumn
	{
		public static readonly DependencyProperty IsEditingProperty =
			DependencyProperty.RegisterAttached("IsEditing",
												typeof(bool),
												typeof(DataGridNameColumn),
												new UIPropertyMetadata(BoxedBool.False
														, (DependencyObject o, DependencyPropertyChangedEventArgs e) =>
														  {
															  // Elements other than TextBox are ignored, and the
															  // callback runs on any change, including a reset to
															  // false.
															  TextBox txt = o as TextBox;
															  if (txt != null)
															  {
																  txt.SelectAll();
																  txt.Focus();
																  Keyboard.Focus(txt);
															  }
														  }));
		public static void SetIsEditing(UIElement target, bool value)
		{
			target.SetValue(IsEditingProperty, value);
		}

		public static bool GetIsEditing(UIElement target)
		{
			return ((bool)(target.GetValue(IsEditingProperty)));
		}
	}
} // namespace
