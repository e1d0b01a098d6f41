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
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                var parser = new Channel9Parser(controller);
                var events = new BlockingCollection<ProgramStateEvent>();
                parser.ProgramStateChanged += events.Add;
                try
                {
                    var context = new SimpleCommunicationsContext();
                    Assert.True(connection.EnableChannelMode(true, true, false, false, context), context.Error.ErrorString);
                    connection.EnableMpeReceiveDispatch();
                    parser.IsEnabled = true;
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
