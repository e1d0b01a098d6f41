using Jalvador.PlugIns.IEC61131_3.Models;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    public class InitialValueParserTests
    {
        // writing one member keeps the string elements of an array member whole, commas and all
        [Fact]
        public void CommaInsideAStringElementDoesNotSplitIt()
        {
            Assert.Equal("(a := ['x,y', 'z'], b := 3)",
                         InitialValueParser.SetInitialValueFor("s.b", "(a := ['x,y', 'z'], b := 2)", "3", null));
        }
    }
}
