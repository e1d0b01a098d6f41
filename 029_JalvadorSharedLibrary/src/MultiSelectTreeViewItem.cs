using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Represents an selectable item in a <see cref="TreeView"/>. This is a variant that can work with <see cref="TreeViewMultiSelectManager"/>.
	/// </summary>
	public class MultiSelectTreeViewItem : TreeViewItem, ISelectedItemsProvider, INotifyPropertyChanged
	{
		/// <summary>
		/// Handed to every child container this item creates, so one manager is shared by the whole
		/// subtree.
		/// </summary>
		private TreeViewMultiSelectManager _manager;

		/// <summary>
		/// Gets or sets the manager that handles multi-select for the root container (the <see cref="TreeView"/>).
		/// </summary>
		public TreeViewMultiSelectManager Manager
		{
			get
			{
				return _manager;
			}
			set
			{
				if (_manager != value)
				{
					_manager = value;

					NotifyPropertyChanged(nameof(Manager));
					// SelectedItems is derived from the manager, so it must be re-announced
					// whenever the manager changes.
					NotifyPropertyChanged(nameof(SelectedItems));
				}
			}
		}

		/// <summary>
		/// Gets all the selected items of the manager.
		/// </summary>
		public IEnumerable<object> SelectedItems
		{
			get
			{
				// Never null: without a manager this is an empty sequence.
				return Manager?.SelectedValues ?? Enumerable.Empty<object>();
			}
		}

		/// <summary>
		/// Initializes the <see cref="MultiSelectTreeViewItem"/> class
		/// </summary>
		static MultiSelectTreeViewItem()
		{
			// The third argument is a CoerceValueCallback, despite the handler's name. The default
			// stays false.
			IsSelectedProperty.OverrideMetadata(typeof(MultiSelectTreeViewItem), new FrameworkPropertyMetadata(false, null, OnIsSelectedChanged));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiSelectTreeViewItem"/> class.
		/// </summary>
		public MultiSelectTreeViewItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiSelectTreeViewItem"/> class with the provided <see cref="TreeViewMultiSelectManager"/>.
		/// </summary>
		/// <param name="treeViewMultiSelectManager"></param>
		public MultiSelectTreeViewItem(TreeViewMultiSelectManager treeViewMultiSelectManager) : this()
		{
			// Assigned directly, so no PropertyChanged is raised during construction.
			_manager = treeViewMultiSelectManager;
		}

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies listeners that a property value has changed. Optional parameter <paramref name="propertyName"/> specifies the property name that has been changed.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns a new instance of <see cref="MultiSelectTreeViewItem"/>.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			// Children take this item's current manager. A manager assigned later is not passed on
			// to children already created.
			return new MultiSelectTreeViewItem(_manager);
		}

		/// <summary>
		/// Returns a coerced value for the selected item.
		/// </summary>
		private static object OnIsSelectedChanged(DependencyObject d, object baseValue)
		{
			// A false value is coerced back to true, so the TreeView's usual deselect of the
			// previous item is ignored. Only the manager's own operation on this item, mode Off,
			// the root, or a missing manager lets the value through unchanged.
			object newValue = baseValue;

			//	If multiselect is enabled and the manager is not operating on this item, keep it selected
			if (d is MultiSelectTreeViewItem multiSelectTreeViewItem 
				&& multiSelectTreeViewItem.Manager != null 
				&& multiSelectTreeViewItem.Manager.ObjectInInternalOperation != d
				&& multiSelectTreeViewItem.Manager.MultiSelectMode != SelectMode.NotManaged
				&& multiSelectTreeViewItem.Manager.Root != multiSelectTreeViewItem)
			{
				newValue = true;
			}

			return newValue;
		}
		/// <summary>
		/// Detaches the <see cref="TreeViewMultiSelectManager"/>, or better, sets the Manager to null.
		/// </summary>
		internal void DetachManager()
		{
			// Goes through the property so listeners get PropertyChanged for Manager and
			// SelectedItems.
			Manager = null;
		}
	}
}
