namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Formatting shorthand: "{0},{1}".Fmt(a, b) is string.Format("{0},{1}", a, b).
    /// </summary>
    public static class StringFormatExtensions
    {
        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
