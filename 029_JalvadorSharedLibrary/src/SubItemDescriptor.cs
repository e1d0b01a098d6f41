/*
 * Describes a sub-item type by wrapping two delegates: one creates a new sub-item and one imports
 * it from a file. CreateSubItem and ImportSubItem forward their arguments to these delegates and
 * return null when the matching delegate was not supplied. CanImport never refuses a file, and a
 * name is accepted unless it is null, empty or whitespace.
 */
using System;
using System.Windows;
using System.Collections.Generic;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base descriptor class for sub-items
    /// </summary>
    public class SubItemDescriptor : ItemDescriptorBase, ISubItemDescriptor
    {
        /// <summary>
        /// General sub-item capabilities
        /// </summary>
        public const ProjectItemTypeCapabilities DefaultSubItemCapabilities = 
            ProjectItemTypeCapabilities.UserCanCreate | 
            ProjectItemTypeCapabilities.InternalStorageAllowed |
            ProjectItemTypeCapabilities.SDCardSorageAllowed |
            ProjectItemTypeCapabilities.UserCanMerge |
            ProjectItemTypeCapabilities.UserCanRename |
            ProjectItemTypeCapabilities.UserCanImport |
            ProjectItemTypeCapabilities.ProjectItemType |
            ProjectItemTypeCapabilities.UserCanDelete | 
            ProjectItemTypeCapabilities.UserCanEdit |
            ProjectItemTypeCapabilities.UserCanView;

        /// <summary>
        /// Set only by the constructors, and either may be null; the null-conditional calls below
        /// rely on that.
        /// </summary>
        private Func<IProject, string, ProgramStorage_t?, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> _creator;
        private Func<IProject, string, string, ProgramStorage_t?, SelectItemGroupInfo, ISubItem> _importer;

        public SubItemDescriptor(ResourceKey iconKey,
                                 string friendlyName, 
                                 bool itemNameIsFileName, 
                                 Func<IProject, string, ProgramStorage_t?, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> creator,
                                 Func<IProject, string, string, ProgramStorage_t?, SelectItemGroupInfo, ISubItem> importer,
                                 IEnumerable<string> fileExtensions,
                                 ProjectItemTypeCapabilities capabilities) 
            : base(iconKey, friendlyName, itemNameIsFileName, fileExtensions, capabilities)
        {
            _creator = creator;
            _importer = importer;
        }

        /// <summary>
        /// Passes null for the importer and the file extensions, so ImportSubItem on such a
        /// descriptor returns null. Capabilities are taken as given, and neither constructor
        /// applies DefaultSubItemCapabilities.
        /// </summary>
        public SubItemDescriptor(ResourceKey iconKey,
                                 string friendlyName, 
                                 bool itemNameIsFileName, 
                                 Func<IProject, string, ProgramStorage_t?, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> creator,
                                 ProjectItemTypeCapabilities capabilities)
            : this(iconKey, friendlyName, itemNameIsFileName, creator, null, null, capabilities)
        {
            _creator = creator;
        }

        /// <summary>
        /// Accepts every file for every project, with a null error.
        /// </summary>
        public override bool CanImport(IProject project, string itemFile, out string error)
        {
            error = null;
            return true;
        }

        public virtual ISubItem CreateSubItem(IProject project, string name, ProgramStorage_t? storage, IEnumerable<IItemDescriptorBase> context, SelectItemGroupInfo groupInfo)
        {
            return _creator?.Invoke(project, name, storage, context, groupInfo);
        }

        public virtual ISubItem ImportSubItem(IProject project, string name, string fileName, ProgramStorage_t? storage, SelectItemGroupInfo groupInfo)
        {
            return _importer?.Invoke(project, name, fileName, storage, groupInfo);
        }

        /// <summary>
        /// Checks only for an empty name; project and item are ignored, so duplicate names pass. On
        /// success the error is an empty string, unlike the null that CanImport reports.
        /// </summary>
        public override bool CanBeItemName(IProject project, IItemBase item, String name, out string error)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                error = Jalvador.SharedLibrary.Properties.Localizable.ErrEmptyName;
                return false;
            }

            error = string.Empty;
            return true;
        }
    }
}
