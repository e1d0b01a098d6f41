/*
 * Base for item groups that keep a live list of groupable items owned by an IGroupManager.
 * Membership is saved as a list of item ids. LoadFromXml only records those ids, and LoadContent
 * later resolves them through the manager, assigns each found item to this group and rebuilds the
 * list from the manager. Until LoadContent has run, SaveAsXml writes back the recorded ids, so
 * saving before resolution keeps the membership. The item list is kept in step with the manager's
 * collection changes and with OnItemMoved, and IsVisible follows whether that list is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public abstract partial class ItemGroupBase: NotifyPropertyChangedBase,IItemGroup,IDisposable
	{
		private IGroupManager _project;

		private const string _keyItems = "Items";
		private const string _keyItem = "Item";
		private const string _keyId = "Id";

		private ObservableCollectionEx<IGroupableItem> _items;

		private bool _contentLoaded;
		private HashSet<string> _loadedItemIds;

		#region Abstract members

		public abstract int SortId { get; }
		public abstract string Type { get; }
		public abstract bool CanBeModified { get; }
		public abstract bool CanBeDeleted { get; }
		public abstract bool CanBeRenamed { get; }
		public abstract string DisplayName { get; set; }
		public abstract string DecoratedDisplayName { get; set; }
		public abstract string Id { get; set; }
		public abstract IItemGroup Group { get; set; }

		public abstract bool IsSupportedBy(IController controller, out string errorMessage);
		public abstract bool SupportsItemsOfType(IProjectItemDescriptor descriptor);

		#endregion

		#region Items

		/// <summary>
		/// Returns null when the name is acceptable, otherwise a localized error text. The
		/// duplicate check ignores case and skips skipGroup, so a group can be renamed to its own
		/// name. With groups "Motors" and "Pumps", the name "motors" is rejected unless skipGroup
		/// is the "Motors" group.
		/// </summary>
		public static string CheckIfNameIsValid(string name, IEnumerable<IItemGroup> groups, IItemGroup skipGroup = null)
		{
			if (string.IsNullOrEmpty(name)) return Localizable.ErrEmptyName;
			if (!ProjectItemNameChecker.IsNameOK(name, true)) return Localizable.StrNameDoesNotConform;
			if ((groups!=null) && groups.Any((g) => ((skipGroup == null || skipGroup != g)&& string.Equals(g.DisplayName, name, StringComparison.OrdinalIgnoreCase)))) return Localizable.StrGroupWithSuchNameAlreadyExists;
			return null;
		}

		/// <summary>
		/// Raises a change for IsVisible because that property is computed from the item count.
		/// </summary>
		private void OnItemsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged("IsVisible");
		}

		/// <summary>
		/// Mirrors changes of a source collection into the item list. Added items are taken only if
		/// their Group is this group and they are not already listed. Removals apply whatever the
		/// item's group is. A Reset rebuilds the list from the manager. Replace and Move actions
		/// change nothing.
		/// </summary>
		private void OnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        IGroupableItem groupableItem = item as IGroupableItem;
                        if ((groupableItem != null) && (groupableItem.Group == this) && !_items.Contains(groupableItem)) _items.Add(groupableItem);
                    }
					break;
				case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        _items.Remove(item as IGroupableItem);
                    }
					break;
				case NotifyCollectionChangedAction.Reset:
					_items.Clear();
					_items.BulkAdd(_project.EnumGroupables(this));
					break;
			}
		}

		public void LoadContent()
		{
			// Runs at most once. Without a manager the recorded ids stay pending, and SaveAsXml
			// keeps writing them.
			if (_contentLoaded || _project == null) return;

			// Ids the manager cannot find are dropped without notice.
			foreach (string itemId in _loadedItemIds)
			{
				IGroupableItem item = _project.FindGroupable(itemId);
				if (item != null) item.Group = this;
			}

			_contentLoaded = true;
			_loadedItemIds.Clear();
			// The list is rebuilt from the manager rather than from the ids, so it also picks up
			// items that were already assigned to this group.
			_items.Clear();
			_items.BulkAdd(_project.EnumGroupables(this));
		}

		/// <summary>
		/// Adding never creates a duplicate, and removing an item that is not listed does nothing.
		/// </summary>
		public void OnItemMoved(IGroupableItem item, bool removed)
		{
			if (removed) _items.Remove(item);
			else if (!_items.Contains(item)) _items.Add(item);
		}

		public virtual IEnumerable<IGroupableItem> Items => _items;

		#endregion

		#region Serialization

		public virtual void SaveAsXml(XmlWriter sw)
		{
			sw.WriteStartElement(_keyItems);
			// Before LoadContent the item list does not yet reflect the saved membership, so the
			// pending ids are written instead.
			if (!_contentLoaded)
			{
				foreach (string itemId in _loadedItemIds)
				{
					sw.WriteStartElement(_keyItem);
					sw.WriteAttributeString(_keyId, itemId);
					sw.WriteEndElement();
				}
			}
			else
			{
				foreach (IGroupableItem item in _items)
				{
					sw.WriteStartElement(_keyItem);
					sw.WriteAttributeString(_keyId, item.Id);
					sw.WriteEndElement();
				}
			}
			sw.WriteEndElement();
		}

		public virtual void LoadFromXml(XmlElement xmlItem)
		{
			_loadedItemIds.Clear();
			_contentLoaded = false;

			// Only a direct child named Items is used, but Item elements are collected at any
			// depth below it. Empty Id attributes are skipped, and duplicate ids merge in the set.
			XmlElement itemsElement = xmlItem.ChildNodes.OfType<XmlElement>().FirstOrDefault((c) => c.Name == _keyItems);
			if (itemsElement != null)
			{
				foreach (XmlElement itemElement in itemsElement.GetElementsByTagName(_keyItem).OfType<XmlElement>())
				{
					string itemId = itemElement.GetAttribute(_keyId);
					if (!string.IsNullOrEmpty(itemId)) _loadedItemIds.Add(itemId);
				}
			}
		}

		#endregion

        #region Properties

        /// <summary>
        /// Gets  the owner manager of this group
        /// </summary>
        public IGroupManager Manager { get  { return _project; } }

        public virtual bool IsVisible => _items.Count > 0;

        /// <summary>
        /// Joins display names up the parent chain with '/'; for example, group "B" inside group
        /// "A" gives "A/B".
        /// </summary>
        public string FullName
        {
            get
            {
                if (Group == null) return DisplayName;
                return Group.FullName + "/" + DisplayName;
            }
        }

        #endregion
	}
}
