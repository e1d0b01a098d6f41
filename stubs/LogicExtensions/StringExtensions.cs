// Stands in for LogicExtensions' string extensions (not served): only IsNullOrEmpty, as an extension method.
namespace LogicExtensions
{
    public static class StringExtensions
    {
        /// <summary>True for null or "" (whitespace counts as text).</summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
