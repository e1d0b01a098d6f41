namespace Jalvador.SharedLibrary
{
    using System.Linq;
    using Jalvador.SharedLibrary.Interfaces;
    using Jalvador.SharedLibrary.TextEditing;


    /// <summary>
    /// Provides a method of setting and retrieving the text of a specified line in a correct way. 
    /// The only reference within the text when retrieving and setting text within the editor.
    /// </summary>
    public interface ITextLineControl
    {
        /// <summary>
        /// Returns the test of the specified line in the text editor.
        /// </summary>
        /// <param name="lineNumber">
        /// The line number of the editor to retrieve the text from
        /// </param>
        /// <returns>Text of the editor on the specified line number.</returns>
        string GetTextLine(int lineNumber);

        /// <summary>
        /// Sets the text of the specified line in the text editor.
        /// </summary>
        /// <param name="lineNumber">
        /// The line number of the editor to replace the text from
        /// </param>
        /// <param name="text">
        /// The new text on the specified line
        /// </param>
        bool SetTextLine(int lineNumber, string text, bool onlyIfDiffer);

        /// <summary>
        /// Returns the line count of the editor.
        /// </summary>
        /// <returns></returns>
        int GetLineCount();

        /// <summary>
        /// Goes through lines without fetching each one by number.
        /// </summary>
        ILineIterator CreateLineIterator();
    }
}
