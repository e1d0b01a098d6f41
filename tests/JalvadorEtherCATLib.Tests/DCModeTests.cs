using Jalvador.EtherCATLib.Models;
using Xunit;

namespace JalvadorEtherCATLib.Tests
{
    public class DCModeTests
    {
        private class Cycle : ISyncUnit
        {
            public uint CycleTime { get; set; }
        }

        [Fact]
        public void SyncTimesFollowTheMasterCycle()
        {
            // SYNC0 every cycle shifted by 100 ns plus half a cycle; SYNC1 three SYNC0 cycles on, plus 50 ns
            var mode = new DCMode("DC", "Synchron", 0x0700, 0, 1, 100, -2, 0, 3, 50);
            var master = new Cycle { CycleTime = 1000 };

            Assert.True(mode.IsDCUsed);
            Assert.Equal(1000000u, mode.CalculateSync0CycleTime(master));
            Assert.Equal(500100u, mode.CalculateSync0ShiftTime(master));
            Assert.Equal(2000050u, mode.CalculateSync1CycleTime(master));
        }

        [Fact]
        public void FixedSync0CycleTimeWinsOverTheFactor()
        {
            var mode = new DCMode("DC", "Fixed", 0x0300, 250000, 4, 0, 0, 0, 0, 0);

            Assert.Equal(250000u, mode.CalculateSync0CycleTime(new Cycle { CycleTime = 1000 }));
            Assert.Equal(0u, mode.CalculateSync1CycleTime(new Cycle { CycleTime = 1000 }));
        }
    }
}
