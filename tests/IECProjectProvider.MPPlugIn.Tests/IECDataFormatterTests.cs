using Jalvador.PlugIns.IEC61131_3.Services;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    public class IECDataFormatterTests
    {
        // based literals "base#digits" are read back as 32-bit integers
        [Fact]
        public void BasedLiteralsAreReadAsSignedIntegers()
        {
            var formatter = new IECDataFormatter();
            Assert.Equal("255", formatter.FromIECSignedInteger32bits("16#FF"));
            Assert.Equal("5", formatter.FromIECSignedInteger32bits("2#101"));
            Assert.False(formatter.IsValidIECSignedInteger32bits("3#12"));
        }
    }
}
