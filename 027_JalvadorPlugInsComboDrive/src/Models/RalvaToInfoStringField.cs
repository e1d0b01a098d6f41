/*
 * Reads a text string that a device stores across a consecutive range of info entries, with two
 * 8-bit characters packed in each 16-bit value. The constructor turns every entry number from the
 * first to the last into a DriveValue. ReadValue loads those values through the module's data
 * link, either in one batch or one entry at a time, then decodes them and caches the text. Value
 * returns only that cache, and the other members expose the per-character values for monitoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary.XSD;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ComboDrive.Models
{
    public class RalvaToInfoStringField : NotifyPropertyChangedBase, IInfoField
    {
        #region Fields
        private Module _drive;
        private uint _id;
        private List<DriveValue> _values = new List<DriveValue>();
        /// <summary>
        /// Stays empty until the first ReadValue completes.
        /// </summary>
        private string _cachedValue = string.Empty;
        #endregion

        #region Constructor and destructor
        public RalvaToInfoStringField(Module drive, RalvaToInfoConstants firstChar, RalvaToInfoConstants lastChar)
        {
            // The range is inclusive and the Id is the first entry: entries 10 to 13 give four
            // values holding up to eight characters. If lastChar is below firstChar, the list
            // stays empty and reads return "".
            _id = (uint)firstChar;
            _drive = drive;
            for (uint ch = (uint)firstChar; ch <= (uint)lastChar; ch++)
            {
                deviceParameter_t param = drive.ModuleData.InfoDescriptors.FirstOrDefault(f => f.number == ch);
                // A gap anywhere in the range stops construction with an ApplicationException.
                if (param == null)
                    throw new ApplicationException(Localizable.StrMissingInfoConfiguration);

                _values.Add(new DriveValue(param, new ParameterValue_Direct(param), null));
            }
        }
        #endregion

        #region Private members
        #region Value Read
        public static string ReadValue(IEnumerable<DriveValue> values, IDataLink dataLink, ICommunicationsContext context)
        {
            StringBuilder sb = new StringBuilder();
            // The batch read is used only when the data link supports every value.
            if (values.FirstOrDefault(v => !dataLink.IsObjectSupported(v)) == null)
            {
                dataLink.ReadMultipleValues(values, context);

                // make an extra check. MP does not check. So if someone creates bad device file
                // all of the values will be skipped and no projecte will be produced.
                var errorV = values.FirstOrDefault(v => v.Value.State != ValueState.OK);
                // After a batch read, any value not in the OK state fails the whole string, and
                // the message reports the first failing value's last error.
                if (errorV != null)
                    throw new ApplicationException(string.Format(Localizable.StrFailedToReadAtLeastOneCharacter_0_, errorV.LastError));
            }
            else
            {
                // Fallback: supported values are read one at a time, and unsupported values that
                // carry default info take their default text as the raw value. Loading stops at
                // the first value that has neither.
                foreach (DriveValue dv in values)
                {
                    if (dataLink.IsObjectSupported(dv))
                    {
                        dataLink.ReadObjectValue(dv, context);
                        continue;
                    }
                    if (dv.Info.Item is defaultValueInfo_i)
                    {
                        dv.Value.RawValue = (dv.Info.Item as defaultValueInfo_i).defaultAsString;
                        continue;
                    }
                    break;
                }
            }
            foreach (DriveValue dv in values)
            {
                // Each value's display text is parsed as a 16-bit number, and its high byte is the
                // first character: 0x4142 yields "AB". A zero byte ends the string, so 0x4100
                // yields "A" and the remaining values are ignored.
                ushort chars = ushort.Parse(dv.Value.DisplayValue);
                byte ch1 = (byte)(chars >> 8);
                byte ch2 = (byte)(chars & 0xff);
                string ch1str = char.ConvertFromUtf32(ch1);
                if (ch1str[0] == 0)
                    break;
                sb.Append(ch1str);

                string ch2str = char.ConvertFromUtf32(ch2);
                if (ch2str[0] == 0)
                    break;
                sb.Append(ch2str);
            }
            return sb.ToString();
        }

        public string ReadValue(ICommunicationsContext context)
        {
            // The cache is replaced and Value is notified only after a successful read; exceptions
            // propagate and leave the previous text in place.
            _cachedValue = ReadValue(_values, _drive.DataLink, context);
            NotifyPropertyChanged("Value");
            return _cachedValue;
        }
        #endregion

        #endregion Private members

        #region Implementation of IInfoField
        public uint Id
        {
            get { return _id; }
        }

        public string Value
        {
            get { return _cachedValue; }
        }

        /// <summary>
        /// Taken from the first character's value, so it is null when the range is empty.
        /// </summary>
        public string DisplayName => _values.FirstOrDefault()?.DisplayName;

        IParameterValueFormatter IInfoField.Formatter
        {
            // Returns null because the text is decoded by ReadValue and not by a value formatter.
            get { return null; }
        }

        public void AddToMonitorList(IList<DriveValue> list)
        {
            foreach (DriveValue dv in _values)
                list.Add(dv);
        }

        public int AdvancedMask
        {
            get
            {
                // Uses the access mask of the first value marked as advanced, or 0 when no value
                // is marked.
                var vWithAdvMask = _values.FirstOrDefault(v => v.Info.isAdvancedParameter);
                if (vWithAdvMask == null)
                    return 0;
                return vWithAdvMask.Info.advancedAccessMask;
            }
        }
        #endregion Implementation of IInfoField
    }
}
