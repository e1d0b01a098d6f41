using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Property grid host extension which allows to specify metadata for items (see <see cref="PropertyGridDescriptorMetadata"/>)
    /// </summary>    
    [ContentProperty("MetadataItems")]
    [DefaultProperty("MetadataItems")]
    public class PropertyGridInstanceHostWithMetadataControl : PropertyGridInstanceHostControl
    {
        public static readonly DependencyProperty MetadataSourceProperty =
            DependencyProperty.Register("MetadataSource", typeof(IEnumerable<PropertyGridDescriptorMetadata>),
                    typeof(PropertyGridInstanceHostControl));

        private ObservableCollection<PropertyGridDescriptorMetadata> _metadataItems;

        /// <summary>
        /// Gets the metadata for items to be displayed in grid. For use in XAML markup.
        /// If set, takes precedence over <see cref="MetadataSource"/>
        /// </summary>
        public IList MetadataItems
        {
            get
            {
                if (_metadataItems == null)
                {
                    _metadataItems = new ObservableCollection<PropertyGridDescriptorMetadata>();
                    _metadataItems.CollectionChanged += (o, e) =>
                    {
                        // Any change to the XAML items reassigns the provider so the grid
                        // rebuilds.
                        PropertyDescriptorsProvider = PropertyDescriptorWithMetadataProvider;
                    };
                }
                return _metadataItems;
            }
        }
        /// <summary>
        /// Gets or sets the source of metadata property which allow to configure items displayed in grid.
        /// It is typically used to define metrix (from code-behind, but it is possible to use binging).
        /// Alternatively, <see cref="MetadataItems"/> (which must remain empty) might be used in XAML markup.
        /// </summary>    
        public IEnumerable<PropertyGridDescriptorMetadata> MetadataSource
        {
            get => GetValue(MetadataSourceProperty) as IEnumerable<PropertyGridDescriptorMetadata>;
            set => SetValue(MetadataSourceProperty, value);
        }


        /// <summary>
        /// XAML items win over MetadataSource when non-empty. Returns null when there is no
        /// metadata or no common browsable properties; only properties named in metadata are shown.
        /// </summary>
        private IPropertyItemDescriptor[] PropertyDescriptorWithMetadataProvider(object[] instances)
        {
            IEnumerable<PropertyGridDescriptorMetadata> metadata = (_metadataItems != null && _metadataItems.Count > 0) ? _metadataItems : MetadataSource;
            if (metadata == null || metadata.Count() == 0) return null;

            var refNames = CreatePropertyIntersectionCollection(instances, (obj, pd) => pd.IsBrowsable);
            if (refNames == null || refNames.Count() == 0) return null;

            // Each OrderBy replaces the previous key rather than adding to it, so the final order
            // is by SortOrder, with equal SortOrder keeping the order the join produced.
            var items = (from pm in metadata
                         join pd in refNames
                            on pm.Name equals pd[0].Name
                         select new { pm, pd })
                         .OrderBy(a => a.pm.DisplayName ?? a.pd[0].DisplayName)
                         .OrderBy(a => a.pm.Category ?? a.pd[0].Category)
                         .OrderBy(a => a.pm.SortOrder)
                         .Select(a => new PropertyItemDescriptorWithMetadata(instances, a.pd, a.pm)).ToArray<IPropertyItemDescriptor>();

            return items;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == nameof(MetadataSource))
            {
                // Setting a non-null MetadataSource while XAML items exist throws, so the two
                // sources are never mixed.
                if (e.NewValue != null && (_metadataItems != null && _metadataItems.Count > 0))
                    throw new ApplicationException(Properties.Localizable.StrAttemptToSetMetadataSourceWhenMetadatasAlreadyContainsElements);
                PropertyDescriptorsProvider = PropertyDescriptorWithMetadataProvider; // force refresh
            }            
        }
    }
}
