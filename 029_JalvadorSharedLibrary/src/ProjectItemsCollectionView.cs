/*
 * Merges a project's items and groups into one sorted observable list that holds only root-level
 * entries: those without a group and, for project items, not hidden. Every source entry is hooked
 * for property changes, root or not, so a change of Group or DisplayName can move it in, out, or
 * to a new sorted place. Source collection changes are applied for Add, Remove and Reset. Dispose
 * detaches all handlers and empties the view.
 */
namespace Jalvador.SharedLibrary
{
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Represents a merger of items/groups collections that can be used to provide a human friendly sorted view of a project bound collection
	/// </summary>
	public class ProjectItemsCollectionView : ObservableCollectionEx<IGroupableItem>, System.IDisposable
	{
		private IEnumerable<IGroupableItem> _items;
		private IEnumerable<IGroupableItem> _groups;
		/// <summary>
		/// Entries whose PropertyChanged is subscribed; Reset and Dispose use this list to detach
		/// them.
		/// </summary>
		private List<IGroupableItem> _hookedItems = new List<IGroupableItem>();

		public ProjectItemsCollectionView(IEnumerable<IGroupableItem> items, IEnumerable<IGroupableItem> groups)
		{
			_items = items;
			_groups = groups;

			// Hooking happens before the list is built, so entries nested in groups are watched
			// too.
			if (_items is INotifyCollectionChanged collChangedItems)
			{
				collChangedItems.CollectionChanged += OnSourceChanged;
			}

			// _items must not be null; groups may be.
			foreach (var item in _items)
			{
				this.HookItem(item);
			}

			if (_groups != null)
			{
				if (_groups is INotifyCollectionChanged collChangedGroups)
				{
					collChangedGroups.CollectionChanged += this.OnSourceChanged;
				}

				foreach (var item in _groups)
				{
					this.HookItem(item);
				}
			}

			//Build the collection
			foreach (var item in _items)
			{
				if (this.IsRootLevel(item))
				{
					this.InsertSorted(item);
				}
			}

			if (_groups != null)
			{
				foreach (var item in _groups)
				{
					if (this.IsRootLevel(item))
					{
						this.InsertSorted(item);
					}
				}
			}
		}

		public void Dispose()
		{
			if (_items != null)
			{
				if (_items is INotifyCollectionChanged collChangedItems)
				{
					collChangedItems.CollectionChanged -= this.OnSourceChanged;
				}

				foreach (var itemd in _items)
				{
					this.UnhookItem(itemd);
				}
			}

			if (_groups != null)
			{
				if (_groups is INotifyCollectionChanged collChangedGroups)
				{
					collChangedGroups.CollectionChanged -= this.OnSourceChanged;
				}

				foreach (var itemd in _groups)
				{
					UnhookItem(itemd);
				}
			}

			this.Clear();

			_items = null;
			_groups = null;
		}

