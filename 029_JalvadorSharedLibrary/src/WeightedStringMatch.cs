using System;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public static class WeightedStringMatch
    {
        /// <summary>
        /// Determines the weighted score of a target string match against
        /// a toCompare string.
        /// </summary>
        public static double Match(string target, string toCompare) {
            return Match(target, toCompare, true);
        }

        /// <summary>
        /// Determines the weighted score of a target string match against
        /// a toCompare string.
        /// </summary>
        /// <param name="matchCase">Whether to match target and toCompare in a case sensitive manner</param>
        public static double Match(string target, string toCompare, bool matchCase) {
            // Score is the common-prefix length divided by the longer length, in the range 0..1.
            // "Wizard" against "Wiz" scores 3/6 = 0.5, and "Wiz" against "Wit" scores 2/3. Null or
            // empty input scores 0. A score of 1.0 needs equal lengths.
            const double _notFound = 0.0;

            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(toCompare))
                return _notFound;

            double _weightPerCharacter = Math.Max(target.Length, toCompare.Length);
            double weightedMatch = _notFound;
            int minLength = Math.Min(target.Length, toCompare.Length);
            if (matchCase) {
                for (int i = 0; i < minLength; i++) {
                    if (target[i] != toCompare[i])
                        break;
                    weightedMatch += 1;
                }
            } else {
                for (int i = 0; i < minLength; i++) {
                    // Characters are compared one at a time, ignoring case, using the current
                    // culture's rules.
                    string s = target[i].ToString();
                    string t = toCompare[i].ToString();
                    if (string.Compare(s, t, true) != 0)
                        break;
                    weightedMatch += 1;
                }
            }
            // Calculate weighted match value
            return weightedMatch / _weightPerCharacter;
        }

    }
}
