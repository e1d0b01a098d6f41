using Jalvador.PlugIns.IEC61131_3.Models.TaskManagement;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    public class TaskConfigurationTests
    {
        // a stored task configuration keeps a fractional cycle time when read back
        [Fact]
        public void FractionalCycleTimingIsReadBack()
        {
            var stored = new TaskConfiguration { TaskName = "Main", CycleTiming = 0.5 };
            var read = new TaskConfiguration();
            read.FromXml(stored.ToXml("task"));
            Assert.Equal(0.5, read.CycleTiming);
        }
    }
}
