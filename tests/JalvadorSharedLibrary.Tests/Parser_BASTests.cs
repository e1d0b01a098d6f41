using System.Threading.Tasks;
using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The BASIC parser's line splitting, declaration reading and bracket matching on plain program lines.
    /// </summary>
    public class Parser_BASTests
    {
        [Fact]
        public void SplitLineEndsWhenAnUnderscoreFollowsANumber()
        {
            var split = Task.Run(() => Parser_BAS.SplitLine("A = 1_2"));

            Assert.True(split.Wait(10000));
            Assert.Equal(new[] { "A = 1_2" }, split.Result);
        }

        [Fact]
        public void AConstantDeclarationKeepsTheSignOfItsValue()
        {
            string value = null;

            Parser_BAS.IsGlobalVariableDefinition(new[] { "CONSTANT \"speed\", -5" }, (line, offset, name, v) => { value = v; return true; }, null);

            Assert.Equal("-5", value);
        }

        [Fact]
        public void BackwardBracketMatchSkipsABracketInsideAString()
        {
            Assert.Equal(1, Parser_BAS.MatchClosingBracket("f(\")\")", 5, 0));
        }

        [Fact]
        public void ACallScopeEndsAtItsBracketWhenAStringArgumentHoldsABracket()
        {
            int start, end;

            Assert.False(Parser_BAS.IsInFunctionScope("f(\"(\", x) + y", 12, out start, out end));
            Assert.Equal(8, end);
        }
    }
}
