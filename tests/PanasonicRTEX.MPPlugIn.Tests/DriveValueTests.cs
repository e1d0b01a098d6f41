using System;
using Jalvador.PlugIns.ModulePanasonicRTEX;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace PanasonicRTEX.MPPlugIn.Tests
{
    /// <summary>
    /// The drive values the RTEX dialogs read and write with DRIVE_READ/DRIVE_WRITE: each kind maps its
    /// description to one drive address, and a parameter tells whether it holds its default.
    /// </summary>
    public class DriveValueTests
    {
        [Fact]
        public void MapsParametersMonitorsAndAlarmsToDriveAddresses()
        {
            var param = new ParamValue(new deviceParameter_t { group = 3, number = 12, Item = new intValue_t { @default = 5 } });
            Assert.Equal(3u * 256 + 12, param._valueAddress);

            var monitor = new MonitorValue(new deviceParameter_t { index = 2, number = 5 });
            Assert.Equal(196608u + 2 * 4096 + 5, monitor._valueAddress);

            Assert.Equal(0x20000u + 0x1000, new AlarmValue(1)._valueAddress);
            // the drive keeps 15 alarms (0..14)
            Assert.Throws<IndexOutOfRangeException>(() => new AlarmValue(15));
        }

        [Fact]
        public void ParameterIsDefaultWhenItsValueEqualsTheDescribedDefault()
        {
            var param = new ParamValue(new deviceParameter_t { group = 0, number = 1, Item = new intValue_t { @default = 5 } });

            param.Value = "7";
            Assert.False(param.IsValueDefault);
            param.Value = "5";
            Assert.True(param.IsValueDefault);

            // entering edit mode starts the edit from the value read
            param.IsEditing = true;
            Assert.Equal("5", param.EditValue);
        }
    }
}
