/*
 * Base for a project-tree group that gathers items of one program type. The constructor registers
 * the group with its manager, subscribes to the manager's Groupables collection when that
 * collection raises change events, and fills _items from EnumGroupables. Later collection events
 * and LoadContent keep _items current. Each update raises IsVisible, which is true only while the
 * group holds items. Dispose detaches the handler and empties the group.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public abstract class ItemGroupIecBase : NotifyPropertyChangedBase, IItemGroup
    {
        /// <summary>
        /// Local mirror of the items the manager assigns to this group; Items and IsVisible read
        /// from it.
        /// </summary>
        private ObservableCollectionEx<IGroupableItem> _items = new ObservableCollectionEx<IGroupableItem>();
        private IGroupManager _project = null;
        private CommunicationsLibrary.ProgramType_t _programType;
        private IItemGroup _group = null;

        /// <summary>
        /// AddGroup runs before _items is filled. When Groupables does not raise change events,
        /// _items is filled once here and afterwards changes only through LoadContent.
        /// </summary>
        protected ItemGroupIecBase(string id, int sortId, string type, string displayName,
            CommunicationsLibrary.ProgramType_t programType, IGroupManager project)
        {
            Id = id;
            SortId = sortId;
            Type = type;
            DisplayName = DecoratedDisplayName = displayName;
            _programType = programType;
            _project = project;

            if (_project != null)
            {
                _project.AddGroup(this);
                if(_project.Groupables is INotifyCollectionChanged)
                {
                    (_project.Groupables as INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
                }

                _items.BulkAdd(_project.EnumGroupables(this));
            }
        }

        /// <summary>
        /// Without Dispose the manager's collection keeps this group alive through the event
        /// handler. After Dispose, Manager and Project return null.
        /// </summary>
        public void Dispose()
        {
            if(_project != null)
            {
                if(_project.Groupables is INotifyCollectionChanged)
                {
                    (_project.Groupables as INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
                }

                _project = null;
            }
            _items.Clear();
        }

        /// <summary>
        /// Reset rebuilds the list from EnumGroupables. Add takes only IGroupableItem instances
        /// whose Group is already this group. Remove drops each old item whatever its group.
        /// Replace and Move are not handled.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    _items.Clear();
                    _items.BulkAdd(_project.EnumGroupables(this));

                    NotifyPropertyChanged("IsVisible");
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (var v in e.NewItems)
                    {
                        var ci = v as IGroupableItem;
                        if (ci == null)
                            continue;

                        if (ci.Group == this)
                            _items.Add(ci);
                    }

                    NotifyPropertyChanged("IsVisible");
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var ci in e.OldItems)
                    {
                        _items.Remove(ci as IGroupableItem);
                    }

                    NotifyPropertyChanged("IsVisible");
                    break;
            }
        }

        public IGroupManager Manager => _project;
        public IProject Project => _project as IProject;
        public string Id { get; set; }
        public int SortId { get; }
        public string Type { get; }
        public bool CanBeModified => true;
        public bool CanBeDeleted => false;
        public bool CanBeRenamed => false;
        public string DisplayName { get; }
        public string DecoratedDisplayName { get; }
        /// <summary>
        /// On a change, the old parent is told with removed=true and the new parent with
        /// removed=false. Assigning the current value does nothing.
        /// </summary>
        public IItemGroup Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    if (_group != null)
                        _group.OnItemMoved(this, true);

                    _group = value;

                    if (_group != null)
                        _group.OnItemMoved(this, false);

                    NotifyPropertyChanged("Group");
                }
            }
        }
        public bool IsSupportedBy(IController controller, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
        /// <summary>
        /// An item matches by its RemoteState.Type or, failing that, as an IProjectItemRemoteState
        /// whose own Type matches. Matching items get this group as Group, and then _items is
        /// rebuilt from the manager.
        /// </summary>
        public virtual void LoadContent()
        {
            //Ensure seleced items get moved to proper group
            if (_project != null)
            {
                foreach (var gi in _project.Groupables)
                {
                    var ci = gi as IProjectItem;
                    if (ci != null && ci.RemoteState != null && ci.RemoteState.Type == _programType)
                    {
                        gi.Group = this;
                    }
                    else
                    {
                        var iecio = gi as IProjectItemRemoteState;
                        if(iecio != null && iecio.Type == _programType)
                        {
                            gi.Group = this;
                        }
                    }
                }
            }
            _items.Clear();
            if (_project != null)
                _items.BulkAdd(_project.EnumGroupables(this));
            NotifyPropertyChanged("IsVisible");
        }
        /// <summary>
        /// The group itself reads nothing from XML and writes nothing to it.
        /// </summary>
        public void LoadFromXml(XmlElement xmlItem)
        {
        }
        public void SaveAsXml(XmlWriter sw)
        {
        }
        /// <summary>
        /// Acceptance depends only on the descriptor's Type equalling the program type given at
        /// construction.
        /// </summary>
        public bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
        {
            return descriptor.Type == _programType;
        }
        public virtual IEnumerable<IGroupableItem> Items => _items;
        /// <summary>
        /// Items moved in or out do not touch _items here; it changes only through collection
        /// events, LoadContent and Dispose.
        /// </summary>
        public void OnItemMoved(IGroupableItem item, bool removed)
        {
        }
        public bool IsVisible => _items.Count > 0;
        /// <summary>
        /// Example: with a parent whose FullName is "Root" and DisplayName "Libs", this gives
        /// "Root/Libs".
        /// </summary>
        public string FullName => (Group == null ? DisplayName : string.Format("{0}/{1}", Group.FullName, DisplayName));

    }
}
