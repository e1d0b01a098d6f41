using PluginLibrary;
using Xunit;

namespace PluginLibrary.Tests
{
    // Options is a form: these run under xvfb-run.
    public class OptionsTests
    {
        [Fact]
        public void IOBankPacksTheFourFlagsOfABank()
        {
            using (Options options = new Options())
            {
                // every bank starts virtual, input following output, input and output
                Assert.Equal(0x0F, options[0]);
                options[127] = 0x04 | 0x08;
                Assert.Equal(0x0C, options[127]);
                Assert.Equal(0x0F, options[126]);
                options[5] = 0x02;
                Assert.Equal(0x02, options[5]);
            }
        }
    }
}
