/*
 * Converts a SharpDX Matrix to and from text in invariant culture. Writing puts one matrix row per
 * line. Reading takes any 16 values separated by commas or whitespace, in row-major order.
 */
using System;
using System.Linq;
using System.Text;
using SharpDX;

namespace Jalvador.Lib3D.Model.XML
{
    public static class MatrixHelper
    {
        private static readonly char[] _separators = { ',', ' ', '\t', '\n', '\r' };

        public static string ToString (ref Matrix m)
        {
            StringBuilder sb = new StringBuilder ();
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    // A line break goes before every row except the first. Every value, including
                    // the last in a row, is followed by a space.
                    if (j == 0 && i > 0)
                        sb.AppendLine ();

                    sb.Append (m[i, j].ToString (System.Globalization.NumberFormatInfo.InvariantInfo));
                    sb.Append (' ');
                }
            }
            return sb.ToString ();
        }

        public static Matrix FromString (string sValue)
        {
            // Null, empty and blank strings are rejected before splitting.
            if (string.IsNullOrWhiteSpace (sValue))
                throw new ArgumentException (Properties.Localizable.StrNullOrEmptyStringProvided, "sValue");

            string[] arrTokens = sValue.Split (_separators, StringSplitOptions.RemoveEmptyEntries);

            // More than 16 tokens are accepted; only the first 16 are read.
            if (arrTokens.Length < 16)
                throw new ArgumentException (Properties.Localizable.Str16ValuesExpected, "sValue");

            Matrix result = new Matrix ();
            for (int i = 0; i < 4; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    // Token i*4+j fills row i, column j, so the fifth token (index 4) lands in row
                    // 1, column 0. A malformed token makes float.Parse throw.
                    result[i, j] = float.Parse (arrTokens[i * 4 + j], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
            }

            return result;
        }
    }
}
