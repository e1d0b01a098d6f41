/*
 * Character constants for keypad control keys. KeyDisdpatcher's keyword table uses them as the
 * channel command values for Enter, Esc, Clear, the caret keys and BackSpace.
 */
namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Control characters used by the keypad
    /// </summary>
    internal class KeyCode
    {
        public const char Clear = '\u0002';
        public const char BackSpace = '\u0008';
        public const char Esc = '\u001B';
        public const char Enter = '\r';
        public const char CaretLeft = '\u0011';
        public const char CaretRight = '\u0012';
        public const char CaretUp = '\u0013';
        public const char CaretDown = '\u0014';
    }
}
