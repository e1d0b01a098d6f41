/*
 * A grid column that can be hidden through a bool IsVisible property. While IsVisible is false,
 * Width is coerced to zero. Switching it back restores the assigned width, because coercion leaves
 * the base value untouched. Width defaults to one star.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class ColumnDefinitionWithVisibility : ColumnDefinition
    {
        private static Type _myType = typeof(ColumnDefinitionWithVisibility);
        private static GridLength _zeroLength = new GridLength(0);

        /// <summary>
        /// Defaults to true. AffectsParentMeasure makes the owning grid measure again when the
        /// value flips.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), _myType, new FrameworkPropertyMetadata(BoxedBool.True, FrameworkPropertyMetadataOptions.AffectsParentMeasure));
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        static ColumnDefinitionWithVisibility()
        {
            // Overrides Width metadata for this type only, setting a 1* default and adding the
            // coercion callback.
            WidthProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, OnWidthCoerceValue));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsVisibleProperty)
            {
                // Width's own value has not changed, so coercion must be rerun explicitly;
                // otherwise toggling IsVisible would leave the actual width as it was.
                this.CoerceValue(WidthProperty);
            }
        }

        private static object OnWidthCoerceValue(DependencyObject d, object baseValue)
        {
            // Any other type passes the value through unchanged.
            if (!(d is ColumnDefinitionWithVisibility columnDefinition))
                return baseValue;

            return columnDefinition.OnWidthCoerceValue(baseValue);
        }

        private object OnWidthCoerceValue(object baseValue)
        {
            if (!IsVisible)
                return _zeroLength;

            return baseValue;
        }
    }
}
