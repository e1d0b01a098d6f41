using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class StringToInlinesConverter : IValueConverter
    {
        /// <summary>
        /// Nine stretches from narrowest to widest; Normal sits at index 4.
        /// </summary>
        static FontStretch[] s_fontStretchMap = new FontStretch[]
        {
            FontStretches.UltraCondensed, 
            FontStretches.ExtraCondensed,
            FontStretches.Condensed,
            FontStretches.SemiCondensed,
            FontStretches.Normal,
            FontStretches.SemiExpanded,
            FontStretches.Expanded,
            FontStretches.ExtraExpanded,
            FontStretches.UltraExpanded
        };

        static FontStretch FontStretchFromMagnitute(int magnitute)
        {
            // Magnitude 0 maps to index 4 (Normal), and each step moves one entry, clamped at both
            // ends. Example: +3 gives index 7, ExtraExpanded; -6 clamps to index 0,
            // UltraCondensed.
            int index = magnitute + 5 - 1;
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= s_fontStretchMap.Length)
            {
                index = s_fontStretchMap.Length - 1;
            }
            return s_fontStretchMap[index];
            
        }

        /// <summary>
        /// Converts a text line in MinoLin with formating into inline elements of a TextBlock.
        /// Some of the formatting is based on the HTML format.
        /// 
        /// ^$b+ - start bolding 
        /// ^$b- - end bolding 
        /// ^$o+ - start oblique (italic)
        /// ^$o- - end oblique (turn off italic)
        /// ^$i+ - start italic 
        /// ^$i- - end italic
        /// ^$f%+++ - start font size increase of 3 points (font stretch) 
        /// ^$f%--- - decrease font size by 3 points (font stretch) 
        /// 
        /// The rest is not prohibited in text - done to a simplify the converter.
        /// 
        /// So valid string values for formatting are:
        /// "ccc^$b+sss^$b-vvv^$o+ttt^$o-nnn^$i+ddd^$i-rrr^$f%--kkk^$f%+++mmm"
        /// 
        /// </summary>
        /// <param name="formatedText"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<System.Windows.Documents.Inline> GenerateInlines(string formatedText)
        {
            // Null or empty input gives null, not an empty list.
            if (string.IsNullOrEmpty(formatedText))
            {
                return null;
            }
            
            TextSegment segment = new TextSegment(formatedText, 0, 0);

            List<Inline> inlines = null;
            int startCharInd = 0;
            int formatCharInd = 0;

            FontWeight currentWeight = FontWeights.Normal;
            FontStyle currentStyle = FontStyles.Normal;
            // Net count of stretch steps. Markers accumulate, so "^$f%--" followed by "^$f%+++"
            // leaves +1.
            int fontStretchMagnitute = 0;

            while ((formatCharInd = formatedText.IndexOf('^', formatCharInd)) >= 0)
            {
                // Length of the plain text between the end of the previous marker and this '^'.
                int skippedCharCounter = formatCharInd - startCharInd;

                FontStyle newStyle = currentStyle;
                FontWeight newWeight = currentWeight;
                int newStretchMagnitute = fontStretchMagnitute;

                // Markers are compared ordinally, so case matters.
                if (string.CompareOrdinal(formatedText, formatCharInd, "^$b+", 0, 4) == 0)
                {
                    newWeight = FontWeights.Bold;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$b-", 0, 4) == 0)
                {
                    newWeight = FontWeights.Normal;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$o+", 0, 4) == 0)
                {
                    newStyle = FontStyles.Oblique;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$o-", 0, 4) == 0)
                {
                    newStyle = FontStyles.Normal;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$i+", 0, 4) == 0)
                {
                    newStyle = FontStyles.Italic;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$i-", 0, 4) == 0)
                {
                    newStyle = FontStyles.Normal;
                    formatCharInd += 4;
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$f%+", 0, 5) == 0)
                {
                    newStretchMagnitute++;
                    formatCharInd += 5;
                    while ((formatCharInd < formatedText.Length) && (formatedText[formatCharInd] == '+'))
                    {
                        formatCharInd++;
                        newStretchMagnitute++;
                    }
                }
                else if (string.CompareOrdinal(formatedText, formatCharInd, "^$f%-", 0, 5) == 0)
                {
                    newStretchMagnitute--;
                    formatCharInd += 5;
                    while ((formatCharInd < formatedText.Length) && (formatedText[formatCharInd] == '-'))
                    {
                        formatCharInd++;
                        newStretchMagnitute--;
                    }
                }
                else
                {
                    formatCharInd++;
                    continue;
                }

                // The text before the marker gets the formatting in effect before it. Adjacent
                // markers leave nothing between them and produce no run.
                if (skippedCharCounter > 0)
                {
                    Run run = new Run(formatedText.Substring(startCharInd, skippedCharCounter));
                    run.FontWeight = currentWeight;                  
                    run.FontStyle = currentStyle;
                    // Stretch is set only when non-zero, so plain runs keep the TextBlock's own
                    // stretch.
                    if (fontStretchMagnitute != 0)
                    {
                        run.FontStretch = FontStretchFromMagnitute(fontStretchMagnitute);
                    }

                    if (inlines == null)
                    {
                        inlines = new List<Inline>(2);
                    }
                    inlines.Add(run);
                }

                // The new formatting applies from the end of the marker onward.
                startCharInd = formatCharInd;
                currentStyle = newStyle;
                currentWeight = newWeight;
                fontStretchMagnitute = newStretchMagnitute;
            }

            if (startCharInd < formatedText.Length)  // process what is left 
            {
                Run run = new Run(formatedText.Substring(startCharInd, formatedText.Length - startCharInd));
                run.FontWeight = currentWeight;
                run.FontStyle = currentStyle;
                if (fontStretchMagnitute != 0)
                {
                    run.FontStretch = FontStretchFromMagnitute(fontStretchMagnitute);
                }

                if (inlines == null)
                {
                    inlines = new List<Inline>(2);
                }
                inlines.Add(run);
            }

            // Reached when the string holds only markers, e.g. "^$b+". The raw text, markers
            // included, is then returned as one run.
            if (inlines == null)
            {
                inlines = new List<Inline>();
                inlines.Add(new Run(formatedText));
            }

            return inlines;
        }

        /// <summary>
        /// Converts a text line in MinoLin with formating into inline elements of a TextBlock.
        /// Some of the formatting is based on the HTML format.
        /// 
        /// ^$b+ - start bolding 
        /// ^$b- - end bolding 
        /// ^$o+ - start oblique (italic)
        /// ^$o- - end oblique (turn off italic)
        /// ^$i+ - start italic 
        /// ^$i- - end italic
        /// ^$f%+++ - start font size increase of 3 points (font stretch) 
        /// ^$f%--- - decrease font size by 3 points (font stretch) 
        /// 
        /// The rest is not prohibited in text - done to a simplify the converter.
        /// 
        /// So valid string values for formatting are:
        /// "ccc^$b+sss^$b-vvv^$o+ttt^$o-nnn^$i+ddd^$i-rrr^$f%--kkk^$f%+++mmm"
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Empty input gives string.Empty here rather than the null GenerateInlines would
            // return.
            string formatedText = value != null ? value.ToString() : null;
            if (string.IsNullOrEmpty(formatedText))
            {
                return string.Empty;
            }
            return GenerateInlines(formatedText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        public static StringToInlinesConverter Instance = new StringToInlinesConverter();
    }

    public static class StringToInlinesConverterExtensions
    {
        public static void SetFormattedText(this System.Windows.Controls.TextBlock t, string formatedText)
        {
            // Cleared first, so null or empty input leaves the TextBlock empty.
            t.Inlines.Clear();
            var inlines = StringToInlinesConverter.GenerateInlines(formatedText);
            if (inlines != null)
            {
                t.Inlines.AddRange(inlines);
            }
        }

        public static void SetFormattedToolTip(this System.Windows.Controls.TextBlock t, string formatedToolTip)
        {
            t.ToolTip = null;
            // Each call builds a new TextBlock holding the formatted runs as the tooltip.
            System.Windows.Controls.TextBlock ttb = new System.Windows.Controls.TextBlock();
            ttb.SetFormattedText(formatedToolTip);
            t.ToolTip = ttb;
        }
    }
}
