using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Xunit;

namespace RoboTool.MPPlugIn.Tests
{
    public class ToolCalibrationTests
    {
        // flange poses at which a tool tip with offset t touched one fixed point q: p = q - R t, with
        // R = Rz(W) Ry(V) Rx(U) in degrees (the controller's pose convention)
        private static double[] Pose(double[] t, double[] q, double u, double v, double w)
        {
            double a = u * Math.PI / 180, b = v * Math.PI / 180, c = w * Math.PI / 180;
            double[,] r =
            {
                { Math.Cos(c) * Math.Cos(b), Math.Cos(c) * Math.Sin(b) * Math.Sin(a) - Math.Sin(c) * Math.Cos(a), Math.Cos(c) * Math.Sin(b) * Math.Cos(a) + Math.Sin(c) * Math.Sin(a) },
                { Math.Sin(c) * Math.Cos(b), Math.Sin(c) * Math.Sin(b) * Math.Sin(a) + Math.Cos(c) * Math.Cos(a), Math.Sin(c) * Math.Sin(b) * Math.Cos(a) - Math.Cos(c) * Math.Sin(a) },
                { -Math.Sin(b), Math.Cos(b) * Math.Sin(a), Math.Cos(b) * Math.Cos(a) },
            };
            var p = new double[3];
            for (int i = 0; i < 3; i++)
                p[i] = q[i] - (r[i, 0] * t[0] + r[i, 1] * t[1] + r[i, 2] * t[2]);
            return new[] { p[0], p[1], p[2], u, v, w };
        }

        // the TCP calibration as RoboDataProvider.CalcToolOffset runs it: the poses go to TABLE(start + 4),
        // TCP_CALIBRATE has the controller compute the offset into TABLE(start), which is read back as
        // offset and deviation
        private static double[] Calibrate(ControllerStandIn standIn, double[][] poses, ToolOrientation? orientation)
        {
            var context = ControllerStandIn.Context();
            const int start = 5000;
            Assert.True(TABLE.ExecuteSet(standIn.Queue, new TABLE.RangeSet_t(start + 4, poses.SelectMany(p => p).ToArray()), context), context.Error.ErrorString);
            Assert.True(TCP_CALIBRATE.Execute(standIn.Queue, start + 4, start, poses.Length, orientation, context), context.Error.ErrorString);
            var result = new TABLEVALUES.RangeDouble_t(start, start + 3);
            Assert.True(TABLEVALUES.Execute(standIn.Queue, result, context), context.Error.ErrorString);
            return result.array;
        }

        [Fact]
        public void ToolOffsetIsComputedFromTheTaughtPoses()
        {
            using (var standIn = new ControllerStandIn())
            {
                double[] t = { 12, -4, 135 }, q = { 420, 150, 80 };
                var result = Calibrate(standIn, new[] { Pose(t, q, 0, 0, 0), Pose(t, q, 25, 0, 40), Pose(t, q, 0, -30, 90), Pose(t, q, -20, 15, -60) }, null);
                Assert.Equal(t[0], result[0], 6);
                Assert.Equal(t[1], result[1], 6);
                Assert.Equal(t[2], result[2], 6);
                Assert.Equal(0, result[3], 6);

                // a SCARA turns only about Z: with that orientation the offset across Z is found, along it 0;
                // a pose taught off the point shows as the deviation
                double[] planar = { 30, 18, 0 };
                var scara = new[] { Pose(planar, q, 0, 0, 0), Pose(planar, q, 0, 0, 70), Pose(planar, q, 0, 0, 160), Pose(planar, q, 0, 0, 250) };
                scara[3][0] += 0.5;
                result = Calibrate(standIn, scara, ToolOrientation.Z);
                Assert.Equal(30, result[0], 0);
                Assert.Equal(18, result[1], 0);
                Assert.Equal(0, result[2]);
                Assert.InRange(result[3], 0.1, 0.5);

                // poses that all turn about one axis leave the full offset open: the controller refuses
                var context = ControllerStandIn.Context();
                Assert.True(TABLE.ExecuteSet(standIn.Queue, new TABLE.RangeSet_t(5004, scara.SelectMany(p => p).ToArray()), context));
                Assert.False(TCP_CALIBRATE.Execute(standIn.Queue, 5004, 5000, scara.Length, null, context));
            }
        }
    }
}
