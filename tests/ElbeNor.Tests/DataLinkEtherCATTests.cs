using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace ElbeNor.Tests
{
    public class DataLinkEtherCATTests
    {
        private static DriveValue Value(uint index, valuePresentation_t presentation, paramDataType_t dataType, string displayValue)
        {
            var info = new deviceParameter_t
            {
                number = index, dataType = dataType, presentation = presentation,
                canOpenAddressInfo = new addressInfo_t { index = index, subIndex = 0 },
            };
            var value = new DriveValue(info, new ParameterValue_Direct(info));
            // the editor keeps the text typed even when it does not parse
            Record.Exception(() => value.Value.DisplayValue = displayValue);
            return value;
        }

        [Fact]
        public void WriteMultipleValues_LeavesAValueThatDoesNotParseOutOfTheBatch()
        {
            // the external parameters behind the link (the jog's speed and acceleration)
            DriveValue speed = Value(0x2001, valuePresentation_t.dec, paramDataType_t.str, "100");
            DriveValue accel = Value(0x2002, valuePresentation_t.dec, paramDataType_t.str, "5");
            var link = new DataLink_EtherCATExtenral(new[] { speed, accel });

            // both shown in hex; the acceleration's text is no hex number
            DriveValue newSpeed = Value(0x2001, valuePresentation_t.hex, paramDataType_t.@int, "1F");
            DriveValue newAccel = Value(0x2002, valuePresentation_t.hex, paramDataType_t.@int, "1G");

            link.WriteMultipleValues(new[] { newSpeed, newAccel }, new SimpleCommunicationsContext());

            Assert.Equal("31", speed.Value.DisplayValue);
            Assert.Equal(ValueState.Sync, newSpeed.Value.State);
            Assert.False(newSpeed.HasError);
            // nothing was written for it, and it is not taken as written
            Assert.Equal("5", accel.Value.DisplayValue);
            Assert.NotEqual(ValueState.Sync, newAccel.Value.State);
            Assert.True(newAccel.HasError);
        }
    }
}
