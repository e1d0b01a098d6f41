/*
 * Supplies the localized StrMotionPerfectV_0_ string with the fixed value "5.6" substituted into
 * its format placeholder.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public static class LocalizationHelper
    {
        public static string StrMotionPerfectV_0_
        {
            get { return String.Format(Properties.Localizable.StrMotionPerfectV_0_, "5.6"); }
        }
    }
}
