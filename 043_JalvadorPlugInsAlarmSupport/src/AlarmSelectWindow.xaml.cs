/*
 * Shows a dialog in which the user picks alarm items from a selector control. The constructor
 * passes the caller's items straight to the selector, can relabel the OK button and sets the list
 * header text. The OK handler closes the dialog with a positive result. A second handler
 * re-selects the enabled items so that only those with a negative Overwrites value stay ticked.
 * The nested Item type carries a per-item index, an overwrite count and two flags, all fixed when
 * the item is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
    public partial class AlarmSelectWindow
    {
        /// <summary>
        /// Items is handed to the selector as is, with no copy. A null or empty strOkBtn keeps the
        /// button label from the XAML. A null listTitle is the same as the property's default.
        /// </summary>
        public AlarmSelectWindow(IEnumerable<Item> items, string strOkBtn = null, string listTitle = null)
        {
            InitializeComponent();

            __ItemsSelector.Items = items;

            if (!string.IsNullOrEmpty(strOkBtn))
            {
                __btnOk.Content = strOkBtn;
            }

            ListHeaderText = listTitle;
        }

        //---------------------------------------------------

        public static readonly DependencyProperty NewOnlyOptionProperty = DependencyProperty.Register(
            name           : nameof(NewOnlyOption),
            propertyType           : typeof(bool),
            ownerType              : typeof(AlarmSelectWindow),
            typeMetadata: new PropertyMetadata(BoxedBool.True));

        /// <summary>
        /// Defaults to true through the BoxedBool.True metadata, so a new window reports true until
        /// this is set.
        /// </summary>
        public bool NewOnlyOption
        {
            get => (bool) GetValue(NewOnlyOptionProperty);

            set => SetValue(NewOnlyOptionProperty, value);
        }

        //---------------------------------------------------

        public static readonly DependencyProperty ListHeaderTextProperty = DependencyProperty.Register(
            name          : nameof(ListHeaderText),
            propertyType          : typeof(string),
            ownerType             : typeof(AlarmSelectWindow),
            typeMetadata: new PropertyMetadata(null));

        public string ListHeaderText
        {
            get => (string) GetValue(ListHeaderTextProperty);

            set => SetValue(ListHeaderTextProperty, value);
        }

        //---------------------------------------------------

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it, and ShowDialog
            // returns true.
            DialogResult = true;
        }

        //---------------------------------------------------

        private void OnSelect_ExcludeOverwrite(object sender,
                                               RoutedEventArgs e)
        {
            if (__ItemsSelector.Items != null)
            {
                // OfType skips any element of the selector's items that is not an Item, so foreign
                // entries are left alone.
                foreach (var item in __ItemsSelector.Items.OfType<Item>())
                {
                    // Disabled items keep whatever selection they already had.
                    if (item.IsEnabled)
                    {
                        // Only a negative count selects the item. For example, Overwrites -1 gives
                        // selected, while 0 or 3 gives deselected.
                        item.IsSelected = item.Overwrites < 0;
                    }
                }
            }
        }

        //---------------------------------------------------
        public List<Item> Items { get; } = new List<Item>();

        //---------------------------------------------------

        public class Item : ItemSelectorControl.Item
        {
            //---------------------------------------------------

            public readonly int AlarmValuesIndex;

            /// <summary>
            /// Every value is set here and only here, because the setters are private.
            /// </summary>
            public Item(string name,
                        bool isAttribute,
                        int alarmValuesIndex,
                        int overwrites,
                        bool allValuesMatch)
            {
                Name = name;
                IsAttribute = isAttribute;
                AlarmValuesIndex = alarmValuesIndex;
                Overwrites = overwrites;
                AllValuesMatch = allValuesMatch;
            }

            //---------------------------------------------------

            public int Overwrites { get; private set; }

            public bool AllValuesMatch { get; private set; }

            public bool IsAttribute { get; private set; }
        }
    }
}
