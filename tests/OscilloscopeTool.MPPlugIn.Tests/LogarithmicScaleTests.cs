using System;
using Jalvador.SharedLibrary;
using Xunit;

namespace OscilloscopeTool.MPPlugIn.Tests
{
    /// <summary>
    /// The scope's time per division steps through LogarithmicScaleHelper(servo period, 20 s).
    /// </summary>
    public class LogarithmicScaleTests
    {
        [Fact]
        public void TimePerDivisionStepsAlongOneTwoFiveWithinTheRange()
        {
            // a servo period of 250 µs
            var scale = new LogarithmicScaleHelper(250 * 1e-06, 20d);

            Assert.Equal(0.0005, scale.Increase(0.00025), 12);
            Assert.Equal(2.0, scale.Increase(1), 12);
            Assert.Equal(5.0, scale.Increase(2), 12);
            Assert.Equal(10.0, scale.Increase(5), 12);
            Assert.Equal(5.0, scale.Increase(3), 12);
            Assert.Equal(0.2, scale.Decrease(0.5), 12);
            Assert.Equal(2.0, scale.Decrease(3), 12);
            Assert.Equal(0.1, scale.Decrease(0.2), 12);
        }

        [Fact]
        public void StepsStopAtTheEndsOfTheRange()
        {
            var scale = new LogarithmicScaleHelper(250 * 1e-06, 20d);

            Assert.Equal(20.0, scale.Increase(10), 12);
            Assert.Equal(20.0, scale.Increase(20), 12);
            // 0.0002 lies below the servo period
            Assert.Equal(0.00025, scale.Decrease(0.0005), 12);
            Assert.Equal(0.00025, scale.Decrease(0.00025), 12);
        }

        [Fact]
        public void ARangeWithoutAPositiveMinimumBelowItsMaximumIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new LogarithmicScaleHelper(0, 20));
            Assert.Throws<ArgumentException>(() => new LogarithmicScaleHelper(5, 5));
        }
    }
}
