/*
 * Describes a mark in a program's code: a position, a name, a message and a kind. The constructor
 * assigns Line, Column and Name through setters that derived classes such as RuntimeValueDisplay
 * override, so those overrides run before the derived constructor body.
 */
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary
{
    public class TextMarker : CodeLabel
    {
        #region constructors
        public TextMarker(IProjectItem program, string name, int line, int column, TextDocument document, string message, TextMarkerType type) :
            base(program)
        {
            Line = line;
            Column = column;
            Name = name;
            Message = message;
            Type = type;
        }

        #endregion

        #region Properties
        public TextMarkerType Type { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// Error and Non_ASCII are aliases with the values of SyntaxError and NotAsciiChars, so
        /// either name matches the same markers.
        /// </summary>
        public enum TextMarkerType
        {
            SyntaxError,
            Warning,
            RuntimeValue
            , LongVariableName
            , NotAsciiChars
            , Error = SyntaxError
            , Non_ASCII = NotAsciiChars
        }
        #endregion
    }
}
