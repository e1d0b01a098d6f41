/*
 * Picks a frozen brush for a robot joint label from two precomputed eight-entry palettes: one for
 * rotary joints and one used for every other joint type. The static constructor builds both
 * palettes once from Colors3D, converting SharpDX Color4 channels in 0..1 to WPF byte colours.
 * Convert adds three flag offsets (selected 1, darker 2, hidden 4) into an index from 0 to 7 and
 * returns that entry, so the palette layout must follow the same bit order. ConvertBack never
 * pushes a value back.
 */
using SharpDX;

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;

using joint = Jalvador.Lib3D.Model.Joint;

using sw = System.Windows;

using Binding = System.Windows.Data.Binding;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Jalvador.Lib3D
{
    public class RobotJointLabelColorConverter : Singleton<RobotJointLabelColorConverter>, IMultiValueConverter
    {
        // settings:

        const float DarkenLevel = 0.3f;
        /// <summary>
        /// Scales the source alpha for the hidden entries 4 and 5, so an alpha of 1.0 becomes 0.1,
        /// which is stored as byte 25.
        /// </summary>
        const float AlphaLevel = 0.1f;

        /// <summary>
        /// Entries are laid out by index = selected + darker + hidden, and Convert indexes them
        /// directly, so reordering entries changes which label state gets which colour.
        /// </summary>
        static SolidColorBrush[] _colorsRotary = new SolidColorBrush[mapSize];
        static SolidColorBrush[] _colorsLinear = new SolidColorBrush[mapSize];

        // ------------------------------------------------
        // implementation

        static object[] _doNothing = { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };

        /// <summary>
        /// Eight entries are the 2 x 2 x 2 combinations of the three flags below.
        /// </summary>
        const int mapSize = 8; // the total number of brushes in a map
        const int indSelected = 1; // the index offset of a brush in the brush map
        /// <summary>
        /// The offsets are distinct powers of two, so their sums never collide.
        /// </summary>
        const int indDarker = 2; // the index offset of a brush in the brush map
        const int indHidden = 4; // the index offset of a brush in the brush map

        /// <summary>
        /// Multiplies each 0..1 channel by 255 and truncates, so 0.5 gives 127, not 128.
        /// </summary>
        static Color ColorFromArgb(float a, float r, float g, float b)
        {
            return Color.FromArgb((byte)(a * 255),
                                  (byte)(r * 255),
                                  (byte)(g * 255),
                                  (byte)(b * 255));
        }

        /// <summary>
        /// Same truncating conversion for a Color4, used for entries that keep the source alpha.
        /// </summary>
        static Color ColorFromArgb(Color4 c)
        {
            return Color.FromArgb((byte)(c.Alpha * 255),
                                  (byte)(c.Red   * 255),
                                  (byte)(c.Green * 255),
                                  (byte)(c.Blue  * 255));
        }

        /// <summary>
        /// Runs once, before the type is first used, so both palettes and Selected are filled
        /// before any Convert call or static property read.
        /// </summary>
        static RobotJointLabelColorConverter()
        {
            // first, linear brushes
            Color4 c;

            c = Colors3D.LinearJointColor;
            _colorsLinear[0] = new SolidColorBrush(ColorFromArgb(c));

            c = Colors3D.SelectionColor;
            _colorsLinear[1] = new SolidColorBrush(ColorFromArgb(c));

            // Darker entries blend toward black by DarkenLevel through SmoothStep, which eases the
            // amount first: 0.3 becomes 0.09 * (3 - 0.6) = 0.216, so a channel of 1.0 ends near
            // 0.784.
            c = Color4.SmoothStep(Colors3D.LinearJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[2] = new SolidColorBrush(ColorFromArgb(c));

            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[3] = new SolidColorBrush(ColorFromArgb(c));
            // --

            c = Colors3D.LinearJointColor;
            // Hidden entries keep the RGB channels and scale only the alpha.
            _colorsLinear[4] = new SolidColorBrush(ColorFromArgb( c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));

            c = Colors3D.SelectionColor;
            _colorsLinear[5] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));

            // Entries 6 and 7 (hidden plus darker) reuse the darker colours at full alpha, so such
            // a label gets the same colour as a visible darker one.
            c = Color4.SmoothStep(Colors3D.LinearJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[6] = new SolidColorBrush(ColorFromArgb(c));

            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[7] = new SolidColorBrush(ColorFromArgb(c));

            // Freezing makes the brushes read-only and usable from any thread, which lets every
            // binding share the same instances.
            for (int i = 0; i < _colorsLinear.Length; i++)
                _colorsLinear[i].Freeze();

            // now, rotary brushes
            c = Colors3D.RotaryJointColor;
            _colorsRotary[0] = new SolidColorBrush(ColorFromArgb(c));

            c = Colors3D.SelectionColor;
            _colorsRotary[1] = new SolidColorBrush(ColorFromArgb(c));

            c = Color4.SmoothStep(Colors3D.RotaryJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[2] = new SolidColorBrush(ColorFromArgb(c));

            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[3] = new SolidColorBrush(ColorFromArgb(c));
            // --

            c = Colors3D.RotaryJointColor;
            _colorsRotary[4] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));

            c = Colors3D.SelectionColor;
            _colorsRotary[5] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));

            c = Color4.SmoothStep(Colors3D.RotaryJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[6] = new SolidColorBrush(ColorFromArgb(c));

            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[7] = new SolidColorBrush(ColorFromArgb(c));

            for (int i = 0; i < _colorsRotary.Length; i++)
                _colorsRotary[i].Freeze();

            // Selected is a plain static field holding the rotary selection entry; both palettes
            // build entry 1 from the same SelectionColor.
            Selected = _colorsRotary[1];
        }

        public static SolidColorBrush RotaryJointLabelBrush => _colorsRotary[0];
        public static SolidColorBrush RotaryJointDarkerLabelBrush => _colorsRotary[2];

        public static SolidColorBrush Selected;
        public static SolidColorBrush LinearJointLabelBrush => _colorsLinear[0];
        public static SolidColorBrush LinearJointDarkerLabelBrush => _colorsLinear[2];

        /// <summary>
        /// values[0] must be a joint type, values[1] an optional bool for selected, and values[2]
        /// an optional bool where false means hidden; parameter is an optional bool for darker.
        /// Example: a rotary joint that is selected, darker and not visible gives 1 + 2 + 4 = 7, so
        /// _colorsRotary[7] is returned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty array, or any input still unset, yields UnsetValue, so the binding target
            // falls back instead of casting a missing value.
            if ((values == null) || (values.Length == 0) || (Array.IndexOf(values, DependencyProperty.UnsetValue) >= 0))
                return DependencyProperty.UnsetValue;

            int ret = 0;
            int offset;

            // selected?
            offset = (values.Length > 1) && ((bool)values[1]) ? indSelected : 0;
            ret += offset; // index of a color in the palette

            // darker?
            offset = ((parameter != null) && ((bool)parameter)) ? indDarker : 0;
            ret += offset; // index of a color in the palette

            // hidden?
            offset = (values.Length > 2) && (!(bool)values[2]) ? indHidden : 0;
            ret += offset; // index of a color in the palette

            // Any joint type other than Rotary uses the linear palette.
            if ((joint.JointType)values[0] != joint.JointType.Rotary)
                return _colorsLinear[ret];
            else
                return _colorsRotary[ret];
        }

        /// <summary>
        /// Returns four DoNothing entries whatever the length of targetTypes.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return _doNothing;
        }
    }
}
