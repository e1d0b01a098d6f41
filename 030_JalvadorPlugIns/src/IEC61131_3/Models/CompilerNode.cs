using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The IEC compiler's rules on names and code locations. A code location, as the compiler
    /// writes it in its messages and the debugger reports breakpoints and steps, is
    /// "Program(line,col)", "Program(line)", or for the code of a step or transition of a chart
    /// "Program:N12(line,col)"; an instance of a block may follow in brackets, "[Main.Timer1]".
    /// </summary>
    public static class CompilerNode
    {
        /// <summary>
        /// The reserved words of IEC 61131-3 structured text and declarations.
        /// </summary>
        public static readonly List<string> IECKeywords = new List<string>
        {
            "ACTION", "END_ACTION", "AND", "ANY", "ARRAY", "AT", "BY", "CASE", "END_CASE", "CONFIGURATION", "END_CONFIGURATION",
            "CONSTANT", "DO", "ELSE", "ELSIF", "EN", "ENO", "EXIT", "FALSE", "FOR", "END_FOR", "FUNCTION", "END_FUNCTION",
            "FUNCTION_BLOCK", "END_FUNCTION_BLOCK", "IF", "END_IF", "MOD", "NOT", "OF", "ON", "OR", "PROGRAM", "END_PROGRAM",
            "R_EDGE", "F_EDGE", "READ_ONLY", "READ_WRITE", "REPEAT", "END_REPEAT", "RESOURCE", "END_RESOURCE", "RETAIN",
            "NON_RETAIN", "RETURN", "STEP", "END_STEP", "STRUCT", "END_STRUCT", "TASK", "THEN", "TO", "TRANSITION",
            "END_TRANSITION", "TRUE", "TYPE", "END_TYPE", "UNION", "END_UNION", "UNTIL", "VAR", "VAR_INPUT", "VAR_OUTPUT",
            "VAR_IN_OUT", "VAR_EXTERNAL", "VAR_GLOBAL", "VAR_TEMP", "VAR_ACCESS", "END_VAR", "WHILE", "END_WHILE", "WITH",
            "XOR", "BOOL", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT", "REAL", "LREAL", "TIME", "DATE",
            "TIME_OF_DAY", "TOD", "DATE_AND_TIME", "DT", "STRING", "BYTE", "WORD", "DWORD", "LWORD", "INITIAL_STEP", "FROM",
        };

        private static readonly Regex s_symbol = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// A variable with member and index access, e.g. "Motor.Speed" or "Tab[3].Value".
        /// </summary>
        private static readonly Regex s_complexVariable = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\[[^\[\]]+\])?(\.[A-Za-z_][A-Za-z0-9_]*(\[[^\[\]]+\])?)*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// A literal: a number (with a base or an exponent), a typed literal ("INT#5", "T#1s"), a
        /// boolean or a quoted string.
        /// </summary>
        private static readonly Regex s_constant = new Regex(
            @"^([+-]?[0-9][0-9_]*(\.[0-9_]+)?([eE][+-]?[0-9]+)?|(2|8|16)#[0-9A-Fa-f_]+|[A-Za-z_]+#.+|'.*'|"".*"")$",
            RegexOptions.CultureInvariant);

        private static readonly Regex s_location = new Regex(
            @"^\s*(?<program>[^:(\[]+?)(:(?<sfc>[A-Za-z]+[0-9]+))?\((?<line>-?[0-9]+)(,(?<col>-?[0-9]+))?\)(?<flags>[A-Za-z]*)(\[(?<instance>[^\]]*)\])?\s*$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Short codes of the code of a step or transition in a location, and their titles.
        /// </summary>
        private static readonly Dictionary<IECObjectPOU_SFC.Level2Item, string> s_sfcCodes = new Dictionary<IECObjectPOU_SFC.Level2Item, string>
        {
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_DEFAULT, "S" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_N, "N" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_NOTES, "SN" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_P0, "PZ" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_P1, "PO" },
            { IECObjectPOU_SFC.Level2Item.L2I_TRAN_CODE, "T" },
            { IECObjectPOU_SFC.Level2Item.L2I_TRAN_NOTES, "TN" },
        };

        private static readonly Dictionary<IECObjectPOU_SFC.Level2Item, string> s_sfcTitles = new Dictionary<IECObjectPOU_SFC.Level2Item, string>
        {
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_DEFAULT, "Step {0}" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_N, "Step {0} (N)" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_NOTES, "Step {0} (Notes)" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_P0, "Step {0} (P0)" },
            { IECObjectPOU_SFC.Level2Item.L2I_STEP_P1, "Step {0} (P1)" },
            { IECObjectPOU_SFC.Level2Item.L2I_TRAN_CODE, "Transition {0}" },
            { IECObjectPOU_SFC.Level2Item.L2I_TRAN_NOTES, "Transition {0} (Notes)" },
        };

        #region Names

        /// <summary>
        /// True for a literal or a reserved word; validName tells whether the text has the form of
        /// a symbol at all.
        /// </summary>
        public static bool IsConstantOrKeyword(string name, out bool validName)
        {
            name = name == null ? string.Empty : name.Trim();
            validName = IsSymbolNameOK(name);
            if (name.Length == 0)
                return false;
            return s_constant.IsMatch(name) || IECKeywords.Exists(k => string.Compare(k, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// A symbol: a letter or '_' then letters, digits and '_', no two '_' in a row nor one at the
        /// end, at most 64 characters.
        /// </summary>
        public static bool IsSymbolNameOK(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 64 && s_symbol.IsMatch(name) && !name.Contains("__") && !name.EndsWith("_", StringComparison.Ordinal);
        }

        /// <summary>
        /// A variable with optional member and index access.
        /// </summary>
        public static bool IsComplexVariableNameOK(string name)
        {
            return !string.IsNullOrEmpty(name) && s_complexVariable.IsMatch(name.Trim());
        }

        #endregion

        #region Code locations

        /// <summary>
        /// "Program(line,col)" in the element's own line base; the column is left out when there is
        /// none, the chart code and the instance are put in when there are.
        /// </summary>
        public static string FormatCodeLocation(CodeElement element)
        {
            string sfc = FormatSFCLocation(element, false);
            int line = element.GetLine(element.CodeLineBase);
            string text = string.Format(CultureInfo.InvariantCulture, "{0}{1}({2}{3})", element.ProgramName,
                                        string.IsNullOrEmpty(sfc) ? string.Empty : ":" + sfc, line,
                                        element.Col >= 0 ? "," + element.Col.ToString(CultureInfo.InvariantCulture) : string.Empty);
            if (!string.IsNullOrEmpty(element.Instance))
                text += "[" + element.Instance + "]";
            return text;
        }

        /// <summary>
        /// The code of a step or transition the element is in: "N12" (its code and number), or
        /// for display "Step 12 (N)"; empty for an element of a program's body.
        /// </summary>
        public static string FormatSFCLocation(CodeElement element, bool forDisplay)
        {
            if (element == null || !element.IsSFCChild || !s_sfcCodes.ContainsKey(element.SFCChildType))
                return string.Empty;
            return forDisplay ? string.Format(CultureInfo.CurrentCulture, s_sfcTitles[element.SFCChildType], element.SFCChildID)
                              : s_sfcCodes[element.SFCChildType] + element.SFCChildID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a location into the element, its line counted from lineBase; false, with the
        /// element untouched, when the text is no location.
        /// </summary>
        public static bool ParseCodeLocation(string text, int lineBase, CodeElement element)
        {
            if (string.IsNullOrEmpty(text) || element == null)
                return false;
            Match m = s_location.Match(text);
            if (!m.Success)
                return false;
            IECObjectPOU_SFC.Level2Item sfcType = IECObjectPOU_SFC.Level2Item.L2I_INVALID;
            int sfcID = -1;
            if (m.Groups["sfc"].Success)
            {
                string sfc = m.Groups["sfc"].Value;
                string code = new string(sfc.TakeWhile(char.IsLetter).ToArray());
                KeyValuePair<IECObjectPOU_SFC.Level2Item, string> entry = s_sfcCodes.FirstOrDefault(e => string.Compare(e.Value, code, StringComparison.OrdinalIgnoreCase) == 0);
                if (entry.Value == null || !int.TryParse(sfc.Substring(code.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out sfcID))
                    return false;
                sfcType = entry.Key;
            }
            element.ProgramName = m.Groups["program"].Value.Trim();
            element.SetLine(int.Parse(m.Groups["line"].Value, CultureInfo.InvariantCulture), lineBase);
            element.Col = m.Groups["col"].Success ? int.Parse(m.Groups["col"].Value, CultureInfo.InvariantCulture) : -1;
            element.IsSFCChild = sfcType != IECObjectPOU_SFC.Level2Item.L2I_INVALID;
            element.SFCChildType = sfcType;
            element.SFCChildID = sfcID;
            element.IsInNetworkHeader = m.Groups["flags"].Value.IndexOf('H') >= 0;
            element.Instance = m.Groups["instance"].Success ? m.Groups["instance"].Value : null;
            return true;
        }

        #endregion
    }
}
