using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Xunit;

namespace JalvadorCommunicationsLibrary.Tests
{
    /// <summary>
    /// Programs run, stopped and debugged with the command classes that 049's Build/Run menu and debugger send, on a
    /// connection in channel mode as the program keeps it.
    /// </summary>
    public partial class ControllerLinkTests
    {
        private CommandQueue ConnectInChannelMode()
        {
            var queue = Connect(controller.CommandPort);
            var context = Context();
            Assert.True(port.SetChannelMode(ChannelMode_t.on, false, false, context), context.Error.ErrorString);
            return queue;
        }

        // sends one BASIC program by the fast load; newAll erases the programs there first
        private void Store(string name, bool newAll = false)
        {
            Store(new[] { name }, newAll);
        }

        // sends BASIC programs by the fast load
        private void Store(string[] names, bool newAll)
        {
            var entries = names.Select(name =>
            {
                string source = Path.Combine(folder, name + ".BAS");
                File.WriteAllText(source, "VR(1)=0\r\nPRINT \"" + name + "\"\r\n");
                return new ProgramProtocol.ProgramEntry(source, name, ProgramType_t.basic);
            }).ToArray();
            var context = Context();
            Assert.True(port.ProgramFromPcToController(entries, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, newAll, ProgramProtocol.ProgramTransferType_t.fast, context),
                context.Error.ErrorString);
        }

        private static List<PROCESS.ProcessEntry> Processes(CommandQueue queue)
        {
            var context = Context();
            Assert.True(PROCESS.Execute(queue, out List<PROCESS.ProcessEntry> processes, context), context.Error.ErrorString);
            return processes;
        }

        [Fact]
        public void AStoredProgramRunsShowsInTheProcessListAndStops()
        {
            var queue = ConnectInChannelMode();
            Store("MAIN");
            var context = Context();

            Assert.True(ProcessCommand<RUN>.Execute(queue, "MAIN", 3, context), context.Error.ErrorString);
            var process = Assert.Single(Processes(queue));
            Assert.Equal(3, process.processNumber);
            Assert.Equal(PROCESS.ProcessEntry.ProcessStatus.RUNNING, process.processStatus);
            Assert.Equal("MAIN", process.programName);

            Assert.True(ProcessCommand<STOP>.Execute(queue, "MAIN", 3, context), context.Error.ErrorString);
            Assert.Empty(Processes(queue));
        }

        [Fact]
        public void BreakpointsAreAddedListedAndReset()
        {
            var queue = ConnectInChannelMode();
            Store("MAIN");
            var context = Context();

            Assert.True(BREAK.ExecuteAdd(queue, "MAIN", 1, out int line, context), context.Error.ErrorString);
            Assert.Equal(1, line);
            Assert.True(BREAK.ExecuteList(queue, "MAIN", out List<BREAK.BreakPoint> breakPoints, context), context.Error.ErrorString);
            var breakPoint = Assert.Single(breakPoints);
            Assert.Equal("MAIN", breakPoint.program);
            Assert.Equal(1, breakPoint.lineNumber);
            Assert.Equal("PRINT \"MAIN\"", breakPoint.lineText);

            Assert.True(BREAK.ExecuteReset(queue, "MAIN", context), context.Error.ErrorString);
            Assert.True(BREAK.ExecuteList(queue, "MAIN", out breakPoints, context), context.Error.ErrorString);
            Assert.Empty(breakPoints);
        }

        [Fact]
        public void RunningAMissingProgramGivesTheProgramsError()
        {
            var queue = ConnectInChannelMode();
            var context = Context();

            Assert.False(ProcessCommand<RUN>.Execute(queue, "NOPE", context));
            Assert.Equal("Program not found", context.Error.MinoLinErrorList.Single().errorText);
            Assert.Empty(Processes(queue));
        }

        [Fact]
        public void AFastLoadOfOneProgramLeavesTheOthersUnlessItErasesThem()
        {
            var queue = ConnectInChannelMode();
            Store("FIRST");
            Store("SECOND");
            var context = Context();
            Assert.True(DIR.Execute(queue, DIR.Extended, out string dir, context), context.Error.ErrorString);
            Assert.Contains("\r\nFIRST,", dir);
            Assert.Contains("\r\nSECOND,", dir);

            Store("SECOND", true);
            Assert.True(DIR.Execute(queue, DIR.Extended, out dir, context), context.Error.ErrorString);
            Assert.DoesNotContain("FIRST,", dir);
            Assert.Contains("\r\nSECOND,", dir);
        }
    }
}
