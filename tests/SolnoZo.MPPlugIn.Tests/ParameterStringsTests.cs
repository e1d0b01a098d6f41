using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.AgileDrive.Properties;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace SolnoZo.MPPlugIn.Tests
{
    /// <summary>
    /// The drive's parameter list takes its names from the plug-in's parameter strings, as SolnoZoComponentsFactory
    /// hands them to Component_Parameters: keys carry the parameter's module (axis) name.
    /// </summary>
    public class ParameterStringsTests
    {
        [Fact]
        public void ParameterAndGroupNamesComeFromThePlugInsStringsByAxis()
        {
            var resources = new ParameterResources(true, Parameters.ResourceManager);

            var pn = new Parameter(new deviceParameter_t { number = 119, module = "AxisB", name = "Pn119" }, null, null, null, resources);

            Assert.Equal("Relative Positoning Zone 2", pn.DisplayName);
            Assert.Equal("Input signal seletion parameter", resources.GroupName(1));
        }
    }
}
