using System;
using System.Numerics;

namespace Jalvador.MathLib
{
    public static class FFT
    {
        /// <summary>
        /// Determine whether the incoming series length is power of 2
        /// If not, return the next power of 2 that can hold the sequence
        /// </summary>
        private static bool IsPowerOf2(uint N, out uint nextPowerOf2)
        {
            // Zero or one sample is reported as not a power of two with a target length of 2, so
            // Do pads a single value to two and an empty input to two zeros.
            if (N <= 1)
            {
                nextPowerOf2 = 2;
                return false;
            }

            bool isDivided = false;
            nextPowerOf2 = 1;

            // Halving N counts its bits into nextPowerOf2, and any odd remainder on the way marks
            // N as not a power of two, e.g. N=6 gives 4, then is doubled to 8.
            for (; N != 1; N /= 2)
            {
                nextPowerOf2 *= 2;
                uint num = N % 2;
                isDivided |= (num != 0);
            }

            if (!isDivided) return true;

            // The loop only reaches the highest power of two not above N, so one more doubling is
            // needed to hold all N samples.
            nextPowerOf2 *= 2;
            return false;
        }

        private static Complex TwiddleFactor(uint N)
        {
            return Complex.Exp(new Complex(0, -2 * Math.PI / N));
        }

        /// <summary>
        /// Performs FFT on the specified array.
        /// If the length of the array is not a power of 2, it will be zero-padded at the end to make it one.
        /// </summary>
        /// <param name="A">The input array.</param>
        /// <returns>Fast Fourier transformed array.</returns>
        public static Complex[] Do(Complex[] A)
        {
            uint N = (uint)A.Length, nextPowerOf2;
            // Padding with zeros after the data changes the frequency resolution of the result to
            // that of the padded length.
            if (!IsPowerOf2(N, out nextPowerOf2))
            {
                N = nextPowerOf2;
                Complex[] tempA = new Complex[N];
                for (uint i = 0; i < A.Length; ++i)
                {
                    tempA[i] = A[i];
                }
                A = tempA;
            }

            return _Do(A, N);
        }

        /// <summary>
        /// Calculate FFT for specified input and return magnitude response
        /// </summary>
        public static double[] FFT_Magnitude(double[] input, bool normalize, bool onlyPositive)
        {
            double mean = 0;

            // Zero Ordering
            if (normalize)
            {
                for (uint i = 0; i < input.Length; ++i)
                {
                    mean += input[i];
                }
                // Subtracting the mean removes the constant component so bin 0 does not dominate
                // the magnitudes; an empty input divides by zero and gives a NaN mean.
                mean /= input.Length;
            }

            Complex[] cplxInput = new Complex[input.Length];
            for (uint i = 0; i < input.Length; ++i)
                cplxInput[i] = new Complex(input[i] - mean, 0);

            Complex[] resp = Do(cplxInput);
            // The limit comes from the padded length, not the input length, e.g. 6 samples pad to
            // 8 and keep 4 bins.
            int limit = onlyPositive ? (int)(resp.Length / 2.0) : resp.Length;
            double[] result = new double[limit];
            for (uint i = 0; i < limit; ++i)
                result[i] = resp[i].Magnitude;

            return result;
        }

        /// <summary>
        /// This is a recursive radix-2 transform, so N must be a power of two and A must hold at
        /// least N values.
        /// </summary>
        private static Complex[] _Do(Complex[] A, uint N)
        {
            if (N == 1) return new Complex[] { A[0] };
            Complex twiddle = TwiddleFactor(N);
            Complex omega = new Complex(1, 0);
            Complex[] evenArr = new Complex[(int)(N / 2)],
                oddArr = new Complex[(int)(N / 2)];
            for (uint i = 0; i < (N / 2); ++i)
            {
                evenArr[i] = A[i * 2];
                oddArr[i] = A[i * 2 + 1];
            }
            Complex[] evenFFT = _Do(evenArr, N / 2),
                oddFFT = _Do(oddArr, N / 2),
                Y = new Complex[N];
            // Each butterfly fills bin i and bin i+N/2 from the same pair, and omega advances by
            // exp(-2πi/N) per step.
            for (uint i = 0; i <= (N / 2) - 1; i++)
            {
                Y[i] = evenFFT[i] + omega * oddFFT[i];
                Y[i + N / 2] = evenFFT[i] - omega * oddFFT[i];
                omega *= twiddle;
            }
            return Y;
        }
    }
}
