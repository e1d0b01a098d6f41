/*
 * Carries the user's IEC editor settings across to the native K5 editor, and reads them back from
 * it. ApplyEditorSettings picks a fixed-pitch font, converts pixel sizes to points and pushes
 * fonts, zoom flags, colors and line-number switches into the native GDI store by numeric ids. It
 * then asks each view attached to an IEC container in the open project to apply the settings.
 * ReadEditorSettings does the reverse for colors only, turning native Win32 colors back into
 * EditorSettings values. A per-thread flag stops re-entrant applies, and any exception is logged
 * instead of being rethrown.
 */
using System;
using System.Drawing;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3
{
    public static class IECEditorSettings
    {
        /// <summary>
        /// Re-entrancy guard for ApplyEditorSettings. It is per thread because of ThreadStatic, and
        /// is cleared in the finally block so a failed apply does not block later ones.
        /// </summary>
        [ThreadStatic]
        private static bool s_isApplyingSettings;

        // Identifiers of the native editor font, color and property settings.
        private static class FontColorId
        {
            public const uint FC_NORMAL_FORE_COLOR = 1;
            public const uint FC_WHITE = 2;
            public const uint FC_LIGHT_GRAY = 3;
            public const uint FC_PURPLE = 4;
            public const uint FC_PURPLE_BLUE = 5;
            public const uint FC_YELLOW_CREAM = 6;
            public const uint FC_YELLOW_CREAM_GRAY = 7;
            public const uint FC_COMMENT_TEXT_NON_LADDER_COLOR = 9;
            public const uint FC_BLUE_GRAY = 10;
            public const uint FC_LDE_BACKGROUND_COLOR = 16;
            public const uint FC_t_COND = 22;
            public const uint FC_f_COND = 23;
            public const uint FC_GRAY = 24;
            public const uint FC_ST_LineNumMargin = 25;
            public const uint FC_ST_Background = 26;
            public const uint FC_IL_Background = 27;
            public const uint FC_KEYWORD_COLOR = 28;
            public const uint FC_NUMBER_LITERAL_COLOR = 29;
            public const uint FC_TS_DEFAULT_FORE_COLOR = 30;
            public const uint FC_ST_SelectionForeground = 31;
            public const uint FC_ST_SelectionBackground = 32;
            public const uint FC_STEP_BACKGROUND_COLOR = 34;
            public const uint FC_TRANSITIONBACKGROUND_COLOR = 35;
            public const uint FC_LOCK_COLOR = 36;
            public const uint FC_FBD_ARC_TYPE_ERROR_COLOR = 104;
            public const uint FC_LD_DEFAULT_FORE_COLOR = 141;
            public const uint FC_SFC_DEFAULT_FORE_COLOR = 142;

            public const uint FC_SMALL_NORMAL = 50;
            public const uint FC_SMALL_ITALIC = 51;
            public const uint FC_SMALL_BOLD = 52;
            public const uint FC_CONTROLS_ITALIC = 53;
            public const uint FC_SMALL_UNDERLINE = 54;
            public const uint FC_CONTROLS_BOLD = 55;
            public const uint FC_CONTROLS_NORMAL = 56;
            public const uint FC_CONTROLS_UNDERLINE = 57;
            public const uint FC_CONTROLS_LARGEBOLD = 58;
            /// <summary>
            /// Has the same value as FC_SMALL_BOLD, so both names address one native setting.
            /// </summary>
            public const uint FC_ZOOM_LADDER = 52;
            public const uint FC_ZOOM_CONTACT_WITH_RISE_FALL = 59;
            public const uint FC_ZOOM_COIL = 61;

            public const uint FC_IL_SHOW_LINE_NUMBERS = 302;
            public const uint FC_ST_SHOW_LINE_NUMBERS = 303;
            public const uint FC_SFC_SHOW_LINE_NUMBERS = 304;
            public const uint FC_ST_EDIT_LINE_NUMBERS = 305;
            public const uint FC_IL_EDIT_LINE_NUMBERS = 306;
            public const uint FC_SFC_EDIT_LINE_NUMBERS = 307;
        }

        // Conversion factor for points to the IEC K5 line height so that text aligns between any monitor and the monitor tested on (calibrated) with logical pixels = 96.
        public static double PixToPt(double pixSize)
        {
            // Example: 16 px gives 72 * 16 / 96 = 12 pt.
            return 72f * pixSize / 96f;
        }

        /// <summary>
        /// Inverse of PixToPt at a fixed 96 DPI. Example: 12 pt gives 16 px.
        /// </summary>
        public static double PtToPix(double ptSize)
        {
            return 96f * ptSize / 72f;
        }

        /// <summary>
        /// Uses the given vertical DPI instead of 96. Example: 12 pt at 120 DPI gives 120 * 12 / 72
        /// = 20 px.
        /// </summary>
        public static double PtToPix(double ptSize, double logPixelsY)
        {
            return logPixelsY * ptSize / 72f;
        }

        /// <summary>
        /// Applies the global editor settings to the EditorPages and EditorWindows.
        /// </summary>
        public static void ApplyEditorSettings()
        {
            // Prevent the property changed callback from also applying the settings.
            if (s_isApplyingSettings) return;
            try
            {
                // Set inside try so the finally block always clears it, even if a native call
                // throws.
                s_isApplyingSettings = true;

                string fontFamilyName = EditorSettings.Default.FontFamilyName;
                System.Windows.Media.FontFamily fontFamily = EnumSystemFonts.FixedPitchFontFamilyByNameOrDefault(fontFamilyName);
                if (fontFamily == null) // Font was never set (or blank was passed above)
                {
                    // When no matching fixed-pitch family is found, the name currently stored
                    // natively for FC_SMALL_NORMAL is kept, and the calls below write that same
                    // name back.
                    fontFamilyName = PtrToString.PtrToStringUnicode(GDI.GetFontName(FontColorId.FC_SMALL_NORMAL));
                }
                else
                {
                    fontFamilyName = fontFamily.Source;
                }

                string fontFamilyString = string.Empty;
                // A null FontSize setting falls back to the converter's default fixed-pitch size.
                double fontSize = EditorSettings.Default.FontSize ?? FontSizeOrDefaultConverter.DefaultFixedPitchFontSize;
                double fontSizeControlsDefaults = 0;
                // Get global controls default font family by using a Dummy control.
                var dummyControl = new System.Windows.Controls.Control();
                fontFamilyString = dummyControl.FontFamily.ToString();
                fontSizeControlsDefaults = dummyControl.FontSize;

                // If no font name could be found, fonts and zoom flags are left unchanged, but
                // colors, line numbers and views are still updated below.
                if (!string.IsNullOrEmpty(fontFamilyName))
                {
                    // Turn LD font zooming on or off by toggling the flag value.
                    // 1 = true, 0 = false
                    if (EditorSettings.Default.EnableLDFontZooming)
                    {
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_LADDER, 1);
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_CONTACT_WITH_RISE_FALL, 1);
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_COIL, 1);
                    }
                    else
                    {
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_LADDER, 0);
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_CONTACT_WITH_RISE_FALL, 0);
                        GDI.SetFontZoom(FontColorId.FC_ZOOM_COIL, 0);
                    }

                    // Sizes are cast to int when passed on, which truncates. Example: 13 px gives
                    // 9.75 pt, sent as 9.
                    double iecSize = PixToPt(fontSize);
                    double controlsSize = PixToPt(fontSizeControlsDefaults);
                    // The editor text fonts (the SMALL_* ids) use the user's fixed-pitch family
                    // and size. The CONTROLS_* ids below use the default control font.
                    GDI.SetFontName(FontColorId.FC_SMALL_NORMAL, fontFamilyName);
                    GDI.SetFontSize(FontColorId.FC_SMALL_NORMAL, (int)iecSize);
                    GDI.GetFontSize(FontColorId.FC_SMALL_NORMAL);
                    GDI.SetFontName(FontColorId.FC_SMALL_ITALIC, fontFamilyName);
                    GDI.SetFontSize(FontColorId.FC_SMALL_ITALIC, (int)iecSize);
                    GDI.SetFontName(FontColorId.FC_SMALL_BOLD, fontFamilyName);
                    GDI.SetFontSize(FontColorId.FC_SMALL_BOLD, (int)iecSize);
                    GDI.SetFontName(FontColorId.FC_SMALL_UNDERLINE, fontFamilyName);
                    GDI.SetFontSize(FontColorId.FC_SMALL_UNDERLINE, (int)iecSize);
                    GDI.SetFontName(FontColorId.FC_CONTROLS_NORMAL, fontFamilyString);
                    GDI.SetFontSize(FontColorId.FC_CONTROLS_NORMAL, (int)controlsSize);
                    GDI.SetFontName(FontColorId.FC_CONTROLS_ITALIC, fontFamilyString);
                    GDI.SetFontSize(FontColorId.FC_CONTROLS_ITALIC, (int)controlsSize);
                    GDI.SetFontName(FontColorId.FC_CONTROLS_BOLD, fontFamilyString);
                    GDI.SetFontSize(FontColorId.FC_CONTROLS_BOLD, (int)controlsSize);
                    GDI.SetFontName(FontColorId.FC_CONTROLS_UNDERLINE, fontFamilyString);
                    GDI.SetFontSize(FontColorId.FC_CONTROLS_UNDERLINE, (int)controlsSize);
                    GDI.SetFontName(FontColorId.FC_CONTROLS_LARGEBOLD, fontFamilyString);
                    GDI.SetFontSize(FontColorId.FC_CONTROLS_LARGEBOLD, (int)controlsSize);
                }

                // Each color is passed as a Win32 COLORREF through ColorFromSetting.
                GDI.SetColor(FontColorId.FC_NORMAL_FORE_COLOR, ColorFromSetting(EditorSettings.Default.Color_Normal));

                // Used as fore color everywhere else than Ladder:
                GDI.SetColor(FontColorId.FC_COMMENT_TEXT_NON_LADDER_COLOR, ColorFromSetting(EditorSettings.Default.Color_Comments));
                GDI.SetColor(FontColorId.FC_t_COND, ColorFromSetting(EditorSettings.Default.Color_TrueState));
                GDI.SetColor(FontColorId.FC_f_COND, ColorFromSetting(EditorSettings.Default.Color_FalseState));
                GDI.SetColor(FontColorId.FC_KEYWORD_COLOR, ColorFromSetting(EditorSettings.Default.Color_Keywords));
                GDI.SetColor(FontColorId.FC_NUMBER_LITERAL_COLOR, ColorFromSetting(EditorSettings.Default.Color_Constants));
                GDI.SetColor(FontColorId.FC_TS_DEFAULT_FORE_COLOR, ColorFromSetting(EditorSettings.Default.Color_ST_Default));

                // FBD Settings
                GDI.SetColor(FontColorId.FC_GRAY, ColorFromSetting(EditorSettings.Default.Color_FBD_Background));
                GDI.SetColor(FontColorId.FC_FBD_ARC_TYPE_ERROR_COLOR, ColorFromSetting(EditorSettings.Default.Color_FBD_ArcTypeError));

                // LD Settings
                GDI.SetColor(FontColorId.FC_WHITE, ColorFromSetting(EditorSettings.Default.Color_LD_Background));
                // The same LD background setting drives both FC_WHITE and FC_LDE_BACKGROUND_COLOR.
                GDI.SetColor(FontColorId.FC_LDE_BACKGROUND_COLOR, ColorFromSetting(EditorSettings.Default.Color_LD_Background));
                GDI.SetColor(FontColorId.FC_YELLOW_CREAM, ColorFromSetting(EditorSettings.Default.Color_LD_GridLines));
                GDI.SetColor(FontColorId.FC_BLUE_GRAY, ColorFromSetting(EditorSettings.Default.Color_LD_LeftMargin));
                // Border around selected LD elements:
                GDI.SetColor(FontColorId.FC_PURPLE, ColorFromSetting(EditorSettings.Default.Color_LD_Selection));
                GDI.SetColor(FontColorId.FC_LD_DEFAULT_FORE_COLOR, ColorFromSetting(EditorSettings.Default.Color_LD_Default));

                // SFC Settings
                GDI.SetColor(FontColorId.FC_LIGHT_GRAY, ColorFromSetting(EditorSettings.Default.Color_SFC_Background));
                GDI.SetColor(FontColorId.FC_PURPLE_BLUE, ColorFromSetting(EditorSettings.Default.Color_SFC_Selection));
                GDI.SetColor(FontColorId.FC_YELLOW_CREAM_GRAY, ColorFromSetting(EditorSettings.Default.Color_SFC_GridLines));
                GDI.SetColor(FontColorId.FC_STEP_BACKGROUND_COLOR, ColorFromSetting(EditorSettings.Default.Color_SFC_Step));
                GDI.SetColor(FontColorId.FC_TRANSITIONBACKGROUND_COLOR, ColorFromSetting(EditorSettings.Default.Color_SFC_Trans));
                GDI.SetColor(FontColorId.FC_LOCK_COLOR, ColorFromSetting(EditorSettings.Default.Color_SFC_Locked));
                GDI.SetColor(FontColorId.FC_SFC_DEFAULT_FORE_COLOR, ColorFromSetting(EditorSettings.Default.Color_SFC_Default));

                // ST settings.
                GDI.SetColor(FontColorId.FC_ST_LineNumMargin, ColorFromSetting(EditorSettings.Default.Color_ST_Margin));
                GDI.SetColor(FontColorId.FC_ST_Background, ColorFromSetting(EditorSettings.Default.Color_ST_Background));
                GDI.SetColor(FontColorId.FC_ST_SelectionForeground, ColorFromSetting(EditorSettings.Default.Color_ST_Selection));
                GDI.SetColor(FontColorId.FC_ST_SelectionBackground, ColorFromSetting(EditorSettings.Default.Color_ST_SelectionBackground));

                // Instruction List settings.
                GDI.SetColor(FontColorId.FC_IL_Background, ColorFromSetting(EditorSettings.Default.Color_IL_Background));

                // Show line numbers globally
                GDI.SetPropValue(FontColorId.FC_ST_SHOW_LINE_NUMBERS, EditorSettings.Default.ShowLineNumbers ? 1u : 0u);
                // ST, IL and SFC all follow the one ShowLineNumbers setting, sent as 1 or 0.
                GDI.SetPropValue(FontColorId.FC_IL_SHOW_LINE_NUMBERS, EditorSettings.Default.ShowLineNumbers ? 1u : 0u);
                GDI.SetPropValue(FontColorId.FC_SFC_SHOW_LINE_NUMBERS, EditorSettings.Default.ShowLineNumbers ? 1u : 0u);
                // Line-number editing is always switched on, whatever the user settings are.
                GDI.SetPropValue(FontColorId.FC_ST_EDIT_LINE_NUMBERS, 1);
                GDI.SetPropValue(FontColorId.FC_IL_EDIT_LINE_NUMBERS, 1);
                GDI.SetPropValue(FontColorId.FC_SFC_EDIT_LINE_NUMBERS, 1);

                // With zooming on, contacts and coils take the LD maximum size converted to
                // points. Example: a maximum of 24 px gives 18 pt.
                if (EditorSettings.Default.EnableLDFontZooming)
                {
                    double ldFontSizeMax = PixToPt(EditorSettings.Default.Font_LD_Max);
                    GDI.SetFontSize(FontColorId.FC_ZOOM_CONTACT_WITH_RISE_FALL, (int)ldFontSizeMax);
                    GDI.SetFontSize(FontColorId.FC_ZOOM_COIL, (int)ldFontSizeMax);
                }

                // Skipped when no main window or project is open. The native settings above still
                // apply in that case.
                if (MPSingletons.MainWindow != null && MPSingletons.MainWindow.Project != null)
                {
                    foreach (IECContainer container in MPSingletons.MainWindow.Project.Items.OfType<IECContainer>())
                    {
                        foreach (IItemViewBase attachedView in container.AttachedViews)
                        {
                            // Each view attached to an IEC container refreshes itself. A view that
                            // reaches this method again while the flag is set returns at once.
                            attachedView.ApplyEditorSettings();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, so settings sent before the failure stay in effect
                // natively.
                Logger.LogMessage(LogMessageType.Error, Localizable.StrFailedToApplyIECEditorSettings, ex);
            }
            finally
            {
                s_isApplyingSettings = false;
            }
        }

        private static int ColorFromSetting(Color c)
        {
            // Converts to a Win32 COLORREF integer; the alpha channel is not carried over.
            return ColorTranslator.ToWin32(c);
        }

        private static Color SettingFromColor(uint iecSettingId)
        {
            // Converts the native COLORREF back to a System.Drawing color, which comes back fully
            // opaque.
            return ColorTranslator.FromWin32(GDI.GetColor(iecSettingId));
        }

        /// <summary>
        /// Copies native colors into EditorSettings using the same id-to-setting pairs as
        /// ApplyEditorSettings. Fonts, zoom flags, line numbers and FC_LDE_BACKGROUND_COLOR are not
        /// read back.
        /// </summary>
        public static void ReadEditorSettings()
        {
            try
            {
                // Each assignment writes straight into EditorSettings.Default. If a later read
                // throws, the earlier assignments stay and the error is logged.
                EditorSettings.Default.Color_Normal = SettingFromColor(FontColorId.FC_NORMAL_FORE_COLOR);
                EditorSettings.Default.Color_Comments = SettingFromColor(FontColorId.FC_COMMENT_TEXT_NON_LADDER_COLOR);
                EditorSettings.Default.Color_TrueState = SettingFromColor(FontColorId.FC_t_COND);
                EditorSettings.Default.Color_FalseState = SettingFromColor(FontColorId.FC_f_COND);
                EditorSettings.Default.Color_Keywords = SettingFromColor(FontColorId.FC_KEYWORD_COLOR);
                EditorSettings.Default.Color_Constants = SettingFromColor(FontColorId.FC_NUMBER_LITERAL_COLOR);

                EditorSettings.Default.Color_FBD_Background = SettingFromColor(FontColorId.FC_GRAY);
                EditorSettings.Default.Color_FBD_ArcTypeError = SettingFromColor(FontColorId.FC_FBD_ARC_TYPE_ERROR_COLOR);

                // LD background is read from FC_WHITE only, one of the two ids it is applied to.
                EditorSettings.Default.Color_LD_Background = SettingFromColor(FontColorId.FC_WHITE);
                EditorSettings.Default.Color_LD_Selection = SettingFromColor(FontColorId.FC_PURPLE);
                EditorSettings.Default.Color_LD_GridLines = SettingFromColor(FontColorId.FC_YELLOW_CREAM);
                EditorSettings.Default.Color_LD_LeftMargin = SettingFromColor(FontColorId.FC_BLUE_GRAY);
                EditorSettings.Default.Color_LD_Default = SettingFromColor(FontColorId.FC_LD_DEFAULT_FORE_COLOR);

                EditorSettings.Default.Color_SFC_Background = SettingFromColor(FontColorId.FC_LIGHT_GRAY);
                EditorSettings.Default.Color_SFC_Selection = SettingFromColor(FontColorId.FC_PURPLE_BLUE);
                EditorSettings.Default.Color_SFC_GridLines = SettingFromColor(FontColorId.FC_YELLOW_CREAM_GRAY);
                EditorSettings.Default.Color_SFC_Step = SettingFromColor(FontColorId.FC_STEP_BACKGROUND_COLOR);
                EditorSettings.Default.Color_SFC_Trans = SettingFromColor(FontColorId.FC_TRANSITIONBACKGROUND_COLOR);
                EditorSettings.Default.Color_SFC_Locked = SettingFromColor(FontColorId.FC_LOCK_COLOR);
                EditorSettings.Default.Color_SFC_Default = SettingFromColor(FontColorId.FC_SFC_DEFAULT_FORE_COLOR);

                EditorSettings.Default.Color_ST_Default = SettingFromColor(FontColorId.FC_TS_DEFAULT_FORE_COLOR);
                EditorSettings.Default.Color_ST_Margin = SettingFromColor(FontColorId.FC_ST_LineNumMargin);
                EditorSettings.Default.Color_ST_Background = SettingFromColor(FontColorId.FC_ST_Background);
                EditorSettings.Default.Color_ST_Selection = SettingFromColor(FontColorId.FC_ST_SelectionForeground);
                EditorSettings.Default.Color_ST_SelectionBackground = SettingFromColor(FontColorId.FC_ST_SelectionBackground);

                EditorSettings.Default.Color_IL_Background = SettingFromColor(FontColorId.FC_IL_Background);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, Localizable.StrFailedToReadIECEditorSettings, ex);
            }
        }
    }
}
