using System.Windows.Media;

namespace Jalvador.PlugIns.HMIDesigner.Properties
{
    /// <summary>
    /// The direct editors follow the settings' font and tab width (their colours come through
    /// the highlighting, HighlightingBrushFromSettings).
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>
        /// Gives an editor every direct editor setting.
        /// </summary>
        public void ApplyDirectEditorSettings(ICSharpCode.AvalonEdit.TextEditor editor)
        {
            ApplyDirectEditorSettingChange(nameof(DirectTextEditor_FontFamilyName), editor);
            ApplyDirectEditorSettingChange(nameof(DirectTextEditor_FontSize), editor);
            ApplyDirectEditorSettingChange(nameof(DirectTextEditor_TabWidth), editor);
        }

        /// <summary>
        /// Gives an editor the setting of that name when it is one of the direct editor's; other
        /// names change nothing.
        /// </summary>
        public void ApplyDirectEditorSettingChange(string settingName, ICSharpCode.AvalonEdit.TextEditor editor)
        {
            if (editor == null)
                return;
            switch (settingName)
            {
                case nameof(DirectTextEditor_FontFamilyName):
                    if (string.IsNullOrEmpty(DirectTextEditor_FontFamilyName))
                        editor.ClearValue(System.Windows.Controls.Control.FontFamilyProperty);
                    else
                        editor.FontFamily = new FontFamily(DirectTextEditor_FontFamilyName);
                    break;
                case nameof(DirectTextEditor_FontSize):
                    if (DirectTextEditor_FontSize.HasValue)
                        editor.FontSize = DirectTextEditor_FontSize.Value;
                    else
                        editor.ClearValue(System.Windows.Controls.Control.FontSizeProperty);
                    break;
                case nameof(DirectTextEditor_TabWidth):
                    if (DirectTextEditor_TabWidth > 0)
                        editor.Options.IndentationSize = DirectTextEditor_TabWidth;
                    break;
            }
        }
    }
}
