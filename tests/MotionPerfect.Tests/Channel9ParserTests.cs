using System;
using System.Collections.Concurrent;
using System.Net;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// The program's Channel9Parser on the connection that Controller.Connect opens, switched to channel mode as
    /// Controller.IsInChannelMode switches it, reading what the controller stand-in writes on channel 9.
    /// </summary>
    public class Channel9ParserTests
    {
        [Fact]
        public void ARunAndAStopAreReadAsTheProcessRunningAndEnding()
        {
            OnChannel9((controller, parser, context) =>
            {
                var events = new BlockingCollection<ProgramStateEvent>();
                parser.ProgramStateChanged += events.Add;
                Assert.True(SELECT.Execute(controller.CommandQueue, "MAIN", context), context.Error.ErrorString);

                Assert.True(ProcessCommand<RUN>.Execute(controller.CommandQueue, "MAIN", 3, context), context.Error.ErrorString);
                ProgramStateEvent e;
                Assert.True(events.TryTake(out e, 5000));
                Assert.Equal(ProgramStateEvent.State.Running, e._programState);
                Assert.Equal(3, e._processID);
                Assert.Equal("MAIN", e._programName);

                // the end on which Controller takes the process out of its list at once (error 31)
                Assert.True(ProcessCommand<STOP>.Execute(controller.CommandQueue, "MAIN", 3, context), context.Error.ErrorString);
                Assert.True(events.TryTake(out e, 5000));
                Assert.Equal(ProgramStateEvent.State.End, e._programState);
                Assert.Equal(31, e._programError);
                Assert.Equal(3, e._processID);
            });
        }

        [Fact]
        public void ATableProtectIsReadAsTheRangeItProtects()
        {
            OnChannel9((controller, parser, context) =>
            {
                var events = new BlockingCollection<TableProtectEventArgs>();
                parser.TableProtectChanged += (sender, e) => events.Add(e);

                // as 029's TableRangeHeap protects a range, leaving its list to this notice
                Assert.True(TABLE_PROTECT.ExecuteSet(controller.CommandQueue, 1000, 1099, true, context), context.Error.ErrorString);
                TableProtectEventArgs changed;
                Assert.True(events.TryTake(out changed, 5000));
                Assert.Equal(1000, changed.Start);
                Assert.Equal(1099, changed.End);
                Assert.True(changed.Protect);
            });
        }

        // runs the job with the parser reading channel 9 of a connection in channel mode
        private static void OnChannel9(Action<Controller, Channel9Parser, SimpleCommunicationsContext> job)
        {
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                var parser = new Channel9Parser(controller);
                try
                {
                    var context = new SimpleCommunicationsContext();
                    Assert.True(connection.EnableChannelMode(true, true, false, false, context), context.Error.ErrorString);
                    connection.EnableMpeReceiveDispatch();
                    parser.IsEnabled = true;
                    job(controller, parser, context);
                }
                finally
                {
                    parser.IsEnabled = false;
                    connection.DisableMpeReceiveDispatch();
                    connection.Disconnect();
                }
            }
        }
    }
}
