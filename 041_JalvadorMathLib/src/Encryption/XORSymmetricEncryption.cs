/*
 * Encrypt XORs the text with the key and writes each resulting char code as uppercase hex with an
 * empty separator; Decrypt rebuilds chars from hex and XORs again with the same key.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;

namespace Jalvador.MathLib.Encryption
{
    public class XORSymmetricEncryption
    {
        public static String Encrypt(String data, String key)
        {
            return EnumerableToStringFormatter.Format<char>(XORChipher.Encode(data, key).ToCharArray(), string.Empty, c => $"{(int)c:X2}");
        }

        public static String Decrypt(String data, String key)
        {
            StringBuilder sb1 = new StringBuilder();
            // Reads fixed two-digit pairs, so each pair becomes one char with code 0–255, e.g.
            // "4A" gives 74.
            for(int i = 0; i < data.Length; i += 2) {
                sb1.Append((char)int.Parse(data.Substring(i, 2), NumberStyles.HexNumber));
            }
            return XORChipher.Encode(sb1.ToString(), key);
        }
    }
}
