#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

#endregion

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Derives from DependencyObject so the default brushes are dependency properties that can take
    /// bindings or resource references.
    /// </summary>
    public class BackgroundForegroundConverter : DependencyObject, IMultiValueConverter
    {
        /// <summary>
        /// Gets or sets the converter provider.
        /// The Converter simply proxies its IMultiValueConverter functions into internal
        /// calls the provider's IToolValueConverter methods.
        /// </summary>
        /// <value>
        /// The converter provider.
        /// </value>
        public IToolWithSelectablePresenter? ConverterProvider { get; set; }


        /// <summary>
        /// Gets or sets the default brush.
        /// </summary>
        /// <value>
        /// The default brush.
        /// </value>
        public Brush DefaultBrush
        {
            get => (Brush)GetValue(DefaultBrushProperty);
            set => SetValue(DefaultBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the default brush selected.
        /// </summary>
        /// <value>
        /// The default brush selected.
        /// </value>
        public Brush DefaultBrushSelected
        {
            get => (Brush)GetValue(DefaultBrushSelectedProperty);
            set => SetValue(DefaultBrushSelectedProperty, value);
        }

        /// <summary>
        /// Gets or sets the default brush is read only.
        /// </summary>
        /// <value>
        /// The default brush is read only.
        /// </value>
        public Brush DefaultBrushIsReadOnly
        {
            get => (Brush)GetValue(DefaultBrushIsReadOnlyProperty);
            set => SetValue(DefaultBrushIsReadOnlyProperty, value);
        }

        /// <summary>
        /// Gets or sets the default brush selected inactive.
        /// </summary>
        /// <value>
        /// The default brush selected inactive.
        /// </value>
        public Brush DefaultBrushSelectedInactive
        {
            get => (Brush)GetValue(DefaultBrushSelectedInactiveProperty);
            set => SetValue(DefaultBrushSelectedInactiveProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the foreground color is requested instead of the background color.
        /// </summary>
        public bool Foreground { get; set; }


        /// <summary>
        /// The DefaultBrush dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultBrushProperty =
            DependencyProperty.Register("DefaultBrush", typeof(Brush), typeof(BackgroundForegroundConverter));

        /// <summary>
        /// The DefaultBrushSelected dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultBrushSelectedProperty =
            DependencyProperty.Register("DefaultBrushSelected", typeof(Brush), typeof(BackgroundForegroundConverter));


        /// <summary>
        /// The DefaultBrushDefaultBrushSelectedInactive dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultBrushSelectedInactiveProperty =
            DependencyProperty.Register("DefaultBrushSelectedInactive", typeof(Brush), typeof(BackgroundForegroundConverter));


        /// <summary>
        /// The DefaultBrushDefaultBrushIsReadOnly dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultBrushIsReadOnlyProperty =
            DependencyProperty.Register("DefaultBrushIsReadOnly", typeof(Brush), typeof(BackgroundForegroundConverter));




        /// <inheritdoc/>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // validate args
            if (values == null || values.Length < 4)
            {
                return DependencyProperty.UnsetValue;
            }
            // values[0..3] must be value, state, selected and focus flags; anything else yields
            // UnsetValue.
            if (values[0] is not double value ||
                values[1] is not ToolValueState state ||
                values[2] is not bool itemIsSelected ||
                values[3] is not bool focusIsOnAddress)
            {
                return DependencyProperty.UnsetValue;
            }
            bool isCellReadOnly = false;
            // An optional fifth bool marks a read-only cell; it is read only when exactly five
            // values are passed.
            if(values.Length==5 && values[4] is bool) {
                isCellReadOnly = (bool)values[4];

            }

            IToolValueConverter? converterProvider = ConverterProvider?.CurrentValuePresenter;

            // try to get color from value converter if there's any
            Brush brush = converterProvider != null ?
                                (Foreground ?
                                 converterProvider.ForegroundColorFor(value, state, itemIsSelected, focusIsOnAddress) :
                                 converterProvider.BackgroundColorFor(value, state, itemIsSelected, focusIsOnAddress, isCellReadOnly)) :
                                null;
            // Fallback order: read-only beats selection; otherwise unselected gives DefaultBrush,
            // selected without focus on the address gives the inactive brush, and selected with
            // focus gives DefaultBrushSelected.
            if(brush == null) {
                if (!isCellReadOnly) {
                    if (!itemIsSelected) {
                        return DefaultBrush;
                    }
                    else if (!focusIsOnAddress) {
                        return DefaultBrushSelectedInactive;
                    }
                    else {
                        return DefaultBrushSelected;
                    }
                }
                // If DefaultBrushIsReadOnly is unset, null is returned for a read-only cell.
                brush = DefaultBrushIsReadOnly;
            }
            return brush;
        }

        /// <inheritdoc/>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // this is TwoWay binding and we don't need it here
            return null;
        }
    }
}
