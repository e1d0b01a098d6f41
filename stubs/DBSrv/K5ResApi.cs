// Stand-in for the text resources of the IEC engine's native editors (the K5ResApi entry points),
// which this build cannot have: the language and the texts are for the native editors alone, and
// nothing here reads them back.
namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class K5ResApi
    {
        public static void SelectLang(string language)
        {
        }

        public static void SetString(uint id, string text)
        {
        }
    }
}
