/*
 * Turns structured-text operand references that may contain array indices into value providers
 * backed by process variables. Tokenize splits an expression with STParser into operand tokens and
 * two-character comparison operators. CreateArrayIndexProviders pushes a variable frame for each
 * index expression, builds it with ArithmeticExpressionBuilder using this object as the operand
 * source, and then pops the frame. The expression builders call back into CreateProvider for each
 * operand. CreateProvider splits the token into path elements through ProcessComplexToken, which
 * recurses into CreateArrayIndexProviders for nested indices. It then asks the factory for a
 * variable, records it in the top frame and wraps it. The _requestedVariables stack is shared by
 * all of these, so RequestVariables must come before any build that reaches CreateProvider, and
 * ReleaseVariables after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MathLib.Expressions;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    internal class ArrayIndexProviderBuilder : IExternalValueProvider
    {
        /// <summary>
        /// One frame of the _requestedVariables stack, which collects every variable created while
        /// a single expression is built.
        /// </summary>
        private class ParameterInfo
        {
            public List<IProcessVariable> requestedVariables;
            public ParameterInfo()
            {
                requestedVariables = new List<IProcessVariable>();
            }
        }

        /// <summary>
        /// Adapts one process variable to IValueProvider. The kind of value (bool, number or
        /// literal) is fixed once from VariableType, and the same object serves as both parser and
        /// reported value.
        /// </summary>
        private class ProcessVariableValueProvider : IValueProvider
        {
            private IProcessVariable _variable = null;
            private IValue _value;
            private IValueParser _valueParser=null;

            /// <summary>
            /// Matching ignores case. Any name not in this list, such as a string or user-defined
            /// type, is treated as a literal by the constructor.
            /// </summary>
            private bool IsNumericType(string type)
            {
                return string.Equals(type, "SINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "USINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "BYTE", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "INT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "UINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "WORD", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "DINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "UDINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "DWORD", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "LWORD", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "LINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "ULINT", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "REAL", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(type, "LREAL", StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Example: "bool" gives a BoolValue, "DInt" gives a NumberValue, and "STRING" gives a
            /// LiteralValue. Type reports the Type of whichever object was chosen here.
            /// </summary>
            public ProcessVariableValueProvider(IProcessVariable variable)
            {
                _variable = variable;

                if (string.Equals(variable.VariableType, "BOOL", StringComparison.OrdinalIgnoreCase))
                {
                    var bv = new BoolValue();
                    _valueParser = bv;
                    _value = bv;
                }
                else if (IsNumericType(variable.VariableType))
                {
                    var nv = new NumberValue();
                    _valueParser = nv;
                    _value = nv;
                }
                else
                {
                    var lv = new LiteralValue();
                    _valueParser = lv;
                    _value = lv;
                }
            }

            public string Type => _value.Type;
            /// <summary>
            /// Each call first refreshes the runtime value, so the variable must implement
            /// IUpdatableRuntimeValue. If the runtime value is invalid or does not parse,
            /// NoValue.Instance is returned instead of null.
            /// </summary>
            public IValue ProvideValue()
            {
                (_variable as IUpdatableRuntimeValue).UpdateRuntimeValue(null, false, null);

                IValue val = null;
                if (_variable.IsRuntimeValueValid && _valueParser.TryParse(_variable.RuntimeValue, out val))
                    return val;
                return NoValue.Instance;
            }
        }

        private IProcessVariableFactory _variableFactory;
        /// <summary>
        /// This is a stack rather than one list because an operand like a[b[i]] triggers a nested
        /// CreateArrayIndexProviders while the outer expression is still being built. Each level
        /// then keeps its own variable list.
        /// </summary>
        private Stack<ParameterInfo> _requestedVariables = new Stack<ParameterInfo>();


        public ArrayIndexProviderBuilder(IProcessVariableFactory variableFactory)
        {
            _variableFactory = variableFactory;
        }

        /// <summary>
        /// The first pass scans with EatWord and stops at the first empty or whitespace word. When
        /// a word not flagged as an operand is followed by "[", everything up to the matching "]"
        /// becomes one token. If no match is found, the rest of the text is dropped.
        /// </summary>
        public string[] Tokenize(string expression)
        {
            List<string> tokens = new List<string>();

            int start = 0;
            while (start < expression.Length)
            {
                int match_start = -1;
                int match_length = 0;
                bool is_operand = false;
                string token = STParser.EatWord(expression, start, expression.Length - start,
                    out match_start, out match_length, out is_operand, STParser.IsNonPathOrArrayToken);
                if (string.IsNullOrWhiteSpace(token))
                {
                    break;
                }
                if (is_operand)
                {
                    tokens.Add(token);
                    start = match_start + match_length;
                    continue;
                }
                int   temp_start = -1;
                int   temp_length = 0;
                string temp_word = STParser.EatWord(expression, match_start + match_length,
                    expression.Length - match_start - match_length,
                    out temp_start, out temp_length, out is_operand,
                    STParser.IsNonPathOrArrayToken);
                // The next word is only peeked here; start moves just past the current token, so
                // that word is read again on the next loop.
                if (string.IsNullOrEmpty(temp_word) || temp_word != "[")
                {
                    //Not a logical expression token OR not an indexing brace
                    tokens.Add(token);
                    start = match_start + match_length;
                    continue;
                }
                //it is an indexing brace
                int pos = STParser.MatchOpeningBracket(expression, temp_start, expression.Length - 1);
                // A matching-bracket position of 0 or below counts as not found.
                if (pos > 0)
                {
                    // The substring runs from the first word through the closing bracket, so any
                    // text between the word and "[" is kept inside the token.
                    tokens.Add(expression.Substring(match_start, pos - match_start + 1));
                    start = pos + 1;
                    continue;
                }
                //Ignore the rest since it does not match the opening brace
                start = expression.Length;
            }

            // The second pass joins "<" or ">" with a following "<", ">" or "=". Example: [a, <,
            // =, b] becomes [a, <=, b], and [x, <, >, y] becomes [x, <>, y]. A lone "<" at the end
            // is kept as it is.
            List<string> tokensEx = new List<string>();
            while (tokens.Any())
            {
                string t = tokens[0];
                if (t != "<" && t != ">")
                {
                    tokensEx.Add(t);
                    tokens.RemoveAt(0);
                    continue;
                }
                string tt = tokens.Count > 1 ? tokens[1] : string.Empty;
                if (tt == "<" || tt == ">" || tt == "=")
                {
                    tokensEx.Add(t + tt);
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                    continue;
                }
                tokensEx.Add(t);
                tokens.RemoveAt(0);
            }
            return tokensEx.ToArray();
        }

        /// <summary>
        /// Pushes a new frame and returns its list. CreateProvider keeps adding to this same list
        /// until the matching ReleaseVariables, and the list stays usable after the pop.
        /// </summary>
        public IEnumerable<IProcessVariable> RequestVariables()
        {
            _requestedVariables.Push(new ParameterInfo());
            return _requestedVariables.Peek().requestedVariables;
        }

        /// <summary>
        /// Must pair with RequestVariables. Popping an empty Stack throws
        /// InvalidOperationException.
        /// </summary>
        public void ReleaseVariables()
        {
            _requestedVariables.Pop();
        }

        /// <summary>
        /// Each span yields one ArrayIndexProvider, built from the substring at p._pos/p._length
        /// over its whole token range. Each provider receives the variable list of its own frame,
        /// so it knows which variables its index depends on. An empty parameters sequence gives an
        /// empty list.
        /// </summary>
        public IEnumerable<ArrayIndexProvider> CreateArrayIndexProviders(IEnumerable<BaseLib.Span> parameters,
            string text)
        {
            List<ArrayIndexProvider> providers = new List<ArrayIndexProvider>();
            foreach (var p in parameters)
            {
                var variables = RequestVariables();
                var tokens = Tokenize(text.Substring(p._pos, p._length));
                var expr = Jalvador.MathLib.Expressions.ArithmeticExpressionBuilder.BuildExpression(tokens, 0, tokens.Length - 1, this, null);
                providers.Add(new ArrayIndexProvider(variables, expr));

                ReleaseVariables();
            }
            return providers;
        }

        /// <summary>
        /// Walks from offset to the next '.' or '[' and adds any non-blank text before it as a Name
        /// element. A '.' continues the walk after it. A '[' adds one ArrayIndeces element for the
        /// comma-separated contents up to the matching ']', then continues after the ']'. Example:
        /// "a.b[i,j].c" gives {a}, {b}, {indices i,j}, {c}. For "a[i]" the walk ends because offset
        /// reaches the length after ']'.
        /// </summary>
        private void ProcessComplexToken(string token, int offset, List<ProcessVariablePathElement> path)
        {
            if (offset >= token.Length)
                return;

            int pos = token.IndexOfAny(new char[] { '.', '[' }, offset);
            // A separator found at index 0 gives pos 0, which falls to the else branch, so the
            // whole remainder becomes one name.
            if (pos > 0)
            {
                string temp = string.Empty;
                int length = pos - offset;
                if (length > 0)
                {
                    temp = token.Substring(offset, length);
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        var tempElem = new ProcessVariablePathElement() { Name = temp };
                        path.Add(tempElem);
                    }
                }

                if (token[pos] == '[')
                {
                    //reached array indexing operator. The indeces of the array are external parameters
                    IEnumerable<ArrayIndexProvider> indecesProvider = null;
                    // A negative result means no closing bracket was found for this '['.
                    int match_pos = STParser.MatchOpeningBracket(token, pos+1, token.Length - 1, true, '[', ']');
                    if (match_pos < 0)
                        throw new ArgumentException(string.Format(Properties.Localizable.StrUnrecognizedToken_0_, token));

                    List<BaseLib.Span> parameters = new List<BaseLib.Span>();
                    STParser.ExtractArrayParameters(token, ',', pos + 1, match_pos - 1, parameters);
                    if (parameters.Any())
                    {
                        // Any failure while building the index expressions is reported as an
                        // unrecognized-token error for the whole token, and the original exception
                        // is dropped.
                        try
                        {
                            indecesProvider = CreateArrayIndexProviders(parameters, token);
                        }
                        catch (Exception)
                        {
                            throw new ArgumentException(string.Format(Properties.Localizable.StrUnrecognizedToken_0_, token));
                        }
                        
                        // arrayName is the text before the '[' and is used only in the error
                        // message.
                        string arrayName = token.Substring(0, pos);
                        if (indecesProvider != null)
                        {
                            path.Add(new ProcessVariablePathElement() { ArrayIndeces = indecesProvider });
                        }
                        else
                        {
                            throw new ApplicationException(string.Format(Properties.Localizable.StrUnsupportedArrayIndecesExpression_0_, arrayName));
                        }                            
                        ProcessComplexToken(token, match_pos + 1, path);
                        return;
                    }
                    // Reached when no parameters were extracted between the brackets, as with
                    // "a[]".
                    throw new ApplicationException(string.Format(Properties.Localizable.StrEmptyArrayIndecesExpression_0_, token));
                }

                ProcessComplexToken(token, pos + 1, path);
            }
            else
            {
                var lastElem = new ProcessVariablePathElement() { Name = token.Substring(offset) };
                path.Add(lastElem);
            }
        }

        /// <summary>
        /// Operand callback used by the expression builders. A blank token returns null. Otherwise
        /// _requestedVariables must hold a frame, because Peek on an empty stack throws. When the
        /// factory returns no variable, the token is rejected with an ArgumentException.
        /// </summary>
        public IValueProvider CreateProvider(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return null;

            var variables = _requestedVariables.Peek();
            var paths = new List<ProcessVariablePathElement>();
            //Do a split on each part of the ComplexToken and build a path of elements 
            ProcessComplexToken(token, 0, paths);

            IProcessVariable variable = _variableFactory.CreateVariableFor(paths);

            if (variable != null)
            {
                // Recording the variable in the current frame is how the caller of
                // RequestVariables learns which variables the built expression reads.
                variables.requestedVariables.Add(variable);
                return new ProcessVariableValueProvider(variable);
            }
            throw new ArgumentException(string.Format(Properties.Localizable.StrUnrecognizedToken_0_, token));
        }
    }
}
