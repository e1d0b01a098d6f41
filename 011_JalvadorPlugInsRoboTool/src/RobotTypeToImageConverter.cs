/*
 * Turns a RobotType into an icon object for WPF bindings by walking an array of type-to-icon
 * pairs. The first pair whose type matches supplies the icon. A value that is not a RobotType, or
 * a type with no entry, gets the unknown icon instead. Two shared instances serve 24- and 48-pixel
 * icon sets built from static tables. Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using static Jalvador.CommunicationsLibrary.robo_data;
using Jalvador.PlugIns.RoboTool.Themes;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Exchange data between a RobotType definition and icons.
    /// </summary>
    public class RobotTypeToImageConverter : IValueConverter
    {
        //-------------------------------------------------------------------
        // Private Members

        private Tuple<RobotType, object>[] _map;

        /// <summary>
        /// Returned whenever no pair matches.
        /// </summary>
        private object _unknown;

        /// <summary>
        /// The map is stored as given and must not be null, since Convert indexes it once a
        /// RobotType arrives.
        /// </summary>
        public RobotTypeToImageConverter(Tuple<RobotType, object>[] map, object unknown)
        {
            _map = map;
            _unknown = unknown;
        }

        /// <summary>Convert a RobotType value to its icon.</summary>
        /// <param name="value">The RobotType value to convert.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>The icon that matches the RobotType; if no match is found the unknown robot icon is returned.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-RobotType value skips the search and falls through to the unknown
            // icon.
            if (value is RobotType robotType)
            {
                for (int ndx = 0; ndx < _map.Length; ++ndx)
                {
                    // Several types may share an icon; for example, 6_AXIS_SERIAL and
                    // AXYZBC_ARTICULATED both map to Robot_6axis24 in the 24-pixel table.
                    if (_map[ndx].Item1 == robotType) return _map[ndx].Item2;
                }
            }

            return _unknown;
        }

        /// <summary>Is not supported.</summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns><see cref="DependencyProperty.UnsetValue"/></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding engine that no value was produced, so the source is
            // left untouched.
            return DependencyProperty.UnsetValue;
        }

        //-------------------------------------------------------------------
        // Static Members

        private static Tuple<RobotType, object>[] s_Map24 = new[]
        {
            new Tuple<RobotType, object>(RobotType.MP_ROBOT_TYPE_6_AXIS_SERIAL, IconSet.Robot_6axis24),
            new Tuple<RobotType, object>(RobotType.MP_ROBOT_TYPE_AXYZBC_ARTICULATED, IconSet.Robot_6axis24),
            new Tuple<RobotType, object>(RobotType.MP_ROBOT_TYPE_CARTESIAN_SCARA, IconSet.Robot_Scara24),
            new Tuple<RobotType, object>(RobotType.MP_ROBOT_TYPE_XYZ, IconSet.Robot_XYZ24),
            new Tuple<RobotType, object>(RobotType.MP_ROBOT_TYPE_PALLETISER, IconSet.Robot_Palletizer24),
            new Tuple<RobotType, object>((RobotType)(-1), IconSet.AddRobot24)
        };
        private  static object s_Unknown24 = IconSet.Robot_Unknown24;

        /// <summary>
        /// Same entries and order as the 24-pixel table, with 48-pixel icons.
        /// </summary>
        private static Tuple<RobotType, object>[] s_Map48 = new[]
        {
            new Tuple<RobotType,object>(RobotType.MP_ROBOT_TYPE_6_AXIS_SERIAL, IconSet.Robot_6axis48),
            new Tuple<RobotType,object>(RobotType.MP_ROBOT_TYPE_AXYZBC_ARTICULATED, IconSet.Robot_6axis48),
            new Tuple<RobotType,object>(RobotType.MP_ROBOT_TYPE_CARTESIAN_SCARA, IconSet.Robot_Scara48),
            new Tuple<RobotType,object>(RobotType.MP_ROBOT_TYPE_XYZ, IconSet.Robot_XYZ48),
            new Tuple<RobotType,object>(RobotType.MP_ROBOT_TYPE_PALLETISER, IconSet.Robot_Palletizer48),
            new Tuple<RobotType,object>((RobotType)(-1), IconSet.AddRobot48)
        };
        private static object s_Unknown48 = IconSet.Robot_Unknown48;

        /// <summary>
        /// Static fields initialize in declaration order, so the maps and unknown icons above are
        /// already set here; declaring these instances earlier would hand them null maps.
        /// </summary>
        public static RobotTypeToImageConverter Instance24 = new RobotTypeToImageConverter(s_Map24, s_Unknown24);
        public static RobotTypeToImageConverter Instance48 = new RobotTypeToImageConverter(s_Map48, s_Unknown48);
    }
}
