using Jalvador.DrivesLib.Models.Motor;
using Xunit;

namespace ElbeNor.Tests
{
    public class MotorInfoDecoderTests
    {
        // A motor description as the drive configuration folder holds it: constant text and choices
        // whose options name the value each code stands for.
        private const string Description =
            "<part type='ServoMotor'>" +
            "<const text='MX-'/>" +
            "<choice name='Flange'><option name='F60' value='06'/><option name='F80' value='08'/></choice>" +
            "<choice name='Voltage'><option name='V200' value='2'/><option name='V400' value='4'/></choice>" +
            "<choice name='Spare' visible='false'><option name='x' value='A'/><option name='y' value='B'/></choice>" +
            "</part>";

        [Fact]
        public void DecodePartNumber_GivesOneEntryPerVisibleChoice()
        {
            var decoder = new MotorInfoDecoder();
            decoder.AddMotor(Description);

            MotorInfo info = decoder.DecodePartNumber("mx-084B");

            Assert.NotNull(info);
            Assert.Equal("ServoMotor", info.MotorType);
            Assert.Equal("mx-084B", info.PartNumber);
            Assert.Equal(2, info.Properties.Count);
            Assert.Equal("F80", info.Properties["Flange"]);
            Assert.Equal("V400", info.Properties["Voltage"]);
        }

        [Fact]
        public void DecodePartNumber_NeedsTheWholeNumberToMatch()
        {
            var decoder = new MotorInfoDecoder();
            decoder.AddMotor(Description);

            Assert.Null(decoder.DecodePartNumber("MX-084BZ"));
            Assert.Null(decoder.DecodePartNumber("MX-074B"));
        }
    }
}
