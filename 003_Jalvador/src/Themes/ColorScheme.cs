/*
 * Holds a named color table read from a simple text format: a header line, then one "key,color"
 * line per entry, with colors parsed by WPF's ColorConverter. Load reads the defaults from an
 * application resource and then overlays entries from an optional customization file on disk,
 * where a later key replaces an earlier one. ToFile writes the table back in the same format. The
 * table can also be copied to or from an ApplicationSettingsBase, which matches settings by name
 * and converts between WPF and System.Drawing colors.
 */
namespace Jalvador.Themes
{
    using System;
    using System.IO;
    using System.Text;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Configuration;
    using System.Collections.Generic;
    using System.Reflection;

    public class ColorScheme
    {
        private const string _keyRoot = "#ColorScheme";

        /// <summary>
        /// The key is the entry name from the file or a settings property name, and each key keeps
        /// only its latest color.
        /// </summary>
        private Dictionary<string, Color> _map = new Dictionary<string, Color>();

        protected ColorScheme()
        {
        }

        /// <summary>
        /// Order matters: the defaults are loaded first and the customization is merged after, so a
        /// custom entry wins over a default with the same key.
        /// </summary>
        public static ColorScheme Load(Uri defaultsResource, string customizationFile)
        {
            ColorScheme defaults = ColorScheme.FromResource(defaultsResource);

            // load customized scheme
            if (!string.IsNullOrEmpty(customizationFile))
                defaults.LoadCustomization(customizationFile);
            return defaults;
        }

        /// <summary>
        /// Returns null when the file does not exist. A read or format error is swallowed and
        /// leaves the empty scheme created just before, so the caller then merges nothing.
        /// </summary>
        private static ColorScheme FromFile(string file)
        {
            ColorScheme scheme = null;
            if (File.Exists(file))
            {
                scheme = new ColorScheme();
                try
                {
                    using (StreamReader reader = File.OpenText(file))
                    {
                        scheme = ColorScheme.FromTextStream(reader);
                    }
                }
                catch (Exception) { }
            }
            return scheme;
        }

        private static ColorScheme FromTextStream(StreamReader reader)
        {
            ColorScheme scheme = new ColorScheme();

            // check the first line
            string line = reader.ReadLine();
            // The header must equal the root marker after trimming; anything else, or an empty
            // stream, is rejected as a format error.
            if (line == null || line.Trim() != ColorScheme._keyRoot)
                throw new ApplicationException("ColorScheme file format error");

            while ((line = reader.ReadLine()) != null)
            {
                // Empty lines are skipped; any other line without a comma after at least one key
                // character throws.
                if (!string.IsNullOrEmpty(line))
                {
                    int index = line.IndexOf(',');
                    if (index > 0)
                    {
                        string key = line.Substring(0, index);
                        // Text after a second comma is ignored, e.g. "Accent, #FF102030, note"
                        // gives the key "Accent" and the color text "#FF102030". The key is not
                        // trimmed, so spaces before the comma stay part of it.
                        int tailIndex = line.IndexOf(',', index + 1);
                        if (tailIndex < 0)
                            tailIndex = line.Length;
                        // Text that ColorConverter cannot parse throws here, and both FromFile and
                        // FromResource catch that exception.
                        Color value = (Color)ColorConverter.ConvertFromString(line.Substring(index + 1, tailIndex - index - 1).Trim());
                        scheme._map[key] = value;
                    }
                    else
                        throw new ApplicationException("ColorScheme file format error");
                }
            }
            return scheme;
        }

        /// <summary>
        /// Throws when the resource stream is null, while a parse failure is caught and makes the
        /// method return null instead of a scheme.
        /// </summary>
        private static ColorScheme FromResource(Uri resource)
        {
            using (Stream resStream = Application.GetResourceStream(resource).Stream)
            {
                if (resStream == null)
                {
                    throw new InvalidOperationException(string.Format(Jalvador.Themes.Properties.Resources.StrResourceNoFound_0_, resource.AbsolutePath));
                }
                using (StreamReader reader = new StreamReader(resStream))
                {
                    try
                    {
                        return FromTextStream(reader);
                    }
                    catch (Exception) { }
                }
            }
            return null;
        }

        // load customization file; add it to color scheme - overriding default values
        private void LoadCustomization(string customizationFile)
        {
            ColorScheme custScheme = ColorScheme.FromFile(customizationFile);
            if (custScheme != null)
            {
                // Each customized entry is copied over, adding new keys and overriding existing
                // ones; default keys absent from the file keep their values.
                foreach (var e in custScheme._map)
                {
                    _map[e.Key] = e.Value;
                }
            }
        }

        private static bool HasSetting(ApplicationSettingsBase settings, string key)
        {
            var en = settings.Properties.GetEnumerator();
            while (en.MoveNext())
                if (((SettingsProperty)en.Current).Name == key)
                    return true;
            return false;
        }

        public void ToFile(string filename)
        {
            // The file is overwritten, not appended to, and written as UTF-8.
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                writer.WriteLine(_keyRoot);
                foreach (var entry in _map)
                    writer.WriteLine("{0},{1}", entry.Key, entry.Value.ToString());
            }
        }

        public void ThemeToSettings(ApplicationSettingsBase settings, string[] ignored = null)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            foreach (var kv in _map)
            {
                if (ignored == null || !ignored.Contains(kv.Key))
                {
                    // Keys are matched to settings by public property name through reflection.
                    // Keys with no such property, or with a property of another type, are skipped.
                    PropertyInfo pi = settings.GetType().GetProperty(kv.Key);
                    if (pi != null)
                    {
                        if (pi.PropertyType == typeof(Color))
                            pi.SetValue(settings, kv.Value);
                        else if (pi.PropertyType == typeof(System.Drawing.Color))
                            pi.SetValue(settings, System.Drawing.Color.FromArgb(kv.Value.A, kv.Value.R, kv.Value.G, kv.Value.B));
                    }
                }
            }
        }

        public void SettingsToTheme(ApplicationSettingsBase settings, string[] ignored = null)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            // This direction enumerates the settings' declared properties rather than the map.
            // Every color-typed setting not in ignored therefore adds or replaces an entry, even
            // one the scheme did not have.
            foreach (SettingsProperty p in settings.Properties)
            {
                if (ignored == null || !ignored.Contains(p.Name))
                {
                    if (p.PropertyType == typeof(Color))
                    {
                        _map[p.Name] = (Color)settings[p.Name];
                    }
                    else if (p.PropertyType == typeof(System.Drawing.Color))
                    {
                        var col = (System.Drawing.Color)settings[p.Name];
                        _map[p.Name] = Color.FromArgb(col.A, col.R, col.G, col.B);
                    }
                }
            }
        }
    }
}
