using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary {

	/// <summary>
	/// Encodes and decodes strings according to C# variable naming rules.
	/// To avoid collisions every symbol which is not a letter or a digit is encoded to its HEXCODE value.
	/// </summary>
	public class NameConverter {

		/// <summary>
		/// Each capture is either a "_xHHHH_" escape or a single character. The escape is tried
		/// first, so escapes win over literal underscores.
		/// </summary>
		private static readonly Regex _regDecode = new Regex(@"^(?<c>_x[\da-fA-F]{4}_|.)*$", RegexOptions.Compiled | RegexOptions.Singleline);

		public static string Encode(string input) {
			if (string.IsNullOrEmpty(input)) {
				return input;
			}

			bool firstChar = true;
			StringBuilder sb = new StringBuilder();
			// The first character must be a letter or '_', and a leading digit is encoded. For
			// example, "1a" gives "_x0031_a" and "a b" gives "a_x0020_b".
			foreach (char c in input) {

				if (c == '_' || (firstChar ? Char.IsLetter(c) : Char.IsLetterOrDigit(c))) {
					sb.Append(c);
				} else {
					// Uses four lowercase hex digits of the UTF-16 code unit, so each surrogate
					// half is encoded on its own.
					sb.AppendFormat(CultureInfo.InvariantCulture, @"_x{0:x4}_", ((ushort)c));
				}
				firstChar = false;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Null and empty input are returned unchanged.
		/// </summary>
		public static string Decode(string input) {
			if (string.IsNullOrEmpty(input)) {
				return input;
			}

			Match m = _regDecode.Match(input);

			if (!m.Success) {
				throw new ArgumentException(Localizable.StrUnableToMatchInputStringToThePattern, "input");
			}

			StringBuilder ret = new StringBuilder();
			foreach (Capture c in m.Groups["c"].Captures) {
				string sym = c.Value;
				if (sym.Length == 1) {
					ret.Append(sym);
				} else {
					//it should be HEX character
					ushort ucode;
					// Characters 2 to 5 of "_xHHHH_" are the hex digits.
					if (!UInt16.TryParse(sym.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ucode)) {
						throw new ArgumentException(Localizable.StrInvalidEncodedSymbol, "input");
					}
					ret.Append((char)ucode);
				}
			}

			return ret.ToString();
		}
	}
}
