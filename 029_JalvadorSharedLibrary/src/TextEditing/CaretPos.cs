/*
 * Holds a caret's line and column; both must be zero or more to be valid, and InvalidValue uses -1
 * for each.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
    public struct CaretPos
    {
        public int Column { get; set; }
        public int Line { get; set; }

        public bool IsValid => this.Column >= 0 && this.Line >= 0;

        static CaretPos _invalidValue = new CaretPos() { Line = -1, Column = -1 };
        public static CaretPos InvalidValue => _invalidValue;
    }
}
