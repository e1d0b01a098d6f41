/*
 * Represents one bit of a value with a checked state, a label and its position. Checked and label
 * changes are reported to its Bank before its own property notifications are raised.
 */
using System;
using Jalvador.BaseLib;


namespace Jalvador.CustomControlsLib.ViewModels {
    public class Bit : NotifyPropertyChangedBase, IDisposable {
        Bank _bank;
        bool _isChecked;
        string _friendlyName;
        int _bitNumber;

        public bool IsChecked {
            get { return _isChecked; }
            // There is no equality check, so assigning the same value still reaches BitBanks and
            // raises IsChecked.
            set {
                _isChecked = value;
                _bank.BubbleIsCheckedChangedBit(this);
                NotifyPropertyChanged("IsChecked");
            }
        }

        public string FriendlyName {
            get { return _friendlyName; }
            set {
                _friendlyName = value;
                _bank.BubbleDescriptionChangedBit(this);
                NotifyPropertyChanged("FriendlyName");
            }
        }

        public int BitNumber {
            get { return _bitNumber; }
            set {
                _bitNumber = value;
                NotifyPropertyChanged("BitNumber");
            }
        }

        /// <summary>
        /// Fields are written directly, so construction neither calls the Bank nor raises
        /// notifications.
        /// </summary>
        public Bit(int bitNumber, string friendlyName, Bank bank) {
            _bank = bank;
            _isChecked = false;
            _bitNumber = bitNumber;
            _friendlyName = friendlyName;
        }

        public void Dispose() {
            _bank = null;
        }
    }
}
