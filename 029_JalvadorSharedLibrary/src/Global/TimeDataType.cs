/*
 * Implements the TIME type, whose values are durations written as numbers followed by the unit
 * symbols h, m, s and ms, optionally joined by underscores and optionally prefixed by T# or TIME#.
 * IsValidTime scans the text run by run. It rejects repeated units, lower units outside their
 * normal range beneath a nonzero higher unit, and totals above uint.MaxValue milliseconds.
 * Equality and the maximum check instead pull each unit out with the TimeUnits regexes and add up
 * milliseconds, so durations written differently can compare equal. TimeUnits holds one shared
 * descriptor per unit with its symbol, normal maximum and millisecond factor.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.SharedLibrary.Global
{
    public class TimeDataType : SystemDataType<string>
    {
        private const string TYPE_NAME = "TIME";

        private const string TYPE_MIN_VALUE = "0ms";

        /// <summary>
        /// 4294967295 is uint.MaxValue, the largest total a millisecond count can hold.
        /// </summary>
        private const string TYPE_MAX_VALUE = "4294967295ms";

        public TimeDataType() : base(TYPE_NAME, TryParse, 0, TYPE_MIN_VALUE, TYPE_MAX_VALUE, GetTypeDescription())
        {
        }

        private static string GetTypeDescription()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(TYPE_NAME).AppendLine();            
            builder.Append(Properties.Localizable.StrMinValue_).AppendLine(TYPE_MIN_VALUE);
            builder.Append(Properties.Localizable.StrMaxValue_).AppendLine(TYPE_MAX_VALUE);
            return builder.ToString();
        }

        /// <summary>
        /// No prefix is stripped here, so T#5s is rejected because it does not start with a digit.
        /// </summary>
        private static bool TryParse(string value, out string parsedValue)
        {
            if (IsValidTime(value))
            {
                parsedValue = value;
                return true;
            }

            parsedValue = null;
            return false;
        }

        public override string Default => MinValue;

        /// <summary>
        /// Strips any prefix, then compares with MinValue through AreEqual, so 0s, 0m and 0ms all
        /// count as the minimum.
        /// </summary>
        public override bool IsMin(string value)
        {
            return TryGetValue(GetValueFromConstantExpression(value), out var tmp) && AreEqual(MinValue, tmp);
        }

        /// <summary>
        /// Sums each unit's clamped value and compares it with the sum of the normal maxima, 23 h,
        /// 59 m, 59 s and 999 ms, which is 86399999 ms; so 23h_59m_59s_999ms and 86399999ms both
        /// count as the maximum.
        /// </summary>
        public override bool IsMax(string value)
        {
            uint baseValue = 0;
            uint baseRange = 0;

            foreach (var info in TimeUnits.AllUnits)
            {
                baseValue += info.ToBaseOverflow(info.GetValue(value));
                baseRange += info.ToBase(info.MaxValue);
            }

            return baseValue == baseRange;
        }

        /// <summary>
        /// True only when the value, after prefix stripping, totals uint.MaxValue milliseconds,
        /// such as 4294967295ms.
        /// </summary>
        public bool IsMaxOverflow(string value)
        {
            return TryGetValue(GetValueFromConstantExpression(value), out var tmp) && AreEqual(MaxValue, tmp);
        }

        /// <summary>
        /// A blank first value equals only a blank second one. Both values must pass IsValidTime as
        /// written, with no prefix stripping. Identical strings return at once; otherwise the
        /// millisecond sums decide, so 1m, 60s and 60000ms are all equal.
        /// </summary>
        public override bool AreEqual(string time1, string time2)
        {
            if (string.IsNullOrWhiteSpace(time1))
            {
                return string.IsNullOrWhiteSpace(time2);
            }

            if (!IsValueValid(time1) || !IsValueValid(time2))
            {
                return false;
            }

            if (time1 == time2)
            {
                return true;
            }

            uint baseValue1 = 0;
            uint baseValue2 = 0;

            foreach (var info in TimeUnits.AllUnits)
            {
                baseValue1 += info.ToBaseOverflow(info.GetValue(time1));
                baseValue2 += info.ToBaseOverflow(info.GetValue(time2));
            }

            return baseValue1 == baseValue2;
        }

        /// <summary>
        /// Returns the number written before one unit symbol, matched ignoring case:
        /// GetPart("1h_30m", "m") gives 30, while a blank value, an unknown unit or an absent part
        /// gives 0.
        /// </summary>
        public uint GetPart(string value, string partId)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            TimeUnits.TimeUnit info = TimeUnits.GetTimeUnitInfo(partId);
            return info != null ? info.GetValue(value) : 0;
        }

        /// <summary>
        /// Strips a TIME# or T# prefix, ignoring case, only when something follows it, so t#5s
        /// becomes 5s while T# alone is returned unchanged.
        /// </summary>
        public override string GetValueFromConstantExpression(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return value;

            if (value.StartsWith("TIME#", StringComparison.InvariantCultureIgnoreCase) && value.Length > 5)
                return value.Substring(5);

            if (value.StartsWith("T#", StringComparison.InvariantCultureIgnoreCase) && value.Length > 2)
                return value.Substring(2);

            return value;
        }

        public override bool IsValueValid(string value)
        {
            return IsValidTime(value);
        }

        private static bool IsValidTime(string time)
        {
            if (string.IsNullOrWhiteSpace(time))
            {
                return false;
            }

            // startIndex marks where the current digit run began; index scans ahead until a unit
            // symbol ends the run.
            int startIndex = 0;

            // time must start from digit character
            if (!char.IsDigit(time[startIndex]))
            {
                return false;
            }

            // Each unit stays null until it is read, which is how a repeated unit such as 1s2s is
            // rejected.
            uint? hours = null;
            uint? minutes = null;
            uint? seconds = null;
            uint? microseconds = null;

            int index = startIndex;
            while (index < time.Length)
            {
                if (!char.IsDigit(time[index]))
                {
                    // stopped reading digits, check the unit symbol
                    if (startIndex == index)
                    {
                        // uncorrected format
                        return false;
                    }

                    // read symbol
                    int symbolSize = 1;
                    bool skipDelimiter = false;
                    // A unit symbol is one character, or two when the next character is also a
                    // non-digit other than an underscore: in 500ms the m and s form ms, while in
                    // 1h_30m the underscore is a separator and the symbol is h.
                    if (index + 1 < time.Length && !char.IsDigit(time[index + 1]))
                    {
                        // check for skip delimiter over 1 symbol
                        if (time[index + 1] == '_')
                        {
                            // underscore could not be on end
                            if (index + 2 == time.Length)
                            {
                                // A trailing underscore, as in 1h_, has no run after it.
                                return false;
                            }

                            skipDelimiter = true;
                        }
                        else
                        {
                            symbolSize += 1;
                        }
                    }

                    string symbol = time.Substring(index, symbolSize);

                    // find unit
                    var valueInfo = TimeUnits.GetTimeUnitInfo(symbol);
                    if (valueInfo == null)
                    {
                        // not time unit (second, minute, ...) founded
                        return false;
                    }

                    // read value
                    if (uint.TryParse(time.Substring(startIndex, index - startIndex), out var valueNumber))
                    {
                        // try parse value
                        if (!valueInfo.IsValidOverflowValue(valueNumber))
                        {
                            // limit value of unit founded
                            return false;
                        }
                        else
                        {
                            // define variable
                            if (valueInfo == TimeUnits.Hours)
                            {
                                // A second hours part makes the text invalid; the same holds for
                                // each unit below.
                                if (hours != null)
                                {
                                    return false;
                                }
                                hours = valueNumber;
                            }
                            else if (valueInfo == TimeUnits.Minutes)
                            {
                                if (minutes != null)
                                {
                                    return false;
                                }
                                minutes = valueNumber;
                            }
                            else if (valueInfo == TimeUnits.Seconds)
                            {
                                if (seconds != null)
                                {
                                    return false;
                                }
                                seconds = valueNumber;
                            }
                            else if (valueInfo == TimeUnits.Milliseconds)
                            {
                                if (microseconds != null)
                                {
                                    return false;
                                }
                                microseconds = valueNumber;
                            }
                        }
                    }
                    else
                    {
                        // uint.TryParse fails when the digit run is too large for a uint.
                        return false;
                    }

                    // Moves past the symbol and any underscore, so the next digit run starts here.
                    index += symbolSize;
                    if (skipDelimiter)
                    {
                        index++;
                    }

                    startIndex = index;
                    continue;
                }

                index++;
            }

            // A final digit run with no unit after it, as in 5 or 1h30, leaves startIndex behind
            // index and is rejected.
            if (startIndex != index)
            {
                return false;
            }

            // Units that never appeared count as zero for the range checks and the total.
            if (hours == null) hours = 0;
            if (minutes == null) minutes = 0;
            if (seconds == null) seconds = 0;
            if (microseconds == null) microseconds = 0;

            // units below hours must be in range
            if (hours > 0 && (TimeUnits.Minutes.IsOverflowValue(minutes.Value) || TimeUnits.Seconds.IsOverflowValue(seconds.Value) || TimeUnits.Milliseconds.IsOverflowValue(microseconds.Value)))
            {
                // For example 1h_75m is rejected while 75m alone passes, since minutes above 59
                // are allowed only when no hours are given.
                return false;
            }

            // units below minutes must be in range
            if (minutes > 0 && (TimeUnits.Seconds.IsOverflowValue(seconds.Value) || TimeUnits.Milliseconds.IsOverflowValue(microseconds.Value)))
            {
                return false;
            }

            // units below seconds must be in range
            if (seconds > 0 && TimeUnits.Milliseconds.IsOverflowValue(microseconds.Value))
            {
                return false;
            }

            if (hours == null || minutes == null || seconds == null || microseconds == null)
            {
                return false;
            }

            // The sum is taken in ulong and compared against uint.MaxValue, so the total may not
            // exceed 4294967295 ms.
            return (ulong)TimeUnits.Hours.ToBaseOverflow(hours.Value) + TimeUnits.Minutes.ToBaseOverflow(minutes.Value) + TimeUnits.Seconds.ToBaseOverflow(seconds.Value) + microseconds.Value <= uint.MaxValue;
        }

        /// <summary>
        /// Holds the shared unit descriptors; GetTimeUnitInfo finds one by symbol ignoring case and
        /// returns null for anything else.
        /// </summary>
        public static class TimeUnits
        {
            internal static TimeUnit GetTimeUnitInfo(string unitName)
            {
                return AllUnits.FirstOrDefault(item => string.Equals(item.Symbol, unitName, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>
            /// The second argument is the unit's normal maximum under a larger unit, and the third
            /// is its length in milliseconds.
            /// </summary>
            internal static readonly TimeUnit Hours = new TimeUnit("h", 23, 3600000);

            internal static readonly TimeUnit Minutes = new TimeUnit("m", 59, 60000);

            internal static readonly TimeUnit Seconds = new TimeUnit("s", 59, 1000);

            internal static readonly TimeUnit Milliseconds = new TimeUnit("ms", 999, 1);

            internal static readonly TimeUnit[] AllUnits = new TimeUnit[] { Hours, Minutes, Seconds, Milliseconds };

            internal class TimeUnit
            {
                private readonly Regex _searchPattern;

                /// <summary>
                /// Never assigned, so it is 0 and every range check starts at zero.
                /// </summary>
                private readonly uint _minValue;

                private readonly uint _maxValue;

                private readonly uint _factor;

                private readonly uint _maxOverflowValue;

                internal TimeUnit(string symbol, uint maxValue, uint factor)
                {
                    Symbol = symbol;
                    _factor = factor;
                    _maxValue = maxValue;
                    // The largest count whose milliseconds still fit in a uint, rounded down:
                    // 4294967295 / 3600000 gives 1193 hours, and the same division gives 71582 for
                    // minutes.
                    _maxOverflowValue = uint.MaxValue / _factor;
                    // Captures the digits before the symbol, which must be followed by a digit, an
                    // underscore or the end; this keeps m from matching inside 500ms, because an s
                    // follows it.
                    _searchPattern = new Regex("_?(?<value>\\d+)" + symbol + "(\\d+|_|$)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }

                public string Symbol { get; }

                public uint MaxValue => _maxValue;

                public uint MaxOverflowValue => _maxOverflowValue;

                /// <summary>
                /// Uses the first match only and caps the number at MaxOverflowValue; no match, or
                /// digits too long for a uint, give 0.
                /// </summary>
                public uint GetValue(string value)
                {
                    Match m = _searchPattern.Match(value);
                    if (m.Success)
                    {
                        Group g = m.Groups["value"];
                        if (g.Success && uint.TryParse(g.Value, out var val))
                        {
                            return Math.Min(val, _maxOverflowValue);
                        }
                    }

                    return 0;
                }

                public bool IsValid(uint value)
                {
                    return _minValue <= value && value <= _maxValue;
                }

                public bool IsValidOverflowValue(uint value)
                {
                    return _minValue <= value && value <= _maxOverflowValue;
                }

                /// <summary>
                /// True for values above the normal maximum that are still countable, which for
                /// minutes is 60 to 71582.
                /// </summary>
                public bool IsOverflowValue(uint value)
                {
                    return _maxValue < value && value <= _maxOverflowValue;
                }

                /// <summary>
                /// Text that is not a uint converts to _minValue, which is 0.
                /// </summary>
                public uint ToBase(string value)
                {
                    if (uint.TryParse(value, out var tmp))
                    {
                        return ToBase(tmp);
                    }

                    return _minValue;
                }

                /// <summary>
                /// Caps the result at the normal maximum, so 75 minutes gives 3540000 rather than
                /// 4500000.
                /// </summary>
                public uint ToBase(uint value)
                {
                    return Math.Min(value * _factor, _maxValue * _factor);
                }

                public uint ToBaseOverflow(string value)
                {
                    if (uint.TryParse(value, out var tmp))
                    {
                        return ToBaseOverflow(tmp);
                    }

                    return _minValue;
                }

                /// <summary>
                /// Caps the result at MaxOverflowValue units, so hours never exceed 1193 times
                /// 3600000, which is 4294800000.
                /// </summary>
                public uint ToBaseOverflow(uint value)
                {
                    uint result = value * _factor;
                    return Math.Min(result, _maxOverflowValue * _factor);
                }

                public bool IsMaxOverflowValue(uint value)
                {
                    return _maxOverflowValue == value;
                }
            }
        }
    }
}
