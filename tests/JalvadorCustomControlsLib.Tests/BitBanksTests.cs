using System.Collections.Generic;
using System.Linq;
using Jalvador.CustomControlsLib.ViewModels;
using Xunit;

namespace JalvadorCustomControlsLib.Tests
{
    public class BitBanksTests
    {
        [Fact]
        public void BitGridShowsTheValueAndEditsItBitByBit()
        {
            // the value editor's bit grid for a 16-bit value: one bank per byte, highest bit first
            var banks = new BitBanks(0x0102, typeof(short), null);
            Bit[] bits = banks.Banks.SelectMany(b => b.Bits).ToArray();
            Assert.Equal(2, banks.Banks.Count());
            Assert.Equal(Enumerable.Range(0, 16).Reverse(), bits.Select(b => b.BitNumber));
            Assert.Equal(new[] { 8, 1 }, bits.Where(b => b.IsChecked).Select(b => b.BitNumber));

            var changes = new List<string>();
            banks.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // a click on bit 15 sets it in the number
            bits[0].IsChecked = true;
            Assert.Equal(0x8102UL, banks.ValueNumber);
            // a click on bit 1 clears it
            bits[14].IsChecked = false;
            Assert.Equal(0x8100UL, banks.ValueNumber);
            Assert.Equal(new[] { "ValueNumber", "ValueNumber" }, changes);

            // text typed in the value box refills the bits without echoing the number back
            banks.PopulateBanks(5);
            Assert.Equal(5UL, banks.ValueNumber);
            Assert.Equal(new[] { 2, 0 }, bits.Where(b => b.IsChecked).Select(b => b.BitNumber));
            Assert.Equal(2, changes.Count);
        }

        [Fact]
        public void RenamingABitReportsItButLoadingDescriptionsDoesNot()
        {
            var names = Enumerable.Range(0, 8).Select(i => "IN" + i).ToList();
            var banks = new BitBanks(0, typeof(byte), names);
            Bit[] bits = banks.Banks.Single().Bits;
            Assert.True(banks.IsDescriptionVisibilityEnabled);
            Assert.Equal("IN7", bits[0].FriendlyName);
            Assert.Null(banks.DescriptionChangedBit);

            bits[7].FriendlyName = "Start";
            Assert.Same(bits[7], banks.DescriptionChangedBit);
            Assert.Equal(0, banks.DescriptionChangedBit.BitNumber);
        }
    }
}
