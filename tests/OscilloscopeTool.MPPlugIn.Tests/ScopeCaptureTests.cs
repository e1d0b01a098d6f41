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
    /// types, which Mono lacks: the capture's commands, the fetch and the cycle buffer are tested each on its own.)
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

        // the capture as the tool runs it (OscilloscopeControl.CaptureProc): SCOPE(OFF), SCOPE(ON) with the traces'
        // parameters, TRIGGER, SCOPE_POS polled until the capture is complete, then each trace's rows of the range
        [Fact]
        public void ACaptureOfAnAxisParameterAndAVrEndsWithTheirSamplesInTheTable()
        {
            var context = new TimeoutCommunicationsContext(5000);
            Assert.True(port.CreateTCP("127.0.0.1", (short)controller.CommandPort, 0, 0, 2000, false, context), context.Error.ErrorString);
            Assert.True(port.Open(CommunicationsCapability_t.mpe, context), context.Error.ErrorString);
            var queue = port.CommandQueue;
            Assert.True(VR.ExecuteSet(queue, 10, 2.5, context), context.Error.ErrorString);
            Assert.True(MOVE.Execute(queue, 1, 10, context), context.Error.ErrorString);
            var traces = new[] { new ParamInfoSystemVariableWithModifier("DPOS", "Axis", "AXIS", null).FormatForSCOPE(1), "VR(10)" };
            const int first = 1000, captureCount = 5;

            var info = new SCOPE.Info_t(2, first, first + traces.Length * captureCount - 1, traces);
            Assert.True(SCOPE.ExecuteOff(queue, context), context.Error.ErrorString);
            Assert.True(SCOPE.ExecuteOn(queue, ref info, context), context.Error.ErrorString);
            Assert.True(TRIGGER.Execute(queue, context), context.Error.ErrorString);
            var scopePos = new[] { new SystemVariable.Info_t("SCOPE_POS") };
            var deadline = DateTime.UtcNow.AddSeconds(5);
            do
                Assert.True(SystemVariable.ExecuteGet(queue, scopePos, null, 0, context), context.Error.ErrorString);
            while (scopePos[0].value != captureCount.ToString() && DateTime.UtcNow < deadline);
            var samples = new double?[traces.Length * captureCount];
            Assert.True(TABLEVALUES.Execute(queue, Enumerable.Range(0, traces.Length).Select(i => (TABLEVALUES.Range_t<double?>)new TABLEVALUES.RangeNullableDouble_t(
                first + i * captureCount, first + (i + 1) * captureCount - 1, samples, i * captureCount)).ToArray(), context), context.Error.ErrorString);
            Assert.True(SCOPE.ExecuteOff(queue, context), context.Error.ErrorString);

            Assert.Equal(new double?[] { 10, 10, 10, 10, 10, 2.5, 2.5, 2.5, 2.5, 2.5 }, samples);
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
