using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary.BASIC
{
    /// <summary>
    /// Implemented by listeners that a code walker notifies as it passes each line and scope of a
    /// BASIC program.
    /// </summary>
    public interface ITraverseCode
    {
        //
        // Scope open and close events
        //
        void OnScopeOpen(int line, string text, int indent, string openingTag, bool isLabel);
        /// <summary>
        /// Receives no text or label flag, only the line, indent and the tag that closed the scope.
        /// </summary>
        void OnScopeClosed(int line, int indent, string closingTag);

        /// <summary>
        /// Triggered for every line in the code, even if the line is inside the definition
        /// </summary>
        void OnLineTraversed(DocumentProxy dp, int startLine, int currLine, int indent, int leadingSpaces, int maxLineLength);
    }
}
