using System.Xml.Linq;
using Jalvador.PlugIns.OscilloscopeTool;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    public class ScopeTableDataRangeTests
    {
        // (ScopeCaptureSettings, which writes these ranges into the capture settings file, needs a
        // controller's feature table, which loads WPF types; Mono has none)
        [Fact]
        public void TableRangeOfTheCaptureSettingsFileReadsBackWithItsStartStepAndEnd()
        {
            var saved = new ScopeTableDataRange { StartAddress = 100, Step = 5, EndAddress = 117 };
            // the end snaps to the last address the step reaches
            Assert.Equal(4, saved.Count);
            Assert.Equal(115, saved.EndAddress);

            var read = new ScopeTableDataRange();
            read.FromXML(XElement.Parse(saved.ToXML().ToString()));

            Assert.Equal(100, read.StartAddress);
            Assert.Equal(5, read.Step);
            Assert.Equal(115, read.EndAddress);
            Assert.Equal(4, read.Count);
        }

        [Fact]
        public void StepBelowOneIsTakenAsOne()
        {
            var range = new ScopeTableDataRange { StartAddress = 10, Step = 0, EndAddress = 14 };

            Assert.Equal(1, range.Step);
            Assert.Equal(5, range.Count);
        }
    }
}
