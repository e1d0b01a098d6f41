/*
 * Decides whether grouped items may be dragged onto a target and, when allowed, moves them by
 * setting their Group and saving the project. A static map from group runtime type to accepted
 * content types starts with the root, represented by typeof(object), accepting IGroupableItem, and
 * grows through AddDragDropMapping. CanDrop and Drop both first turn the drop target into a group
 * type, and for Drop a group instance, through GetPossibleTargetGroup. They then ask the
 * type-level CanDrop. Drop repeats the check itself, so callers need not call CanDrop first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public static class DragDropManager
    {
        /// <summary>
        /// Keys are exact runtime types of groups taken from GetType(), so a subclass of a mapped
        /// group type has no entry of its own.
        /// </summary>
        private static readonly IDictionary<Type, IList<Type>> _containersMap;
        /// <summary>
        /// Flattened, de-duplicated list of every content type named in any mapping, rebuilt after
        /// each new mapping; CanDrop uses it to tell registered content types from unregistered
        /// ones.
        /// </summary>
        private static readonly List<Type> _contentsTypes;

        /// <summary>
        /// Stands for the top of the hierarchy: a null drop target resolves to it, and dropping
        /// there sets the item's Group to null.
        /// </summary>
        public static readonly Type RootContainerGroupType;

        static DragDropManager()
        {
            _containersMap = new Dictionary<Type, IList<Type>>();
            _contentsTypes = new List<Type>();

            RootContainerGroupType = typeof(object);
            // Because IGroupableItem is in the root's list, an item whose concrete type appears in
            // no mapping may be dropped at the root.
            _containersMap.Add(RootContainerGroupType, new List<Type>() { typeof(IGroupableItem) });

            RefershContentMap();
        }

        private static void RefershContentMap()
        {
            _contentsTypes.Clear();
            _contentsTypes.AddRange(_containersMap.SelectMany(item => item.Value).Distinct());
        }

        public static void AddDragDropMapping(Type groupType, Type type)
        {
            IList<Type> groupTypes;
            // An unknown group type gets a new empty list; a pair that is already mapped is
            // ignored and does not rebuild the content list.
            if (!_containersMap.TryGetValue(groupType, out groupTypes))
            {
                groupTypes = new List<Type>();
                _containersMap.Add(groupType, groupTypes);
            }

            if (!groupTypes.Contains(type))
            {
                groupTypes.Add(type);
                RefershContentMap();
            }
        }

        public static bool CanDrop(object target, IGroupableItem data)
        {
            if (data == null)
            {
                return false;
            }

            // UI-wise, this does not make sense
            if (data == target)
            {
                return false;
            }

            Type targetGroup = null;
            if (target != null)
            {
                IItemGroup _;
                // Only the group type matters for the answer, so the group instance is discarded.
                targetGroup = GetPossibleTargetGroup(target, data, out _);
            }
            else
            {
                targetGroup = RootContainerGroupType;
            }

            return (targetGroup != null && CanDrop(targetGroup, data));
        }

        /// <summary>
        /// Returns the runtime type of the group that a drop on target would move data into, plus
        /// that group through targetGroup, or null when the target is no valid destination. A
        /// CollectionViewGroup that does not hold data takes the Group of its first item. An
        /// IItemGroup qualifies when it has Items, does not hold data and is not data itself. An
        /// IGroupableItem lends its own Group unless that is already data's group. An ungrouped
        /// IGroupableItem yields the root type with targetGroup left null, so Drop moves data to
        /// the top level.
        /// </summary>
        private static Type GetPossibleTargetGroup(object target, IGroupableItem data, out IItemGroup targetGroup)
        {
            targetGroup = null;

            if (target is CollectionViewGroup)
            {
                var vgroup = (target as CollectionViewGroup);
                // An empty view group, or one whose first item has no Group, falls through to
                // null.
                if (!vgroup.Items.Contains(data))
                {
                    var first = vgroup.Items.FirstOrDefault() as IGroupableItem;
                    if (first != null && first.Group != null)
                    {
                        targetGroup = first.Group;
                        return targetGroup.GetType();
                    }
                }
            }
            else if (target is IItemGroup)
            {
                var tgroup = target as IItemGroup;
                if (tgroup.Items != null && !tgroup.Items.Contains(data) && !tgroup.Equals(data))
                {
                    targetGroup = tgroup;
                    return targetGroup.GetType();
                }
            }
            else if (target is IGroupableItem)
            {
                var titem = target as IGroupableItem;

                if (titem.Group != null)
                {
                    if (titem.Group != data.Group)
                    {
                        targetGroup = titem.Group;
                        return targetGroup.GetType();
                    }
                }
                else
                {
                    return RootContainerGroupType;
                }
            }

            return null;
        }

        /// <summary>
        /// An exact match on the content type is tried first. Failing that, IGroupableItem in the
        /// target's list acts as a wildcard, but only for concrete types registered nowhere.
        /// Example: if Foo is mapped only under group type G, Foo cannot drop at the root, because
        /// the root lists IGroupableItem but not Foo.
        /// </summary>
        private static bool CanDrop(Type target, IGroupableItem content)
        {
            bool result = false;

            IList<Type> groupTypes;
            if (_containersMap.TryGetValue(target, out groupTypes))
            {
                result = groupTypes.Contains(content.GetType());
            }

            if (!result)
            {
                if (!_contentsTypes.Contains(content.GetType()))
                {
                    if (groupTypes != null)
                        result = groupTypes.Contains(typeof(IGroupableItem));
                }
            }

            // A drop on the root sets Group to null, so an item whose Group is already null would
            // be left unchanged; it is refused here.
            if (result)
            {
                // Check if item can be added at Top-hierarchy, if not, Dont allow dropping at root folder.
                if (content.Group == null && target == RootContainerGroupType)
                    result = false;
            }

            return result;
        }

        public static void Drop(object target, IGroupableItem data, IProjectManager projectManager)
        {
            if (data == null)
            {
                return;
            }

            IItemGroup targetGroup = null;
            Type actualTargetGroup = null;

            if (target != null)
            {
                actualTargetGroup = GetPossibleTargetGroup(target, data, out targetGroup);
            }
            else
            {
                actualTargetGroup = RootContainerGroupType;
            }

            if (actualTargetGroup != null && CanDrop(actualTargetGroup, data))
            {
                // targetGroup is null for a root drop, which detaches data from any group.
                data.Group = targetGroup;

                // Save errors are logged and swallowed, and the new Group assignment stays in
                // memory.
                try
                {
                    projectManager.SaveProject(projectManager.CurrentProject, ProjectComponent.ProjectFile);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        public static void Drop(object target, IEnumerable<IGroupableItem> dataItems, IProjectManager projectManager)
        {
            if (dataItems == null || !dataItems.Any())
            {
                return;
            }

            // Every item is checked against the groups as they stand before this drop, and
            // assignments are applied only after the loop. An item listed twice just overwrites
            // its own entry.
            var mapItemToTaget = new Dictionary<IGroupableItem, IItemGroup>();

            foreach (var dataItem in dataItems)
            {
                IItemGroup targetGroup = null;
                Type actualTargetGroup = null;
                if (target != null)
                {
                    actualTargetGroup = GetPossibleTargetGroup(target, dataItem, out targetGroup);
                }
                else
                {
                    actualTargetGroup = RootContainerGroupType;
                }

                if (actualTargetGroup != null && CanDrop(actualTargetGroup, dataItem))
                {
                    mapItemToTaget[dataItem] = targetGroup;
                }
            }

            foreach (var pair in mapItemToTaget)
            {
                pair.Key.Group = pair.Value;
            }

            // The project is saved even when no item passed the check.
            try
            {
                projectManager.SaveProject(projectManager.CurrentProject, ProjectComponent.ProjectFile);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }
    }
}
