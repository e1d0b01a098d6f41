/*
 * Groups one byte's worth of Bit objects for a BitBanks owner and passes each bit's checked or
 * description change up to that owner. Dispose only drops the owner reference and leaves the Bits
 * array as it is.
 */
using System;
using Jalvador.BaseLib;

namespace Jalvador.CustomControlsLib.ViewModels {
    public class Bank : NotifyPropertyChangedBase, IDisposable {
        public Bit[] Bits {
            get;
            set;
        }

        BitBanks _bitBanks;

        public Bank(int numBits, BitBanks bitBanks) {
            _bitBanks = bitBanks;
            Bits = new Bit[numBits];
        }

        public void BubbleIsCheckedChangedBit(Bit bit) {
            _bitBanks.SetIsCheckedChangedBitInNumber(bit);
        }

        public void BubbleDescriptionChangedBit(Bit bit) {
            _bitBanks.SetDescriptionChangedBit(bit);
        }

        public void Dispose() {
            _bitBanks = null;
        }
    }
}
