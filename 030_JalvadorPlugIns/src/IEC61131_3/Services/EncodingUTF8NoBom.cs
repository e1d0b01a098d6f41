using System.Text;

namespace Jalvador.PlugIns.IEC61131_3.Services
{
    /// <summary>
    /// Provides a UTF-8 encoding that does not emit a BOM.
    /// </summary>
    public class EncodingUTF8NoBom
    {
        Encoding _encoding;
        public EncodingUTF8NoBom()
        {
            // Passing false drops the three-byte marker at file start that the default
            // UTF8Encoding writes.
            _encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        }

        public Encoding Encoding { get => _encoding; }
    }
}
