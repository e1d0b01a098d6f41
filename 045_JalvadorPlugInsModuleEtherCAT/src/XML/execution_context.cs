/*
 * Holds variable scopes and the expression evaluator for running the script tree. Each
 * execution_context shares the report writer, configuration and communications context with its
 * parent but keeps its own variables; lookups climb the parent chain, while assignments stay
 * local. CalcValue first tries integer arithmetic with + - * / over decimal, $hex and %variable%
 * operands, then a quoted string or a lone variable. EvaluateCondition compares two integer sides
 * joined by one comparison operator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.XML
{
    internal class execution_context
    {
        // For resolving %...% variables - this is a case-insensitive expression
        static Regex _reg_var_name = new Regex("%(\\w*)%", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        
        // For evaluating whether a string expression value (in single quotes potentially containing %refs%) matches a regexp
        static Regex _reg_str_value = new Regex(@"\G\s*'(.*)'\s*$", RegexOptions.Compiled | RegexOptions.Singleline);

        // For evaluating whether an expression is a variable reference only (which result is string or int)
        static internal Regex _reg_var_name_only = new Regex(@"\G\s*%(\w+)%\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        // For evaluating whether an expression is an integer value (decimal or hex) 
        static Regex _reg_int_value = new Regex("\\G\\s*(?:\\$(?<x>[\\da-f]+)|(?<d>\\d+))\\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        
        // For extracting * or /
        static Regex _reg_mul = new Regex(@"\s*(?<o>[*/])?\s*(?<m>[^*/]+)\s*", RegexOptions.Compiled | RegexOptions.Singleline);
        
        // For extracting + or -
        static Regex _reg_add = new Regex(@"\s*(?<o>[+-])?\s*(?<a>[^+-]+)\s*", RegexOptions.Compiled | RegexOptions.Singleline);
        
        // For extracting the operator from a condition. Extract the parts using _reg_add
        static Regex _reg_comp = new Regex( @"(?<![^']*'[^']*)(?<=\s|\b|%)(==|!=|<|<=|>|>=)(?=\s|\b|\+|-|%)", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Null only for the root context; GetVariableValue follows it upward.
        /// </summary>
        private execution_context _parent;
        public System.Xml.XmlWriter writer { get; private set; }
        public diagnostics_config config { get; private set; }
        public Jalvador.CommunicationsLibrary.ICommunicationsContext context { get; private set; }
        public ProgressRange range { get; private set; }
        /// <summary>
        /// Where a function body leaves its return value; execute copies it into its
        /// result_variable.
        /// </summary>
        public object result { get; set; }
        /// <summary>
        /// Tags the entry elements written by function bodies; a child starts with its parent's
        /// value.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Variables of this scope only. Keys use the default case-sensitive comparer even though
        /// the %name% patterns match case-insensitively.
        /// </summary>
        private Dictionary<string, object> _variables = new Dictionary<string, object>();

        public execution_context(XmlWriter writer, diagnostics_config config, ProgressRange range, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
        {
            this._parent = null;
            this.writer = writer;
            this.config = config;
            this.range = range;
            this.context = context;
        }

        /// <summary>
        /// A child context shares everything but the variables and takes the given progress range,
        /// which may be the parent's own.
        /// </summary>
        public execution_context( execution_context parent, ProgressRange range )
            : this(parent.writer, parent.config, range, parent.context)
        {
            this._parent = parent;
            this.id = _parent.id;
        }

        /// <summary>
        /// Always writes to this scope, so a name also held by a parent is shadowed rather than
        /// changed; a null or empty name throws.
        /// </summary>
        public void SetVariableValue(string name, object value)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentException("name");
            _variables[name] = value;
        }

        public object GetVariableValue(string name)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentException("name");
            // A key stored locally with a null value returns null without asking the parent, so
            // setting null hides an outer value.
            if (_variables.TryGetValue(name, out var val)) return val;
            if (_parent != null) return _parent.GetVariableValue(name);
            return null;
        }

        /// <summary>
        /// Returns a boxed int when the whole expression is integer arithmetic, otherwise a string
        /// from a quoted literal or a lone variable, otherwise null. The int attempt comes first: a
        /// literal such as 'a-b' fails it and falls through to the string branch, while %n% holding
        /// "5" comes back as int 5.
        /// </summary>
        public object CalcValue(string expression )
        {
            if (String.IsNullOrWhiteSpace(expression)) throw new ArgumentException(Properties.Localizable.StrEmptyExpression);

            int len = expression.Length;

            if (MatchIntAdd(expression, 0, len, out int intResult)) return intResult;
            if (MatchStringValueOrVar(expression, 0, len, out string strResult)) return strResult;
            return null;
        }

        /// <summary>
        /// Returns false when no comparison operator is found or a side is not integer, and result
        /// is then false as well.
        /// </summary>
        public bool EvaluateCondition(string expression, out bool result)
        {
            return MatchCondition(expression, 0, expression.Length, out result);
        }

        public string ResolveVariables(string format)
        {
            // %% becomes a single %, e.g. "50%%" gives "50%"; each %name% becomes the text of its
            // value.
            if (format != null && format.Contains('%')) return _reg_var_name.Replace(format,
                                    m =>
                                    {
                                        string matched = m.Groups[1].Value;
                                        if (String.IsNullOrEmpty(matched)) return "%";

                                        object var_val = GetVariableValue(matched);
                                        return var_val == null ? null : var_val.ToString();
                                    });
            return format;
        }

        private bool MatchCondition( string expression, int start, int len, out bool result)
        {
            result = false;
            if ( String.IsNullOrWhiteSpace( expression)) return false;

            // The operator splits the text into left and right parts, each evaluated as integer
            // arithmetic, e.g. "%n%+1 >= 4" with n = 3 compares 4 >= 4 and yields true.
            Match condMatch = _reg_comp.Match(expression, start, len);
            if (condMatch.Success)
            {
                Group op = condMatch.Groups[1];
                if (MatchIntAdd(expression, start, op.Index - start, out int leftR) &&
                    MatchIntAdd(expression, op.Index + op.Length, start + len - op.Index - op.Length, out int rightR))
                {
                    switch (op.Value)
                    {
                        case "==": result = leftR == rightR; break;
                        case "!=": result = leftR != rightR; break;
                        case "<": result = leftR < rightR; break;
                        case "<=": result = leftR <= rightR; break;
                        case ">": result = leftR > rightR; break;
                        case ">=": result = leftR >= rightR; break;
                        default: return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A quoted literal has its %variables% resolved; otherwise the expression must be a single
        /// variable holding an int, returned as its text, or a string. Any other value type, or an
        /// unset variable, gives no match.
        /// </summary>
        private bool MatchStringValueOrVar(string expression, int start, int len, out string result)
        {  
            result = null;

            Match valMatch = _reg_str_value.Match(expression, start, len);
            if (valMatch.Success)
            {
                result = valMatch.Groups[1].Value;
                result = ResolveVariables(result);
                return true;
            }
            else
            {
                // Try to match a variable (if not already matched a value)
                valMatch = _reg_var_name_only.Match(expression, start, len);
                if (!valMatch.Success) return false;
                object var_val = GetVariableValue(valMatch.Groups[1].Value);

                if (var_val == null) return false;
                if (var_val is int) result = var_val.ToString();
                else if (var_val is string) result = var_val as string;
                else return false;
                return true;
            }   
        }

        /// <summary>
        /// Splits on + and - and evaluates each term through MatchIntMul, so * and / bind tighter,
        /// e.g. "2*3-4" is 6 - 4 = 2 and "-5" is 0 - 5. A single term that is not integer fails the
        /// whole expression.
        /// </summary>
        private bool MatchIntAdd(string expression, int start, int len, out int result)
        {
            bool hadMatch = false;
            result = 0;

            for (Match addMatch = _reg_add.Match(expression, start, len); addMatch.Success; addMatch = addMatch.NextMatch())
            {
                Group group_a = addMatch.Groups["a"];

                if (MatchIntMul(expression, group_a.Index, group_a.Length, out int intR))
                {
                    hadMatch = true;
                    Group group_o = addMatch.Groups["o"];
                    if (group_o.Success && group_o.Value == "-")
                        result = result - intR;
                    else
                        result = result + intR;
                }
                else return false;
            }

            return hadMatch;
        }

        /// <summary>
        /// Folds the operands left to right starting from 1 with integer division, e.g. "6/4*3" is
        /// 1*6 = 6, then 6/4 = 1, then 1*3 = 3. A zero divisor throws DivideByZeroException.
        /// </summary>
        private bool MatchIntMul(string expression, int start, int len, out int result)
        {
            bool hadMatch = false, evalToPrev = true; // At least one match and no multiple successive generic operators * /
            result = 1;

            for (Match mulMatch = _reg_mul.Match(expression, start, len); mulMatch.Success; mulMatch = mulMatch.NextMatch())
            {
                Group group_m = mulMatch.Groups["m"];

                if (MatchIntValueOrVar(expression, group_m.Index, group_m.Length, out int intOperand))
                {
                    Group group_o = mulMatch.Groups["o"];
                    // The first operand must have no operator and each later one must have one, so
                    // "*5" is rejected.
                    if (evalToPrev ^ !group_o.Success) return false; // Successive generic operators means an issue
                    evalToPrev = false; // Can't evaluate an operator any more until at least one more operand is processed

                    hadMatch = true;
                    if (group_o.Success && group_o.Value == "/")
                        result = result / intOperand;
                    else
                        result = result * intOperand;
                }
                else return false;
            }

            return hadMatch;
        }

        /// <summary>
        /// Accepts a decimal literal, $-prefixed hex such as "$1F" = 31, or a lone variable holding
        /// an int or an int-parsable string. Nothing here takes a sign; negatives come from
        /// MatchIntAdd.
        /// </summary>
        private bool MatchIntValueOrVar(string expression, int start, int len, out int result)
        {
            result = 0;

            // Try to match an int value (if not already matched an int)
            Match valMatch = _reg_int_value.Match(expression, start, len);
            if (valMatch.Success)
            {
                var groups = valMatch.Groups;

                Group group_decimal = groups["d"];
                if (group_decimal.Success)
                {
                    // Int32.Parse throws OverflowException for a literal beyond Int32.MaxValue
                    // instead of returning false.
                    result = Int32.Parse(group_decimal.Value);
                    return true;
                }

                Group group_hex = groups["x"];
                if (group_hex.Success)
                {
                    // Hex digits are read as raw bits, so $FFFFFFFF yields -1, and more than eight
                    // digits overflow.
                    result = Int32.Parse(group_hex.Value,System.Globalization.NumberStyles.HexNumber);
                    return true;
                }
            }
            else
            {
                // Try to match a variable (if not already matched a int)

                valMatch = _reg_var_name_only.Match(expression, start, len);
                if (valMatch.Success)
                {
                    object var_val = GetVariableValue(valMatch.Groups[1].Value);
                    if (var_val == null) return false;
                    if (var_val is int) 
                    {
                        result = (int)var_val;
                        return true;
                    }
                    else if (var_val is string && Int32.TryParse((string)var_val, out int intResult)) 
                    {
                        result = intResult;
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
