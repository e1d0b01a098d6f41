using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// A drop-down button whose menu is made from DropDownButtonExItemData entries (ItemsSource).
	/// Picking an entry makes it the SelectedItem, runs its command, and shows its body on the
	/// button; SelectedItemChanged tells the old and the new entry.
	/// </summary>
	public class DropDownButtonEx : DropDownButton
	{
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DropDownButtonEx),
				new PropertyMetadata(null, (d, e) => ((DropDownButtonEx)d).BuildMenu()));

		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register("SelectedItem", typeof(object), typeof(DropDownButtonEx),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					(d, e) => ((DropDownButtonEx)d).OnSelectedItemChanged(e)));

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		public event DependencyPropertyChangedEventHandler SelectedItemChanged;

		private void BuildMenu()
		{
			var menu = new ContextMenu();
			if (ItemsSource != null)
			{
				foreach (var entry in ItemsSource)
				{
					var data = entry as DropDownButtonExItemData;
					var mi = new MenuItem { Header = data != null ? data.Body : entry, Tag = entry };
					if (data != null)
					{
						mi.ToolTip = data.ToolTip;
						mi.InputGestureText = data.InputGestureText;
						if (data.IconKey != null)
							mi.Icon = new Image { Source = TryFindResource(data.IconKey) as System.Windows.Media.ImageSource };
					}
					mi.Click += (s, e) => SelectedItem = ((MenuItem)s).Tag;
					menu.Items.Add(mi);
				}
			}
			ContextMenu = menu;
		}

		private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
		{
			var data = e.NewValue as DropDownButtonExItemData;
			Content = data != null ? data.Body : e.NewValue;
			if (data != null && data.Command != null && data.Command.CanExecute(data.CommandParameter))
				data.Command.Execute(data.CommandParameter);
			SelectedItemChanged?.Invoke(this, e);
		}
	}
}
