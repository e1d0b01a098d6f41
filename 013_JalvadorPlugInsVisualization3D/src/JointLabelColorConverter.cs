/*
 * Maps a joint's type and three on/off display flags from a multi-binding to one of sixteen
 * prebuilt, frozen brushes for joint labels. The static constructor fills two eight-entry tables,
 * one for revolute joints and one for every other joint type. Each table is indexed by summing
 * flag values: 1 for selected, 2 for darker, 4 for hidden. Convert builds that index from the
 * bound values and the converter parameter, then picks the table by joint type. ConvertBack leaves
 * all sources unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using SharpDX;
using System.Globalization;
using Color = System.Windows.Media.Color;

namespace Jalvador.PlugIns.Visualization3D
{
    /// <summary>
    /// A color converter for <see cref="FKWindow"/> joints
    /// </summary>
    internal class JointLabelColorConverter : Singleton<JointLabelColorConverter>, IMultiValueConverter
    {
        private const float DarkenLevel = 0.3f;
        private const float AlphaLevel = 0.1f;
        /// <summary>
        /// One slot per combination of three flags, so indices run 0 to 7. The flag values 1, 2 and
        /// 4 must stay distinct powers of two so each combination sums to a unique index.
        /// </summary>
        private const int mapSize = 2 * 2 * 2;
        private const int indSelected = 1;
        private const int indDarker = 2;
        private const int indHidden = 4;
        private static SolidColorBrush[] _colorsRotary = new SolidColorBrush[mapSize];
        private static SolidColorBrush[] _colorsLinear = new SolidColorBrush[mapSize];

        /// <summary>
        /// Binding.DoNothing tells WPF to leave a source untouched. This array has four entries.
        /// </summary>
        private static readonly object[] _doNothing = 
        { 
            Binding.DoNothing, Binding.DoNothing, 
            Binding.DoNothing, Binding.DoNothing 
        };

        /// <summary>
        /// Set at the end of the static constructor to the rotary table's selected brush, index 1.
        /// </summary>
        public static SolidColorBrush Selected;

        private static Color ColorFromArgb(float a, float r, float g, float b)
        {
            // Channels are expected in 0 to 1 and scaled to bytes; the cast truncates, so 0.5
            // becomes 127.
            return Color.FromArgb((byte)(a * 255f), (byte)(r * 255f), (byte)(g * 255f), (byte)(b * 255f));
        }

        private static Color ColorFromArgb(Color4 c)
        {
            return Color.FromArgb((byte)(c.Alpha * 255f), (byte)(c.Red * 255f), (byte)(c.Green * 255f), (byte)(c.Blue * 255f));
        }

        static JointLabelColorConverter()
        {
            // Linear colors
            Color4 c = Colors3D.LinearJointColor;
            _colorsLinear[0] = new SolidColorBrush(ColorFromArgb(c));
            c = Colors3D.SelectionColor;
            _colorsLinear[1] = new SolidColorBrush(ColorFromArgb(c));
            // SmoothStep toward black by 0.3 gives the darker variant of the base color.
            c = Color4.SmoothStep(Colors3D.LinearJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[2] = new SolidColorBrush(ColorFromArgb(c));
            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[3] = new SolidColorBrush(ColorFromArgb(c));
            c = Colors3D.LinearJointColor;
            // Hidden variants keep RGB but scale alpha by 0.1; an alpha of 1.0 becomes 0.1, which
            // is byte 25 after truncation.
            _colorsLinear[4] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Colors3D.SelectionColor;
            _colorsLinear[5] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Color4.SmoothStep(Colors3D.LinearJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[6] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsLinear[7] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            // Freezing makes the shared static brushes unmodifiable and usable from any thread.
            for (int i = 0; i < _colorsLinear.Length; i++)
            {
                _colorsLinear[i].Freeze();
            }

            // Rotary colors
            c = Colors3D.RotaryJointColor;
            _colorsRotary[0] = new SolidColorBrush(ColorFromArgb(c));
            c = Colors3D.SelectionColor;
            _colorsRotary[1] = new SolidColorBrush(ColorFromArgb(c));
            c = Color4.SmoothStep(Colors3D.RotaryJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[2] = new SolidColorBrush(ColorFromArgb(c));
            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[3] = new SolidColorBrush(ColorFromArgb(c));
            c = Colors3D.RotaryJointColor;
            _colorsRotary[4] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Colors3D.SelectionColor;
            _colorsRotary[5] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Color4.SmoothStep(Colors3D.RotaryJointColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[6] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            c = Color4.SmoothStep(Colors3D.SelectionColor, (Color4)SharpDX.Color.Black, DarkenLevel);
            _colorsRotary[7] = new SolidColorBrush(ColorFromArgb(c.Alpha * AlphaLevel, c.Red, c.Green, c.Blue));
            for (int i = 0; i < _colorsRotary.Length; i++)
            {
                _colorsRotary[i].Freeze();
            }

            Selected = _colorsRotary[1];
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue when there are no inputs or any input is unset avoids the bool
            // and enum casts below.
            if (values == null || values.Length == 0 || Array.IndexOf(values, DependencyProperty.UnsetValue) >= 0)
            {
                return DependencyProperty.UnsetValue;
            }
            int ind = 0;
            // A missing second value counts as not selected. For example, selected true, parameter
            // true and visible false give 1 + 2 + 4 = 7, the dark, faint selection brush.
            ind += values.Length > 1 && (bool)values[1] ? indSelected : 0;
            ind += parameter != null && (bool)parameter ? indDarker : 0;
            // The third value reads as visibility, so the hidden bit is added only when it is
            // false; if it is absent, the label is treated as visible.
            ind += values.Length > 2 && (bool)!(bool)values[2] ? indHidden : 0;
            // Only Revolute joints use the rotary table; every other joint type falls to the
            // linear table.
            return ((Joint.JointType)values[0]) != Joint.JointType.Revolute ? _colorsLinear[ind] : _colorsRotary[ind];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Labels are display-only, so nothing is ever written back to the sources.
            return _doNothing;
        }
    }
}
