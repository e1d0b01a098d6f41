/*
 * Decides whether groupable project items may be dropped into an item group, and performs the move
 * by reassigning each item's Group and saving the project file. A static map ties each container
 * type to the content types it accepts, and typeof(object) stands for the ungrouped case. That
 * case is reached when the target is null or is an item without a group. A cache of every content
 * type named in any mapping is rebuilt whenever a mapping is added, so item types not listed
 * anywhere can fall back to an IGroupableItem entry. CanDrop and both Drop overloads rely on
 * GetPossibleTargetGroup to turn a drop target into a container type and group.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows.Data;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Manages drag-drop of groupable project items between item groups
    /// </summary>
    internal static class DragDropManager
    {
        /// <summary>
        /// Maps each container type to its accepted content types; CanDrop checks a content's exact
        /// runtime type against these lists, not its base types.
        /// </summary>
        private static readonly IDictionary<System.Type, IList<System.Type>> _containersMap;
        /// <summary>
        /// Holds the distinct union of all accepted types, used by CanDrop to tell listed content
        /// types from unlisted ones.
        /// </summary>
        private static readonly List<System.Type> _contentsTypes;
        /// <summary>
        /// Used as the container key for dropping an item outside any group.
        /// </summary>
        private static readonly System.Type NullType;

        /// <summary>
        /// Initializes the <see cref="DragDropManager" /> class.
        /// </summary>
        static DragDropManager()
        {
            _containersMap = new Dictionary<System.Type, IList<System.Type>>();
            _contentsTypes = new List<System.Type>();
            NullType = typeof(object);

            // The ungrouped container and ItemGroupNormal accept the same program types plus the
            // IGroupableItem fallback.
            _containersMap.Add(NullType, new List<System.Type>()
            {
                typeof(Program_BASIC),
                typeof(Program_BASIC_Library),
                typeof(Program_TEXT),
                typeof(Program_MC_CONFIG),
                typeof(IGroupableItem)
            });

            _containersMap.Add(typeof(ItemGroupNormal), new List<System.Type>()
            {
                typeof(Program_BASIC),
                typeof(Program_BASIC_Library),
                typeof(Program_TEXT),
                typeof(Program_MC_CONFIG),
                typeof(IGroupableItem)
            });

            // Robot program groups accept only the two robot types and have no IGroupableItem
            // entry, so unlisted item types can never be dropped there.
            _containersMap.Add(typeof(ItemGroupRobotPrograms), new List<System.Type>()
            {
                typeof(RobotProgram),
                typeof(RobotLibrary)
            });
            // Must run after all mappings are added so that the content cache reflects them.
            RefershContentMap();
        }

        private static void RefershContentMap()
        {
            _contentsTypes.Clear();
            // The list is cleared and refilled rather than replaced, so the readonly instance
            // stays the same.
            _contentsTypes.AddRange(_containersMap.SelectMany(item => item.Value).Distinct());
        }

        /// <summary>
        /// Add new drag mapping.
        /// </summary>
        /// <param name="groupType">The container type.</param>
        /// <param name="type">The content type that can be dropped into container.</param>
        public static void AddDragDropMapping(System.Type groupType, System.Type type)
        {
            IList<System.Type> map;

            if (!_containersMap.TryGetValue(groupType, out map))
            {
                map = new List<System.Type>();
                _containersMap.Add(groupType, map);
            }

            // A duplicate mapping is ignored, and the cache is rebuilt only when something was
            // actually added.
            if (!map.Contains(type))
            {
                map.Add(type);
                RefershContentMap();
            }
        }

        /// <summary>
        /// Determines whether this instance can drop the specified drop data.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="data">The drop data.</param>
        /// <returns><c>true</c> if this instance can drop the specified drop data; otherwise, <c>false</c>.</returns>
        internal static bool CanDrop(object target, IGroupableItem data)
        {
            if (data == null)
                return false;

            System.Type targetGroup = null;

            if (target != null)
            {
                IItemGroup targetItemGroup;
                // Only the container type matters here; the group returned through the out
                // parameter is discarded.
                targetGroup = GetPossibleTargetGroup(target, data, out targetItemGroup);
            }
            else targetGroup = NullType;

            // A null type means the target cannot take the item at all.
            return targetGroup != null && CanDrop(targetGroup, data);
        }

        private static System.Type GetPossibleTargetGroup(object target, IGroupableItem data, out IItemGroup targetGroup)
        {
            targetGroup = null;
            CollectionViewGroup vg;
            // A view-group target resolves through its first item's Group, but no target is found
            // if the view group already contains the item or its first item is ungroupable or
            // ungrouped.
            if ((vg = target as CollectionViewGroup) != null)
            {
                if (!vg.Items.Contains(data))
                {
                    //Try to find dropping group
                    var groupable = vg.Items.FirstOrDefault() as IGroupableItem;
                    var firstItem = groupable;

                    if (groupable != null && firstItem.Group != null)
                    {
                        targetGroup = firstItem.Group;
                        return targetGroup.GetType();
                    }
                }
            }
            else
            {
                IGroupableItem targetItem;
                if ((targetItem = target as IGroupableItem) != null)
                {
                    // An ungrouped target item maps to the ungrouped container type and leaves the
                    // out group null.
                    if (targetItem.Group != null)
                    {
                        // Dropping onto an item of the dragged item's own group yields null, so a
                        // move within the same group is refused.
                        if (!ReferenceEquals(targetItem.Group, data.Group))
                        {
                            targetGroup = targetItem.Group;
                            return targetGroup.GetType();
                        }
                    }
                    else return NullType;
                }
            }

            return null;
        }

        private static bool CanDrop(System.Type target, IGroupableItem content)
        {
            var canDrop = false;
            IList<System.Type> map;

            if (_containersMap.TryGetValue(target, out map))
            {
                canDrop = map.Contains(content.GetType());
            }

            // Fallback: a content type absent from every mapping is accepted when the container
            // lists IGroupableItem, so an unlisted type passes on ItemGroupNormal but fails on
            // ItemGroupRobotPrograms.
            if (!canDrop && !_contentsTypes.Contains(content.GetType()) && (map != null))
            {
                canDrop = map.Contains(typeof(IGroupableItem));
            }

            // An item that already has no group cannot be dropped into the ungrouped container.
            if (canDrop && content.Group == null && target == NullType) canDrop = false;
            return canDrop;
        }

        /// <summary>
        /// Drop the specified drag data.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="data">The drag data.</param>
        internal static void Drop(object target, IGroupableItem data)
        {
            if (data == null)
                return;

            IItemGroup targetGroup = null;
            System.Type containerType = null;

            if (target != null)
            {
                containerType = GetPossibleTargetGroup(target, data, out targetGroup);
            }
            else containerType = NullType;

            if (containerType != null && CanDrop(containerType, data))
            {
                MainWindow mainWindow = MainWindow.Instance;
                // In the ungrouped case targetGroup stays null, so the item is removed from its
                // group.
                data.Group = targetGroup;

                try
                {
                    // A failed save is only logged, and the Group change made above is kept.
                    mainWindow.ProjectSave(mainWindow.Project, ProjectComponent.ProjectFile, false);
                }
                #region catch
                catch (System.Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
                #endregion
            }
        }

        /// <summary>
        /// Drops the specified drag data.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="dataItems">The data items.</param>
        internal static void Drop(object target, IEnumerable<IGroupableItem> dataItems)
        {
            if ((dataItems == null) || !dataItems.Any())
                return;

            // Targets are resolved for every item before any Group changes, so earlier moves
            // cannot affect later checks; the dictionary also collapses duplicate items.
            var targetGroups = new Dictionary<IGroupableItem, IItemGroup>();

            foreach (var data in dataItems)
            {
                IItemGroup targetGroup = null;
                System.Type containerType = null;

                if (target != null)
                {
                    containerType = GetPossibleTargetGroup(target, data, out targetGroup);
                }
                else containerType = NullType;

                if (containerType != null && CanDrop(containerType, data))
                {
                    targetGroups[data] = targetGroup;
                }
            }

            foreach (var targetPair in targetGroups)
            {
                targetPair.Key.Group = targetPair.Value;
            }

            // The project is saved once after all moves, even when no item qualified.
            try
            {
                MainWindow mainWindow = MainWindow.Instance;
                mainWindow.ProjectSave(mainWindow.Project, ProjectComponent.ProjectFile, false);
            }
            #region catch
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
            #endregion
        }
    }
}
