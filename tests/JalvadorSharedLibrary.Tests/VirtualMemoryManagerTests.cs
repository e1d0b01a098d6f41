using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Global.Binding;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class VirtualMemoryManagerTests
    {
        [Fact]
        public void ASegmentLoadedTwiceIsPlacedOnce()
        {
            var manager = new BindingManager(BindingType.VR_AUTO, null, () => 2000);
            var memory = manager.VirtualMemoryManager;
            memory.Register("Task1", 10);
            memory.Register("Task2", 20);
            memory.OnLoad("Task1", 0);
            memory.OnLoad("Task1", 0);

            memory.InvalidateBindings("Task1");

            Assert.Equal(manager.StartIndex, memory.GenerateBindings("Task2"));
        }
    }
}
