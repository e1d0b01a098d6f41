using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The EtherCAT section of the controller's STARTUP program: the CoE objects written to the
    /// slaves each time the controller starts, one line a value in the form the controller runs,
    /// <c>ETHERCAT($40,slot,position,$index,subindex,type,value)</c> (EC_SET_SLAVE_CANOPEN_OBJ,
    /// strings in quotes). Reads such lines back into entries and writes entries as lines.
    /// </summary>
    public static class EtherCATStartupSection
    {
        /// <summary>
        /// The name of the section in the STARTUP program.
        /// </summary>
        public const string SectionName = "EtherCAT Section";

        private const string _header = "' CoE objects written to the EtherCAT slaves at start-up";

        private static readonly Regex _regexWrite = new Regex(
            @"^\s*ETHERCAT\s*\(\s*\$40\s*,\s*(?'slot'-?\d+)\s*,\s*(?'pos'\d+)\s*,\s*(?'index'\$[\da-f]+|\d+)\s*,\s*(?'sub'\$[\da-f]+|\d+)\s*,\s*(?'type'\d+)\s*,\s*(?'value'""[^""]*""|[^)\s]+)\s*\)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// One CoE object value written to one slave.
        /// </summary>
        public class Entry : NotifyPropertyChangedBase
        {
            private uint _index;
            private uint _subIndex;
            private CO.DataType _dataType = CO.DataType.UNSIGNED16;
            private string _value = "0";

            public Entry(int slot, uint position)
            {
                Slot = slot;
                Position = position;
            }

            /// <summary>
            /// The EtherCAT master's slot (module) and the slave's position on its bus.
            /// </summary>
            public int Slot { get; }

            public uint Position { get; }

            public uint Index
            {
                get => _index;
                set { if (_index != value) { _index = value; NotifyPropertyChanged(nameof(Index)); } }
            }

            public uint SubIndex
            {
                get => _subIndex;
                set { if (_subIndex != value) { _subIndex = value; NotifyPropertyChanged(nameof(SubIndex)); } }
            }

            public CO.DataType DataType
            {
                get => _dataType;
                set { if (_dataType != value) { _dataType = value; NotifyPropertyChanged(nameof(DataType)); } }
            }

            /// <summary>
            /// The value as text (a number, or the text of a string type, without quotes).
            /// </summary>
            public string Value
            {
                get => _value;
                set { if (_value != value) { _value = value; NotifyPropertyChanged(nameof(Value)); } }
            }

            public bool IsOfDevice(int slot, uint position) => Slot == slot && Position == position;
        }

        /// <summary>
        /// The program line that writes the entry.
        /// </summary>
        public static string Format(Entry entry)
        {
            bool isString = entry.DataType == CO.DataType.VISIBLE_STRING || entry.DataType == CO.DataType.OCTET_STRING;
            string value = isString ? "\"" + (entry.Value ?? string.Empty).Replace("\"", string.Empty) + "\"" : (string.IsNullOrWhiteSpace(entry.Value) ? "0" : entry.Value.Trim());
            return string.Format(CultureInfo.InvariantCulture, "ETHERCAT($40,{0},{1},${2:X4},{3},{4},{5})",
                entry.Slot, entry.Position, entry.Index, entry.SubIndex, (int)entry.DataType, value);
        }

        /// <summary>
        /// The section's lines for the entries, in the order given; none when there are none.
        /// </summary>
        public static string[] Generate(IEnumerable<Entry> entries)
        {
            var lines = entries.Select(Format).ToList();
            if (lines.Count == 0)
                return new string[0];
            lines.Insert(0, _header);
            return lines.ToArray();
        }

        /// <summary>
        /// The entries of the section's lines; lines that write no CoE object (comments, others)
        /// are passed over. Numbers may be decimal or hexadecimal ($6060).
        /// </summary>
        public static List<Entry> Parse(IEnumerable<string> lines)
        {
            var entries = new List<Entry>();
            foreach (var line in lines ?? Enumerable.Empty<string>())
            {
                var match = _regexWrite.Match(line ?? string.Empty);
                if (!match.Success)
                    continue;
                var value = match.Groups["value"].Value;
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = value.Substring(1, value.Length - 2);
                entries.Add(new Entry(int.Parse(match.Groups["slot"].Value, CultureInfo.InvariantCulture), ParseNumber(match.Groups["pos"].Value))
                {
                    Index = ParseNumber(match.Groups["index"].Value),
                    SubIndex = ParseNumber(match.Groups["sub"].Value),
                    DataType = (CO.DataType)int.Parse(match.Groups["type"].Value, CultureInfo.InvariantCulture),
                    Value = value
                });
            }
            return entries;
        }

        private static uint ParseNumber(string text)
        {
            return text.StartsWith("$", StringComparison.Ordinal)
                ? uint.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : uint.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
