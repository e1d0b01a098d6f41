using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using MC400SimulatorLib;
using Xunit;

namespace MotionPerfect.Tests
{
    /// <summary>
    /// Controller.DownloadContents (the Download Contents command) reading the programs that the controller stand-in
    /// keeps into a folder, on the connection that Controller.Connect opens, in channel mode.
    /// </summary>
    public class DownloadContentsTests
    {
        private const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void AProgramThatCannotBeWrittenIsLoggedAndTheNextIsStillDownloaded()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DownloadContentsTests_" + Guid.NewGuid().ToString("N"));
            string sources = Path.Combine(folder, "sources"), destination = Path.Combine(folder, "downloaded");
            var errors = new ConcurrentQueue<string>();
            Logger.LogMessageDelegate onMessage = (type, message, error, info) =>
            {
                if (type == LogMessageType.Error)
                    errors.Enqueue(message);
            };
            using (var standIn = new SimulatedController(IPAddress.Loopback, 0))
            {
                standIn.Start();
                ControllerConnection connection;
                var controller = ConnectedController.Create(standIn, out connection);
                Logger.LogMessageEvent += onMessage;
                try
                {
                    Directory.CreateDirectory(sources);
                    var port = (CommunicationsPort)typeof(ControllerConnection).GetField("_comm", Field).GetValue(connection);
                    var programs = new[] { "FIRST", "SECOND" }.Select(name =>
                    {
                        string source = Path.Combine(sources, name + ".BAS");
                        File.WriteAllText(source, "PRINT \"" + name + "\"\r\n");
                        return new ProgramProtocol.ProgramEntry(source, name, ProgramType_t.basic);
                    }).ToArray();
                    var context = new SimpleCommunicationsContext();
                    Assert.True(port.ProgramFromPcToController(programs, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, true,
                        ProgramProtocol.ProgramTransferType_t.fast, context), context.Error.ErrorString);

                    ConnectedController.SetStaticData(controller, ShippedStaticData.Read(SimulatedController.DefaultProduct));
                    Assert.True(connection.EnableChannelMode(true, true, false, false, context), context.Error.ErrorString);
                    // as the IsInChannelMode setter leaves the controller once the connection is in channel mode
                    typeof(Controller).GetField("_isInChannelMode", Field).SetValue(controller, true);
                    // a folder stands where the first program's file goes
                    string extension = ProgramType_t.basic.GetFileExtension();
                    Directory.CreateDirectory(Path.Combine(destination, Path.ChangeExtension("FIRST", extension)));

                    controller.DownloadContents(destination, true, false);

                    Assert.Contains(errors, m => m.Contains("FIRST"));
                    Assert.Equal("PRINT \"SECOND\"\r\n", File.ReadAllText(Path.Combine(destination, Path.ChangeExtension("SECOND", extension))));
                }
                finally
                {
                    Logger.LogMessageEvent -= onMessage;
                    connection.Disconnect();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
