// Stand-in for the text resources of the IEC engine's native editors (the K5ResApi entry points),
// which this build cannot have: it keeps the language and the texts it is given.
using System.Collections.Generic;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class K5ResApi
    {
        private static readonly object s_sync = new object();
        private static readonly Dictionary<uint, string> s_strings = new Dictionary<uint, string>();

        public static string Language { get; private set; }

        public static void SelectLang(string language)
        {
            Language = language;
        }

        public static void SetString(uint id, string text)
        {
            lock (s_sync)
                s_strings[id] = text;
        }

        /// <summary>
        /// The text given for the identifier; null when none was.
        /// </summary>
        public static string GetString(uint id)
        {
            lock (s_sync)
            {
                string text;
                return s_strings.TryGetValue(id, out text) ? text : null;
            }
        }
    }
}
