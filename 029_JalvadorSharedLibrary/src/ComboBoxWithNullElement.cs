/*
 * Puts a selectable empty entry at the top of the drop-down list. Any ItemsSource set on the
 * control is coerced into a CompositeCollection that holds the shared NullItemObject followed by
 * the original collection. The template selector renders that entry with NullItemTemplate and
 * every other item with ControlItemTemplate, and picking the entry resets the selection to none.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents an ComboBox that shows null-item at the list of items in opened state.
    /// Requires SelectionChanged event handler to determine selecting this null-item.
    /// </summary>
    public class ComboBoxWithNullElement : System.Windows.Controls.ComboBox 
    {
        class NullItem { }
        /// <summary>
        /// A single shared instance; the template selector and OnSelectionChanged recognise it by
        /// its private NullItem type.
        /// </summary>
        public static readonly object NullItemObject = new NullItem();
		
        class CbItemTemplateSelector : System.Windows.Controls.DataTemplateSelector 
        {
            ComboBoxWithNullElement _owner;
            public CbItemTemplateSelector(ComboBoxWithNullElement owner)
            {
                _owner = owner;
            }
            
            public override System.Windows.DataTemplate SelectTemplate(
              object item, System.Windows.DependencyObject container)
            {
                // Items in containers that are not framework elements get no template from this
                // selector.
                if (!(container is System.Windows.FrameworkElement)) 
                    return null;
                
                if (item is NullItem)
                    return _owner.NullItemTemplate;
                else
                    return _owner.ControlItemTemplate;
            }
        }
		
        static ComboBoxWithNullElement()
        {
            // Coercion runs on each ItemsSource assignment, so reading ItemsSource back returns
            // the wrapping collection, not the value that was set.
            ItemsSourceProperty.OverrideMetadata(typeof(ComboBoxWithNullElement), 
                    new System.Windows.FrameworkPropertyMetadata(null, null, 
                            new System.Windows.CoerceValueCallback(ComboBoxWithNullElementCoerseValue)));
		}

		private static object ComboBoxWithNullElementCoerseValue(System.Windows.DependencyObject d, object baseValue)
		{
			return (d as ComboBoxWithNullElement).CreateItemsSource(baseValue);
        }

        public static readonly System.Windows.DependencyProperty ControlItemTemplateProperty =
                System.Windows.DependencyProperty.Register("ControlItemTemplate", typeof(System.Windows.DataTemplate), typeof(ComboBoxWithNullElement));
                
        public System.Windows.DataTemplate ControlItemTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(ControlItemTemplateProperty); }
            set { SetValue(ControlItemTemplateProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty NullItemTemplateProperty =
                System.Windows.DependencyProperty.Register("NullItemTemplate", typeof(System.Windows.DataTemplate), typeof(ComboBoxWithNullElement));
                
        public System.Windows.DataTemplate NullItemTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(NullItemTemplateProperty); }
            set { SetValue(NullItemTemplateProperty, value); }
        }
		
        public ComboBoxWithNullElement() 
        {
            this.ItemTemplateSelector = new CbItemTemplateSelector(this);
        }

        /// <summary>
        /// A value that is not enumerable, including null, yields null, which leaves the list empty
        /// and without the extra entry.
        /// </summary>
        private System.Windows.Data.CompositeCollection CreateItemsSource(object originalItemsSource)
        {
            System.Windows.Data.CompositeCollection compCol = null;
            System.Collections.IEnumerable itemSource = originalItemsSource as System.Collections.IEnumerable;
            if (itemSource != null)
            {
                compCol = new System.Windows.Data.CompositeCollection();
                System.Windows.Data.CollectionContainer collectionWrapper = new System.Windows.Data.CollectionContainer { Collection = itemSource };
                compCol.Add(NullItemObject);
                compCol.Add(collectionWrapper);
            }
            return compCol;
        }

        /// <summary>
        /// The base call comes first, so SelectionChanged handlers see the null entry as selected.
        /// Setting SelectedIndex to -1 then clears the selection and raises another change that has
        /// no item.
        /// </summary>
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is NullItem)
                SelectedIndex = -1;
        }
    }
}
