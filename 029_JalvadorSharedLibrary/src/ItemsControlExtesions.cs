/*
 * Extension helpers that rearrange an ItemsControl's Items in place. They insert Separator objects
 * between runs of items with different visual groups, recursing into nested item containers. They
 * also place an item by its numeric order and remove every item of a given type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public static class ItemsControlExtesions
    {
        public static void AddGroupsSeparators(this ItemsControl control)
        {
            // currentGroup tracks the group of the last non-separator item, and separators never
            // change it. Items that are not UIElements count as group null, so a move between null
            // and a named group also gets a separator.
            string currentGroup = null;
            System.Collections.Generic.IList<object> nextItems = new System.Collections.Generic.List<object>();
            for (int i = 0; i < control.Items.Count; ++i)
            {
                object o = control.Items[i];
                if (!(o is Separator))
                {
                    string group = GetElementVisualGroup(o);
                    // Example: groups A, A, B record the item at index 1, so a Separator later
                    // lands between the second A and B. The i != 0 test keeps the first item from
                    // triggering one.
                    if (currentGroup != group && i != 0)
                    {
                        object prev_o = control.Items[i - 1];
                        // skip previous item if it is already separator
                        if (!(prev_o is Separator))
                        {
                            nextItems.Add(prev_o);
                        }
                    }
                    currentGroup = group;
                }

                ItemsControl ic = o as ItemsControl;
                if (ic != null && ic.HasItems)
                {
                    AddGroupsSeparators(ic);
                }
            }

            // Insertion waits until the scan ends so the loop's indexes stay valid. Each separator
            // goes right after the first position of the recorded item in Items.
            foreach (object next in nextItems)
            {
                int i = control.Items.IndexOf(next);
                control.Items.Insert(i + 1, new Separator());
            }
        }

        public static string GetElementVisualGroup(object element)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                return UIExtensions.GetVisualGroup(uiElement);
            }
            else
            {
                return null;
            }
        }

        public static void InsertByOrder(this ItemsControl control, object item)
        {
            // Items that are neither UIElement nor IOrdered report uint.MaxValue and are appended.
            uint itemOrder = GetElementOrder(item);

            if (itemOrder == 0)
            {
                // Insert at the begining
                control.Items.Insert(0, item);
            }
            else if (itemOrder == uint.MaxValue)
            {
                // Insert at the end
                control.Items.Add(item);
            }
            else
            {
                int i = 0;
                bool inserted = false;
                for (; i < control.Items.Count; ++i)
                {
                    uint currentOrder = GetElementOrder(control.Items[i]);
                    // Strict less-than places the new item after existing items of equal order.
                    // Example: orders 10, 20, 20, 30 plus a new 20 insert it at index 3, before
                    // 30.
                    inserted = itemOrder < currentOrder;
                    if (inserted)
                    {
                        break;
                    }
                }
                if (inserted)
                {
                    control.Items.Insert(i, item);
                }
                else
                {
                    // Insert at the end
                    control.Items.Add(item);
                }
            }
			
        }

        private static uint GetElementOrder(object element)
        {
            if (element is UIElement)
            {
                return UIExtensions.GetOrder(element as UIElement);
            }
            if (element is IOrdered)
            {
                return (element as IOrdered).Order;
            }
            return uint.MaxValue;
        }
		
		public static void RemoveItems<T>(this ItemsControl control)
        {
            // Walks backward so RemoveAt never shifts an index that is still to be visited.
            for (int index = control.Items.Count - 1; index >= 0; --index)
            {
                if (control.Items[index] is T)
                {
                    control.Items.RemoveAt(index);
                }
            }
        }
    }
}
