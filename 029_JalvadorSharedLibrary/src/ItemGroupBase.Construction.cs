using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Creation and disposal of a group: it follows the manager's groupable items while it lives.
	/// </summary>
	public abstract partial class ItemGroupBase
	{
		protected ItemGroupBase(IGroupManager project)
		{
			_project = project;
			_items = new ObservableCollectionEx<IGroupableItem>();
			_loadedItemIds = new HashSet<string>();
			_items.CollectionChanged += OnItemsCollectionChanged;
			if (_project?.Groupables is INotifyCollectionChanged groupables)
				groupables.CollectionChanged += OnCollectionChanged;
		}

		public virtual void Dispose()
		{
			_items.CollectionChanged -= OnItemsCollectionChanged;
			if (_project?.Groupables is INotifyCollectionChanged groupables)
				groupables.CollectionChanged -= OnCollectionChanged;
		}
	}
}
