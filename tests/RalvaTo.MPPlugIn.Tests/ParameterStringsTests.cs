using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.ComboDrive.Properties;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace RalvaTo.MPPlugIn.Tests
{
    /// <summary>
    /// The drive's parameter list takes its names from the plug-in's parameter strings, as RalvaToComponentsFactory
    /// hands them to Component_Parameters (keys without a module name).
    /// </summary>
    public class ParameterStringsTests
    {
        [Fact]
        public void ParameterNamesComeFromThePlugInsStrings()
        {
            var resources = new ParameterResources(false, Parameters.ResourceManager);

            var pn = new Parameter(new deviceParameter_t { number = 100, module = "Axis", name = "Pn100" }, null, null, null, resources);

            Assert.Equal("Software ID", pn.DisplayName);
        }
    }
}
