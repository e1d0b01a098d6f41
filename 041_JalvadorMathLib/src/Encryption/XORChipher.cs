/*
 * XORs the UTF-16 bytes of a string with the UTF-16 bytes of a key, repeating the key cyclically,
 * and turns the mixed bytes back into a string.
 */
using System.Text;

namespace Jalvador.MathLib.Encryption
{
    public class XORChipher
    {
        public static string Encode(string data, string key)
        {
            var dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
            var keyBytes = System.Text.Encoding.Unicode.GetBytes(key);

            // A key at least as long as the data pairs byte i with key byte i; otherwise the key
            // wraps, e.g. 6 data bytes with a 4-byte key use key indexes 0,1,2,3,0,1.
            if(dataBytes.Length <= keyBytes.Length) {
                for(int i = 0; i < dataBytes.Length; ++i) {
                    dataBytes[i] = (byte)(dataBytes[i] ^ keyBytes[i]);
                }
            } else {
                for(int i = 0, j = 0; i < dataBytes.Length; ++i) {
                    dataBytes[i] = (byte)(dataBytes[i] ^ keyBytes[j]);
                    if(++j >= keyBytes.Length) {
                        j = 0;
                    }
                }
            }

            return System.Text.Encoding.Unicode.GetString(dataBytes);
        }
    }
}
