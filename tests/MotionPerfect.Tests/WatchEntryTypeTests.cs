using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// A watch entry's display type follows the axis layout's DisplayAs setting or the program
    /// symbol's type.
    /// </summary>
    public class WatchEntryTypeTests
    {
        [Fact]
        public void AnAxisParameterShownAsHexIsUnsignedAndOneShownAsBinaryIsText()
        {
            var entry = new AxisWatchVariableEntry(null);

            entry.SetValueType(AxisParametersLayout.DisplayAs.Hex);
            Assert.Equal(typeof(uint), entry.Type);

            entry.SetValueType(AxisParametersLayout.DisplayAs.Binary);
            Assert.Equal(typeof(string), entry.Type);
            Assert.Equal("STRING", entry.VariableType);
        }

        [Fact]
        public void ATaskSymbolIsAnIntegerWhileAnIntegerArrayShowsAsFloat()
        {
            var entry = new ProgramWatchVariableEntry(null);

            entry.SetValueType(LOOKUP.SymbolType_t.ST_TASK);
            Assert.Equal("INTEGER", entry.VariableType);
            Assert.Equal(typeof(Int64), entry.Type);

            entry.SetValueType(LOOKUP.SymbolType_t.INTEGER_ARRAY);
            Assert.Equal("FLOAT", entry.VariableType);
        }
    }
}
