/*
 * Supplies the UI for item groups: it fills a context menu for a group within its root group, runs
 * the group's default action and provides that action's description and the group icon.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IItemGroupUIFactory
    {
        ContextMenu UpdateContextMenu(ContextMenu menu, IItemGroup root, IItemGroup group, IMainWindow mainWindow);
        bool DefaultGroupAction(IMainWindow mw, IItemGroup group);
        string DefaultGroupActionDescription { get; }
        ResourceKey GroupIcon { get; }
    }
}
