/*
 * Control that holds the selected alignment as a string, together with the converter that maps
 * alignment values to displayed content. SelectedValue binds two-way by default, so a plain
 * binding writes the user's pick back to its source. UserSelectionChanged is raised only through
 * the internal FireUserSelectionChanged. This lets code in the same assembly report user picks
 * separately from programmatic value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor
{
    public class ContentAlignmentControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty SelectedValueProperty =
           DependencyProperty.Register("SelectedValue", typeof(string), typeof(ContentAlignmentControl),
           new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ValueToContentConverterProperty =
            DependencyProperty.Register("ValueToContentConverter", typeof(Alignment2ObjectConverter), typeof(ContentAlignmentControl),
            new FrameworkPropertyMetadata(null));

        public string SelectedValue
        {
            get
            {
                return (string)GetValue(SelectedValueProperty);
            }
            set
            {
                SetValue(SelectedValueProperty, value);
            }
        }

        public Alignment2ObjectConverter ValueToContentConverter
        {
            get
            {
                return (Alignment2ObjectConverter)GetValue(ValueToContentConverterProperty);
            }
            set
            {
                SetValue(ValueToContentConverterProperty, value);
            }
        }

        internal void FireUserSelectionChanged()
        {
            // The null-conditional call makes firing with no subscribers do nothing.
            UserSelectionChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler UserSelectionChanged;
    }
}
