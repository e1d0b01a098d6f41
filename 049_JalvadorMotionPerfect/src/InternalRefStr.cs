namespace Jalvador.MotionPerfect
{
    /// <summary>
    ///     Internal reference strings: paths of names joined by a delimiter, e.g. "Axis.Speed"
    ///     (PathMapNode keeps a tree of them).
    /// </summary>
    static class InternalRefStr
    {
        /// <summary>
        ///     Separates the names of an internal reference path.
        /// </summary>
        public const char Delimiter = '.';
    }
}
