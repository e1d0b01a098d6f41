using Jalvador.SharedLibrary.Scripting.Models.Parsers;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The script parser's function call parser, through ScriptParser as the scripting commands use it.
    /// </summary>
    public class FunctionCallParserTests
    {
        [Fact]
        public void AScriptEndingInANameAndSpacesIsNoCall()
        {
            var script = ScriptParser.ParseText("abc ", new TermParserRegistry());

            Assert.NotNull(script);
        }
    }
}
