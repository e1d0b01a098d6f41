using Jalvador.SharedLibrary.Global;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    public class TimeDataTypeTests
    {
        [Fact]
        public void ADurationAboveTheMillisecondLimitIsNotValid()
        {
            // 1193h 2m 47s 296ms is one millisecond more than 4294967295 ms
            Assert.False(SystemDataTypes.TimeOfDay.IsValueValid("1193h2m47s296ms"));
        }

        [Fact]
        public void DurationsWithUpperCaseUnitsCompareByTheirValue()
        {
            Assert.False(SystemDataTypes.TimeOfDay.AreEqual("1H", "2H"));
        }
    }
}
