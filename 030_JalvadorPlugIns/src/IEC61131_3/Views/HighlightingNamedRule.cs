/*
 * Builds the coloring pieces for the IEC 61131-3 highlighter: a highlighting rule that carries a
 * name, and a brush whose color is read from the editor settings entry "Color_" plus a color name.
 * The brush reads its color once when created and then listens weakly for changes to that one
 * setting. On a change it recolors the same brush object, so text that already uses it picks up
 * the new color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using RegexPair = System.Collections.Generic.KeyValuePair<string, System.Text.RegularExpressions.RegexOptions>;
using System.Text;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
   internal class HighlightingNamedRule : HighlightingRule
   {
      public HighlightingNamedRule(string name)
      {
         Name = name;
      }

      public string Name {
         get; private set;
      }
   }

   internal class HighlightingBrushFromSettings : HighlightingBrush, IWeakEventListener
   {
      public const string settingPrefix = "Color_";

      private SolidColorBrush _brush;
      private readonly string _settingName;
      /// <summary>
      /// For example, the color name "Keyword" maps to the setting "Color_Keyword".
      /// </summary>
      public static string GetSettingName(string colorName) => settingPrefix + colorName;

      /// <summary>
      /// Accepts three stored forms: a WPF color, a System.Drawing color, or an integer written as
      /// a string. WPF colors are forced to full opacity, while System.Drawing colors keep their
      /// own alpha.
      /// </summary>
      private Color SettingToColor(string settingName) {
         var colorValue = EditorSettings.Default[settingName];
         Color newColor;
         if(colorValue is Color) {
            newColor = (Color)colorValue;
            newColor.A = 255;
         } else if(colorValue is System.Drawing.Color) {
            var oldColor = (System.Drawing.Color)colorValue;
            newColor = Color.FromArgb(oldColor.A, oldColor.R, oldColor.G, oldColor.B);
         } else {
            // The string is parsed as a decimal integer, and its first three bytes become red,
            // green and blue. On a little-endian machine "255" gives the bytes 255, 0, 0, 0, which
            // is pure red.
            byte[] rgba = BitConverter.GetBytes(int.Parse((string)colorValue));
            newColor = Color.FromArgb(255, rgba[0], rgba[1], rgba[2]);
         }
         return newColor;
      }

      public HighlightingBrushFromSettings(string colorName) {
         _settingName = GetSettingName(colorName);
         _brush = new SolidColorBrush(SettingToColor(_settingName));
         // The weak listener lets the settings object hold this brush without keeping it alive. It
         // filters on this one property name.
         PropertyChangedEventManager.AddListener(EditorSettings.Default, this, _settingName);
      }

      public override Brush GetBrush(ITextRunConstructionContext context) => _brush;

      public static bool HasSettingForColor(string colorName) {
         var settingName = GetSettingName(colorName);
         return EditorSettings.Default.PropertyValues.OfType<SettingsPropertyValue>().Any(pv => pv.Name == settingName);
      }

      bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
         if(managerType == typeof(PropertyChangedEventManager)) {
            if(e is PropertyChangedEventArgs pce) {
               // Changes the existing brush instead of making a new one, because callers keep the
               // reference returned by GetBrush.
               _brush.Color = SettingToColor(_settingName);
            }
         }
         return true;
      }

      ~HighlightingBrushFromSettings() {
         if(EditorSettings.Default != null) {
            PropertyChangedEventManager.RemoveListener(EditorSettings.Default, this, nameof(_settingName));
         }
      }
   }
}
