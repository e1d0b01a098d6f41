using Jalvador.PlugIns.HMIDesigner;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    public class UtilsTests
    {
        // no address given is no IP address, not a crash
        [Fact]
        public void NullIsNoIPAddress()
        {
            Assert.False(Utils.IsIPAddress(null));
        }
    }
}
