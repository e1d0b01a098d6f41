/*
 * Lines up content after TreeView item headers that sit at different depths. Each TreeView keeps
 * the largest horizontal header offset seen so far in the attached SharedWidth property. The
 * converter returns the gap between that maximum and the current item's offset as a GridLength.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    public class TreeViewItemOffsetConverter : Jalvador.BaseLib.Singleton<TreeViewItemOffsetConverter>, IMultiValueConverter
    {
        public static readonly DependencyProperty SharedWidthProperty = DependencyProperty.RegisterAttached("SharedWidth",
             typeof(double), typeof(TreeViewItemOffsetConverter), new FrameworkPropertyMetadata(0.0));

        static public void SetSharedWidth(UIElement element, double order)
        {
            element.SetValue(SharedWidthProperty, order);
        }

        static public double GetSharedWidth(UIElement element)
        {
            return (double)element.GetValue(SharedWidthProperty);
        }
        #region IMultiValueConverter Members

        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return Binding.DoNothing;
            }

            // Only the first bound value is read.
            TreeViewItem item = values[0] as TreeViewItem;
            if (item == null)
            {
                return Binding.DoNothing;
            }
            TreeView tv = item.FindVisualParent<TreeView>();
            if (tv == null)
            {
                return Binding.DoNothing;
            }

            // Get current header position.
            Point p = item.TransformToAncestor(tv).Transform(new Point());

            // Example: a stored maximum of 60 and an item at X 40 give GridLength(20). An item at
            // X 80 raises the stored maximum to 80 and gets 0. This converter only raises the
            // stored value and never lowers it.
            double maxValue = GetSharedWidth(tv);
            if (maxValue < p.X)
            {
                maxValue = p.X;
                SetSharedWidth(tv, maxValue);
            }
            return new GridLength(maxValue - p.X);
        }


        /// <summary>
        /// Conversion is one-way.
        /// </summary>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

}
