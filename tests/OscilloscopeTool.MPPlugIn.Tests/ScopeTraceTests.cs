using System.Linq;
using Jalvador.PlugIns.OscilloscopeTool;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    public class ScopeTraceTests
    {
        // as TraceInfo.LoadTrace fills a trace from a trace file: sampling settings first, then the values
        [Fact]
        public void LoadedSamplesAreKeptPerCycleAndCentredByAutoCentre()
        {
            var trace = new ScopeView().AddNewTrace();
            trace.SamplesPerBlock = 10;
            trace.NumBuffered = 3;
            var data = Enumerable.Range(0, 25).Select(i => i == 7 ? (double?)null : 2.0 * i).ToArray();

            trace.Values.FromArray(data);

            // 25 values at 10 samples a cycle fill three cycle buffers; the last one is filled up with gaps
            Assert.Equal(3, trace.Values.NumBuffers);
            var stored = trace.Values.ToArray();
            Assert.Equal(30, stored.Length);
            Assert.Equal(data, stored.Take(25));
            Assert.All(stored.Skip(25), v => Assert.Null(v));
            Assert.Equal(46.0, trace.Values[2, 3]);

            // values 0..48 are centred by an offset of -24
            trace.AutoCentre = true;
            Assert.Equal(-24.0, trace.Offset);
        }
    }
}
