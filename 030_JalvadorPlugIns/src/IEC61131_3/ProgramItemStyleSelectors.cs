/*
 * Picks the WPF tree item style for each node of an IEC 61131-3 project tree by testing the bound
 * item's runtime type, reading each style lazily by key from IECResourceDictionary.Instance and
 * caching it in a field. SelectStyle is the single entry point: folders are styled by their
 * FolderType, and user folders are resolved by walking up their parent chain. Whatever style is
 * chosen then goes through the base class's UpgradeToMultiSelectStyle exactly once. Three
 * subclasses change only the FolderStyle resource key, for package, library and library-in-package
 * trees.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IEC61131_3
{
    /// <summary>
    /// Selects the tree item style for project items.
    /// </summary>
    public class ProgramItemStyleSelectorImpl : MultiSelectTreeViewItemStyleSelector
    {
        /// <summary>
        /// Cached styles, each filled on the first read of its property; the protected ones are
        /// visible to subclasses, and _folderStyle is the one they reuse for their own FolderStyle
        /// keys.
        /// </summary>
        protected Style _programStyle;
        protected Style _fileStyle;
        protected Style _recipeStyle;
        protected Style _bindingStyle;
        private Style _dataTypeStyle;
        private Style _globalDefinesStyle;
        private Style _variablesStyle;
        protected Style _folderStyle;
        private Style _dataTypesFolderStyle;
        private Style _dataTypesUserFolderStyle;

        /// <summary>
        /// The style properties below share one lazy lookup pattern: read the keyed entry once and
        /// keep it. The as cast leaves null when the entry is not a Style, and a null cache is
        /// looked up again on the next read.
        /// </summary>
        protected virtual Style ProgramStyle
        {
            get
            {
                if (this._programStyle == null)
                {
                    this._programStyle = IECResourceDictionary.Instance["ProgramItemStyle"] as Style;
                }

                return this._programStyle;
            }
        }

        protected virtual Style FileStyle
        {
            get
            {
                if (this._fileStyle == null)
                {
                    this._fileStyle = IECResourceDictionary.Instance["FileItemStyle"] as Style;
                }

                return this._fileStyle;
            }
        }

        protected virtual Style RecipeStyle
        {
            get
            {
                if (this._recipeStyle == null)
                {
                    this._recipeStyle = IECResourceDictionary.Instance["RecipeItemStyle"] as Style;
                }

                return this._recipeStyle;
            }
        }

        protected virtual Style BindingsStyle
        {
            get
            {
                if (this._bindingStyle == null)
                {
                    this._bindingStyle = IECResourceDictionary.Instance["BindingsItemStyle"] as Style;
                }

                return this._bindingStyle;
            }
        }

        protected virtual Style DataTypeStyle
        {
            get
            {
                if (this._dataTypeStyle == null)
                {
                    this._dataTypeStyle = IECResourceDictionary.Instance["DataTypeItemStyle"] as Style;
                }

                return this._dataTypeStyle;
            }
        }

        protected virtual Style GlobalDefinesStyle
        {
            get
            {
                if (this._globalDefinesStyle == null)
                {
                    this._globalDefinesStyle = IECResourceDictionary.Instance["GlobalDefinesItemStyle"] as Style;
                }

                return this._globalDefinesStyle;
            }
        }

        protected virtual Style VariablesStyle
        {
            get
            {
                if (this._variablesStyle == null)
                {
                    this._variablesStyle = IECResourceDictionary.Instance["VariablesItemStyle"] as Style;
                }

                return this._variablesStyle;
            }
        }

        protected virtual Style FolderStyle
        {
            get
            {
                if (_folderStyle == null)
                {
                    _folderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyle"] as Style;
                }

                return _folderStyle;
            }
        }

        protected virtual Style DataTypesFolderStyle
        {
            get
            {
                if (this._dataTypesFolderStyle == null)
                {
                    this._dataTypesFolderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyle_DataTypes"] as Style;
                }

                return this._dataTypesFolderStyle;
            }
        }

        protected virtual Style DataTypesUserFolderStyle
        {
            get
            {
                if (this._dataTypesUserFolderStyle == null)
                {
                    this._dataTypesUserFolderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyle_DataTypes_UserFolder"] as Style;
                }

                return this._dataTypesUserFolderStyle;
            }
        }
        /// <summary>
        /// Unlike the other styles, this one is not cached, so the dictionary is queried on every
        /// read; it is the second style handed to the three-argument UpgradeToMultiSelectStyle.
        /// </summary>
        protected virtual Style IECMultiSelectTreeViewItemStyle
        {
            get
            {
                return IECResourceDictionary.Instance["IECMultiSelectTreeViewItemStyle"] as Style;
            }
        }

        public ProgramItemStyleSelectorImpl() : base(true)
        {
        }

        /// <summary>
        /// Tests the item against VirtualFolder first, then against each IEC object type in turn.
        /// The first match decides the style, and an item that matches none keeps returnedStyle
        /// null.
        /// </summary>
        public override System.Windows.Style SelectStyle(object item, System.Windows.DependencyObject container)
        {
            Style returnedStyle = null;
            // Stays true for branches that pick a plain style; branches that already merged in
            // IECMultiSelectTreeViewItemStyle clear it so the base upgrade is not applied twice.
            bool upgradeNeeded = true;

            VirtualFolder container_VirtualFolder = item as VirtualFolder;

            if (container_VirtualFolder != null)
            {
                if (container_VirtualFolder.FolderType == VirtualFolderItemType.FolderDataTypes)
                {
                    returnedStyle = this.DataTypesFolderStyle ;
                }
                else if (container_VirtualFolder.FolderType == VirtualFolderItemType.UserFolder)
                {
                    // Walks up from the user folder while a parent exists and its FolderType is
                    // not zero, leaving workingFolder on the last folder reached. Example: user
                    // folder A inside user folder B inside a FolderDataTypes folder whose parent
                    // is null ends on that data-types folder, so A gets DataTypesUserFolderStyle.
                    VirtualFolder workingFolder = null;
                    if (container_VirtualFolder.FolderType == VirtualFolderItemType.UserFolder)
                    {
                        bool jump_to_5 = false;
                        do
                        {
                            workingFolder = container_VirtualFolder;
                            jump_to_5 = false;
                            if (container_VirtualFolder.Folder != null && container_VirtualFolder.Folder.FolderType != 0)
                            {
                                container_VirtualFolder = container_VirtualFolder.Folder;
                                jump_to_5 = true;
                            }
                        } while (jump_to_5);
                    }

                    // A user folder whose walk does not end on a data-types folder gets the
                    // general folder style merged with the multi-select style. This includes a
                    // user folder with no parent, where workingFolder is the folder itself.
                    if (workingFolder.FolderType == VirtualFolderItemType.FolderDataTypes)
                    {
                        returnedStyle = this.DataTypesUserFolderStyle ;
                    }
                    else
                    {
                        returnedStyle = this.UpgradeToMultiSelectStyle(this.FolderStyle, this.IECMultiSelectTreeViewItemStyle, container);
                        upgradeNeeded = false;
                    }
                }
                else
                {
                    // Every other folder type uses FolderStyle, whose key differs in each
                    // subclass.
                    returnedStyle = this.FolderStyle ;
                }
            }
            else if (item is IECObjectPOU)
            {
                // POUs are the only non-folder items that get the three-argument merge with
                // IECMultiSelectTreeViewItemStyle.
                returnedStyle = this.UpgradeToMultiSelectStyle(this.ProgramStyle, this.IECMultiSelectTreeViewItemStyle, container);
                upgradeNeeded = false;
            }
            else if (item is IECObjectSpyList)
            {
                returnedStyle = this.FileStyle ;
            }
            else if (item is IECObjectRecipe)
            {
                returnedStyle = this.RecipeStyle ;
            }
            else if (item is IECObjectType)
            {
                returnedStyle = this.DataTypeStyle ;
            }
            else if (item is IECObjectGlobalDefines)
            {
                returnedStyle = this.GlobalDefinesStyle ;
            }
            else if (item is IECObjectBindings)
            {
                returnedStyle = this.BindingsStyle ;
            }
            else if (item is IECObjectVariablesRoot)
            {
                returnedStyle = this.VariablesStyle ;
            }

            // Every path reaches exactly one UpgradeToMultiSelectStyle call. Here the two-argument
            // overload receives the plain style, or null when no type matched.
            if (upgradeNeeded)
            {
                returnedStyle = this.UpgradeToMultiSelectStyle(returnedStyle, container);
            }
            return returnedStyle;
        }

    }

    /// <summary>
    /// Changes only the folder key. The override stores into the inherited _folderStyle, so it also
    /// governs the path in SelectStyle for user folders outside data types.
    /// </summary>
    public class ProgramItemInPackageStyleSelectorImpl : ProgramItemStyleSelectorImpl
    {
        protected override Style FolderStyle
        {
            get
            {
                if (_folderStyle == null)
                {
                    _folderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyleInPackage"] as Style;
                }

                return _folderStyle;
            }
        }

    }

    /// <summary>
    /// Same pattern, with the library folder key.
    /// </summary>
    public class ProgramItemInLibraryStyleSelectorImpl : ProgramItemStyleSelectorImpl
    {
        protected override Style FolderStyle
        {
            get
            {
                if (_folderStyle == null)
                {
                    _folderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyle_Library"] as Style;
                }

                return _folderStyle;
            }
        }
    }

    /// <summary>
    /// Same pattern, with the library-in-package folder key.
    /// </summary>
    public class ProgramItemInLibraryInPackageStyleSelectorImpl : ProgramItemStyleSelectorImpl
    {
        protected override Style FolderStyle
        {
            get
            {
                if (_folderStyle == null)
                {
                    _folderStyle = IECResourceDictionary.Instance["ProjectItemFolderStyle_LibraryInPackage"] as Style;
                }

                return _folderStyle;
            }
        }
    }

    /// <summary>
    /// Four empty Singleton&lt;T&gt; subclasses, one per selector variant; they add no members of
    /// their own.
    /// </summary>
    public class ProgramItemStyleSelector : Singleton<ProgramItemStyleSelectorImpl>
    {
    }

    public class ProgramItemInPackageStyleSelector : Singleton<ProgramItemInPackageStyleSelectorImpl>
    {
    }

    public class ProgramItemInLibraryStyleSelector : Singleton<ProgramItemInLibraryStyleSelectorImpl>
    {
    }

    public class ProgramItemInLibraryInPackageStyleSelector : Singleton<ProgramItemInLibraryInPackageStyleSelectorImpl>
    {
    }

}
