using System.IO;
using System.Xml.Serialization;
using Jalvador.PlugIns.ModuleEtherCAT.XML;
using Xunit;

namespace ModuleEtherCAT.MPPlugIn.Tests
{
    /// <summary>
    /// The diagnostics script file that the diagnostic-info wizard reads: sections of steps (set, execute, for, if ...)
    /// and named functions whose body is one built-in (ETHERCAT, SysVar, Command, EnumBits).
    /// </summary>
    public class DiagnosticsConfigTests
    {
        [Fact]
        public void ReadsSectionsStepsAndFunctions()
        {
            const string xml =
                "<diagnostics_config>" +
                "<sections><section id='s1' name='Master' type='ecat'>" +
                "<set variable='slot' value='0' />" +
                "<execute function='bits' parameters='%slot%' result_variable='r' />" +
                "<sub_section name='Slaves' />" +
                "</section></sections>" +
                "<functions><function name='bits' parameters='v'><EnumBits input='%v%' /></function></functions>" +
                "</diagnostics_config>";

            var config = (diagnostics_config)new XmlSerializer(typeof(diagnostics_config)).Deserialize(new StringReader(xml));

            var section = Assert.Single(config.sections);
            Assert.Equal("s1", section.id);
            Assert.Equal("ecat", section.type);
            Assert.True(section.IsSelected);
            Assert.Equal(3, section.entries.Length);
            Assert.Equal("slot", Assert.IsType<set>(section.entries[0]).variable);
            Assert.Equal("bits", Assert.IsType<execute>(section.entries[1]).function);
            Assert.IsType<sub_section>(section.entries[2]);

            var function = Assert.Single(config.functions);
            Assert.Equal("bits", function.name);
            Assert.Equal("%v%", Assert.IsType<func_EnumBits>(function.body).input);
        }
    }
}
