/*
 * Splits an integer value into byte-sized banks of Bit objects and keeps the value and the bits in
 * step in both directions. The constructor builds the banks, then copies the value's bits and any
 * per-bit descriptions into them. Afterwards each Bit change flows through its Bank into
 * SetIsCheckedChangedBitInNumber, which patches ValueNumber, or into SetDescriptionChangedBit. Two
 * suppression flags stop these callbacks from firing back while the bulk population steps write to
 * the Bits.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Jalvador.BaseLib;

namespace Jalvador.CustomControlsLib.ViewModels {
    public class BitBanks : NotifyPropertyChangedBase, IDisposable {
        const int bitsPerBank = 8;
        bool _isDescriptionVisibilityEnabled;
        Bit _descriptionChangedBit;
        ulong _valueNumber;
        bool _isValueNumberUpdateSuppressed;
        bool _isDescriptionChangedBitUpdateSuppressed;
        readonly Type _valueType;
        Bank[] _banks;

        public bool IsDescriptionVisibilityEnabled {
            get { return _isDescriptionVisibilityEnabled; }
            set { 
                _isDescriptionVisibilityEnabled = value;
                NotifyPropertyChanged("IsDescriptionVisibilityEnabled");
            }
        }

        public Bit DescriptionChangedBit {
            get { return _descriptionChangedBit; }
            set { 
                _descriptionChangedBit = value;
                NotifyPropertyChanged("DescriptionChangedBit");
            }
        }

        /// <summary>
        /// Setting this only stores the value and notifies; the Bits are not updated until
        /// PopulateBanks is called.
        /// </summary>
        public ulong ValueNumber {
            get { return _valueNumber; }
            set {
                if (_valueNumber != value) {
                    _valueNumber = value;
                    NotifyPropertyChanged("ValueNumber");
                }
            }
        }

        /// <summary>
        /// Size in bytes of the value type, or of T for Nullable&lt;T&gt;; for example, int gives
        /// 4, so there are 4 banks and 32 bits.
        /// </summary>
        int NumberOfBytes {
            get {
                Type underlyingType = Nullable.GetUnderlyingType(_valueType);
                if (underlyingType != null)
                    return Marshal.SizeOf(underlyingType);
                return Marshal.SizeOf(_valueType);
            }
        }

        public IEnumerable<Bank> Banks
        {
            get { return _banks; }
        }

        public BitBanks(ulong value, Type type, List<String> descriptions)
        {
            _valueNumber = value;
            _valueType = type;

            InitBanks();

            PopulateBanks(_valueNumber);
            PopulateDescriptions(descriptions);
        }

        /// <summary>
        /// Bank 0 holds the highest bits, and index 0 of each bank is its highest bit: for a 2-byte
        /// type, bank 0 holds bits 15 down to 8 and bank 1 holds bits 7 down to 0.
        /// </summary>
        public void InitBanks() {
            _banks = new Bank[NumberOfBytes];
            int bitNumber = NumberOfBytes * bitsPerBank - 1;
            for (int bankNum = 0; bankNum < NumberOfBytes; bankNum++)
            {
                _banks[bankNum] = new Bank(bitsPerBank, this);
                for (int bankBitNum = 0; bankBitNum < bitsPerBank; bankBitNum++)
                {
                    _banks[bankNum].Bits[bankBitNum] = new Bit(
                        bitNumber - (bankNum * bitsPerBank) - bankBitNum,
                        "",
                        _banks[bankNum]);
                }
            }
        }

        public void PopulateBanks(ulong value) {
            //When true, BitBanks.SetIsCheckedChangedBitInNumber leaves the value
            //unchanged when Bit.IsChecked is set.
            _isValueNumberUpdateSuppressed = true;
            _isDescriptionChangedBitUpdateSuppressed = true;

            // On a little-endian machine, BitArray index i is bit i of the value, so only the
            // lowest NumberOfBytes bytes are read. For a byte type and value 5, Bits[7] and
            // Bits[5] of bank 0 become checked.
            BitArray bits = new BitArray(BitConverter.GetBytes(value));
            //This will reverse the bytes at a bit level, and is a valid way to invert the byte-side of the indices.
            int bitNum = NumberOfBytes * bitsPerBank - 1;
            for (int bankNum = 0; bankNum < _banks.Length; bankNum++)
            {
                for (int bankBitNum = 0; bankBitNum < bitsPerBank; bankBitNum++)
                    _banks[bankNum].Bits[bankBitNum].IsChecked = bits[bitNum - bankNum * bitsPerBank - bankBitNum];
            }

            _isDescriptionChangedBitUpdateSuppressed = false;
            //Now the Bits have been fully updated, enable the calling of SetIsCheckedChangedBitInNumber.
            _isValueNumberUpdateSuppressed = false;
            // Assigned directly, so no ValueNumber notification is raised here, although each Bit
            // has already raised IsChecked.
            _valueNumber = value;

        }

        public void PopulateDescriptions(List<String> descriptions) {
            if (descriptions != null && descriptions.Any()) {
                _isDescriptionChangedBitUpdateSuppressed = true;
                // Written to the field, so no visibility notification is raised.
                _isDescriptionVisibilityEnabled = true;

                int bitNum = NumberOfBytes * bitsPerBank - 1;
                for (int bankNum = 0; bankNum < _banks.Length; bankNum++) {
                    
                    for (int bankBitNum = 0; bankBitNum < bitsPerBank; bankBitNum++) {
                        // The list is indexed by bit number, so it needs at least NumberOfBytes *
                        // 8 entries, or this throws ArgumentOutOfRangeException.
                        _banks[bankNum].Bits[bankBitNum].FriendlyName = descriptions[bitNum - bankNum * bitsPerBank - bankBitNum];
                    }
                }
                _isDescriptionChangedBitUpdateSuppressed = false;
            } else {
                _isDescriptionVisibilityEnabled = false;
            }
        }

        public void SetIsCheckedChangedBitInNumber(Bit bit) {
            if (!_isValueNumberUpdateSuppressed) {
                ulong mask = 1;
                if (bit.IsChecked)
                    _valueNumber = _valueNumber | (mask << bit.BitNumber);
                else
                    _valueNumber = _valueNumber & ~(mask << bit.BitNumber);
                NotifyPropertyChanged("ValueNumber");
            }
        }

        public void SetDescriptionChangedBit(Bit bit) {
            if (!_isDescriptionChangedBitUpdateSuppressed) {
                DescriptionChangedBit = bit;
            }
        }

        public void Dispose() {
            for (int bankNum = 0; bankNum < _banks.Length; bankNum++) {
                _banks[bankNum].Dispose();
                for (int bankBitNum = 0; bankBitNum < bitsPerBank; bankBitNum++) {
                    _banks[bankNum].Bits[bankBitNum].Dispose();
                }
            }
        }
    }
}
