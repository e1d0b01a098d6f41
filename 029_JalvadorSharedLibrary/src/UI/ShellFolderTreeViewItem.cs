namespace Jalvador.SharedLibrary.UI
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	/// <summary>
	/// Item container of a ShellFolderTreeView for one ShellFolderInfo: follows the folder's
	/// children, expansion and selection, shows its icon and name, and edits the name while the
	/// folder is being renamed.
	/// </summary>
	public class ShellFolderTreeViewItem : TreeViewItem
	{
		/// <summary>
		/// Children are laid out by a VirtualizingStackPanelEx so that ShellFolderTreeView can
		/// realize a child by index.
		/// </summary>
		private static readonly ItemsPanelTemplate _itemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanelEx)));

		private readonly StackPanel _header;
		private readonly TextBox _editBox;

		public ShellFolderTreeViewItem()
		{
			this.ItemsPanel = _itemsPanel;
			// The container's DataContext is its ShellFolderInfo.
			this.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ShellFolderInfo.Children)));
			this.SetBinding(TreeViewItem.IsExpandedProperty, new Binding(nameof(ShellFolderInfo.IsExpanded)) { Mode = BindingMode.TwoWay });
			this.SetBinding(TreeViewItem.IsSelectedProperty, new Binding(nameof(ShellFolderInfo.IsSelected)) { Mode = BindingMode.TwoWay });

			var image = new Image { Margin = new Thickness(0, 0, 4, 0) };
			image.SetBinding(Image.SourceProperty, new Binding(nameof(ShellFolderInfo.Image)));
			var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
			name.SetBinding(TextBlock.TextProperty, new Binding(nameof(ShellFolderInfo.DisplayName)));
			name.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ShellFolderInfo.IsRenaming)) { Converter = new InvertedBoolToVisibilityConverter() });
			// The new name is written only when the edit ends, which renames the folder.
			_editBox = new TextBox { MinWidth = 80 };
			_editBox.SetBinding(TextBox.TextProperty, new Binding(nameof(ShellFolderInfo.EditName)) { UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
			_editBox.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ShellFolderInfo.IsRenaming)) { Converter = new BooleanToVisibilityConverter() });
			_editBox.KeyDown += this.OnEditBoxKeyDown;
			_editBox.LostKeyboardFocus += (s, e) => this.EndRename(false);

			_header = new StackPanel { Orientation = Orientation.Horizontal };
			_header.Children.Add(image);
			_header.Children.Add(name);
			_header.Children.Add(_editBox);
			this.Header = _header;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ShellFolderTreeViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is ShellFolderTreeViewItem;
		}

		public void SelectAndEnsureVisible(bool select)
		{
			if (select)
				this.IsSelected = true;
			_header.BringIntoView();
		}

		/// <summary>
		/// pos is relative to this item; only the icon and name count, not the children below.
		/// </summary>
		public bool IsPointingOnHeader(Point pos)
		{
			if (!_header.IsVisible)
				return false;
			Point p = this.TranslatePoint(pos, _header);
			return p.X >= 0 && p.Y >= 0 && p.X < _header.ActualWidth && p.Y < _header.ActualHeight;
		}

		/// <summary>
		/// Shows the name editor; Enter or leaving it renames the folder, Escape keeps the old name.
		/// </summary>
		public void Rename()
		{
			if (this.DataContext is ShellFolderInfo sfi)
			{
				sfi.IsRenamingCancelled = false;
				sfi.IsRenaming = true;
				this.UpdateLayout();
				_editBox.Focus();
				_editBox.SelectAll();
			}
		}

		private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Escape)
			{
				this.EndRename(e.Key == Key.Escape);
				e.Handled = true;
			}
		}

		private void EndRename(bool cancel)
		{
			if (this.DataContext is ShellFolderInfo sfi && sfi.IsRenaming)
			{
				sfi.IsRenamingCancelled = cancel;
				// Writing EditName renames the folder (or restores the old name when cancelled)
				// and ends rename mode.
				_editBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
				sfi.IsRenaming = false;
				sfi.IsRenamingCancelled = false;
			}
		}

		private class InvertedBoolToVisibilityConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return (value is bool b && b) ? Visibility.Collapsed : Visibility.Visible;
			}

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return Binding.DoNothing;
			}
		}
	}
}
