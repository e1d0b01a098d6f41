/*
 * Formats sector data as BASIC text for a motion controller, writing to a caller's StreamWriter.
 * Sector properties become comment lines of the form '<tag>=<value> built from the tag constants
 * here. BeginSector and EndSector bracket them with marker comments that carry the sector index,
 * and BasicCodeReader later looks up the same tags to rebuild the sector. Doubles go through
 * DoubleToString so numbers use the controller's format, comments are split to a line-length
 * limit, and WriteTableValues emits TABLE commands that fill consecutive table slots from
 * tablestart onward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.ProfilesLib.CodeGeneration {
    /// <summary>
    /// Provides useful features for the generation of BASIC code for controllers
    /// </summary>
    public static class BasicCodeHelper {
        /// <summary>
        /// BeginSector and EndSector append the sector index to these markers with no separator, so
        /// sector 3 opens with the comment line 'Start CamGen Sector3.
        /// </summary>
        public const string CamGenSector = "CamGen Sector";
        public const string StartCamGenSector = "Start CamGen Sector";
        public const string StopCamGenSector = "Stop CamGen Sector";

        /// <summary>
        /// WriteProperty writes these tags as '&lt;tag&gt;=&lt;value&gt; comment lines.
        /// SectorReader finds them by a case-insensitive prefix match at the start of a line, so no
        /// tag may be a prefix of another tag.
        /// </summary>
        public const string ProfileName = "->ProfileName";
        public const string ProfileClass = "->ProfileClass";
        public const string OutputType = "->OutputType";
        public const string MoveType = "->MoveType";
        public const string TableStart = "->TableStart";
        public const string TableLength = "->TableLength";
        public const string MoveDistance = "->MoveDistance";
        public const string ExcitationDistance = "->ExcitationDistance";
        public const string BaseDistance = "->BaseDistance";

        /// <summary>
        /// The trailing '%' stops -&gt;LeadIn% and -&gt;LeadOut% from matching -&gt;LeadInSpeedSet
        /// or -&gt;LeadOutSpeedSet lines under that prefix match.
        /// </summary>
        public const string LeadIn = "->LeadIn%";
        public const string LeadOut = "->LeadOut%";
        public const string IdleIn = "->IdleIn%";
        public const string IdleOut = "->IdleOut%";
        public const string LeadInSpeedSet = "->LeadInSpeedSet";
        public const string LeadInSpeed = "-->LeadInSpeed";
        public const string LeadInAccelSet = "->LeadInAccelSet";
        public const string LeadInAccel = "-->LeadInAccel";

        public const string LeadOutSpeedSet = "->LeadOutSpeedSet";
        public const string LeadOutSpeed = "-->LeadOutSpeed";
        public const string LeadOutAccelSet = "->LeadOutAccelSet";
        public const string LeadOutAccel = "-->LeadOutAccel";

        public const string Segment = "->Segment";

        public const string MinLogicalX = "->MinLogicalX";
        public const string MaxLogicalX = "->MaxLogicalX";
        public const string CamLinkInput = "->CamLinkInput";

        public const string MoveAxis = "-->MoveAxis";
        public const string LinkDistance = "-->LinkDistance";
        public const string LinkSpeed = "-->LinkSpeed";

        public const string LinkAxis = "-->LinkAxis";
        public const string LinkOptions = "-->LinkOptions";
        public const string LinkRepeat = "-->LinkRepeat";
        public const string LinkStartPos = "-->LinkStartPos";

        public const string SetTheVariables = " set the variables";
        public const string StoreTheTablePoints = " store the table points";
        public const string POINTS = "points";
        public const string TABLESTART = "tablestart";
        public const string TABLESTART_OFFSET_FMT = "tablestart + {0}";

        public static string DoubleToString(double value) {
            if (value != 0 && Math.Abs(value) < double.Epsilon) {
                value = 0;
            }
            return Command.ToStringForController(value);
        }

        public static string DoubleToString(double value, string format) {
            if (value != 0 && Math.Abs(value) < double.Epsilon) {
                value = 0;
            }
            return Command.ToStringForController(value, format);
        }

        /// <summary>
        /// Converts each argument to text before substituting it: doubles use the controller format
        /// and everything else uses ToString, so a null argument throws NullReferenceException. The
        /// string array is passed as the params array, so {0} is the first argument.
        /// </summary>
        public static string FormatFormulae(string format, params object[] arguments) {
            string[] argumentsAsStr = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++) {
                if (arguments[i] is double) {
                    argumentsAsStr[i] = DoubleToString((double)arguments[i]);
                }
                else {
                    argumentsAsStr[i] = arguments[i].ToString();
                }
            }
            return string.Format(format, argumentsAsStr);
        }

        /// <summary>
        /// A null value gives an empty value after '='. SectorReader treats an empty value as
        /// absent and keeps the sector's current value.
        /// </summary>
        public static void WriteProperty(string tag, object value, StreamWriter writer) {
            writer.WriteLine("'{0}={1}", tag, value != null ? value.ToString() : string.Empty);
        }

        public static void WriteProperty(string tag, double value, StreamWriter writer) {
            writer.WriteLine("'{0}={1}", tag, DoubleToString(value));
        }

        public static void BeginSector(uint sector, StreamWriter writer) {
            // Add simple test reader tag strings
            writer.WriteLine("'{0}{1}", StartCamGenSector, sector);
        }

        public static void EndSector(uint sector, StreamWriter writer) {
            // Add simple test reader tag strings
            writer.WriteLine("'{0}{1}", StopCamGenSector, sector);
        }

        /// <summary>
        /// Each line is an apostrophe plus at most maxCharsPerLine - 1 characters, so no line is
        /// longer than maxCharsPerLine. For 25 characters and a limit of 10 it writes chunks of 9,
        /// 9 and 7.
        /// </summary>
        public static void WriteComment(string comment, uint maxCharsPerLine, StreamWriter writer) {
            string remainingComment = comment;
            while ((uint)remainingComment.Length + 1 > maxCharsPerLine) {
                string currentCommentLine = remainingComment.Substring(0, Math.Min((int)(maxCharsPerLine - 1), remainingComment.Length));
                writer.WriteLine("'{0}", currentCommentLine);
                remainingComment = remainingComment.Substring(currentCommentLine.Length);
            }
            writer.WriteLine("'{0}", remainingComment);
        }

        /// <summary>
        /// Writes an executable assignment 'name = value' with no leading apostrophe, unlike
        /// WriteProperty.
        /// </summary>
        public static void WriteVariable(string variable, object value, StreamWriter writer) {
            writer.WriteLine("{0} = {1}", variable, value != null ? value.ToString() : string.Empty);
        }

        public static void WriteVariable(string variable, double value, StreamWriter writer) {
            writer.WriteLine("{0} = {1}", variable, DoubleToString(value));
        }

        public static void WriteCode(string code, StreamWriter writer) {
            writer.Write(code);
        }

        /// <summary>
        /// Writes the tablestart and points variables, then TABLE commands that store each point's
        /// Position with four decimals into consecutive slots. Each line is packed with as many
        /// values as fit, and each later command starts at tablestart plus the count already
        /// written, so the slots run on without gaps. points comes from tableLength, not from the
        /// number of positions enumerated.
        /// </summary>
        public static void WriteTableValues(IEnumerable<ProfilePoint> positions, uint tableStart, uint tableLength, uint maxCharsPerLine, StreamWriter writer) {
            WriteComment(SetTheVariables, maxCharsPerLine, writer);
            WriteVariable(TABLESTART, tableStart, writer);
            WriteVariable(POINTS, tableLength, writer);
            WriteComment(StoreTheTablePoints, maxCharsPerLine, writer);
            IEnumerator<ProfilePoint> pointsEnumerator = positions.GetEnumerator();
            uint uiPoints = 0u;
            StringBuilder valueList = new StringBuilder();
            bool next = pointsEnumerator.MoveNext();
            while (next) {
                string header = string.Format("TABLE({0}", uiPoints != 0 ? string.Format(TABLESTART_OFFSET_FMT, uiPoints) : TABLESTART);
                string tail = ")";
                string outputCommand = string.Empty;
                valueList.Clear();
                while (next) {
                    ProfilePoint item = pointsEnumerator.Current;
                    string value = string.Format(",{0}", DoubleToString(item.Position, "F4"));
                    // Ends the batch when adding this value would make the line maxCharsPerLine
                    // long or longer. Example: a 16-character header TABLE(tablestart, a
                    // 1-character tail, 7-character values and a limit of 40. The sums are 24, 31
                    // and 38, and the fourth value would give 45, so three values go on the line
                    // and the next header is TABLE(tablestart + 3.
                    if (header.Length + valueList.Length + value.Length + tail.Length >= maxCharsPerLine) {
                        break;
                    }
                    valueList.Append(value);
                    next = pointsEnumerator.MoveNext();
                    uiPoints++;
                }
                if (valueList.Length > 0) {
                    outputCommand = string.Format("{0}{1}{2}", header, valueList.ToString(), tail);
                    writer.WriteLine(outputCommand);
                }
            }
        }
    }
}
