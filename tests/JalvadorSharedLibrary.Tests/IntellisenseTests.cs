using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class IntellisenseTests
    {
        /// <summary>
        /// A controller's token table as GreateFilteredVersion reads it: just its tokens.
        /// </summary>
        private class ControllerTokens : ITokenTable
        {
            private readonly List<TokenBase_t> _tokens;
            public ControllerTokens(params TokenBase_t[] tokens) { _tokens = tokens.ToList(); }
            public IEnumerable<TokenBase_t> Tokens => _tokens;
            public uint GetModifierMask(string modifierName) { return 0; }
            public string GetModifierName(uint modifierIdx) { return null; }
            public ReadOnlyDictionary<string, IEnumerable<TokenBase_t>> TokenGroups => null;
        }

        [Fact]
        public void TheShippedKeywordListGivesTheParameterHintsOfACommand()
        {
            // no project open: the editors' hints come from XMLData/MinoLin/MinoLin.xml beside the library
            var move = Intellisense_BAS.GetInstance().GetItem("move");
            Assert.NotNull(move);
            Assert.Equal("MOVE", move.Name);
            Assert.True(move.HasParameters);
            var variant = Assert.Single(move.Variants);
            Assert.Equal(new[] { "distance1", "distance2..." }, variant.Params.Select(p => p.Name).ToArray());
            // the repeatable last parameter leaves the count to the keyword's maximum
            Assert.Equal(move.MaxParams, variant.MaxParamCount);
            Assert.Equal(2, Intellisense_BAS.GetInstance().GetItem("OP").Variants.Count);
        }

        [Fact]
        public void AKeywordWithoutParametersGivesNoHint()
        {
            Assert.Null(Intellisense_BAS.GetInstance().GetItem("IDLE"));
            var all = Intellisense_BAS.LoadFromResource(false);
            Assert.False(all.GetItem("IDLE").HasParameters);
        }

        [Fact]
        public void TheFilteredListKeepsOnlyTheFunctionsAndOperatorsTheControllerLists()
        {
            var filter = new ControllerTokens(
                new TokenNormal_t(1, "MOVE", 0, 0, 1, 16, 0, 0, "c"),
                new TokenNormal_t(2, "ABS", 0, 0, 1, 1, 0, 0, "fo"),
                new TokenSystemVariable_t(3, "VR", 0, "", new uint[] { 1024 }));
            var filtered = Intellisense_BAS.GreateFilteredVersion(filter, "MC-X 1.0");
            Assert.Equal("MC-X 1.0", filtered.FilterID);
            Assert.Equal(new[] { "ABS", "MOVE" }, filtered.Items.Keys.OrderBy(k => k).ToArray());
            Assert.Same(Intellisense_BAS.Default.GetItem("MOVE"), filtered.GetItem("move"));
        }
    }
}
