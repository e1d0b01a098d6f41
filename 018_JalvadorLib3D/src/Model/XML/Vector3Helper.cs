/*
 * Formats a Vector3 as three invariant-culture numbers separated by spaces, and parses such text
 * back. This is the form used by the joint attributes in Robo.
 */
using System;
using SharpDX;

namespace Jalvador.Lib3D.Model.XML
{
    public static class Vector3Helper
    {
        public static string ToString (ref Vector3 v)
        {
            return string.Format (System.Globalization.NumberFormatInfo.InvariantInfo, "{0} {1} {2}", v.X, v.Y, v.Z);
        }

        public static Vector3 FromString (string sValue)
        {
            if (string.IsNullOrWhiteSpace (sValue))
                throw new ArgumentException ( Properties.Localizable.StrNullOrEmptyStringProvided, "sValue");

            // Commas, spaces and tabs split tokens; unlike MatrixHelper, line breaks do not. Empty
            // tokens are dropped, so "1, 2.5  -3" gives (1, 2.5, -3). Tokens after the third are
            // ignored.
            string[] arrTokens = sValue.Split (new char[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            if (arrTokens.Length < 3)
                throw new ArgumentException ( Properties.Localizable.Str3ValuesExpected, "sValue");

            return new Vector3 (
                float.Parse (arrTokens[0], System.Globalization.NumberFormatInfo.InvariantInfo),
                float.Parse (arrTokens[1], System.Globalization.NumberFormatInfo.InvariantInfo),
                float.Parse (arrTokens[2], System.Globalization.NumberFormatInfo.InvariantInfo)
            );
        }
    }
}
