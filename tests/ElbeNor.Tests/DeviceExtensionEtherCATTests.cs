using System.Linq;
using Jalvador.DrivesLib.Models.EtherCAT;
using Xunit;

namespace ElbeNor.Tests
{
    public class DeviceExtensionEtherCATTests
    {
        [Fact]
        public void ConfigPagesFromString_SplitsThePageOrderSettingAndKeepsEmptyEntries()
        {
            // The drive plug-ins pass their ConfigPageOrderStr setting, component type names split by ';'.
            Assert.Equal(new[] { "Component_Info", "", "Component_Parameters" },
                DeviceExtension_EtherCAT.ConfigPagesFromString("Component_Info;;Component_Parameters").ToArray());
            Assert.Empty(DeviceExtension_EtherCAT.ConfigPagesFromString(""));
            Assert.Empty(DeviceExtension_EtherCAT.ConfigPagesFromString(null));
        }
    }
}
