/*
 * Running a comment yields an empty string, which becomes the context's LastResult, so a script
 * ending in a comment returns empty.
 */
namespace Jalvador.SharedLibrary.Scripting.Models
{
    public class Comment : Term
    {
        public Comment(string text, int offset, int length)
            : base(offset, length, text)
        {
        }

        protected override string ExecuteCore(Context context)
        {
            return string.Empty;
        }
    }
}
