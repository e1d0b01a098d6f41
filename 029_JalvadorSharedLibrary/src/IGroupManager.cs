using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface for managing groups and having ids
    /// </summary>
    public interface IGroupManager
    {
        /// <summary>
        /// Adds groupable item to the manager
        /// </summary>
        /// <param name="item">Item to be added</param>
        void AddGroupable(IGroupableItem item);

        /// <summary>
        /// Removes a groupable item from the manager
        /// </summary>
        /// <param name="item">Item to be removed</param>
        void RemoveGroupable(IGroupableItem item);

        /// <summary>
        /// Returns groupable item by its ID
        /// </summary>
        /// <param name="id">Id of a groupable</param>
        /// <returns>Found groupable item</returns>
        IGroupableItem FindGroupable(string id);

        /// <summary>
        /// Enumerates groupable items of a particular group
        /// </summary>
        /// <param name="owner">Group that owns a groupable item</param>
        /// <returns>A list of groupable items</returns>
        IEnumerable<IGroupableItem> EnumGroupables(IItemGroup owner);

        /// <summary>
        /// List of all groupable items 
        /// </summary>
        IEnumerable<IGroupableItem> Groupables { get; }

        /// <summary>
        /// List of all group items
        /// </summary>
        IEnumerable<IItemGroup> Groups { get; }


        /// <summary>
        /// Adds a group item
        /// </summary>
        /// <param name="group">Group to be added</param>
        void AddGroup(IItemGroup group);

        /// <summary>
        /// Removes a group item
        /// </summary>
        /// <param name="group">Group to be removed</param>
        /// <param name="deletePrograms">Whether to delete the programs of the group</param>
        void RemoveGroup(IItemGroup group, bool deletePrograms);

        /// <summary>
        /// Adds a child group to existing parent
        /// </summary>
        /// <param name="parent">Parent group</param>
        /// <param name="name">New child name</param>
        /// <returns>Created node</returns>
        IItemGroup CreateChild(IItemGroup parent, string name);

        /// <summary>
        /// Supresses group purging
        /// </summary>
        /// <param name="force">Whether or not to force purging</param>
        /// <returns>An IDisposable object ending the suppression when disposed</returns>
        IDisposable DefferPurgeGroups(bool force);
    }
}
