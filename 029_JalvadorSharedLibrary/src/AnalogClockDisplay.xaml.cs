/*
 * Draws an analog clock face into geometries declared in the XAML part of this control, with
 * DoDraw recomputing every tick mark and all three hands. The constructor builds empty line
 * geometries for the quarter-hour, five-minute and single-minute ticks once. DoDraw afterwards
 * only moves their end points, so these arrays must exist before the first draw. A redraw runs
 * when Time changes or the control is resized. All sizes come from the smaller of ActualWidth and
 * ActualHeight, so the face stays round and centered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public partial class AnalogClockDisplay : UserControl
    {
        /// <summary>
        /// Changes are routed through TimePropertyChanged to DoDraw. There is no coercion, so any
        /// DateTime is accepted.
        /// </summary>
        public static DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(DateTime), typeof(AnalogClockDisplay), new PropertyMetadata(new PropertyChangedCallback(TimePropertyChanged)));
        public DateTime Time { get { return (DateTime)GetValue(TimeProperty); } set { SetValue(TimeProperty, value); } }
        
        private LineGeometry[] _ticks15, _ticks5, _ticks1;
        /// <summary>
        /// 60 marks the top of the dial: 60 minutes map to a full turn, which is the same position
        /// as 0.
        /// </summary>
        private static double[] _minutes15 = new double[] { 15, 30, 45, 60 };
        private static double[] _minutes5 = new double[] { 5, 10, 20, 25, 35, 40, 50, 55 };

        /// <summary>
        /// Creates count empty lines and installs them as one GeometryGroup on target. It returns
        /// the same instances so DoDraw can move them in place without rebuilding the drawing.
        /// </summary>
        private static LineGeometry[] GenerateTicks(GeometryDrawing target, int count) 
        {
            LineGeometry[] res = new LineGeometry[count];
            GeometryGroup group = new GeometryGroup();

            for (int i = 0; i < res.Length; i++) {
                res[i] = new LineGeometry();
                group.Children.Add(res[i]);
            }

            target.Geometry = group;
            return res;
        }

        public AnalogClockDisplay()
        {
            this.InitializeComponent();

            _ticks15 = GenerateTicks(__ticks, _minutes15.Length);
            _ticks5 = GenerateTicks(__ticksSmall, _minutes5.Length);
            // 48 is the number of minutes from 1 to 59 that are not multiples of 5. That is 59
            // minus the 11 values 5 to 55, and it matches the loop that fills _ticks1.
            _ticks1 = GenerateTicks(__ticksMinutes, 48);
        }

        private static void TimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ac = obj as AnalogClockDisplay;
            if (ac != null) ac.DoDraw();
        }

        /// <summary>
        /// Maps value on a dial of mod steps to an angle measured clockwise from the top: 15 of 60
        /// gives π/2.
        /// </summary>
        private double RadiansFromTimeValue(double value, int mod) { return ((double)value) * 2.0 * Math.PI / mod; }
        private void DoDraw()
        {
            // s is the diameter of the face. Before the first layout both sizes are 0, so every
            // point lands on the center until SizeChanged draws again.
            var s = this.ActualWidth > this.ActualHeight ? this.ActualHeight : this.ActualWidth;
            var cp = new System.Windows.Point(this.ActualWidth / 2, this.ActualHeight / 2);
            double o = 0, n = 0;

            // center circle
            this.__circle.Center = cp;
            // The rim sits 5% outside the tick ends, which reach at most s/2.
            this.__circle.RadiusX = this.__circle.RadiusY = 1.05 * s / 2;

            for (int i = 0; i < _minutes15.Length; i++)
            {
                var radians = RadiansFromTimeValue(_minutes15[i], 60);
                // Sin gives the horizontal offset and -Cos the vertical one because screen y grows
                // downward. For 15 minutes o = s/2 and n = 0, a point straight right of center.
                o = Math.Sin(radians) * s / 2.0;
                n = -Math.Cos(radians) * s / 2.0;
                _ticks15[i].EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);
                // Quarter-hour ticks run from 80% to 100% of the radius, five-minute ticks from
                // 90% and minute ticks from 95%. Longer ticks therefore mark coarser divisions.
                _ticks15[i].StartPoint = new System.Windows.Point(cp.X + 0.8 * o, cp.Y + 0.8 * n);
            }
            for (int i = 0; i < _minutes5.Length; i++)
            {
                var radians = RadiansFromTimeValue(_minutes5[i], 60);
                o = Math.Sin(radians) * s / 2.0;
                n = -Math.Cos(radians) * s / 2.0;
                _ticks5[i].EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);
                _ticks5[i].StartPoint = new System.Windows.Point(cp.X + 0.9 * o, cp.Y + 0.9 * n);
            }

            int j = 0;
            for (double i = 1; i < 60; i++)
            {
                // Multiples of 5 already have longer ticks. j advances only for drawn minutes, so
                // it stays below 48.
                if (i % 5 == 0) continue;
                var radians = RadiansFromTimeValue(i, 60);
                o = Math.Sin(radians) * s / 2.0;
                n = -Math.Cos(radians) * s / 2.0;
                _ticks1[j].EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);
                _ticks1[j].StartPoint = new System.Windows.Point(cp.X + 0.95 * o, cp.Y + 0.95 * n);
                j++;
            }

            // Seconds
            var seconds = RadiansFromTimeValue(Time.Second, 60);
            // The hands have different lengths relative to the radius: seconds 85%, minutes 80%,
            // hours 60%.
            o = Math.Sin(seconds) * 0.85 * s / 2.0;
            n = -Math.Cos(seconds) * 0.85 * s / 2.0;
            this.__arrowS.StartPoint = cp;
            this.__arrowS.EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);

            // Minutes
            var minutes = RadiansFromTimeValue((this.Time.Minute + 60) % 60, 60);
            o = Math.Sin(minutes) * 0.8 * s / 2.0;
            n = -Math.Cos(minutes) * 0.8 * s / 2.0;
            this.__arrowW.StartPoint = cp;
            this.__arrowW.EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);

            // Hours
            var hours = RadiansFromTimeValue((this.Time.Hour + 12) % 12, 12);
            // The hour hand uses only Time.Hour, so it points at whole hours. For 15:40,
            // (15+12)%12 = 3 gives π/2, straight right.
            o = Math.Sin(hours) * 0.6 * s / 2.0;
            n = -Math.Cos(hours) * 0.6 * s / 2.0;
            this.__arrowH.StartPoint = cp;
            this.__arrowH.EndPoint = new System.Windows.Point(cp.X + o, cp.Y + n);

            this.InvalidateVisual();
        }
        /// <summary>
        /// Redraws everything because all positions scale with the current size.
        /// </summary>
        private void __This_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.DoDraw();
        }
    }
}
