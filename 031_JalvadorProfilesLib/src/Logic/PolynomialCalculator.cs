using System;
using Jalvador.MathLib;

namespace Jalvador.ProfilesLib.Logic
{
    /// <summary>
    /// Builds the polynomial of a segment from the values and derivatives given at both of its ends
    /// (position, speed, acceleration, ...). With n values per end the polynomial has degree 2n - 1,
    /// so 3 values give a degree-5, 4 a degree-7 and 5 a degree-9 polynomial.
    /// </summary>
    public static class PolynomialCalculator
    {
        /// <summary>
        /// Solves for the polynomial p with p^(k)(x0) = left[k] and p^(k)(x1) = right[k] for every k.
        /// The coefficients run highest order first, as Polynomial wants them.
        /// </summary>
        public static Polynomial Calculate(double x0, double[] left, double x1, double[] right)
        {
            if (left == null || right == null || left.Length != right.Length || left.Length == 0)
                throw new ArgumentException("Both ends need the same number of boundary values.");

            int n = left.Length;
            uint size = (uint)(2 * n);
            var A = LinearAlgebra.CreateSquareMatrix<double>(size);
            var b = LinearAlgebra.CreateVector<double>(size);
            var c = LinearAlgebra.CreateVector<double>(size);

            // Row k: k-th derivative at x0; row n + k: k-th derivative at x1. Column j holds the
            // coefficient of x^j.
            for (int k = 0; k < n; k++)
            {
                for (int j = k; j < size; j++)
                {
                    double factor = 1;
                    for (int m = 0; m < k; m++)
                        factor *= j - m;
                    A[k][j] = factor * Math.Pow(x0, j - k);
                    A[n + k][j] = factor * Math.Pow(x1, j - k);
                }
                b[k] = left[k];
                b[n + k] = right[k];
            }

            LinearAlgebra.SolveSystemOfLinearEquations(A, b, c);

            var coefficients = new double[size];
            for (int j = 0; j < size; j++)
                coefficients[j] = c[size - 1 - j];
            return new Polynomial(coefficients);
        }
    }
}
