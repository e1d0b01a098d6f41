using System;
using Jalvador.SharedLibrary;
using Xunit;

namespace MotionPerfect.Tests
{
    public class ToolRegistryTests
    {
        /// <summary>
        /// The registry App installs the tool factories into, as MainWindow.CreateAndAssignToolControl asks it.
        /// </summary>
        private static IFactoryRegistry<IToolFactory> CreateAppRegistry()
        {
            Type registry = typeof(Jalvador.MotionPerfect.Connection).Assembly.GetType("Jalvador.MotionPerfect.FactoryRegistryBase`1", true);
            return (IFactoryRegistry<IToolFactory>)Activator.CreateInstance(registry.MakeGenericType(typeof(IToolFactory)), true);
        }

        [Fact]
        public void AToolPerChannelOrItemIsFoundByTheNameItsCallerBuilds()
        {
            // the tool controls are WPF's, which Mono cannot load: the creators note what they are asked for
            int channelCreated = -1;
            string itemCreated = null;
            var sniffers = new ToolFactoryWithParam<IToolControl, int>("ChannelSnifferWindow", null, ConnectionState.ConnTool,
                channel => { channelCreated = channel; return null; });
            var viewers = new ToolFactoryWithParam<IToolControl, string>("TempFileViewerControl", null, ConnectionState.ConnTool,
                item => { itemCreated = item; return null; });
            var registry = CreateAppRegistry();
            registry.RegisterFactory(sniffers);
            registry.RegisterFactory(viewers);

            // as MainWindow.ShowChannelSnifferWindow and ProgramTreeCommands build them, not the names the factories are installed under
            string sniffer5 = sniffers.CreateRefName(5), viewerMain = viewers.CreateRefName("MAIN");
            Assert.NotEqual(sniffers.CreateToolName(), sniffer5);
            Assert.True(registry.HasFactory(sniffer5));
            Assert.Same(sniffers, registry.GetFactory(sniffer5));
            registry.GetFactory(sniffer5).CreateInstance(sniffer5);
            Assert.Equal(5, channelCreated);
            Assert.Same(viewers, registry.GetFactory(viewerMain));
            registry.GetFactory(viewerMain).CreateInstance(viewerMain);
            Assert.Equal("MAIN", itemCreated);

            Assert.False(registry.HasFactory("tool_Unknown"));
            Assert.True(registry.UnregisterFactory(sniffers));
            Assert.False(registry.HasFactory(sniffer5));
        }
    }
}
