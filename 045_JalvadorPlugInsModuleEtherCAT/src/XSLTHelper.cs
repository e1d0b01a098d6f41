/*
 * Supplies helper methods that take and return plain strings, numbers and booleans. They cover the
 * application logo and its print size, localized strings, descriptions looked up from the
 * diagnostics resources, and EtherCAT state and port-status texts built from register bits, plus
 * small parsing and formatting routines. Description lookups use DiagnosticsDescriptionsHelper
 * maps cached per prefix in a static dictionary, and one SDO map per instance. The counter-status
 * methods take the port status register and test the link bit of the port implied by each
 * counter's register address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT {

    class XSLTHelper {
        BitmapImage _image;

        public XSLTHelper() {
            _image = Jalvador.SharedLibrary.ImageHelper.LoadCurrentImageFromResources(Jalvador.SharedLibrary.Themes.IconSet.JalvadorLogoBig, null) as BitmapImage;
        }

        public string GetImageAsBase64() => ((System.Windows.Media.Imaging.BitmapSource)_image).ImageAsBase64();
        public int GetPixelWidth() => _image.PixelWidth;
        public int GetPixelHeight() => _image.PixelHeight;

		/// <summary>
		/// Keeps the aspect ratio at a fixed height of 0.5 inch: a 200 by 100 pixel image gives a
		/// width of 1.0 inch.
		/// </summary>
		public double GetWidthInch() => 0.5 * _image.PixelWidth / _image.PixelHeight; // we said image fits into one line --> the height will be 0.5 inch
        public double GetHeightInch() => 0.5;

        public string GetMPTitle() => MPSingletons.MainWindow.AppTitle;

        public bool HasLocStr(string resourceName) => Properties.Localizable.ResourceManager.GetString(resourceName) != null;
        public string GetLocStr(string resourceName) => Properties.Localizable.ResourceManager.GetString(resourceName);

        /// <summary>
        /// Shared by all instances; each prefix's resource map is parsed on its first request and
        /// reused afterwards.
        /// </summary>
        static Dictionary<string, DiagnosticsDescriptionsHelper> _mapOfMaps = new Dictionary<string, DiagnosticsDescriptionsHelper>();
        public string GetDescr(string prefix, int addr) {

            // A blank prefix returns an empty string without loading any map; a code with no
            // matching entry also becomes empty.
            if(!string.IsNullOrWhiteSpace(prefix)) {
                if(!_mapOfMaps.TryGetValue(prefix, out var map)) {
                    _mapOfMaps[prefix] = map = new DiagnosticsDescriptionsHelper(prefix);
                }

                return map[addr] ?? string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Built when each instance is created, unlike the static per-prefix cache above.
        /// </summary>
        DiagnosticsDescriptionsHelperSDO _mapSDO = new DiagnosticsDescriptionsHelperSDO();
        public string GetDescrSDO(int index, int sub_index) {

            return _mapSDO[index, sub_index] ?? string.Empty;
        }

        public string GetDescrState(int state) =>
            EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)state) ?? string.Empty;

        public string GetDescrStateMask(int state) {

            // State_e masking
            string result;
            // The two lowest bits are tested together first, so 0x3 maps to state -1 rather than
            // 0. Otherwise the lowest set bit among 0x1, 0x2, 0x4 and 0x8 picks state 0 to 3.
            // Example: 0x12 gives the state 1 text plus the error suffix from bit 4.
            if((state & 0x3) == 0x3)
                result = EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)(-1));
            else if((state & 0x1) == 0x1)
                result = EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)0);
            else if((state & 0x2) == 0x2)
                result = EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)1);
            else if((state & 0x4) == 0x4)
                result = EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)2);
            else if((state & 0x8) == 0x8)
                result = EtherCATStateConverter.StateToString((CommunicationsLibrary.ETHERCAT.State_e)3);
            else
                result = SharedLibrary.Properties.Localizable.StrUnknown;

            // Error flag
            if((state & 0xF0) != 0)
                result += " " + Properties.Localizable.Str_InError_;

            return result;
        }

        /// <summary>
        /// Each row holds a bit mask, a label with the port number filled in, the text used when
        /// the mask bits are set and the text used when they are not. The labels are formatted
        /// once, when the type is initialized.
        /// </summary>
        private static Tuple<int, string, string, string>[] portStatusTable = new Tuple<int, string, string, string>[] {
            Tuple.Create(0x0010, string.Format(Properties.Localizable.StrPhysicalLinkOnPort0, 0), Properties.Localizable.StrLinkDetected, Properties.Localizable.StrNoLink),
            Tuple.Create(0x0020, string.Format(Properties.Localizable.StrPhysicalLinkOnPort0, 1), Properties.Localizable.StrLinkDetected, Properties.Localizable.StrNoLink),
            Tuple.Create(0x0040, string.Format(Properties.Localizable.StrPhysicalLinkOnPort0, 2), Properties.Localizable.StrLinkDetected, Properties.Localizable.StrNoLink),
            Tuple.Create(0x0080, string.Format(Properties.Localizable.StrPhysicalLinkOnPort0, 3), Properties.Localizable.StrLinkDetected, Properties.Localizable.StrNoLink),
            Tuple.Create(0x0100, string.Format(Properties.Localizable.StrLoopPort0,        0), Properties.Localizable.StrPortClosed, Properties.Localizable.StrPortOpened),
            Tuple.Create(0x0400, string.Format(Properties.Localizable.StrLoopPort0,        1), Properties.Localizable.StrPortClosed, Properties.Localizable.StrPortOpened),
            Tuple.Create(0x1000, string.Format(Properties.Localizable.StrLoopPort0,        2), Properties.Localizable.StrPortClosed, Properties.Localizable.StrPortOpened),
            Tuple.Create(0x4000, string.Format(Properties.Localizable.StrLoopPort0,        3), Properties.Localizable.StrPortClosed, Properties.Localizable.StrPortOpened),
            Tuple.Create(0x0200, string.Format(Properties.Localizable.StrCommsOnPort0,     0), Properties.Localizable.StrCommsEstablished, Properties.Localizable.StrNoStableComms),
            Tuple.Create(0x0800, string.Format(Properties.Localizable.StrCommsOnPort0,     1), Properties.Localizable.StrCommsEstablished, Properties.Localizable.StrNoStableComms),
            Tuple.Create(0x2000, string.Format(Properties.Localizable.StrCommsOnPort0,     2), Properties.Localizable.StrCommsEstablished, Properties.Localizable.StrNoStableComms),
            Tuple.Create(0x8000, string.Format(Properties.Localizable.StrCommsOnPort0,     3), Properties.Localizable.StrCommsEstablished, Properties.Localizable.StrNoStableComms)
        };

        public string GetPortsStatus(int value) {

            var result = new StringBuilder();
            foreach(var tuple in portStatusTable) {
                int bits = tuple.Item1;

                // Every row, including the first, starts with a line break and a tab, so the
                // result is a leading newline followed by twelve indented lines.
                result.Append(Environment.NewLine);
                result.Append("\t");
                result.Append(tuple.Item2);
                result.Append(" : ");

                if((value & bits) == bits)
                    result.Append(tuple.Item3);
                else
                    result.Append(tuple.Item4);
            }

            return result.ToString();
        }

        public string GetLinkLostCounterStatus(int registerValue, int registerAddress, int portStatus) {
            // Counter registers 0x310 to 0x313 map to ports 0 to 3. For example, 0x312 gives port
            // 2, link bit 1 << 6 = 0x40 and stable bit 1 << 13 = 0x2000, the same bits the port
            // status table uses.
            int port = registerAddress - 0x310;
            int portBit = 1 << (4 + port);
            if((portStatus & portBit) != 0) {
                int linkStableBit = 1 << (9 + port * 2);
                bool isStable = (portStatus & linkStableBit) != 0;

                return string.Format(Properties.Localizable.StrLinkLost_0_Stable_1, registerValue, isStable? SharedLibrary.Properties.Localizable.StrYes : SharedLibrary.Properties.Localizable.StrNo);
            }

            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoLink;
        }

        public string GetInvalidFrameCounterStatus(int registerValue, int registerAddress, int portStatus) {
            // Registers alternate per port starting at 0x300, so 0x304 gives port 2 and link bit
            // 0x40; a port without a link shows the no-link text instead of the count.
            int port = (registerAddress - 0x300) / 2;
            int portBit = 1 << (4 + port);
            if((portStatus & portBit) != 0)
                return registerValue.ToString();

            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoLink;
        }

        public string GetRxErrorCounterStatus(int registerValue, int registerAddress, int portStatus) {
            // Same layout offset by one, so 0x305 gives port 2.
            int port = (registerAddress - 0x301) / 2;
            int portBit = 1 << (4 + port);
            if((portStatus & portBit) != 0)
                return registerValue.ToString();

            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoLink;
        }

        public string GetPortFwdErrorStatus(int registerValue, int registerAddress, int portStatus) {
            // One register per port from 0x308, so 0x30A gives port 2.
            int port = registerAddress - 0x308;
            int portBit = 1 << (4 + port);
            if((portStatus & portBit) != 0)
                return registerValue.ToString();

            return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrNoLink;
        }

        /// <summary>
        /// Parses decimal text with the current culture, so hex text such as 0x10 does not count as
        /// a number here.
        /// </summary>
        public bool IsNumber(string value) => int.TryParse(value, out _);
        public string FormatInteger(string format, int value) => string.Format(format, value);
        public string Format1(string format, string value) => string.Format(format, value);
        public string Format2(string format, string value1, string value2) => string.Format(format, value1, value2);

		// return true if number is parsable and not equal to zero
		public bool IsNonZero(string str) {
			int value = 0;

			// Only a lowercase 0x prefix selects hex; 0X10 falls through to the decimal parse and
			// returns false.
			if (str.StartsWith("0x")) {
				if (!int.TryParse(str.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
					return false;
				}
			}

			// not hex
			else if (!int.TryParse(str, out value)) {
				return false;
			}

			return value != 0;
		}

        public string FormatHex(string value, int positions) {
            
            // The value is parsed as decimal and printed as hex with at least the given number of
            // digits, so "255" with 4 gives 0x00FF. Text that does not parse comes back unchanged.
            if(!int.TryParse(value, out int intVal))
                return value;

            value = "0x" + intVal.ToString("X" + positions);
            return value;
        }
        
		public string PadRight(string value, int totalLength) => value.PadRight(totalLength);
		public string PadLeft(string value, int totalLength) => value.PadLeft(totalLength);

        public string GetSystemErrorDescription(int bit_mask) {
            // The mask is reinterpreted as unsigned, so negative ints keep their bit pattern; a
            // null description becomes empty.
            return SharedLibrary.SystemErrorInfoProvider.Flag.Get((uint)bit_mask).Description ?? string.Empty;
        }

        /// <summary>
        /// Matches three comma-separated signed integers with an optional count in parentheses
        /// after whitespace. The pattern is not anchored, so it can match inside a longer message.
        /// </summary>
        static Regex _regexECatError = new Regex(@"(-?\d+),(-?\d+),(-?\d+)(?:\s+\((\d+)\))?", RegexOptions.Compiled | RegexOptions.Singleline);
        public string ParseECatErrorResponse(int index, string errorMessage) {

            var m = _regexECatError.Match(errorMessage);
            // A message without that pattern yields an empty string.
            if(!m.Success)
                return string.Empty;

            // Example: "3,4096,17 (5)" gives address 4096, code 17 and count 5; without the
            // parenthesized part the count is 1. The code's text comes from the ECAT_ERR_
            // resources and is appended only when one is found.
            int slave = int.Parse(m.Groups[1].Value);
            int address = int.Parse(m.Groups[2].Value);
            int code = int.Parse(m.Groups[3].Value);
            int count = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 1;

            string meaning = GetDescr("ECAT_ERR_", code);

            string result = string.Format(Properties.Localizable.StrEntry_0_Address_1_Code0x_2_Count_3_, index, address, code, count);
            if(!string.IsNullOrWhiteSpace(meaning))
                result += " - " + meaning;

            return result;
        }
    }
}
