/*
 * Shows a list of items a page refers to. The constructor hands the given sequence to the __Items
 * list as its source. Each Item carries a name, a file and a Location of None, Local or External,
 * all fixed when it is built.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Lists the items referenced by a page
    /// </summary>
    public partial class PageReferencedItems : UserControl
    {
        public PageReferencedItems(IEnumerable<PageReferencedItems.Item> items)
        {
            // InitializeComponent must run first so that the __Items field exists before its
            // source is assigned.
            InitializeComponent();
            __Items.ItemsSource = items;
        }

        /// <summary>
        /// Represents a single referenced item
        /// </summary>
        public class Item
        {
            /// <summary>
            /// The setters are private, so an Item cannot change after construction.
            /// </summary>
            public string Name { get; private set; }
            public string File { get; private set; }
            public Location Location { get; private set; }
            public Item(string name, string file, Location location)
            {
                Name = name;
                File = file;
                Location = location;
            }
        }
        public enum Location
        {
            None, Local, External
        }
    }
}
