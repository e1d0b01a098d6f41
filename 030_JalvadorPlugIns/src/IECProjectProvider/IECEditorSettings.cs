/*
 * Copies the editor font and color preferences from the settings store into the native editor
 * slots through GDI calls, and reads the color slots back into the store. ApplyEditorSettings
 * finds a font family and converts pixel sizes to points with the conversion helpers. It then
 * writes names and sizes into the font slots and parses each stored color string as an integer for
 * its color slot. Last, it asks every open IEC project to refresh its editors. ReadEditorSettings
 * does the reverse for colors only, storing each slot value as a decimal string, which is the form
 * ApplyEditorSettings parses back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;

using Jalvador.PlugIns.IECProjectProvider.Internal;

using Jalvador.BaseLib;
using Jalvador.BaseLib.IO;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    #region IECEditorSettings
    public static class IECEditorSettings
    {
        #region Conversions

        /// <summary>
        /// Converts a size at the fixed 96 pixels per inch into points (72 per inch). For example,
        /// 16 px gives 72 * 16 / 96 = 12 pt.
        /// </summary>
        public static double PixToPt(double pixSize)
        {
            return 72.0 * pixSize / 96.0;
        }

        /// <summary>
        /// Inverse of PixToPt at the fixed 96 pixels per inch, so 12 pt gives 16 px.
        /// </summary>
        public static double PtToPix(double ptSize)
        {
            return 96.0 * ptSize / 72.0;
        }

        /// <summary>
        /// Same conversion as the overload above, but for a caller-supplied vertical resolution.
        /// For example, 12 pt at 120 logical pixels per inch gives 120 * 12 / 72 = 20 px.
        /// </summary>
        public static double PtToPix(double ptSize, double logPixelsY)
        {
            return logPixelsY * ptSize / 72.0;
        }
        #endregion

        /// <summary>
        /// Re-entrancy guard, kept separately for each thread. If refreshing editors leads back
        /// into ApplyEditorSettings on the same thread, the nested call returns at once instead of
        /// applying everything again.
        /// </summary>
        [ThreadStatic]
        static bool s_isApplyingSettings;

        public static void ApplyEditorSettings()
        {
            // A nested call on the same thread does nothing. Calls from other threads see their
            // own flag and are not blocked.
            if (s_isApplyingSettings)
            {
                return;
            }
            // The finally block clears the guard even when a parse or GDI call throws, so later
            // calls are not silently skipped.
            try
            {
                s_isApplyingSettings = true;;
                #region Font settings
                // We do not need to apply and refresh editor state for each family and size.
                // We apply font settings for all editors at once.
                string fontFamily = Properties.EditorSettings.Default.FontFamily.ToString();
                // If no family comes back, the name currently held by font slot 50 is read back
                // and reused. The code below then keeps whatever family that slot already has.
                object family = Jalvador.SharedLibrary.EnumSystemFonts.FontFamilyOrDefault(fontFamily, fontFamily);
                if (family == null)
                {
                    fontFamily = PtrToString.PtrToStringAnsi(GDI.GetFontName(50u));
                } else
                {
                    fontFamily = family.ToString();
                }
                // Values with a W suffix come from WPF's default control font and are used for a
                // separate group of font slots.
                string fontFamilyW = String.Empty;
                double fontSize = Properties.EditorSettings.Default.FontSize;
                double fontSizeW = 0;
                // The ladder-diagram maximum is treated as pixels, converted to points and
                // truncated. For example, 20 px gives 15 pt. It is applied to slot 59 after the
                // color block.
                int fontSizeLD = (int)PixToPt(Properties.EditorSettings.Default.Font_LD_Max);

                // A throwaway WPF control is created only to read the default FontFamily and
                // FontSize that WPF gives controls.
                var control = new System.Windows.Controls.Control();
                fontFamilyW = control.FontFamily.ToString();
                fontSizeW = control.FontSize;
                // Font slots are written only when a family name was found. The color block below
                // runs in either case.
                if (!String.IsNullOrEmpty(fontFamily))
                {
                    GDI.SetFontZoom(52 /* InstructionListFont */, 1 /* LogPixelsY */);
                    GDI.SetFontZoom(59 /* LadderDiagramFont */, 1 /* LogPixelsY */);
                    // Casting to int truncates. For example, 15 px gives 11.25 pt, which is passed
                    // as 11.
                    int ptSize = (int)(PixToPt(fontSize));
                    int ptSizeW = (int)(PixToPt(fontSizeW));

                    // Slots 50, 51, 52 and 54 take the configured family and size. Slots 53 and 55
                    // to 58 take the WPF default family and size.
                    GDI.SetFontName(50u, fontFamily, null);
                    GDI.SetFontSize(50u, ptSize, null);
                    GDI.GetFontSize(50u);

                    GDI.SetFontName(51u, fontFamily, null);
                    GDI.SetFontSize(51u, ptSize, null);

                    GDI.SetFontName(52u, fontFamily, null);
                    GDI.SetFontSize(52u, ptSize, null);

                    GDI.SetFontName(54u, fontFamily, null);
                    GDI.SetFontSize(54u, ptSize, null);

                    GDI.SetFontName(56u, fontFamilyW, null);
                    GDI.SetFontSize(56u, ptSizeW, null);

                    GDI.SetFontName(53u, fontFamilyW, null);
                    GDI.SetFontSize(53u, ptSizeW, null);

                    GDI.SetFontName(55u, fontFamilyW, null);
                    GDI.SetFontSize(55u, ptSizeW, null);

                    GDI.SetFontName(57u, fontFamilyW, null);
                    GDI.SetFontSize(57u, ptSizeW, null);

                    GDI.SetFontName(58u, fontFamilyW, null);
                    GDI.SetFontSize(58u, ptSizeW, null);
                }
                #endregion // Font settings

                #region Color settings
                // Each stored color must be an integer string. int.Parse throws a FormatException
                // otherwise, which skips the remaining colors, the ladder-diagram size and the
                // editor refresh.
                GDI.SetColor(1u, int.Parse(Properties.EditorSettings.Default.Color_Normal), null);
                GDI.SetColor(9u, int.Parse(Properties.EditorSettings.Default.Color_Comments), null);

                GDI.SetColor(22u, int.Parse(Properties.EditorSettings.Default.Color_TrueState), null);
                GDI.SetColor(23u, int.Parse(Properties.EditorSettings.Default.Color_FalseState), null);

                GDI.SetColor(28u, int.Parse(Properties.EditorSettings.Default.Color_Keywords), null);
                GDI.SetColor(29u, int.Parse(Properties.EditorSettings.Default.Color_Constants), null);
                GDI.SetColor(30u, int.Parse(Properties.EditorSettings.Default.Color_ST_Default), null);

                GDI.SetColor(24u, int.Parse(Properties.EditorSettings.Default.Color_FBD_Background), null);
                GDI.SetColor(104u, int.Parse(Properties.EditorSettings.Default.Color_FBD_ArcTypeError), null);

                GDI.SetColor(2u, int.Parse(Properties.EditorSettings.Default.Color_LD_Background), null);
                GDI.SetColor(6u, int.Parse(Properties.EditorSettings.Default.Color_LD_GridLines), null);
                GDI.SetColor(10u, int.Parse(Properties.EditorSettings.Default.Color_LD_LeftMargin), null);
                GDI.SetColor(4u, int.Parse(Properties.EditorSettings.Default.Color_LD_Selection), null);

                GDI.SetColor(3u, int.Parse(Properties.EditorSettings.Default.Color_SFC_Background), null);
                GDI.SetColor(5u, int.Parse(Properties.EditorSettings.Default.Color_SFC_Selection), null);
                GDI.SetColor(7u, int.Parse(Properties.EditorSettings.Default.Color_SFC_GridLines), null);
                GDI.SetColor(34u, int.Parse(Properties.EditorSettings.Default.Color_SFC_Step), null);
                GDI.SetColor(35u, int.Parse(Properties.EditorSettings.Default.Color_SFC_Trans), null);
                GDI.SetColor(36u, int.Parse(Properties.EditorSettings.Default.Color_SFC_Locked), null);

                GDI.SetColor(25u, int.Parse(Properties.EditorSettings.Default.Color_ST_Margin), null);
                GDI.SetColor(26u, int.Parse(Properties.EditorSettings.Default.Color_ST_Background), null);
                GDI.SetColor(31u, int.Parse(Properties.EditorSettings.Default.Color_ST_Selection), null);
                GDI.SetColor(32u, int.Parse(Properties.EditorSettings.Default.Color_ST_SelectionBackground), null);
                #endregion Color settings

                // However, LD diagram font does not share same font size
                GDI.SetFontSize(59u, fontSizeLD, null);

                // Open editors are refreshed only when a main window with a loaded project exists.
                // Each IECProject item in that project updates its own editors.
                if (SharedLibrary.MPSingletons.MainWindow != null && SharedLibrary.MPSingletons.MainWindow.Project != null)
                {
                    foreach (IEC61331.IECProject project in SharedLibrary.MPSingletons.MainWindow.Project.Items.OfType<IEC61331.IECProject>())
                    {
                        project.UpdateEditors();
                    }
                }
            }
            finally
            {
                s_isApplyingSettings = false;
            }
        }

        /// <summary>
        /// Reads back only the color slots, the same ones ApplyEditorSettings writes, into the
        /// settings store. Fonts are not read back, and no Save call is made here.
        /// </summary>
        public static void ReadEditorSettings()
        {
            Properties.EditorSettings.Default.Color_Normal = GDI.GetColor(1u).ToString();
            Properties.EditorSettings.Default.Color_Comments = GDI.GetColor(9u).ToString();

            Properties.EditorSettings.Default.Color_TrueState = GDI.GetColor(22u).ToString();
            Properties.EditorSettings.Default.Color_FalseState = GDI.GetColor(23u).ToString();

            Properties.EditorSettings.Default.Color_Keywords = GDI.GetColor(28u).ToString();
            Properties.EditorSettings.Default.Color_Constants = GDI.GetColor(29u).ToString();

            Properties.EditorSettings.Default.Color_FBD_Background = GDI.GetColor(24u).ToString();
            Properties.EditorSettings.Default.Color_FBD_ArcTypeError = GDI.GetColor(104u).ToString();
            Properties.EditorSettings.Default.Color_LD_Background = GDI.GetColor(2u).ToString();
            Properties.EditorSettings.Default.Color_LD_Selection = GDI.GetColor(4u).ToString();
            Properties.EditorSettings.Default.Color_LD_GridLines = GDI.GetColor(6u).ToString();
            Properties.EditorSettings.Default.Color_LD_LeftMargin = GDI.GetColor(10u).ToString();
            Properties.EditorSettings.Default.Color_SFC_Background = GDI.GetColor(3u).ToString();
            Properties.EditorSettings.Default.Color_SFC_Selection = GDI.GetColor(5u).ToString();
            Properties.EditorSettings.Default.Color_SFC_GridLines = GDI.GetColor(7u).ToString();
            Properties.EditorSettings.Default.Color_SFC_Step = GDI.GetColor(34u).ToString();
            Properties.EditorSettings.Default.Color_SFC_Trans = GDI.GetColor(35u).ToString();
            Properties.EditorSettings.Default.Color_SFC_Locked = GDI.GetColor(36u).ToString();
            Properties.EditorSettings.Default.Color_ST_Default = GDI.GetColor(30u).ToString();
            Properties.EditorSettings.Default.Color_ST_Margin = GDI.GetColor(25u).ToString();
            Properties.EditorSettings.Default.Color_ST_Background = GDI.GetColor(26u).ToString();
            Properties.EditorSettings.Default.Color_ST_Selection = GDI.GetColor(31u).ToString();
            Properties.EditorSettings.Default.Color_ST_SelectionBackground = GDI.GetColor(32u).ToString();
        }
    }
    #endregion
}
