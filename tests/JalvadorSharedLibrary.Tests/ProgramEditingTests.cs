using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The program editor's find/replace parameters on a program's text. (Go to line, folding, snippet
    /// insertion, the completion entries and highlighting run in WPF types that Mono cannot load.)
    /// </summary>
    public class ProgramEditingTests
    {
        [Fact]
        public void SearchUpFindsWholeWordsFromTheEndAndResetGoesBackToTheDefaults()
        {
            var doc = new TextDocument { Text = "SPEED=10\nspeed2=SPEED\n'speed\n" };
            var search = new SearchParams { SearchString = "speed", MatchWholeWord = true, SearchUp = true };

            var found = search.ToRegex(!search.SearchUp).Matches(doc.Text).Cast<Match>().Select(m => doc.GetLocation(m.Index)).ToList();
            Assert.Equal(new[] { new TextLocation(3, 2), new TextLocation(2, 8), new TextLocation(1, 1) }, found);

            search.MatchCase = true;
            var caseMatch = Assert.Single(search.ToRegex(true).Matches(doc.Text).Cast<Match>());
            Assert.Equal(new TextLocation(3, 2), doc.GetLocation(caseMatch.Index));

            search.Reset();
            Assert.False(search.IsValid);
            Assert.False(search.SearchUp || search.MatchCase || search.MatchWholeWord);
        }
    }
}
