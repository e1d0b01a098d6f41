using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides custom auto indentation interface for scripting language
    /// </summary>
    public interface IIndentScopeFactory
    {
        /// <summary>
        /// Tests if a given word qualifies as a opener of Jalvador basic command String shall not mach to concatenation
        /// </summary>
        /// <param name="word">Word to be evaluated</param>
        /// <param name="text">The text in which the word is exists</param>
        /// <param name="pos">Position of the word in the text</param>
        /// <returns>Returns an indent scope <see cref="IndentScope"/></returns>
        IndentScope IsOpening(string word, string text, int pos);

        /// <summary>
        /// Gets a Jalvador basic command from Jalvador basic command given as a first parameter
        /// </summary>
        /// <param name="reopener">Jalvador basic command from which to produce Jalvador basic command</param>
        /// <returns>Resulting openning</returns>
        string GetOpener(string reopener);

        /// <summary>
        /// Determines if a given word is a Jalvador basic command 
        /// </summary>
        /// <param name="word">Word to be evaluated</param>
        /// <param name="text">The text in which the word exists</param>
        /// <param name="pos">Position of the word in the text</param>
        /// <returns>Returns an indent scope <see cref="IndentScope"/></returns>
        IndentScope IsClosing(string word, string text, int pos);

        /// <summary>
        /// Determines if a given word is a re-opener and returns it's corresponding opener and an indent scope <see cref="IndentScope"/>
        /// </summary>
        /// <param name="word">Word to be evaluated</param>
        /// <param name="text">The text in which the word exists</param>
        /// <param name="pos">Position of the word in the text</param>
        /// <returns>Opener tupples and an indent scope</returns>
        IEnumerable<IndentScope> IsReOpening(string word, string text, int pos);
    } 
}
