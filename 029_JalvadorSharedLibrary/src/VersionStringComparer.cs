/*
 * Compares version strings that begin with two to four dot-separated numbers and may carry a
 * suffix. The regex extracts the numeric part, System.Version parses it, and the numeric order
 * decides. When either side fails to parse, or the numbers are equal, a culture-sensitive
 * comparison of the whole strings decides. The IComparer form negates the result, so sorting puts
 * the highest version first.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class VersionStringComparer : Singleton<VersionStringComparer>, IComparer<string>
    {
        /// <summary>
        /// Example: "1.2.3 beta" yields number "1.2.3" and suffix "beta". "1" alone fails because
        /// at least one dot is required. Leading spaces fail because of the anchor.
        /// </summary>
        public static readonly Regex s_regexVersion = new Regex(@"^(?<version_number>\d+(?:\.\d+){1,3})\s*(?<version_suffix>.*)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        public static bool CanBeVersion(string sVersion, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(sVersion)) { error = Localizable.StrVersionCannotBeEmpty; return false; }
            if (!s_regexVersion.Match(sVersion).Success) { error = Localizable.StrVersionMustContain___; return false; }
            return true;
        }

        public static System.Version VersionFromString(string sVersion)
        {
            System.Version version;
            Match m = s_regexVersion.Match(sVersion);
            // A match can still fail to parse, for example when a part exceeds the range of an
            // int; the result is then null.
            if (!m.Success || !System.Version.TryParse(m.Groups["version_number"].Value, out version))
            { version = null; }
            return version;
        }

        public static int CompareVersions(string sVersionA, string sVersionB)
        {
            System.Version versionA = VersionFromString(sVersionA);
            System.Version versionB = VersionFromString(sVersionB);

            if (versionA != null && versionB != null)
            { int res = versionA.CompareTo(versionB); if (res != 0) { return res; } }
            // Example: "1.2 a" against "1.2 b" has equal numbers, so the string comparison returns
            // a negative value.
            return string.Compare(sVersionA, sVersionB);
        }

        #region IComparer<string> Members

        /// <summary>
        /// Negated, so "2.0" sorts before "1.10", whose numeric parts compare as 2.0 &gt; 1.10.
        /// </summary>
        int IComparer<string>.Compare(string x, string y) { return -CompareVersions(x, y); }
        #endregion
    }
}
