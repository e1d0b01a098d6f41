/*
 * Shows a dialog that lists project items, either as a flat ListView or as a TreeView, in a view
 * sorted by item type and then display name. An optional filter narrows that view. Items passed in
 * as preselected are selected once the dispatcher is idle. A configurable action button and a
 * double-click on an item both close the dialog with a true result, and a double-click also runs
 * the button's command on that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.SharedLibrary;

using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProgramSelectorWnd.xaml
	/// </summary>
	public partial class ProgramSelectorWnd : TWindow, IHelp
	{
		public string HelpKeyword {
			get { return "MotionPerfect/Programs"; }
		}


		public ProgramSelectorWnd(string title, object header, ResourceKey btnImage, string btnText, ICommand btnCommand, IProject project, SelectionMode smode, FilterEventHandler filter, bool fullRecursive, IEnumerable<object> selectedItems = null)
		{

			// Runs on Loaded rather than directly in the constructor, so the buttons are hidden
			// once the window has been loaded.
			Loaded += delegate(Object s, RoutedEventArgs ea) {
				HideMinimizeAndMaximizeButtons();
				// Hides the minimize and maximize buttons
			};

			InitializeComponent();
			Title = title;
			if (header == null) {
				__header.Visibility = Visibility.Collapsed;
			}
			else {
				__header.Content = header;
			}

			// When fullRecursive is false the flat list is used, and when it is true the tree is
			// used; only one of the two is ever visible.
			if (!fullRecursive) {
				__List.Visibility = Visibility.Visible;
				__Tree.Visibility = Visibility.Collapsed;

				// Allow selection options for the ProgramSelectorWnd window

				var list = __List;
				if (list != null) {
					list.SelectionMode = smode;

					var cvs = new CollectionViewSource();
					cvs.Source = project.Items;
					// Sorts by type first and then by name, so for types A and B with A sorting
					// first, items A "Zeta", B "Beta", A "Alpha" show as Alpha, Zeta, Beta.
					cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("Descriptor.ItemType", System.ComponentModel.ListSortDirection.Ascending));
					cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
					// With no filter, every project item is shown.
					if (filter != null) {
						cvs.Filter += filter;
					}
					list.ItemsSource = cvs.View;

					if (selectedItems != null && selectedItems.Any()) {
						// Deferred to idle because ContainerFromItem returns null until the list
						// has generated its containers; items that still have none are skipped.
						Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
							ListViewItem firstSelection = null;
							foreach(var item in selectedItems) {
								var selection = list.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
								if (selection != null) {
									selection.IsSelected = true;
									if (firstSelection == null) {
										firstSelection = selection;
									}
									// In Single mode only the first item that has a container is
									// selected.
									if (smode == SelectionMode.Single) {
										break;
									}
								}
							}
							
							if (firstSelection != null) {
								firstSelection.BringIntoView();
							}
						}));
					}

					// Queued after the selection callback at the same priority, so the list takes
					// focus once the preselection is applied.
					Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
						list.Focus();
					}));
				}
			}
			else {
				__List.Visibility = Visibility.Collapsed;
				__Tree.Visibility = Visibility.Visible;

				var tree = __Tree;

				var cvs = new CollectionViewSource();
				cvs.Source = project.Items;
				cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("Descriptor.ItemType", System.ComponentModel.ListSortDirection.Ascending));
				cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
				if (filter != null) {
					cvs.Filter += filter;
				}
				tree.ItemsSource = cvs.View;

				if (selectedItems != null && selectedItems.Any()) {
					Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
						// Only the first preselected item is tried, and only among the tree's
						// top-level containers, so a nested item is not selected.
						object firstSelection = selectedItems.First();
						var treeFirstSelect = tree.ItemContainerGenerator.ContainerFromItem(firstSelection) as TreeViewItem;
						if (treeFirstSelect != null) {
							treeFirstSelect.IsSelected = true;
							treeFirstSelect.BringIntoView();
						}
					}));
				}

				Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
					tree.Focus();
				}));
			}

			if (btnImage != null) {
				ImageHelper.SetSourceResourceKey(__btnImage, btnImage);
			}
			else {
				__btnImage.Visibility = Visibility.Collapsed;
			}

			if (!string.IsNullOrEmpty(btnText)) {
				__btnText.Text = btnText;
			}
			else {
				__btnText.Visibility = Visibility.Collapsed;
			}

			if (btnCommand != null) {
				__btn.Command = btnCommand;
			}

			// The selection tip is shown only in Extended mode.
			if (smode != SelectionMode.Extended) {
				__tip.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Same as the main constructor but always uses the flat list.
		/// </summary>
		public ProgramSelectorWnd(string title, object header, ResourceKey btnImage, string btnText, ICommand btnCommand, IProject project, SelectionMode smode, FilterEventHandler filter, IEnumerable<object> selectedItems = null)
			: this(title, header, btnImage, btnText, btnCommand, project, smode, filter, false, selectedItems) {
		}

		/// <summary>
		/// Set by the first double-click, so later double-clicks are ignored.
		/// </summary>
		bool _alreadyClosing = false;

		void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
		{
		    // Marked handled before any checks, so the event goes no further even when nothing
		    // runs.
		    e.Handled = true;
			if (!_alreadyClosing) {
				_alreadyClosing = true;
				if (__btn.Command != null) {
					var item = sender as ListViewItem;
					if (item != null) {
						if (item.DataContext != null) {
							// DialogResult is set before the command runs, and the command
							// receives the clicked item's DataContext.
							DialogResult = true;
							__btn.Command.Execute(item.DataContext);
						}
					}
					else {
						var titem = sender as TreeViewItem;
						if (titem != null) {
							if (titem.DataContext != null) {
								DialogResult = true;
								__btn.Command.Execute(titem.DataContext);
							}
						}
					}
				}
			}
		}

		void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// Closes with a true result; any command on __btn is run by the button itself.
			DialogResult = true;
		}
	}
}
