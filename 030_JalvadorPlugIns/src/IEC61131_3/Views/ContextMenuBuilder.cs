using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Builds a view's context menu from its command lists: the commands that appear in context
    /// menus, in the order of the lists, a command with a menu path in the sub menus that path
    /// names ("Tools/IEC Checker"), a separator (null) between the lists and where a list has one;
    /// no separator at the start, the end, or twice.
    /// </summary>
    public static class ContextMenuBuilder
    {
        public static ControlCommandContainer BuildContextMenuItems(object view, params IEnumerable<object>[] lists)
        {
            ControlCommandContainer root = new ControlCommandContainer();
            foreach (IEnumerable<object> list in lists.Where(l => l != null))
            {
                AddSeparator(root);
                foreach (object item in list)
                {
                    if (item == null)
                    {
                        AddSeparator(root);
                        continue;
                    }
                    IControlCommand command = item as IControlCommand;
                    if (command != null && !command.AppearsInContextMenu)
                        continue;
                    ControlCommandContainer target = root;
                    string path = command?.ContextMenuPath;
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string name in path.Split('/'))
                        {
                            ControlCommandContainer sub = target.OfType<ControlCommandContainer>().FirstOrDefault(c => c.Name == name);
                            if (sub == null)
                            {
                                sub = new ControlCommandContainer { Name = name };
                                target.Add(sub);
                            }
                            target = sub;
                        }
                    }
                    target.Add(item);
                }
            }
            while (root.Count > 0 && root[root.Count - 1] == null)
                root.RemoveAt(root.Count - 1);
            return root;
        }

        private static void AddSeparator(ControlCommandContainer menu)
        {
            if (menu.Count > 0 && menu[menu.Count - 1] != null)
                menu.Add(null);
        }
    }
}
