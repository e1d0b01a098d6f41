using System;
using Jalvador.PlugIns.HMIDesigner;
using Xunit;

namespace HMIDesigner.MPPlugIn.Tests
{
    public class VersionCheckTests
    {
        // the client update offered to a device: the setting VersionFieldCheck (3, or 4 for the
        // extended check) decides whether Build and Revision count
        [Fact]
        public void FieldCheckDecidesWhichFieldsCount()
        {
            var update = new Version(2, 3, 1, 20);
            var device = new Version(2, 3, 1, 7);

            Assert.Equal(VersionCheck.VersionCompare.Match, VersionCheck.Compare(update, device, 3));
            Assert.Equal(VersionCheck.VersionCompare.Greater, VersionCheck.Compare(update, device, 4));
            Assert.Equal(VersionCheck.VersionCompare.Lesser, VersionCheck.Compare(new Version(2, 3, 0), device, 3));
            Assert.Equal(VersionCheck.VersionCompare.Greater, VersionCheck.Compare(new Version(3, 0), device, 3));
        }

        // a device newer than the update (higher minor, lower build) is not advised to go back
        [Fact]
        public void NoUpdateAdvisedForOlderVersion()
        {
            Assert.False(VersionCheck.IsDeviceUpdateAdvised(new Version(2, 3, 5), new Version(2, 4, 1), 3));
        }
    }
}
