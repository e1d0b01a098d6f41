using System;
using System.Numerics;
using Jalvador.MathLib;
using Jalvador.MathLib.Encryption;
using Xunit;

namespace JalvadorMathLib.Tests
{
    public class NumericsTests
    {
        [Fact]
        public void LinearInterpolatorFollowsEachSegment()
        {
            var ramp = new LinearInterpolator(new double[] { 0, 10, 20 }, new double[] { 0, 100, 40 });
            Assert.Equal(50, ramp.Interpolate(5), 9);
            Assert.Equal(70, ramp.Interpolate(15), 9);
            Assert.Throws<ArgumentOutOfRangeException>(() => ramp.Interpolate(21));
            var e = Assert.Throws<ArgumentException>(() => new LinearInterpolator(new double[] { 0, 1 }, new double[] { 0 }));
            Assert.Equal("The length of the two arrays must be the same.", e.Message);
        }

        [Fact]
        public void ClampedSplineReproducesACubic()
        {
            var t = new double[] { 0, 1, 2.5, 3 };
            var y = Array.ConvertAll(t, x => x * x * x);
            var spline = new CubicSpline();
            spline.Solve(t, y, CubicSpline.KnownValues.FirstDerivative, 0, 27);

            Assert.Equal(3.375, spline.Interpolate(1.5), 9);
            Assert.Equal(8, spline.Interpolate(2), 9);
            Assert.Equal(3, spline.GetFirstDerivativeAt(1), 9);
            Assert.Equal(6 * 2.5, spline.GetSecondDerivativeAt(2), 9);
            var e = Assert.Throws<ArgumentException>(() => spline.Interpolate(3.5));
            Assert.Equal("You can't interpolate outside the spline definition.", e.Message);
        }

        [Fact]
        public void NaturalSplineGetsEndSlopesFromTheEndSegments()
        {
            // y = x^3 has second derivatives 0 at 0 and 18 at 3; given those, the end slopes are exact.
            var t = new double[] { 0, 1, 2, 3 };
            var spline = new CubicSpline();
            spline.Solve(t, Array.ConvertAll(t, x => x * x * x), CubicSpline.KnownValues.SecondDerivative, 0, 18);
            Assert.Equal(18, spline.GetSecondDerivativeAt(3), 9);
            Assert.Equal(27, spline.GetFirstDerivativeAt(3), 6);
            Assert.Equal(0, spline.GetFirstDerivativeAt(0), 6);
            Assert.Equal(3.375, spline.Interpolate(1.5), 9);
        }

        [Fact]
        public void FftFindsTheToneAndPolynomialDerives()
        {
            var signal = new double[8];
            for (int i = 0; i < signal.Length; i++)
                signal[i] = 7 + 2 * Math.Cos(2 * Math.PI * 2 * i / 8.0);
            double[] magnitude = FFT.FFT_Magnitude(signal, true, true);
            Assert.Equal(4, magnitude.Length);
            Assert.Equal(0, magnitude[0], 9);
            Assert.Equal(8, magnitude[2], 9);
            Assert.Equal(0, magnitude[1], 9);

            Complex[] padded = FFT.Do(new Complex[] { 1, 1, 1, 1, 1, 1 });
            Assert.Equal(8, padded.Length);
            Assert.Equal(6, padded[0].Real, 9);

            var p = new Polynomial(new double[] { 3, 2, 1 });
            Assert.Equal(17, p.EvaluateAt(2), 9);
            Assert.Equal(new double[] { 6, 2 }, p.Derivative().Coefficients);
            var e = Assert.Throws<ApplicationException>(() => new Polynomial(new double[] { 5 }).Derivative());
            Assert.Equal("Invalid polynomial.", e.Message);
        }

        [Fact]
        public void WavesSampledBelowOncePerPeriodStayAtTheirStartValue()
        {
            // a resolution of 1 mm is one sample a second, a tenth of a 10 Hz period
            Assert.Equal(new double[] { 2, 2, 2, 2, 2 }, WaveGenerator.SineWave(5, 1, 10, 2, 3));
            Assert.Equal(new double[] { 5, 5, 5, 5, 5 }, WaveGenerator.CosineWave(5, 1, 10, 2, 3));
        }

        [Fact]
        public void XorEncryptionRoundTrips()
        {
            const string secret = "Drive-FW pass 42!";
            string hex = XORSymmetricEncryption.Encrypt(secret, "k3y");
            Assert.Equal(secret.Length * 2, hex.Length);
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.NotEqual(secret, XORSymmetricEncryption.Decrypt(hex, "other"));
            Assert.Equal(secret, XORSymmetricEncryption.Decrypt(hex, "k3y"));
        }
    }
}
