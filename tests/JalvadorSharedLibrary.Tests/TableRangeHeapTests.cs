using Jalvador.SharedLibrary;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// The TABLE range heap as 049's Connect sets it up (Init with the controller's TABLE size) and the capture tools
    /// ask it: 015's scope data range is kept out as an exclusion, a new range is handed out below it, and a range
    /// over it is refused.
    /// </summary>
    public class TableRangeHeapTests
    {
        [Fact]
        public void AfterInitAFreeRangeIsHandedOutAndAnOverlappingOneIsRefused()
        {
            var heap = TableRangeHeap.Instance;
            try
            {
                heap.Init(1000);
                heap.AddExclusion(900, 999);

                Assert.Equal(800, heap.ProtectOrGetStartIndexOfRange(100, false));
                Assert.True(heap.CheckIfAvailable(800, 100));
                Assert.False(heap.CheckIfAvailable(850, 100));
            }
            finally
            {
                heap.Reset();
            }
        }

        [Fact]
        public void TheControllersProtectNoticeRecordsTheRangeAndItsUnprotectNoticeDropsIt()
        {
            var heap = TableRangeHeap.Instance;
            try
            {
                heap.Init(1000);
                heap.OnTableProtectChanged(null, new TableProtectEventArgs(900, 999, true));

                Assert.Equal(800, heap.ProtectOrGetStartIndexOfRange(100, false));
                Assert.False(heap.CheckIfAvailable(900, 100));

                heap.OnTableProtectChanged(null, new TableProtectEventArgs(900, 999, false));

                Assert.Empty(heap.ProtectedRanges);
                Assert.True(heap.CheckIfAvailable(900, 100));
            }
            finally
            {
                heap.Reset();
            }
        }

        [Fact]
        public void AProtectTheControllerDoesNotConfirmHandsOutNoRange()
        {
            var heap = TableRangeHeap.Instance;
            try
            {
                heap.Init(1000);

                Assert.Equal(-1, heap.ProtectOrGetStartIndexOfRange(100, true));
            }
            finally
            {
                heap.Reset();
            }
        }
    }
}
