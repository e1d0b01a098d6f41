/*
 * Child-parser verdict for ReadXmlNode: consumed, skip it, or stop parsing.
 */
namespace Jalvador.TGDLib
{
    public enum XmlNodeReadResult
    {
        Parsed = 0,
        Unknown = 1,
        Cancel = 2
    }
}
