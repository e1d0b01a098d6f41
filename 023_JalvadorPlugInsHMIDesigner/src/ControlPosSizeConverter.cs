/*
 * A shared WPF converter that turns a page editor into a one-line text showing where the single
 * selected control sits and how big it is.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Converts a PageEditor to position and size of a selected control.
    /// </summary>
    internal class ControlPosSizeConverter : Singleton<ControlPosSizeConverter>, IValueConverter
    {
        #region IValueConverter Members

        public object Convert (object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            PageEditor pe = value as PageEditor;
            // Anything that is not a PageEditor, including null, yields UnsetValue, so the binding
            // falls back to its default.
            if (pe == null)
            {
                return DependencyProperty.UnsetValue;
            }
            var selection = pe.EditorControl.Selection;
            // With no selection, or with more than one control selected, nothing is shown;
            // position and size only make sense for exactly one control.
            if (selection.SelectedControls.Count != 1)
            {
                return DependencyProperty.UnsetValue;
            }
            var bounds = selection.Bounds;
            // For example, bounds at 10,20 with size 100x50 give "10, 20   100 x 50".
            return string.Format ("{0}, {1}   {2} x {3}", bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        public object ConvertBack (object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members
    }
}
