namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Values are powers of two so that constructs can be combined, but without [Flags] the
    /// combined values print as numbers.
    /// </summary>
    public enum EnableFoldingFlags
    {
        None        = 0,
        IF          = 1,
        FOR         = 2,
        WHILE       = 4,
        SELECT_CASE = 8,
        REPEAT      = 16,
        FUNCTION    = 32,
        START       = 64,
        Comment     = 128,
        CASE        = 256,
        /// <summary>The IEC plug-in's names; SINGLELINECOMMENT is this build's own value.</summary>
        COMMENT     = Comment,
        SINGLELINECOMMENT = 512
    }
}
