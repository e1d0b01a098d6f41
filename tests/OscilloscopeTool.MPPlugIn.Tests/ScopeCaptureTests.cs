using System;
using System.Linq;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.OscilloscopeTool;
using MC400SimulatorLib;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    /// <summary>
    /// The capture's table step, as the scope tool runs it: the rows the controller holds in its
    /// TABLE are fetched with TABLEVALUES, chunk by chunk, into the cycle buffer of the trace's
    /// samples (ScopeDataSet.CycleBuffer). The controller is the stand-in on 127.0.0.1 and a free
    /// port. (The trace, its data set's sample count and the tool that drives them reach WPF
    /// types, which Mono lacks, so the test drives the cycle buffer the data set keeps.)
    /// </summary>
    public class ScopeCaptureTests : IDisposable
    {
        private readonly SimulatedController controller = new SimulatedController(IPAddress.Loopback, 0);
        private readonly CommunicationsPort port = new CommunicationsPort();

        public ScopeCaptureTests()
        {
            controller.Start();
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            controller.Dispose();
        }

        private CommandQueue Connect(ICommunicationsContext context)
        {
            Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            return port.CommandQueue;
        }

        // fetches rows first..last as the capture does and writes them at rangeOffset of the cycle buffer
        private static ScopeDataSet.CycleBuffer CaptureRows(CommandQueue queue, ScopeDataSet.CycleBuffer cycle, int first, int last, int rangeOffset, ICommunicationsContext context)
        {
            var chunk = new double?[last - first + 1];
            Assert.True(TABLEVALUES.Execute(queue, new TABLEVALUES.RangeNullableDouble_t(first, last, chunk, 0), context), context.Error.ErrorString);
            return cycle.CopyAndSetRange(chunk, 0, rangeOffset, chunk.Length);
        }

        [Fact]
        public void TableRowsOfTheControllerFillTheTraceCycleBuffer()
        {
            var context = new TimeoutCommunicationsContext(5000);
            var queue = Connect(context);
            // one capture cycle of 4 samples, as SCOPE leaves it in the controller's TABLE
            Assert.True(TABLE.ExecuteSet(queue, new TABLE.RangeSet_t(1000, 0.5, 1, -1.25, 2), context), context.Error.ErrorString);

            var cycle = ScopeDataSet.CycleBuffer.Allocate(4);
            cycle = CaptureRows(queue, cycle, 1000, 1001, 0, context);
            Assert.Equal(new double?[] { 0.5, 1, null, null }, cycle.ToArray());
            cycle = CaptureRows(queue, cycle, 1002, 1003, 2, context);

            Assert.Equal(new double?[] { 0.5, 1, -1.25, 2 }, cycle.ToArray());
            Assert.Equal(-1.25, cycle.Min);
            Assert.Equal(2.0, cycle.Max);
        }

        [Fact]
        public void ACycleBufferSharedWithAnotherDataSetIsCopiedBeforeTheNextChunk()
        {
            var context = new TimeoutCommunicationsContext(5000);
            var queue = Connect(context);
            Assert.True(TABLE.ExecuteSet(queue, new TABLE.RangeSet_t(2000, 3, 4, 5, 6), context), context.Error.ErrorString);
            var cycle = CaptureRows(queue, ScopeDataSet.CycleBuffer.Allocate(4), 2000, 2001, 0, context);

            // the 3D view's copy of the samples holds the same buffer
            cycle.AddRef();
            var written = CaptureRows(queue, cycle, 2002, 2003, 2, context);

            Assert.NotSame(cycle, written);
            Assert.Equal(new double?[] { 3, 4, 5, 6 }, written.ToArray());
            Assert.Equal(new double?[] { 3, 4, null, null }, cycle.ToArray());
            Assert.Equal(4.0, cycle.Max);
        }
    }
}
