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
    /// The capture's table step: the scope tool (OscilloscopeControl.ProcessDataChunk) reads a run of
    /// consecutive TABLE rows with TABLEVALUES into its chunk, which the trace's data set writes into
    /// its cycle buffer (ScopeDataSet.CycleBuffer.CopyAndSetRange). The controller is the stand-in on
    /// 127.0.0.1 and a free port. (The tool, the trace and the data set's sample count reach WPF
    /// types, which Mono lacks: the fetch and the cycle buffer are tested each on its own.)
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

        [Fact]
        public void TableRowsOfTheControllerAreReadIntoTheChunk()
        {
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            // one capture cycle of 4 samples, as SCOPE leaves it in the controller's TABLE
            Assert.True(TABLE.ExecuteSet(port.CommandQueue, new TABLE.RangeSet_t(1000, 0.5, 1, -1.25, 2), context), context.Error.ErrorString);

            var chunk = new double?[4];
            Assert.True(TABLEVALUES.Execute(port.CommandQueue, new TABLEVALUES.RangeNullableDouble_t(1000, 1003, chunk, 0), context), context.Error.ErrorString);

            Assert.Equal(new double?[] { 0.5, 1, -1.25, 2 }, chunk);
        }

        [Fact]
        public void ACycleBufferSharedWithAnotherDataSetIsCopiedBeforeTheNextChunk()
        {
            var cycle = ScopeDataSet.CycleBuffer.Allocate(4).CopyAndSetRange(new double?[] { 3, 4 }, 0, 0, 2);

            // the 3D view's copy of the samples holds the same buffer
            cycle.AddRef();
            var written = cycle.CopyAndSetRange(new double?[] { 5, 6 }, 0, 2, 2);

            Assert.NotSame(cycle, written);
            Assert.Equal(new double?[] { 3, 4, 5, 6 }, written.ToArray());
            Assert.Equal(new double?[] { 3, 4, null, null }, cycle.ToArray());
            Assert.Equal(4.0, cycle.Max);
            Assert.Equal(6.0, written.Max);
        }
    }
}
