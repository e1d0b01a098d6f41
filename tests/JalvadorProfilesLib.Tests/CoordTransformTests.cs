using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Xunit;

namespace JalvadorProfilesLib.Tests
{
    public class CoordTransformTests
    {
        private static CoordTransform PlotTransform()
        {
            // as the curve view sets it up: y grows upwards, logical window 0..10 x 0..100
            var transform = (CoordTransform)CoordTransform.Identity.Clone(false, true);
            transform.UpdateLogicalExtents(0, 0, 10, 100);
            transform.UpdateCanvas(new Rectangle(20, 10, 200, 400));
            return transform;
        }

        [Fact]
        public void FlippedTransformMapsLogicalWindowOntoPlotAndBack()
        {
            var transform = PlotTransform();

            double x = 10, y = 100;
            transform.Convert(ref x, ref y);
            Assert.Equal(220.0, x, 9);
            Assert.Equal(10.0, y, 9);      // top of the plot

            x = 0; y = 0;
            transform.Convert(ref x, ref y);
            Assert.Equal(20.0, x, 9);
            Assert.Equal(410.0, y, 9);     // bottom of the plot

            transform.ConvertBack(ref x, ref y);
            Assert.Equal(0.0, x, 9);
            Assert.Equal(0.0, y, 9);
        }

        [Fact]
        public void ZoomToRectBelowOnePercentIsIgnoredAndZoomAllRestores()
        {
            var transform = PlotTransform();

            // a rectangle of 1x1 pixels is far below 1% of the window: nothing changes
            transform.ZoomToRect(100, 100, 101, 101);
            double x = 10, y = 0;
            transform.Convert(ref x, ref y);
            Assert.Equal(220.0, x, 9);

            // the left half of the plot fills it after zooming
            transform.ZoomToRect(20, 10, 120, 410);
            x = 5; y = 0;
            transform.Convert(ref x, ref y);
            Assert.Equal(220.0, x, 9);

            transform.ZoomAll();
            x = 5; y = 0;
            transform.Convert(ref x, ref y);
            Assert.Equal(120.0, x, 9);
        }
    }
}
