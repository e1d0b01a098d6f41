/*
 * Picks the tree-view item style for the sync-mode program tree by testing the item's type in a
 * fixed order: project items with a descriptor, unified API access groups, item groups, data
 * types, then variables. Every chosen style, and null for an unmatched item, goes through the
 * inherited UpgradeToMultiSelectStyle with the container. Item groups first get a derived style
 * that carries a context menu built for the group and its topmost ancestor.
 */
using Jalvador.MotionPerfect;
using System.Windows;
using Jalvador.SharedLibrary;
using System;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.UI
{
    public class SyncModeTreeViewItemStyleSelector : MultiSelectTreeViewItemStyleSelector
    {
        /// <summary>
        /// Returns the given style unchanged when BuildContextMenu gives null. Otherwise it returns
        /// a new Style based on it that adds only the ContextMenu setter, so each call that gets a
        /// menu creates a fresh Style.
        /// </summary>
        private Style UpdateGroupContextMenu(Style style
        , IItemGroup root
        , IItemGroup group
        , IMainWindow mainWindow)
        {
            var gm = ItemGroupUIFactoryRegistry.BuildContextMenu(ProgramTreeCommands.Instance.SyncModeItemGroupNormalContextMenu
                , root, group, mainWindow);

            if (gm != null)
            {
                style = new Style()
                {
                    TargetType = style.TargetType,
                    BasedOn = style,
                    Setters =
                        {
                            new Setter(FrameworkElement.ContextMenuProperty, gm),
                        }
                };
            }

            return style;
        }


        public SyncModeTreeViewItemStyleSelector() : base(false) { }


        public static SyncModeTreeViewItemStyleSelector Instance
        {
            get
            {
                return Jalvador.SharedLibrary.SingletonPerThread<SyncModeTreeViewItemStyleSelector>.Instance;
            }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var projectItem = item as IProjectItem;
            if (projectItem != null && projectItem.Descriptor != null)
            {
                // find the project item descriptor first
                var factory = MPSingletons.App.FindInstalledComponent(AppTarget.TreeViewItemStyle, projectItem.Descriptor) as IItemStyleFactory;
                if (factory != null)
                {
                    // The in-package variant is used only when the item's group Type is exactly
                    // "Package", compared case-sensitively. An item with no group gets the normal
                    // variant.
                    return UpgradeToMultiSelectStyle((projectItem.Group != null && projectItem.Group.Type == "Package") ? factory.ItemStyleInPackage : factory.ItemStyleNormal, container);
                }
                // With no installed style factory for the descriptor, the fallback styles are
                // looked up by key in ProgramTreeCommands. An entry that is not a Style becomes
                // null here.
                return UpgradeToMultiSelectStyle((projectItem.Group != null && projectItem.Group.Type == "Package") ? ProgramTreeCommands.Instance["UnknownItemTreeViewItemStyleInPackage"] as Style : ProgramTreeCommands.Instance["UnknownItemTreeViewItemStyle"] as Style, container);
            }

            // unified API access view
            if (item is Jalvador.SharedLibrary.Global.UnifiedAPIAccessGroup)
            {
                return UpgradeToMultiSelectStyle(ProgramTreeCommands.Instance.UnifiedAPIAccessItemStyle, container);
            }

            var group = item as IItemGroup;
            if (group != null)
            {
                // Climbs the Group chain to the topmost ancestor. For C inside B inside A, root
                // ends up as A. A group with no parent leaves root null, and that null is passed
                // to BuildContextMenu.
                var root = group.Group;
                if (root != null)
                {
                    while (true)
                    {
                        if (root.Group != null)
                            root = root.Group;
                        else
                            break;
                    }
                }
                return UpgradeToMultiSelectStyle(UpdateGroupContextMenu(
                    ProgramTreeCommands.Instance.SyncModeItemGroupTreeViewItemStyle, root, group, MainWindow.Instance), container);
            }

            // data type view
            if (item is Jalvador.SharedLibrary.Global.DataType)
            {
                return UpgradeToMultiSelectStyle(ProgramTreeCommands.Instance.DataTypeItemStyle, container);
            }

            // variables view
            if (item is Jalvador.SharedLibrary.Global.Variable)
            {
                return UpgradeToMultiSelectStyle(ProgramTreeCommands.Instance.VariablesItemStyle, container);
            }

            // An unmatched item still goes through UpgradeToMultiSelectStyle, with a null base
            // style.
            return UpgradeToMultiSelectStyle(null, container);
        }
    }
}
