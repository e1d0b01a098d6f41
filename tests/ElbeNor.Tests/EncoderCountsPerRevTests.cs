using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Xunit;

namespace ElbeNor.Tests
{
    public class EncoderCountsPerRevTests
    {
        private class Resolution : IInfoField
        {
            public Resolution(string value) { Value = value; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public uint Id => 0;
            public string ReadValue(ICommunicationsContext context) => Value;
            public string Value { get; }
            public string DisplayName => "Encoder resolution";
            public IParameterValueFormatter Formatter => null;
            public void AddToMonitorList(IList<DriveValue> list) { }
            public int AdvancedMask => 0;
        }

        private static DriveValue SyncedValue(uint number, string value)
        {
            var info = new deviceParameter_t { number = number, dataType = paramDataType_t.@int, presentation = valuePresentation_t.dec };
            var driveValue = new DriveValue(info, new ParameterValue_Direct(info));
            driveValue.Value.DisplayValue = value;
            driveValue.Value.State = ValueState.Sync;
            return driveValue;
        }

        [Fact]
        public void CountsPerRev_IsEmptyInsteadOfThrowingWhenTheDriveReportsAZeroNominator()
        {
            // a 17 bit encoder with the gear ratio 2/1: 2^17 * 2
            IInfoField counts = new EncoderCountsPerRev(null, SyncedValue(205, "1"), SyncedValue(206, "2"), new Resolution("17"), null);
            Assert.Equal("262144", counts.Value);

            // the drive reports a nominator of 0 (binding reads the value as soon as it is in sync)
            IInfoField zero = new EncoderCountsPerRev(null, SyncedValue(205, "0"), SyncedValue(206, "2"), new Resolution("17"), null);
            Assert.Equal(string.Empty, zero.Value);
        }
    }
}
