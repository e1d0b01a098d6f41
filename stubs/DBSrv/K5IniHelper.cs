// Stand-in for the IEC engine's settings helper (K5INIHelper.dll), which this build cannot have.
// The engine keeps its data (hardware definitions, translations, settings) in one folder per user;
// here that folder is under the user's local application data, or the folder K5MAIN names. The
// settings are kept in a plain "name=value" file there (K5.ini, this build's own file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvador.PlugIns.IEC61131_3.NativeAPI
{
    public static class K5IniHelper
    {
        /// <summary>
        /// The settings file in the data folder (this build's own name).
        /// </summary>
        public const string SettingsFile = "K5.ini";

        private static readonly object s_sync = new object();

        /// <summary>
        /// The engine's data folder, made when missing.
        /// </summary>
        public static string GetDataPath()
        {
            string path = Environment.GetEnvironmentVariable("K5MAIN");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "K5");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Records where the engine is installed (the folder of the program).
        /// </summary>
        public static uint Install_K5ROOT()
        {
            WriteSetting("K5ROOT", AppDomain.CurrentDomain.BaseDirectory);
            return 0;
        }

        public static uint UnInstall_K5ROOT()
        {
            WriteSetting("K5ROOT", null);
            return 0;
        }

        /// <summary>
        /// Selects the language of the engine's texts and the extension of its translation files.
        /// </summary>
        public static uint ChangeLanguage(string language, string languageExtension)
        {
            WriteSetting("Language", language);
            WriteSetting("LanguageExtension", languageExtension);
            return 0;
        }

        /// <summary>
        /// Makes the engine read and write its texts as Unicode.
        /// </summary>
        public static uint EnableUnicodeSettings()
        {
            WriteSetting("Unicode", "1");
            return 0;
        }

        /// <summary>
        /// A setting of the data folder's settings file; null when it is not set.
        /// </summary>
        public static string ReadSetting(string name)
        {
            lock (s_sync)
            {
                string value;
                return Read().TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Writes a setting (removes it when the value is null).
        /// </summary>
        public static void WriteSetting(string name, string value)
        {
            lock (s_sync)
            {
                Dictionary<string, string> settings = Read();
                if (value == null)
                    settings.Remove(name);
                else
                    settings[name] = value;
                File.WriteAllLines(Path.Combine(GetDataPath(), SettingsFile), settings.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(GetDataPath(), SettingsFile);
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        settings[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return settings;
        }
    }
}
