/*
 * Shows an alignment value as content, using a data template chosen through an alignment
 * converter. The control wraps the converter in a template selector and installs it on its
 * PART_ContentPresenter. It does this again when the template is applied or the converter property
 * changes, and the selector asks the converter to turn each item into a DataTemplate. Four static
 * multi-value converters take a value plus its converter and return vertical and horizontal cell
 * indices (0 to 2) and spans (1 or 3) for the eleven alignments.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor
{
    /// <summary>
    /// Displays a content alignment (left, middle, etc) as an image
    /// </summary>
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class ContentAlignmentIndicatorControl : Control
    {
        public static readonly DependencyProperty ValueProperty;

        public static readonly DependencyProperty ValueToContentConverterProperty;

        public static IMultiValueConverter AlignmentToVCell;
        public static IMultiValueConverter AlignmentToHCell;

        public static IMultiValueConverter AlignmentToHSpan;
        public static IMultiValueConverter AlignmentToVSpan;

        /// <summary>
        /// Cached template part. It is null until OnApplyTemplate finds it, and stays null if the
        /// template has no ContentPresenter of that name.
        /// </summary>
        private ContentPresenter _part_ContentPresenter;

        /// <summary>
        /// Desired indicator for current value.
        /// Value should match the appropriate converter: ValueToContentConverter
        /// </summary>
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// DataTemplateSelector handler to show content.
        /// </summary>
        public Alignment2ObjectConverter ValueToContentConverter
        {
            get
            {
                return (Alignment2ObjectConverter)(GetValue(ValueToContentConverterProperty));
            }
            set
            {
                SetValue(ValueToContentConverterProperty, value);
            }
        }

        private static void OnValueToContentConverter_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentAlignmentIndicatorControl)d).SetDataTemplateConverter();
        }

        public ContentAlignmentIndicatorControl()
        {
            // During construction the template part has not been found yet, so this call does
            // nothing; the real setup happens in OnApplyTemplate or when the converter changes.
            SetDataTemplateConverter();
        }

        private void SetDataTemplateConverter()
        {
            if (this._part_ContentPresenter != null)
            {
                var selector = this._part_ContentPresenter.ContentTemplateSelector as MyContentTemplateSelector;
                // A new selector is built only when the current one is missing, of another type,
                // or wraps a different converter, which avoids replacing an equivalent selector. A
                // null converter clears the selector.
                if (selector?.Converter != this.ValueToContentConverter)
                {
                    this._part_ContentPresenter.ContentTemplateSelector =
                        (ValueToContentConverter != null) ? new MyContentTemplateSelector(ValueToContentConverter) : null;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no ContentPresenter with this name, the field stays null and no
            // selector is installed.
            this._part_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            this.SetDataTemplateConverter();
        }

        private class MyContentTemplateSelector : 
            System.Windows.Controls.DataTemplateSelector
        {
            public readonly Alignment2ObjectConverter Converter;
            public MyContentTemplateSelector(Alignment2ObjectConverter conv)
            {
                this.Converter = conv;
            }

            public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
            {
                if (this.Converter == null)
                {
                    return null;
                }
                // Asks the converter for a DataTemplate target using the invariant culture. A
                // result of any other type becomes null through the as cast.
                return this.Converter.Convert(item, typeof(DataTemplate), null,
                    System.Globalization.CultureInfo.InvariantCulture) as DataTemplate;
            }
        }

        /// <summary>
        /// Registers the dependency properties. Only ValueToContentConverter has a change callback,
        /// so changing Value alone never rebuilds the selector.
        /// </summary>
        static ContentAlignmentIndicatorControl()
        {
            ValueProperty = DependencyProperty.Register(nameof(Value),
                typeof(object), typeof(ContentAlignmentIndicatorControl),
                new FrameworkPropertyMetadata());

            ValueToContentConverterProperty = DependencyProperty.Register(nameof(ValueToContentConverter),
                typeof(Alignment2ObjectConverter), typeof(ContentAlignmentIndicatorControl),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnValueToContentConverter_Changed)));
            // Each array lists its results in the same order as the checks in Convert: top-left,
            // top-center, top-right, middle-left, middle-center, middle-right, bottom-left,
            // bottom-center, bottom-right, zoom, stretch. For example, middle-right gives VCell 1,
            // HCell 2 and both spans 1. Stretch gives cell 0,0 with both spans 3, and zoom gives
            // VCell 1, HCell 0, HSpan 3, VSpan 1.
            AlignmentToVCell = new ContentAlignment2Value
            {
                Values = new object[] { 0, 0, 0, 1, 1, 1, 2, 2, 2, 1, 0 }
            };
            AlignmentToHCell = new ContentAlignment2Value
            {
                Values = new object[] { 0, 1, 2, 0, 1, 2, 0, 1, 2, 0, 0 }
            };
            AlignmentToHSpan = new ContentAlignment2Value
            {
                Values = new object[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 3, 3 }
            };
            AlignmentToVSpan = new ContentAlignment2Value
            {
                Values = new object[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 3 }
            };
        }

        private class ContentAlignment2Value : IMultiValueConverter
        {
            public object[] Values { get; set; }
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Expects exactly two inputs, the value and its Alignment2ObjectConverter. A
                // different count, a missing converter or a null value yields UnsetValue, so the
                // binding falls back to its fallback or default value.
                if (values == null || values.Length != 2)
                {
                    return DependencyProperty.UnsetValue;
                }

                Alignment2ObjectConverter strategy = values[1] as Alignment2ObjectConverter;
                if (strategy == null || values[0] == null)
                {
                    return DependencyProperty.UnsetValue;
                }

                // When the converter compares as strings, the value is first turned into text, so
                // a value of any type matches a key by its ToString result; otherwise Equals
                // compares the raw object.
                object vkey = strategy.ConvertValueToString ? values[0]?.ToString() : values[0];

                // Checks run in array order and the first matching key wins, so if two alignments
                // share a key the earlier one is returned. No match gives UnsetValue.
                if (vkey.Equals(strategy.TopLeftValue))
                {
                    return this.Values[0];
                }
                if (vkey.Equals(strategy.TopCenterValue))
                {
                    return this.Values[1];
                }
                if (vkey.Equals(strategy.TopRightValue))
                {
                    return this.Values[2];
                }
                if (vkey.Equals(strategy.MiddleLeftValue))
                {
                    return this.Values[3];
                }
                if (vkey.Equals(strategy.MiddleCenterValue))
                {
                    return this.Values[4];
                }
                if (vkey.Equals(strategy.MiddleRightValue))
                {
                    return this.Values[5];
                }
                if (vkey.Equals(strategy.BottomLeftValue))
                {
                    return this.Values[6];
                }
                if (vkey.Equals(strategy.BottomCenterValue))
                {
                    return this.Values[7];
                }
                if (vkey.Equals(strategy.BottomRightValue))
                {
                    return this.Values[8];
                }
                if (vkey.Equals(strategy.ZoomValue))
                {
                    return this.Values[9];
                }
                if (vkey.Equals(strategy.StretchValue))
                {
                    return this.Values[10];
                }
                return DependencyProperty.UnsetValue;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // Conversion works in one direction only; converting back always returns null.
                return null;
            }
        }
    }
}
