using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    /// Returns the first line with a trailing ellipsis added if multi-lines are detected
    /// Will return the same string back if no multi-line has been detected. 
    /// 
    /// Typical applications include display stack-trace message items in a single line in a data-grid,
    /// or displaying a multi-line message in a single line in a log.
    /// 
    /// The above mentioned is provided by <see cref="WithEllipsis"/>
    ///</summary>
    public class SingleLineStringConverter : Singleton<SingleLineStringConverter>, IValueConverter
    {
        ///<summary>
        /// If true, a trailing "..." is added to a single line string, if there is more lines to a string but this
        /// converter only returns the first line
        ///</summary>
        public bool AddEllipsisIfMultiLine { get; set; }

        /// <summary>
        /// Non-string values are shown through ToString, so numbers and objects are truncated the
        /// same way.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var inputString = value != null ? value.ToString() : null;

            // Null and empty come back as given; no ellipsis is added.
            if (string.IsNullOrEmpty(inputString))
                return inputString;

            var crfind = inputString.IndexOf('\r');
            var lffind = inputString.IndexOf('\n');

            // Parameter "True" (any case) selects this mode; anything unparsable leaves it off.
            bool lfOnly = false;
            if (parameter != null)
                if (!bool.TryParse(parameter.ToString(), out lfOnly))
                    lfOnly = false;

            int idx = -1;
            if (lfOnly)
            {
                // use CR if present, LF otherwise
                idx = crfind >= 0 ? crfind : lffind;
            }
            else
            {
                // detect both, what is really the first item
                if (crfind < 0)
                    if (lffind < 0)
                        idx = -1;
                    else
                        idx = lffind;
                else
                    if (lffind < 0)
                        idx = crfind;
                    else
                        idx = (crfind < lffind) ? crfind : lffind;
            }

            if (idx < 0)
                return inputString;

            // For "\r\n" endings the cut lands before the CR, so no stray break remains; a leading
            // break gives "" or "...".
            var first = inputString.Substring(0, idx);
            if (AddEllipsisIfMultiLine)
                return first + "...";
            else
                return first;
        }
        #region IValueConverter Members

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion

        ///<summary>
        /// Returns the first line with a trailing ellipsis added if multi-lines are detected (i.e. "...")
        /// Will return the same string back if no multi-line has been detected. 
        /// 
        /// Typical applications include display stack-trace message items in a single line in a data-grid,
        /// or displaying a multi-line message in a single line in a log.
        ///</summary>
        public static SingleLineStringConverter WithEllipsis = new SingleLineStringConverter { AddEllipsisIfMultiLine = true };
    }
}
