using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// Turns a column or row of the topology diagram (or a count of them) into device independent
    /// units: "X" multiplies by <see cref="Topology.NODE_WIDTH"/>, anything else by
    /// <see cref="Topology.NODE_HEIGHT"/>.
    /// </summary>
    public sealed class TopologyCellConverter : IValueConverter
    {
        public static readonly TopologyCellConverter Instance = new TopologyCellConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double cells = value == null ? 0 : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return cells * ("X".Equals(parameter) ? Topology.NODE_WIDTH : Topology.NODE_HEIGHT);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
