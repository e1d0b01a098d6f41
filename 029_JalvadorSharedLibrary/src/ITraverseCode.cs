namespace Jalvador.SharedLibrary
{
    using ICSharpCode.AvalonEdit.Document;

    /// <summary>
    /// Indicates a code traverser.
    /// </summary>
    public interface ITraverseCode<TDocument>
    {
        /// <summary>
        /// Called when a scope was opened.
        /// </summary>
        /// <param name="line">Line where scope started.</param>
        /// <param name="text">Text from <paramref name="line"/>.</param>
        /// <param name="indent">Code indent</param>
        /// <param name="openingTag"></param>
        /// <param name="isLabel"></param>
        /// <returns>Whether to continue processing.</returns>
        bool OnScopeOpen(int line, string text, int indent, string openingTag, int offset, int tabWidth, bool isLabel);

        /// <summary>
        /// Called when a scope was closed.
        /// </summary>
        /// <param name="line">Line where scope ended.</param>
        /// <param name="indent">Code indent</param>
        /// <param name="closingTag"></param>
        /// <returns>Whether to continue processing.</returns>
        bool OnScopeClosed(int line, int indent, string closingTag);

        /// <summary>
        /// Called when a regular line of code is traversed.
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="startLine">The first line in a concatenated line. Zero based</param>
        /// <param name="currLine">The current processed line. Zero based</param>
        /// <param name="indent">The indent of the <paramref name="startLine"/> ine discounting concatenation</param>
        /// <param name="leadingSpaces"></param>
        /// <param name="tabWidth"></param>
        /// <param name="currentScopeAffectsIndent"></param>
        /// <param name="maxLineLength"></param>
        /// <returns>Whether to continue procesing.</returns>
        bool OnLineTraversed(TDocument dp, int startLine, int currLine, int indent, int leadingSpaces, int tabWidth, bool currentScopeAffectsIndent, int maxLineLength);

        /// <summary>
        /// Called when a comment is traversed.
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="line"></param>
        /// <param name="startOffset"></param>
        /// <param name="endOffset"></param>
        /// <returns>Whether to continue processing.</returns>
        bool OnCommentTraversed(TDocument dp, int line, int startOffset, int endOffset);
    }
}
