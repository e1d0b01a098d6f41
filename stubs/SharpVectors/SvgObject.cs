// Stands in for SharpVectors' SvgObject (SharpVectors.Runtime): only its whitespace helper.
using System.Text;

namespace SharpVectors.Runtime
{
    public static class SvgObject
    {
        /// <summary>
        /// The text without any white-space characters (as in base64 data spread over lines).
        /// </summary>
        public static string RemoveWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
