/*
 * Holds a single text value, Text, with no logic of its own.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class CommentedSection
    {
        public string Text { get; set; }
    }
}
