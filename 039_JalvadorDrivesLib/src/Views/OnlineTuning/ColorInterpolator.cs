/*
 * Maps a numeric value to a color by interpolating each ARGB channel separately between stop
 * colors, and builds one matching gradient brush from the same stops. The constructor splits the
 * dictionary into a key array plus one array per channel and gives each pair to its own
 * LinearInterpolator. It also writes the stops into a frozen brush. GetColor queries the four
 * interpolators, and CreateBrush hands out copies of that brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Jalvador.MathLib;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public class ColorInterpolator
    {
        private readonly LinearInterpolator _R;
        private readonly LinearInterpolator _G;
        private readonly LinearInterpolator _B;
        private readonly LinearInterpolator _A;
        private readonly LinearGradientBrush _brush = new LinearGradientBrush();

        public ColorInterpolator(IDictionary<double, Color> stopColors)
        {
            var points = new double[stopColors.Count];
            var points_R = new double[stopColors.Count];
            var points_G = new double[stopColors.Count];
            var points_B = new double[stopColors.Count];
            var points_A = new double[stopColors.Count];
            var stopValues = new List<KeyValuePair<Color, double>>();

            // Both bounds start inverted, so the first key sets both of them.
            double maxValue = double.MinValue, minValue = double.MaxValue;

            for (int i = 0; i < stopColors.Count; i++)
            {
                // Keys are taken in the dictionary's enumeration order, so points[i] and each
                // channel array stay aligned at index i.
                var key = stopColors.Keys.ElementAt(i);
                var value = stopColors[key];

                // Save the colors to transform them to GradientStops
                stopValues.Add(new KeyValuePair<Color, double>(value, key));

                // Put into linear interpolator
                points[i] = key;

                // Test max and min of the keys
                minValue = Math.Min(minValue, key);
                maxValue = Math.Max(maxValue, key);

                points_R[i] = value.R;
                points_G[i] = value.G;
                points_B[i] = value.B;
                points_A[i] = value.A;
            }

            _A = new LinearInterpolator(points, points_A);
            _R = new LinearInterpolator(points, points_R);
            _G = new LinearInterpolator(points, points_G);
            _B = new LinearInterpolator(points, points_B);

            foreach (var item in stopValues)
            {
                // Offsets rescale the keys to 0..1 measured from the smallest key: for keys 0, 50
                // and 200 the offsets are 0, 0.25 and 1.
                _brush.GradientStops.Add(new GradientStop(item.Key, (item.Value - minValue) / (maxValue - minValue)));
            }
            // The shared brush is frozen so it cannot change; callers get their own copies from
            // CreateBrush.
            _brush.Freeze();
        }

        public System.Windows.Media.Color GetColor(double point)
        {
            // The byte cast drops the fraction, so a channel value of 127.8 becomes 127.
            byte a = (byte)_A.Interpolate(point);
            byte r = (byte)_R.Interpolate(point);
            byte g = (byte)_G.Interpolate(point);
            byte b = (byte)_B.Interpolate(point);

            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }

        public System.Windows.Media.Brush CreateBrush()
        {
            // Cloning a frozen brush gives an unfrozen copy that each caller may modify without
            // touching _brush.
            return _brush.Clone();
        }
    }
}
