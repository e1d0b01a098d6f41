using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT;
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

        [Fact]
        public void AStepThatFailsInALoopsSubSectionIsReportedAfterTheSubSection()
        {
            const string xml =
                "<diagnostics_config>" +
                "<sections><section name='Master'>" +
                "<for variable='i' values='1,2'><sub_section name='Slave'><execute function='missing' /></sub_section></for>" +
                "<sub_section name='Summary' />" +
                "</section></sections>" +
                "</diagnostics_config>";
            var config = (diagnostics_config)new XmlSerializer(typeof(diagnostics_config)).Deserialize(new StringReader(xml));

            var report = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(report, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                var range = new ProgressRange(null, position => { }, 0, 100, new[] { 1 });
                config.sections[0].Execute(new execution_context(writer, config, range, new SimpleCommunicationsContext()));
            }

            XElement master = XElement.Parse(report.ToString());
            Assert.Equal(new[] { "Slave", "entry", "Summary" }, master.Elements().Select(e => e.Name.LocalName));
        }
    }
}