		/// <summary>
		/// Replace and Move actions are not handled.
		/// </summary>
		private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems)
					{
						// Every added entry is hooked even when it is not root level, so a later
						// Group change can bring it into the view.
						if (this.IsRootLevel(item as IGroupableItem))
						{
							this.InsertSorted(item as IGroupableItem);
						}
						this.HookItem(item as IGroupableItem);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems)
					{
						this.UnhookItem(item as IGroupableItem);
						this.Remove(item as IGroupableItem);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// Removes only entries of the kind the sender holds (groups when the groups
					// collection was reset, non-groups otherwise), then re-adds the root entries
					// from the reset collection. ToList takes a copy because UnhookItem changes
					// the list.
					var isGroup = sender == _groups;
					foreach (var item in _hookedItems.ToList())
					{
						if (isGroup && item is IItemGroup || !isGroup && !(item is IItemGroup))
						{
							this.UnhookItem(item);
							this.Remove(item);
						}
					}
					foreach (var item in sender as IEnumerable<IGroupableItem>)
					{
						if (this.IsRootLevel(item))
						{
							this.InsertSorted(item);
						}

						this.HookItem(item);
					}
					break;
			}
		}

		private void HookItem(IGroupableItem item)
		{
			// Already hooked entries are skipped; removing the handler before adding it also keeps
			// a single subscription.
			if (item != default && !_hookedItems.Contains(item))
			{
				if (item is INotifyPropertyChanged notify)
				{
					notify.PropertyChanged -= this.OnItemPropertyChanged;
					notify.PropertyChanged += this.OnItemPropertyChanged;
				}

				_hookedItems.Add(item);
			}
		}

		private void UnhookItem(IGroupableItem item)
		{
			if (item is INotifyPropertyChanged notify)
			{
				notify.PropertyChanged -= this.OnItemPropertyChanged;
			}

			_hookedItems.Remove(item);
		}

		/// <summary>
		/// Null entries and entries already in the view are skipped, so repeated events never add
		/// duplicates.
		/// </summary>
		private void InsertSorted(IGroupableItem item)
		{
			if (item != null && !this.Contains(item))
			{
				this.InsertSorted(item, CompareItems);
			}
		}

		/// <summary>
		/// Two groups or two project items use their own comparers. In a mixed pair, the fixed
		/// group ids rank first, second and last. Any other group sorts after project items and
		/// before other non-item entries. A positive result places a after b, so each value for b
		/// mirrors the one for a. For example, an ordinary group as a against a project item
		/// returns 1, which puts the item first.
		/// </summary>
		private int CompareItems(IGroupableItem a, IGroupableItem b)
		{
			var ga = a as IItemGroup;
			var gb = b as IItemGroup;

			if (ga != null && gb != null)
			{
				return CompareGroups(ga, gb);
			}

			var ia = a as IProjectItemBase;
			var ib = b as IProjectItemBase;

			if (ia != null && ib != null)
			{
				return CompareProjectItems(ia, ib);
			}

			// Sort all custom groups before or after other items
			if (ga != null)
			{
				if (ga.Id == "552E5D4B-8DE5-46F2-824A-6F55D014C0CC")
				{
					// "RoboticVariableGroup" -> all first
					return -100;
				}
				else if (ga.Id == "5888AAC2-AA0A-4259-B826-0E99306F148C")
				{
					// "RoboticPrograms" first
					return -10;
				}
				else if (ga.Id == "05971EA8-378F-4318-9082-A36EE95AF15E")
				{
					// "MemoryCardContentGroup"  - last
					return 100;
				}
				else
				{
					return ib != null ? 1 : -1;
				}
			}
			else
			{
				if (gb.Id == "552E5D4B-8DE5-46F2-824A-6F55D014C0CC")
				{
					// "RoboticVariableGroup" -> all first
					return 100;
				}
				else if (gb.Id == "5888AAC2-AA0A-4259-B826-0E99306F148C")
				{
					// "RoboticPrograms" first
					return 10;
				}
				else if (gb.Id == "05971EA8-378F-4318-9082-A36EE95AF15E")
				{
					// "MemoryCardContentGroup" - last
					return -100;
				}
				else
				{
					return ia != null ? -1 : 1;
				}
			}
		}

		/// <summary>
		/// Hidden project items stay out of the view even without a group.
		/// </summary>
		private bool IsRootLevel(IGroupableItem item)
		{
			if (item.Group != null)
			{
				return false;
			}
			else
			{
				if (item is IProjectItemBase pitem)
				{
					return !pitem.IsHidden;
				}
				else
				{
					return true;
				}
			}
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A Group change moves the entry in or out of the view. A DisplayName change re-sorts
			// a root entry by removing and reinserting it.
			switch (e.PropertyName)
			{
				case "Group":
					if (sender is IGroupableItem item)
					{
						if (!this.IsRootLevel(item))
						{
							this.Remove(item);
						}
						else
						{
							this.InsertSorted(item);
						}
					}
					break;

				case "DisplayName":
					if (sender is IGroupableItem pitem)
					{
						if (this.IsRootLevel(pitem))
						{
							this.Remove(pitem);
							this.InsertSorted(pitem);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Default sorting:
		/// First default groups, sorted by SortId
		/// Then groups by DisplayName
		/// First default items (first local, then on card), sorted by item type
		/// Then Items by DisplayName
		/// </summary>
		private static int CompareGroups(IItemGroup a, IItemGroup b)
		{
			// SortId comes first, so DisplayName only breaks ties.
			var compare = a.SortId.CompareTo(b.SortId);
			if (compare != 0)
			{
				return compare;
			}
			else
			{
				return a.DisplayName.CompareTo(b.DisplayName);
			}
		}

		private static int CompareProjectItems(IProjectItemBase a, IProjectItemBase b)
		{
			// Order is storage, item type, descriptor SearchOrder, then display name, and each
			// later key only breaks ties. For example, two items with the same storage and type
			// but SearchOrder 1 and 2 sort by that value whatever their names.
			var compare = a.Storage.CompareTo(b.Storage);
			if (compare != 0)
			{
				return compare;
			}

			compare = a.Descriptor.ItemType.CompareTo(b.Descriptor.ItemType);

			if (compare != 0)
			{
				return compare;
			}

			// Sort on search order before checking display names
			compare = a.Descriptor.SearchOrder.CompareTo(b.Descriptor.SearchOrder);

			if (compare != 0)
			{
				return compare;
			}
			else
			{
				return a.DisplayName.CompareTo(b.DisplayName);
			}
		}
	}
}
