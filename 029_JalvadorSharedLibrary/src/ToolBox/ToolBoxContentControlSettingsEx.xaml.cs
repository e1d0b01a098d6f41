using Microsoft.Win32;
using Pelrorix.Windows.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.ToolBox.SettingsModel;
using Jalvador.SharedLibrary.UI;
using Jalvador.Themes;

using SharedLibPropertiesLocalizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.SharedLibrary.ToolBox
{
	public partial class ToolBoxContentControlSettingsEx : TWindow, IHelp, IModified
	{
		public string HelpKeyword { get { return "MotionPerfect"; } }

		#region Properties
		public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(Size), typeof(ToolBoxContentControlSettingsEx), new PropertyMetadata(new Size(0, 0)));

		// he ToolBoxItemTreeView are the visual elements in the dialogBox that acts like a ToolBox. In this box, the user will drag and drop items, and remove them from the "dialogBox toolbox".
		// Obviously, having 2 toolBoxes will be confusing for the user. We need a way to sync the visual of those 2 toolBoxes with a property.
		//Because we use the IconSizing and not a stand alone property, we create another property.

		private static IconSizing s_iconSize   = IconSizing.Large;

		public static readonly DependencyProperty ItemsIconSizeProperty = DependencyProperty.Register("ItemsIconSize", typeof(IconSizing), typeof(ToolBoxContentControlSettingsEx), new PropertyMetadata(s_iconSize, OnItemIconSize_Changed));
		public static readonly DependencyProperty IsModifiedProperty    = DependencyProperty.Register("IsModified", typeof(bool), typeof(ToolBoxContentControlSettingsEx), new PropertyMetadata(BoxedBool.False));

		public static readonly DependencyProperty CustomPanelProperty = DependencyProperty.Register("CustomPanel", typeof(object), typeof(ToolBoxContentControlSettingsEx), new PropertyMetadata(null));

		//To render the icon properly and not in small quality. The ToolBoxItemTreeView are the visual elements in the dialogBox that acts like a ToolBox. In this box, the user will drag and drop items, and remove them from the "dialogBox toolbox".
		//The normal toolBox can handle on his own the scaling but not in this case, that's why we need to have this kind of property system.
		public Size IconSize
		{
			get { return (Size)GetValue(IconSizeProperty); }
			private set { SetValue(IconSizeProperty, value); }
		}

		public IconSizing ItemsIconSize
		{
			get { return (IconSizing)GetValue(ItemsIconSizeProperty); }
			set { SetValue(ItemsIconSizeProperty, value); }
		}

		/// <summary>
		/// if the small or large toolIcons ar clicked
		/// </summary>
		private static void OnItemIconSize_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ToolBoxContentControlSettingsEx _this = (ToolBoxContentControlSettingsEx)d;
			// Stored in a static so the next dialog opened in the session starts with the last
			// chosen size.
			s_iconSize       = (IconSizing)e.NewValue;
			_this.IconSize   = ToolBoxResourceDictionary.GetIconSize(s_iconSize);
		}

		//to know when the user as made a change or not, to show a dialog box to query if the user really wants to quit without saving is mind
		public bool IsModified
		{
			get { return (bool)GetValue(IsModifiedProperty); }
			set { SetValue(IsModifiedProperty, value); }
		}

		//sync the both toolBox visual items, so in the dialogWindow the left toolbox  follow what's on the right.tool box And if we change stuff for the left toolbox is changed for the one on the right
		public object CustomPanel
		{
			get { return GetValue(CustomPanelProperty); }
			set { SetValue(CustomPanelProperty, value); }
		}
		#endregion

		#region fields and properties

		public SettingsModel.TabCollection CustomTabs { get; private set; }
		
		/// <summary>
		/// the tab named "all tools" and all the categoy found in the elements in the toolBox
		/// </summary>
		SettingsModel.Tab Tab0 { get; set; }

		private readonly ToolBoxContentControlEx _target;
		#endregion
		#region constructor

		public ToolBoxContentControlSettingsEx(ToolBoxContentControlEx target)
		{
			// Setting the same value as the default raises no change callback, so IconSize is set
			// explicitly on the next line.
			ItemsIconSize = s_iconSize;
			IconSize     = ToolBoxResourceDictionary.GetIconSize(ItemsIconSize);
			CustomTabs   = new SettingsModel.TabCollection { Parent = this };
			
			//Create a copy of all the elements found in the toolBoxes given (thank to the toolBox target) 
			//and put then each one of them in the corresponding places and in the corresponding generic collections 
			//so it acts like a copy of the initial toolBoxes (who is none visual, but has  databound) > the visual copy are the target argument 
			//its acts like a copy of the toolBoxes to dynamically change in the XAML with a binding
			if (target.Tabs != null)
			{
				for (int n = 0; n < target.Tabs.Count; n++)
				{
					SettingsModel.Tab tab = null;
					ToolBoxContentControlEx.TabBase originTab = target.Tabs[n];
					// The first tab of the toolbox is always treated as the "all tools" catalogue:
					// it gets no name, is not editable, and is kept out of CustomTabs.
					if (n == 0)
					{
						tab = Tab0 = new SettingsModel.Tab(originTab, null, CustomTabs, false);
					}
					else
					{
						tab = new SettingsModel.Tab(originTab, originTab.Name, CustomTabs, true) { IsModified = true };
					}
					foreach (ToolBoxCategory category in originTab.Categories)
					{
						SettingsModel.Category Category = new SettingsModel.Category(category, tab);
						foreach (IToolBoxComponent component in category.Components)
						{
							SettingsModel.Component compo = new SettingsModel.Component(component, Category);
							Category.Components.Add(compo);
						}

						// Runs after all components are added so the category checkbox reflects
						// their combined state, which may be mixed.
						Category.UpdateIsSelected();
						tab.Categories.Add(Category);
					}
					if (tab != Tab0)
					{
						CustomTabs.Add(tab);
					}
				}
			}
			// A Favorites toolset is always offered, even when the toolbox had none; if it stays
			// without categories, OK does not create it.
			if (!CustomTabs.Any(x => x.Name == SharedLibPropertiesLocalizable.StrFavorites))
			{
				CustomTabs.Add(new SettingsModel.Tab(null, SharedLibPropertiesLocalizable.StrFavorites, CustomTabs, true));
			}

			// Assigned before InitializeComponent so handlers raised while the XAML loads can
			// already reach the target.
			_target = target;

			InitializeComponent();

			if (target.ToolBoxDynamicDictionary != null)
			{
				// Merged after InitializeComponent so the target's dynamic resources are layered
				// over the dialog's own.
				Resources.MergedDictionaries.Add(target.ToolBoxDynamicDictionary);
			}

			CompositeCollection customTabsPlus = new CompositeCollection();
			customTabsPlus.Add(new CollectionContainer { Collection = CustomTabs});
			// The "+" item is appended after the tabs through a CompositeCollection so it always
			// renders last and is never part of CustomTabs.
			customTabsPlus.Add((Resources)["tiAddTab"]);
			_viewCustom.ItemsSource = customTabsPlus;

			_viewAll.DataContext = Tab0;
			// Building the copies above flags them as modified; clearing here makes a freshly
			// opened dialog report no changes. The binding is set afterwards so IsModified starts
			// false.
			CustomTabs.ClearIsModified();
			BindingOperations.SetBinding(this, IsModifiedProperty, new Binding("IsModified") { Source = CustomTabs, Mode = BindingMode.OneWay });
		}
		
		#endregion
			   
		#region button event
		
		/// <summary>
		/// catch the clicked dialog box okay button event
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			//sent back the new collection with the user modification
			//to see if the user has modify anything in the dialogBox 

			//make a copy of the custom tab(s)
			List<ToolBoxContentControlEx.TabBase> originTabs = _target.Tabs.ToList();
			// When nothing changed the toolbox is left untouched and the dialog still closes with
			// a true result.
			if (IsModified)
			{
				//Remove the "all tools" tab, it is not a custom tab
				ToolBoxContentControlEx.TabBase target = Tab0.Reference as ToolBoxContentControlEx.TabBase;
				// Tab0 is rebuilt from its reference rather than kept; it leaves the list so the
				// leftover-removal pass below never deletes the "all tools" tab.
				originTabs.Remove(target);

				// n is the target position in _target.Tabs, starting after the "all tools" tab and
				// counted only over tabs that have categories. A tab with zero categories is skipped,
				// gets no slot, stays in originTabs and is removed from the toolbox below.
				int n = _target.Tabs.IndexOf(target) + 1;
				foreach (SettingsModel.Tab tab in CustomTabs)
				{
					if (tab.Categories.Count > 0)
					{
						//Get the original tab of the edited tab
						target = tab.Reference as ToolBoxContentControlEx.TabBase;

						//if the tab is new, create it in the toolbox
						if (target == null)
						{
							target = _target.Config.Tab_Factory(tab.Name, tab.Name);
							// Inserting at n keeps the new tab in the same order as CustomTabs;
							// the index is valid because every earlier slot was already placed.
							_target.Tabs.Insert(n, target);
						}
						else
						{
							// Existing tabs are moved rather than removed and re-inserted, so each
							// keeps its identity and bindings.
							int originPos = _target.Tabs.IndexOf(target);
							if(originPos != n)
								_target.Tabs.Move(originPos, n);
						}
						
						// Tabs built from existing toolbox tabs start with IsModified set in the
						// constructor, but ClearIsModified runs afterwards, so only tabs edited in
						// this session are synced.
						if (tab.IsModified)
						{
							//update the tab content with new data
							tab.SyncTarget(target, _target.Config.Category_Factory); 
						}

						//Remove the targets which already exist
						originTabs.Remove(target);
						n++;
					}
				}
				//remove the rest of the previous customized target
				foreach (var item in originTabs)
				{
					_target.Tabs.Remove(item);
				}
			}
			
			DialogResult = true;
			Close();
		}
		
		/// <summary>
		/// to catch the clicked dialog box cancel button event. This way, the user can go back in the softWare before he started to mess all up
		/// </summary>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
		
		#endregion


		#region event

		//We add a signal in the dialog box that will tell the user "you need to have a customize tab first before adding item"
		//the user need to create a custom tab first by clicking the plus icon and adding a category to it
		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			if (e.Handled)
			{
				return;
			}

			// Only drops that nothing else handled reach this check; it blocks content dropped on
			// the custom view while no toolset exists.
			if ((e.Source == _viewCustom) && (CustomTabs.Count == 0))
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Warning, e.Source, SharedLibPropertiesLocalizable.StrNoCustomToolsetsCreated, SharedLibPropertiesLocalizable.StrPleaseCreateACustomToolsetBeforeAddingContentToIt);
				e.Handled = true;
				return;
			}
		}
		
		/// <summary>
		/// this event is called when the user clicks on the "+" icon in the dialogBox to create a new "tab" in the toolBox
		/// </summary>
		private void OnNewTab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marked handled first so the click does not also select the "+" item as a tab.
			e.Handled = true;

			SettingsModel.Tab tab = InvokeNewTabUI(sender as FrameworkElement);
			if (tab != null)
			{
				CustomTabs.Add(tab);
				_viewCustom.SelectedItem = tab;
			}
		}
		
		/// <summary>
		/// is called when the user clicks on the new tab to "+" come out "the create a new tab dialog box"
		/// </summary>
		/// <returns>if that user has created a custom tab</returns>
		private SettingsModel.Tab InvokeNewTabUI(FrameworkElement sender)
		{
			NameDialog _itemNameDlg = new NameDialog(null, nameChecker: delegate (object s, string name)
			{
				name = name == null ? string.Empty : name.Trim();
				if (name.Length == 0)
				{
					return SharedLibPropertiesLocalizable.ErrEmptyName;
				}
				string nname = name.Trim();
				// The comparison is exact and case-sensitive against trimmed input, while stored
				// names are compared as they are.
				if (CustomTabs.Any(x => x.Name == nname))
				{
					return SharedLibPropertiesLocalizable.StrAlreadyInUse;
				}
				return null;
			});
			_itemNameDlg.Title = SharedLibPropertiesLocalizable.StrNewToolset;
			_itemNameDlg.Owner = this;
			_itemNameDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			_itemNameDlg.ItemName = String.Empty;
			_itemNameDlg.CharacterCasing = CharacterCasing.Normal;
			_itemNameDlg.ItemTitle = SharedLibPropertiesLocalizable.StrToolsetName;
			_itemNameDlg.ErrorAsToolTip = false;

			if (!MPSingletons.MainWindow.ShowChildDialog(sender, _itemNameDlg, true).GetValueOrDefault())
			{
				return null;
			}

			// A dialog result that is not true, including null, is treated as cancel.
			return new SettingsModel.Tab(null, _itemNameDlg.ItemName, CustomTabs, true);
		}

		/// <summary>
		/// Method to available the user to modify a pre-define name from another "tab"
		/// </summary>
		private static string ChooseTabName(IEnumerable<SettingsModel.Tab> tabs, SettingsModel.Tab target, string title, string nameHeader, Window owner, FrameworkElement sender)
		{
			NameDialog _itemNameDlg = new NameDialog(null, nameChecker: delegate (object s, string name)
			{
				name = name == null ? string.Empty : name.Trim();
				if (name.Length == 0)
				{
					return SharedLibPropertiesLocalizable.ErrEmptyName;
				}
				string nname = name.Trim();
				// The tab being renamed is excluded so keeping its current name is not reported as
				// a duplicate.
				if (tabs.Any(x => (x != target) && (x.Name == nname)))
				{
					return SharedLibPropertiesLocalizable.StrAlreadyInUse;
				}
				return null;
			});
			_itemNameDlg.Title = title;
			_itemNameDlg.Owner = owner;
			_itemNameDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			_itemNameDlg.ItemName = target?.Name;
			_itemNameDlg.CharacterCasing = CharacterCasing.Normal;
			_itemNameDlg.ItemTitle = nameHeader;
			_itemNameDlg.ErrorAsToolTip = false;

            if (!MPSingletons.MainWindow.ShowChildDialog(sender, _itemNameDlg, true).GetValueOrDefault())
			{
				return null;
			}

			return _itemNameDlg.ItemName;

		}

		/// <summary>
		/// is call when the user want to change the name of the current clicked tab, and waiting for a user response, the query from the dialog box
		/// </summary>
		private void OnTabRename_Click(object sender, RoutedEventArgs e)
		{
			SettingsModel.Tab tab = sender.GetDataContext<SettingsModel.Tab>();
			if (tab != null)
			{
				string name = ChooseTabName(CustomTabs, tab, SharedLibPropertiesLocalizable.StrRenameToolset, SharedLibPropertiesLocalizable.StrNewName, this, sender as FrameworkElement);
				// Unchanged names are ignored so the tab is not marked modified for nothing.
				if ((name != null) && (name != tab.Name))
				{
					tab.Name = name;
				}
			}
		}
		
		/// <summary>
		/// is call when the user want to delete the current clicked tab, and waiting for a user response, the query from the dialog box
		/// </summary>
		private void OnTabDelete_Click(object sender, RoutedEventArgs e)
		{
			SettingsModel.Tab tab = sender.GetDataContext<SettingsModel.Tab>();
			if (tab != null)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Warning,
					sender, SharedLibPropertiesLocalizable.StrDeleteToolset,
					string.Format(SharedLibPropertiesLocalizable.StrDoYouWantToRemove_0, tab.Name), 
					TaskDialogButton.YesNo,
					TaskDialogResult.No) == TaskDialogResult.Yes) 
				{
					CustomTabs.Remove(tab);
				}
			}
		}
		
		/// <summary>
		/// is called when the user checks the small or large icon size button
		/// </summary>
		private void OnToggleIconSize_Checked(object sender, RoutedEventArgs e)
		{
			ToggleButton btn = sender as ToggleButton;
			if (btn != null)
			{
				// The CommandParameter must hold an IconSizing value or the cast throws.
				IconSizing sizing = (IconSizing)btn.CommandParameter;
				ItemsIconSize = sizing;
			}
		}

		#endregion

		#region select all or unselect all for the tab items
		/// <summary>
		/// Selects or unselects all the items of the expanded custom tab
		/// </summary>
		private void SelectAll(bool select)
		{
			// Only the first expanded custom tab is affected; when none is expanded nothing
			// happens.
			SettingsModel.Tab tab = CustomTabs.FirstOrDefault(x => x.IsExpanded);
			if (tab != null)
			{
				tab.SelectAll(select);
			}
		}
		
		/// <summary>
		/// Selects all the items of the expanded custom tab
		/// </summary>
		private void OnSelectAll_Click(object sender, RoutedEventArgs e)
		{
			SelectAll(true);
		}

		/// <summary>
		/// Unselects all the items of the expanded custom tab
		/// </summary>
		private void OnSelectNone_Click(object sender, RoutedEventArgs e)
		{
			SelectAll(false);
		}
		#endregion
	}
}
