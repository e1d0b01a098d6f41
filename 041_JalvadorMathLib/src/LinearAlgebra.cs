using System;
using Jalvador.MathLib.Properties;

namespace Jalvador.MathLib
{
    public static class LinearAlgebra
    {
        public static T[] CreateVector<T>(uint size)
        {
            return new T[size];
        }

        public static T[][] CreateSquareMatrix<T>(uint size)
        {
            T[][] result = new T[size][];
            for (uint i = 0; i < size; ++i)
                result[i] = new T[size];
            return result;
        }

        /// <summary>
        /// Solves A·x = b by Gaussian elimination with partial pivoting. A and b are left unchanged.
        /// </summary>
        public static void SolveSystemOfLinearEquations(double[][] A, double[] b, double[] x)
        {
            int n = A.Length;
            if (b.Length != n || x.Length != n)
                throw new ArgumentException(Localizable.StrAOrBOrXDimensionNotExpected);

            double[][] m = new double[n][];
            double scale = 0;
            for (int i = 0; i < n; ++i)
            {
                if (A[i].Length != n)
                    throw new ArgumentException(Localizable.StrMatrixAIsNotSquare);
                m[i] = new double[n + 1];
                Array.Copy(A[i], m[i], n);
                m[i][n] = b[i];
                for (int j = 0; j < n; ++j)
                    scale = Math.Max(scale, Math.Abs(A[i][j]));
            }

            for (int col = 0; col < n; ++col)
            {
                int pivot = col;
                for (int row = col + 1; row < n; ++row)
                    if (Math.Abs(m[row][col]) > Math.Abs(m[pivot][col]))
                        pivot = row;

                if (Math.Abs(m[pivot][col]) <= scale * 1e-12)
                    throw new ArgumentException(Localizable.StrProvidedSystemHasAZeroEquation);

                double[] temp = m[col];
                m[col] = m[pivot];
                m[pivot] = temp;

                for (int row = col + 1; row < n; ++row)
                {
                    double factor = m[row][col] / m[col][col];
                    for (int j = col; j <= n; ++j)
                        m[row][j] -= factor * m[col][j];
                }
            }

            for (int row = n - 1; row >= 0; --row)
            {
                double sum = m[row][n];
                for (int j = row + 1; j < n; ++j)
                    sum -= m[row][j] * x[j];
                x[row] = sum / m[row][row];
            }
        }
    }
}
