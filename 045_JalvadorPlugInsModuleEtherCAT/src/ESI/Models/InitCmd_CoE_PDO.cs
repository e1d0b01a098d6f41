/*
 * Represents a CoE init command generated for PDO configuration, optionally tied to a PDOEntry.
 * With an entry attached, Data and Length are computed from it rather than stored. The entry's
 * Address and Length changes are forwarded as a Data change so that bound views refresh. Both
 * overridden setters throw unconditionally, so these commands are never edited through them.
 */
using System;
using System.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    public class InitCmd_CoE_PDO : InitCmd_CoE
    {
        private PDOEntry _entry = null;
        public bool IsRxPdo { get; private set; }

        public InitCmd_CoE_PDO(string index, string subIndex, string data, string length, bool isRxPdo, PDOEntry entry, String comment) : base(index, subIndex, data, length, comment)
        {
            IsRxPdo = isRxPdo;
            _entry = entry;
            if (_entry != null)
                _entry.PropertyChanged += OnEntryPropertyChanged;
        }

        void OnEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This might not be 100% accurate and likely only works here since we are starting with values from PDOEntry
            if (e.PropertyName == "Address" || e.PropertyName == "Length")
                NotifyPropertyChanged("Data");
        }

        /// <summary>
        /// Left-pads to at least two characters: "5" becomes "05", an empty string becomes "00",
        /// and longer strings pass through unchanged.
        /// </summary>
        private static string PrintInTwoPlaces(string str)
        {
            if (str.Length >= 2)
                return str;
            else if (str.Length == 1)
                return "0" + str;
            else
                return "00";
        }

        private static string DecToHex(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;
            // Parses decimal text and returns uppercase hex with no prefix, so "16" gives "10";
            // non-numeric text makes int.Parse throw.
            return int.Parse(value).ToString("X");
        }

        public override string Data
        {
            get
            {
                // Concatenates the entry index, a two-digit hex sub-index and a two-digit hex bit
                // length, so index 0x6000, sub-index "1" and bit length "16" yield "0x60000110".
                // Missing parts become "0x????", "00" or "??".
                if (_entry != null)
                    return string.Format("{0}{1}{2}", string.IsNullOrWhiteSpace(_entry.Index) ? "0x????" : _entry.Index, string.IsNullOrWhiteSpace(_entry.SubIndex) ? "00" : PrintInTwoPlaces(DecToHex(_entry.SubIndex)), string.IsNullOrWhiteSpace(_entry.BitLen) ? "??" : PrintInTwoPlaces(DecToHex(_entry.BitLen)));
                else
                    return base.Data;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public override string Length
        {
            get
            {
                if (_entry != null)
                    return "4";
                else
                    return base.Length;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }
    }
}
