/*
 * Loads the syntax-highlighting definition for the XML editor from the current skin's theme
 * folder. The static constructor runs the load once, on first use of the class. Any later skin
 * change is therefore not picked up. If the resource is missing or invalid, the error is swallowed
 * and Highlighting stays null.
 */
using System;
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// To load xshd highlighting file, defining general color scheme.
    /// </summary>
    public static class XMLEditorColorScheme
    {
        public static IHighlightingDefinition Highlighting { get; private set; }

        private static string GetXshdFilePathName()
        {
            // The skin id is read at load time and selects which theme folder's XMLEditor.xshd is
            // used.
            return $"/JalvadorSharedLibrary;component/Themes/{SkinService.Instance.SkinId}/XMLEditor.xshd";
        }

        private static void LoadXMLXshdHighlighting()
        {
            string themeFileName;

            try
            {
                themeFileName = GetXshdFilePathName();

                using (Stream s = System.Windows.Application.GetResourceStream(new Uri(themeFileName, UriKind.RelativeOrAbsolute)).Stream)
                using (XmlReader reader = new XmlTextReader(s))
                {
                    Highlighting = HighlightingLoader.Load(reader, null);
                }
            }
            catch (Exception)
            {
            }
        }

        static XMLEditorColorScheme()
        {
            LoadXMLXshdHighlighting();
        }
    }
}
