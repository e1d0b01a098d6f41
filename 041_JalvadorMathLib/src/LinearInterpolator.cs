/*
 * Piecewise linear interpolation. The constructor builds one line for each pair of neighbouring
 * points and tags it with its From and To bounds. Interpolate then evaluates the line whose closed
 * range contains x.
 */
using System;
using System.Linq;
using Jalvador.MathLib.Properties;

namespace Jalvador.MathLib
{
    public class LinearInterpolator
    {
        private readonly RangePolynomial[] _ranges;

        public LinearInterpolator(double[] points, double[] values)
        {
            if (points.Length != values.Length)
                throw new ArgumentException(Localizable.StrLengthOfInputArraysMustBeTheSame);
            _ranges = new RangePolynomial[points.Length - 1];
            for (int i = 0; i < points.Length - 1; ++i)
                _ranges[i] = new RangePolynomial()
                    {
                        From = points[i],
                        To = points[i + 1],
                        LinePolynomial = LineCalculator.Calculate(points[i], values[i], points[i + 1], values[i + 1])
                    };
        }

        public double Interpolate(double x)
        {
            // Ranges are scanned in input order and the first match wins, so an x equal to a
            // shared knot uses the earlier segment. An x outside every range throws.
            RangePolynomial poly = _ranges.FirstOrDefault(item => item.From <= x && x <= item.To);
            if (poly != null)
                return poly.LinePolynomial.EvaluateAt(x);
            throw new ArgumentOutOfRangeException("x");
        }

        private class RangePolynomial
        {
            public double From;
            public double To;
            public Polynomial LinePolynomial;
        }
    }
}
