using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The options page of the program editor's fonts and colours (ApplicationSettingsWindow adds
    /// it after the editor's general page).
    /// </summary>
    public class PageSettingsEditor_FontAndColours : PageSettingsBase
    {
        public PageSettingsEditor_FontAndColours()
        {
            TreePath = StringTable.TitleProgramEditorFontsAndColors;
        }
    }
}
