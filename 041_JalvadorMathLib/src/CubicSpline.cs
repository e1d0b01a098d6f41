using System;
using System.Collections.Generic;
using System.Drawing;
using Jalvador.MathLib.Properties;

namespace Jalvador.MathLib
{
	/// <summary>
	/// This class implements cubic spline interpolation.
	/// References: http://en.wikipedia.org/wiki/Spline_interpolation
	/// </summary>
	public class CubicSpline
	{
		#region Fields

		private bool _solved = false;
		private double[] _T;
		private double[] _Y;
		private double[] _S2;
		private double[] _S1;
		private uint _N;

		private const double one_sixth = 1.0/6.0;

		#endregion Fields

		#region Methods

		/// <summary>
		/// Computes cubic splines.
		/// </summary>
		/// <param name="T">Positions of the control points, strictly monotonically increasing. Must be sorted.</param>
		/// <param name="Y">Function values at T</param>
		/// <param name="method">The method used to find the second derivative.</param>
		/// <param name="knownStartValue">If the method is KnownValues.FirstDerivative, the value of the first derivative 
		/// at T[0]. Otherwise, the value of the second derivative at T[0].
		/// </param>
		/// <param name="knownEndValue">If the method is KnownValues.FirstDerivative, the value of the first derivative 
		/// at T[T.Length - 1]. Otherwise, the value of the second derivative at T[T.Length - 1].
		/// </param>
		public void Solve(double[] T, double[] Y, CubicSpline.KnownValues method, double knownStartValue, double knownEndValue)
		{
			if (T == null)
				throw new System.ArgumentNullException("T");
			if (Y == null)
				throw new System.ArgumentNullException("Y");
		
			if (T.Length != Y.Length)
				throw new System.ArgumentException(Localizable.StrLengthOfInputArraysMustBeTheSame);

			if (method != CubicSpline.KnownValues.FirstDerivative && method != CubicSpline.KnownValues.SecondDerivative)
				throw new System.ArgumentException(Localizable.StrUnknownMethodOfCalculation);

			uint N = (uint)T.Length;
			if (N < 2)
				throw new System.ArgumentException(Localizable.StrAtLeastTwoControlPointsAreRequiredForASpline);

			// Positions must strictly increase, because each interval width is a divisor in the
			// spline equations.
			for (uint i = 0; i < N - 1; i++)
				if (T[i + 1] <= T[i] || Math.Abs(T[i + 1] - T[i]) < double.Epsilon)
					throw new System.ArgumentException(Localizable.StrEachPointInTheInputPositionsMustBeStrictlyGreaterThanThePrevious);

			// State is cleared before the new arrays are attached, so a later exception leaves the
			// spline unsolved.
			_solved = false;
			_S2 = null;
			_T = null;
			_Y = null;
			_N = N;
			_T = T;
			_Y = Y;

			_S1 = LinearAlgebra.CreateVector<double>(N);
			_S2 = LinearAlgebra.CreateVector<double>(N);

			double[] mu = LinearAlgebra.CreateVector<double>(N);
			double[] lambda = LinearAlgebra.CreateVector<double>(N);
			double[] d = LinearAlgebra.CreateVector<double>(N);

			double x0 = T[0], x1 = T[1];
			double y0 = Y[0], y1 = Y[1];
			double h0 = x1 - x0;

			double dd0 = CalculateDividedDifference(y0, y1, h0);
			double dd1 = 0;
			double dd = 0;

			// For a clamped start the first row uses the given slope; for a natural-style start
			// the row becomes 2·S2[0] = d[0], which fixes S2[0] to the given value.
			if (method == CubicSpline.KnownValues.FirstDerivative)
			{
				lambda[0] = 1;
				d[0] = 6 / h0 * (dd0 - knownStartValue);   // d0
				mu[0] = 0;
			}
			else if (method == CubicSpline.KnownValues.SecondDerivative)
			{
				lambda[0] = 0;
				d[0] = 2 * knownStartValue; // knownStartValue = second derivative 
				mu[0] = 0;
			}

			// Each inner row links S2[i-1], S2[i], S2[i+1] with weights mu and lambda that sum to
			// 1, and h0 carries the previous interval width into the next step.
			for (uint i = 1; i <= N - 2; ++i)
			{
				double x2 = T[i + 1];
				double y2 = Y[i + 1];
				dd1 = x2 - x1;
				mu[i] = CalculateMu(h0, dd1);
				lambda[i] = 1 - mu[i];
				d[i] = CalculateD(y0, y1, y2, h0, dd1);

				x0 = x1;
				x1 = x2;
				
				y0 = y1;
				y1 = y2;

				h0 = dd1;
			}

			
			if (method == CubicSpline.KnownValues.FirstDerivative)
			{
				dd = x1 - x0;
				dd1 = CalculateDividedDifference(y0, y1, dd);
				mu[N - 1] = 1;
				d[N - 1] = 6 / dd * (knownEndValue - dd1); // dN-1
				lambda[N - 1] = 0;
			}
			else if (method == CubicSpline.KnownValues.SecondDerivative)
			{
				mu[N - 1] = 0;
				d[N - 1] = 2 * knownEndValue; // knownEndValue = second derivative
				lambda[N - 1] = 0;
			}

			double[] lambda_s = LinearAlgebra.CreateVector<double>(N);
			double[] d_s = LinearAlgebra.CreateVector<double>(N);

			// Forward sweep of the tridiagonal solver with diagonal 2; it needs 2 - mu·lambda_s to
			// stay non-zero.
			lambda_s[0] = 0.5 * lambda[0];
			d_s[0] = 0.5 * d[0];

			for (uint i = 1; i < N; ++i)
			{
				lambda_s[i] = lambda[i] / (2 - mu[i] * lambda_s[i - 1]);
				d_s[i] = (d[i] - mu[i] * d_s[i - 1]) / (2 - mu[i] * lambda_s[i - 1]);
			}

			_S2[N - 1] = d_s[N - 1];

			// Back substitution recovers the second derivatives from the last point towards the
			// first.
			for (int i = (int)N - 2; i >= 0; --i)
			{
				_S2[i] = d_s[i] - lambda_s[i] * _S2[i + 1];
			}

			
			if (method == CubicSpline.KnownValues.FirstDerivative)
			{
				_S1[0] = knownStartValue;
				_S1[N - 1] = knownEndValue;
			}
			else
			{
				double[][] A = LinearAlgebra.CreateSquareMatrix<double>(4);
				double[] y = LinearAlgebra.CreateVector<double>(4);
				double[] res = LinearAlgebra.CreateVector<double>(4);

				A[0][0] = 6 * T[0];
				A[0][1] = 2;

				A[1][0] = 6 * T[1];
				A[1][1] = 2;

				A[2][0] = Math.Pow(T[0], 3);
				A[2][1] = Math.Pow(T[0], 2);
				A[2][2] = T[0];
				A[2][3] = 1;

				A[3][0] = Math.Pow(T[1], 3);
				A[3][1] = Math.Pow(T[1], 2);
				A[3][2] = T[1];
				A[3][3] = 1;

				y[0] = _S2[0];
				y[1] = _S2[1];
				y[2] = _Y[0];
				y[3] = _Y[1];

				LinearAlgebra.SolveSystemOfLinearEquations(A, y, res);

				_S1[0] = 3*res[0]*Math.Pow(_T[0], 2) + 2*res[1]*_T[0] + res[2];

				A[0][0] = 6 * T[N-2];
				A[0][1] = 2;

				A[1][0] = 6 * T[N-1];
				A[1][1] = 2;

				A[2][0] = Math.Pow(T[N - 2], 3);
				A[2][1] = Math.Pow(T[N - 2], 2);
				A[2][2] = T[N - 2];
				A[2][3] = 1;

				A[3][0] = Math.Pow(T[N - 1], 3);
				A[3][1] = Math.Pow(T[N - 1], 2);
				A[3][2] = T[N - 1];
				A[3][3] = 1;

				y[0] = _S2[N-2];
				y[1] = _S2[N-1];
				y[2] = _Y[N - 2];
				y[3] = _Y[N - 1];

				LinearAlgebra.SolveSystemOfLinearEquations(A, y, res);

				_S1[N-1] = 3 * res[0] * Math.Pow(_T[N - 1], 2) + 2 * res[1] * _T[N - 1] + res[2];
			}

			// Interior slopes are the derivative at the right end of interval [i-1, i] of the
			// cubic built from S2.
			for (int i = 1; i < (N - 1); ++i)
			{
				dd = _T[i] - _T[i - 1];
				_S1[i] = 0.5*_S2[i]*dd + (Y[i] - Y[i - 1])/dd - one_sixth*(_S2[i] - _S2[i - 1])*dd;
			}

			_solved = true;
		}

