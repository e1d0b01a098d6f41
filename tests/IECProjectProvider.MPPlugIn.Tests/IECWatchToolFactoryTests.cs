using Jalvador.PlugIns.IEC61131_3;
using Xunit;

namespace IECProjectProvider.MPPlugIn.Tests
{
    public class IECWatchToolFactoryTests
    {
        // the watch window hands an IEC variable to this factory as task\variable; a name with no
        // task is left to the other factories
        [Fact]
        public void TaskQualifiedNameGivesTaskAndVariable()
        {
            var factory = new IECWatchToolFactory();
            string name = " Main \\ Axis.Pos[2] ", baseName, context = null, error;
            bool canBeCleared;

            Assert.True(factory.RecogniseCompositeName(null, ref name, out baseName, ref context, null, out error, out canBeCleared));
            Assert.Equal("Axis.Pos[2]", baseName);
            Assert.Equal("Main", context);

            name = "Counter";
            context = null;
            Assert.False(factory.RecogniseCompositeName(null, ref name, out baseName, ref context, null, out error, out canBeCleared));
        }
    }
}
