using System.IO;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.MC_CONFIG;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class MCConfigTests
    {
        [Fact]
        public void AnMCConfigProgramsParametersAreParsedAndWrittenBack()
        {
            const string program = "' controller setup\n' second line\nSERVO_PERIOD = 1000 ' us\n\nIP_ADDRESS = 192.168.0.250\n' left over\n";

            var parameters = MCConfigParameterBase.Parse(new LineIteratorText(program), null).ToList();
            var values = parameters.Where(p => !p.IsCommentSection).ToList();

            Assert.Equal(new[] { "SERVO_PERIOD", "IP_ADDRESS" }, values.Select(p => p.Name));
            Assert.Equal(new[] { "1000", "192.168.0.250" }, values.Select(p => p.Value));
            Assert.Contains("controller setup", values[0].Comment);
            Assert.Contains("us", values[0].Comment);

            var text = new StringWriter();
            MCConfigParameterBase.Format(parameters, text);
            var reparsed = MCConfigParameterBase.Parse(new LineIteratorText(text.ToString()), null).ToList();

            Assert.Equal(parameters.Select(p => p.ToString()), reparsed.Select(p => p.ToString()));
        }

        [Fact]
        public void AModifierEndsAtItsOwnParenthesisSoValueAndCommentAreKept()
        {
            var p = MCConfigParameterBase.Parse(new LineIteratorText("DRIVE_TYPE AXIS(1) = 5 ' see (manual)\n"), null).Single(x => !x.IsCommentSection);

            Assert.Equal("AXIS(1)", p.Modifier.ToString());
            Assert.Equal("5", p.Value);
            Assert.Contains("see (manual)", p.Comment);
        }

        [Fact]
        public void ADeregisterKeywordLineStaysADeregister()
        {
            var p = MCConfigParameterBase.Parse(new LineIteratorText("DEREGISTER_KEYWORD(my_kw)\n"), null).Single(x => !x.IsCommentSection);

            Assert.Equal("DEREGISTER_KEYWORD(\"my_kw\")", p.Name);
        }
    }
}