		/// <summary>
		/// Interpolate on the specified position
		/// </summary>
		/// <param name="t">Position to be used for interpolation.</param>
		public double Interpolate(double t)
		{
			if (!_solved)
				throw new System.InvalidOperationException(Localizable.StrSplineIsNotSolved);

			// Values are only defined on the closed range of the control points; no extrapolation
			// is done.
			if ((t < _T[0]) || (t > _T[_N - 1]))
				throw new System.ArgumentException(Localizable.StrCanNotInterpolateOutsideTheSplineDefinition);

			uint seg = FindSegmentStart(0, _N - 1, t);

			double t0 = _T[seg], y0 = _Y[seg], t1 = _T[seg + 1], y1 = _Y[seg + 1];
			double h = t1 - t0;

			// Standard spline form in terms of the second derivatives at both ends of the segment,
			// which reproduces y0 at t0 and y1 at t1.
			return one_sixth * _S2[seg] * Math.Pow((t1 - t), 3) / h
					+ one_sixth * _S2[seg + 1] * Math.Pow(t - t0, 3) / h
					+ (y0 - one_sixth * _S2[seg] * Math.Pow(h, 2)) * (t1 - t) / h
					+ (y1 - one_sixth * _S2[seg + 1] * Math.Pow(h, 2)) * (t - t0) / h;
		}

