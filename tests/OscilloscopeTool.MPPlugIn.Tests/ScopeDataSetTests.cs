using System.Linq;
using Jalvador.PlugIns.OscilloscopeTool;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    /// <summary>
    /// The cycle buffers that a trace's data set keeps its samples in (ScopeDataSet.CycleBuffer).
    /// </summary>
    public class ScopeDataSetTests
    {
        [Fact]
        public void ABufferTakenBackFromThePoolHoldsNoValuesOfItsLastCycle()
        {
            var last = ScopeDataSet.CycleBuffer.Allocate(13).CopyAndSetRange(new double?[] { 7 }, 0, 0, 1);
            Assert.True(last.HasValidPoints);
            Assert.Equal(7.0, last.Max);
            last.Release();

            var next = ScopeDataSet.CycleBuffer.Allocate(13);

            Assert.False(next.HasValidPoints);
            Assert.Null(next.Max);
        }

        [Fact]
        public void ARangeWrittenIntoASharedBufferKeepsTheSamplesAfterIt()
        {
            var cycle = ScopeDataSet.CycleBuffer.Allocate(4).CopyAndSetRange(new double?[] { 1, 2, 3, 4 }, 0, 0, 4);
            cycle.AddRef();

            var written = cycle.CopyAndSetRange(new double?[] { 9 }, 0, 1, 1);

            Assert.Equal(new double?[] { 1, 9, 3, 4 }, written.ToArray());
        }
    }
}
