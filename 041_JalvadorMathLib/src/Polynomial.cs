using System;
using System.Collections.Generic;

namespace Jalvador.MathLib
{
    /// <summary>
    /// Represents a generated single-variable polynomial.
    /// </summary>
    public class Polynomial
    {
        /// <summary>
        /// Holds the coefficients
        /// </summary>
        private double[] _coefficients;

        /// <summary>
        /// Returns the polinomial coefficients
        /// </summary>
        public IEnumerable<double> Coefficients { get { return _coefficients; } }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="coefficients"></param>
        public Polynomial(double[] coefficients)
        {
            // The array is kept as given, not copied, so later changes by the caller show up here.
            // Coefficients run highest order first.
            _coefficients = coefficients;
        }

        /// <summary>
        /// Calculates the derivative of the polynomial
        /// </summary>
        /// <returns></returns>
        public Polynomial Derivative()
        {
            // A constant (one coefficient) has no derivative here and throws rather than returning
            // zero.
            if (_coefficients == null || _coefficients.Length < 2)
                throw new ApplicationException(Properties.Localizable.StrInvalidPolynomial);

            var order = _coefficients.Length - 1;
            var derivative = new double[order];

            // Each term is multiplied by its power. For example, {3, 2, 1} (3x² + 2x + 1) gives
            // {6, 2}.
            for (var i = 0; i < order; i++)
                derivative[i] = _coefficients[i] * (order - i);

            return new Polynomial(derivative);
        }

        /// <summary>
        /// Evaluates the value at the requested position
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double EvaluateAt(double x)
        {
            // The last coefficient is the constant term. An empty array makes this index -1 and
            // throws.
            var order = _coefficients.Length - 1;
            var value = _coefficients[order];

            // The power for index i is order - i, so index 0 carries the highest power.
            for (var i = 0; i < order; i++)
                value += (_coefficients[i] * Math.Pow(x, (order - i)));

            return value;
        }
    }
}