		/// <summary>
		/// Gets the first derivative of function at specified index.
		/// </summary>
		public double GetFirstDerivativeAt(int index)
		{
			if (!_solved)
				throw new ApplicationException(Localizable.StrSplineNotSolved);
			if (index < 0 || index >= _N)
				throw new ArgumentException(Localizable.StrRequestedIndexOutsideTheRangeOfPoints);
			return _S1[index];
		}

		/// <summary>
		/// Get the second derivative from the spline of specified index
		/// </summary>
		public double GetSecondDerivativeAt(int index)
		{
			if (!_solved)
				throw new ApplicationException(Localizable.StrSplineNotSolved);
			if (index < 0 || index >= _N)
				throw new ArgumentException(Localizable.StrRequestedIndexOutsideTheRangeOfPoints);
			return _S2[index];
		}

		/// <summary>
		/// Find the nearest index of the (left, right) domain for the specified input value
		/// </summary>
		/// <param name="left">Left index of the start domain</param>
		/// <param name="right">Right index of the end domain</param>
		/// <param name="t">Value for x-axis to be interpolated for</param>
		/// <returns>Returns the closest index of the specified pair of indices</returns>
		private uint FindSegmentStart(uint left, uint right, double t)
		{
			// Binary search for the segment holding t; a value equal to an interior knot returns
			// that knot as the segment start.
			uint high = right - left;
			if (high == 1)
				return left;

			uint halfIndex = left + (high) / 2;
			if (halfIndex == left)
				return halfIndex;
			// When t lies on the last knot the segment start is one before it, so seg + 1 stays
			// inside the arrays.
			if (halfIndex == right)
				return halfIndex - 1;

			if (t > _T[halfIndex])
				return FindSegmentStart(halfIndex, right, t);
			else
				if (t < _T[halfIndex])
					return FindSegmentStart(left, halfIndex, t);
			return halfIndex;
		}

		#endregion Methods

		#region Helper Methods

		private static double CalculateDividedDifference(double f0, double f1, double h)
		{
			return ((f1 - f0)/h);
		}

		private static double CalculateD(double f0, double f, double f1, double h0, double h)
		{
			return (6*(CalculateDividedDifference(f, f1, h) - CalculateDividedDifference(f0, f, h0)))/(h0 + h);
		}

		private static double CalculateLambda(double h0, double h)
		{
			return (h/(h0 + h));
		}

		private static double CalculateMu(double h0, double h)
		{
			return (h0/(h0 + h));
		}

		#endregion Helper Methods

		#region Unit Tests

		public static IEnumerable<PointF> UnitTest()
		{
			List<PointF> points = new List<PointF>();
			double prev_value = 0;
			double prev_slope = 0;
			var midx = new double[] { 0, 50, 100, 150, 200 };
			var midy = new double[] { prev_value, 100, 75, 50, 75 };
			var spline = new CubicSpline();
			spline.Solve(midx, midy, KnownValues.FirstDerivative, prev_slope, prev_slope);
			// Samples the spline at each integer position below the last knot and returns the
			// points.
			for (double i = 0; i < midx[midx.Length - 1]; ++i)
			{
				double value = spline.Interpolate(i);
				double slope = value - prev_value;
				prev_value = value;
				prev_slope = slope;
				points.Add(new PointF((float)i, (float)value));
			}
			return points;
		}

		#endregion Unit Tests

		/// <summary>
		/// Known values of either the first or the second derivative.
		/// </summary>
		public enum KnownValues
		{
			/// <summary>
			/// Known values are the values of the first derivative.
			/// </summary>
			FirstDerivative,

			/// <summary>
			/// Known values are the values of the second derivative.
			/// </summary>
			SecondDerivative
		}
	}
}
