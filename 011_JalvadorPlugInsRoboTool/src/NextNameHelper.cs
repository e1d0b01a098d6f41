/*
 * Builds names of the form prefix plus number. It returns the preferred number unless an existing
 * entry already ends with the prefix and that number. In that case it returns the lowest number
 * from the start index upward that falls before the next used number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.RoboTool
{
    internal class NextNameHelper
    {
        private string _namePrefix;

        private Regex _regexPointName;

        private int _startIndex;

        public NextNameHelper(string namePrefix, int startIndex)
        {
            _namePrefix = namePrefix;
            // The pattern has no start anchor, so with prefix "P" both "P12" and "AP12" yield 12,
            // case-insensitively.
            _regexPointName = new Regex(namePrefix + "(\\d+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            _startIndex = startIndex;
        }

        public string GetNextName(int preferredIndex, IEnumerable<RoboData.PointWithOrientation> entries)
        {
            int nextIndex = preferredIndex;
            if (entries != null && entries.Any())
            {
                // This query is deferred and is evaluated again by both Contains and the loop.
                // Names that are empty or do not match are dropped.
                IEnumerable<int> usedIndices = from e in entries
                                               let name = e.Name
                                               let hasName = !string.IsNullOrEmpty(name)
                                               let m = hasName ? _regexPointName.Match(name) : null
                                               let index = (m != null && m.Groups[1].Success) ? int.Parse(m.Groups[1].Value) : (-1)
                                               where index >= 0
                                               orderby index
                                               select index;
                if (usedIndices.Contains(preferredIndex))
                {
                    // For example, with start index 1 and used numbers 1, 2 and 4, the loop moves
                    // the value to 2 and then to 3. It stops at 4 because 3 < 4, so the result is
                    // 3.
                    nextIndex = _startIndex;
                    foreach (int usedIndex in usedIndices)
                    {
                        if (nextIndex < usedIndex)
                        {
                            break;
                        }
                        nextIndex = usedIndex + 1;
                    }
                }
            }
            return _namePrefix + nextIndex;
        }
    }
}
