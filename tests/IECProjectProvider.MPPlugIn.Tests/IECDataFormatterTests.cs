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

        // a STRING value already quoted and escaped is passed on as it is, and a time without a
        // prefix is left unchanged by the short form
        [Fact]
        public void FormattedValuesAreKept()
        {
            var formatter = new IECDataFormatter();
            Assert.Equal("'it$'s 5$$'", formatter.ToIECConstantExpresions("STRING", "'it$'s 5$$'"));
            Assert.Equal("5s", formatter.ToShortTimeFormat("5s"));
        }
    }
}
