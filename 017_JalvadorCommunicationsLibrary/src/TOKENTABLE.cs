using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// TOKENTABLE Command Wrapper Class.
    /// </summary>
    /// <remarks>This object wraps error reporting</remarks>
    public class TOKENTABLE : Command
    {
        #region Raw TOKEN TABLE

        /// <summary>
        /// Query the controller to return the raw token table.
        /// </summary>
        /// <param name="commandQueue">Queue command will be interfaced through</param>
        /// <param name="tokenTable">tokens returned from motion controller</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if token recieved, false if failed</returns>
        public static bool ExecuteGetRaw(CommandQueue commandQueue, out string tokenTable, ICommunicationsContext context)
        {
            // Sends the bare command with no argument, so the reply is the whole table, starting
            // with a [TOKENTABLE] header line and ending at an [EOT] line, which Tokenize expects.
            return TOKENTABLE.Execute(commandQueue, "TOKENTABLE", out tokenTable, context);
        }

        /// <summary>
        /// Query the controller to return partial token table using argument. A valid
        /// argument can be used to identify ID, Type, and Name ranges
        /// </summary>
        /// <param name="commandQueue">Queue command will be interfaced through</param>
        /// <param name="argument">Argument string which contains valid combontion of comparisions</param>
        /// <param name="tokenTable">token returned from motion controller</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if token recieved, false if failed</returns>
        public static bool ExecuteGetRaw(CommandQueue commandQueue, string argument, out string tokenTable, ICommunicationsContext context)
        {
            // The argument is placed between the brackets exactly as given, with no escaping or
            // checking, so the caller must supply a string the controller accepts.
            return TOKENTABLE.Execute(commandQueue, String.Format("TOKENTABLE({0})", argument), out tokenTable, context);
        }

        /// <summary>
        /// Query the controller to return the raw token table CRC.
        /// </summary>
        /// <param name="commandQueue">Queue command will be interfaced through</param>
        /// <param name="crc">CRC.</param>
        /// <param name="context">Error handling context. It is not modified will casting error would occur</param>
        /// <returns>true if token recieved, false if failed</returns>
        public static bool ExecuteGetCrc(CommandQueue commandQueue, out uint crc, ICommunicationsContext context)
        {
            // Zero is also what a failed parse leaves behind, so callers must check the return
            // value rather than treat zero as a real CRC.
            crc = 0;
            string token = String.Empty;
            if (!TOKENTABLE.Execute(commandQueue, "TOKENTABLE(2)", out token, context))
            {
                return false;
            }
            // UInt32.TryParse with the current culture rejects a sign, a decimal point or a value
            // above 4294967295, and any of these makes the call fail without adding an error to
            // the context.
            if (!UInt32.TryParse(token, out crc))
            {
                return false;
            }
            return true;
        }

        #endregion
        #region Tokenization Building

        /// <summary>
        /// The declaration order sets the stored values, Normal = 0 up to Constant = 4; the
        /// one-letter codes in the table text are mapped to these in ParseLine, not read from the
        /// numbers.
        /// </summary>
        public enum TokenType_t : ushort
        {
            Normal,
            Special,
            SystemVariable,
            TokenModifier,
            Constant,
            // the editors' names, by the table letters: C function, S keyword, M operator, T type
            Function = Normal,
            Keyword = Special,
            Operator = TokenModifier,
            Type = Constant,
            // the IEC ST editor's name for a variable token (table letter V)
            tt_var = SystemVariable
        }

        /// <summary>
        /// Base for every parsed entry. The fields are readonly, so an entry cannot change once it
        /// has been built from its table line.
        /// </summary>
        public class TokenBase_t
        {
            /// <summary>
            /// Identifies what token this table entry represents
            /// </summary>
            public readonly TokenType_t _type;

            /// <summary>
            /// Token's unique identifier
            /// </summary>
            public readonly uint _id;

            /// <summary>
            /// Base token's unique, human-readable name 
            /// </summary>
            public readonly string _name;

            protected TokenBase_t(TokenType_t type, uint id, string name)
            {
                _type = type;
                _id = id;
                _name = name;
            }

            /// <summary>
            /// A null or empty flag string counts as "flag absent", so a record without flags gets
            /// false for every flag property instead of throwing.
            /// </summary>
            protected static bool FlagsContain(string flags, char flag)
            {
                return !String.IsNullOrEmpty(flags) && flags.Contains(flag);
            }
        }
        /* This regular expression is used to extract the token values from a single line in
         * the token table.  The pattern is as follows:
         * 1. The first character must be a single upper-case character which represents the type of token (as defined above).
         * 2. The next section is any number of digits which is the id
         * 3. The next section is any number of non-comma characters which defines the name of the token.
         * The remainder of the line is optional and is one of:
         * 4. a comma followed by a signed decimal value that represents the constant value, or
         * 5. one or more comma-prefixed integer parameters, optionally followed by a bracketed,
         *    comma-separated list of array dimensions and then a set of lower-case flags in angle brackets.
        */

        /// <summary>
        /// Regular expression describing a single entry in the token table
        /// </summary>
        private static Regex _rx = new Regex("(?'type'[A-Z])(?'id'\\d+)(?'name'[^,]+)((,(?'value'-?\\d+\\.\\d+))|((,(?'params'\\d+))+(?<array>\\([\\d,]*\\))?(<(?'flags'[a-z]+)>)?)?)?",
            RegexOptions.Compiled);

        /// <summary>
        /// Capture a single normal token
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("C:{_name}")]
        public class TokenNormal_t : TokenBase_t
        {
            /// <summary>
            /// The six numbers are kept in the order they appear in a 'C' record, so ParseLine must
            /// pass the captures in this same order.
            /// </summary>
            public readonly uint _minQuoted;
            public readonly uint _maxQuoted;
            public readonly uint _minNumeric;
            public readonly uint _maxNumeric;
            public readonly uint _modifierSet;
            public readonly uint _exception;

            public readonly string _flags;
            public readonly bool _isCommand;
            public readonly bool _isOperator;
            public readonly bool _isFunction;
            public readonly bool _hasBrackets;
            public readonly bool _isRunTime;
            public readonly bool _isAvailableToOCX;

            /// <summary>
            /// Flags are matched by single lower-case letters anywhere in the string, so "cf" sets
            /// both _isCommand and _isFunction; the order of letters and any repeats make no
            /// difference.
            /// </summary>
            public TokenNormal_t(uint id, string name, uint minQuoted, uint maxQuoted, uint minNumeric, uint maxNumeric, uint modifierSet, uint exception, string flags)
                : base(TokenType_t.Normal, id, name)
            {
                this._minQuoted = minQuoted;
                this._maxQuoted = maxQuoted;
                this._minNumeric = minNumeric;
                this._maxNumeric = maxNumeric;
                this._modifierSet = modifierSet;
                this._exception = exception;

                this._flags = flags;
                this._isCommand = TokenBase_t.FlagsContain(this._flags, 'c');
                this._isOperator = TokenBase_t.FlagsContain(this._flags, 'o');
                this._isFunction = TokenBase_t.FlagsContain(this._flags, 'f');
                this._hasBrackets = TokenBase_t.FlagsContain(this._flags, 'b');
                this._isRunTime = TokenBase_t.FlagsContain(this._flags, 'r');
                this._isAvailableToOCX = TokenBase_t.FlagsContain(this._flags, 'e');
            }
        }

        /// <summary>
        /// Capture a single special token
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("S:{_name}")]
        public class TokenSpecial_t : TokenBase_t
        {
            public TokenSpecial_t(uint id, string name)
                : base(TokenType_t.Special, id, name)
            {
            }
        }

        /// <summary>
        /// Capture a single system variable token
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("V:{_name}")]
        public class TokenSystemVariable_t : TokenBase_t
        {
            /// <summary>
            /// _arrayDimensions can be null: ParseLine passes null both when the record has no
            /// bracket list and when the brackets are empty, as in "()".
            /// </summary>
            public readonly uint _modifierSet;

            public readonly string _flags;
            public readonly bool _isWritable;
            public readonly bool _isDisabled;
            public readonly bool _isAvailableToOCX;
            public readonly bool _isAvailableToMC_CONFIG;
            public readonly bool _isScopeVariable;

            public readonly uint[] _arrayDimensions;

            public TokenSystemVariable_t(uint id, string name, uint modifierSet, string flags, uint[] arrayDimensions)
                : base(TokenType_t.SystemVariable, id, name)
            {
                this._modifierSet = modifierSet;

                this._flags = flags;
                this._isWritable = TokenBase_t.FlagsContain(this._flags, 'w');
                this._isDisabled = TokenBase_t.FlagsContain(this._flags, 'd');
                this._isAvailableToOCX = TokenBase_t.FlagsContain(this._flags, 'e');
                this._isAvailableToMC_CONFIG = TokenBase_t.FlagsContain(this._flags, 'm');
                this._isScopeVariable = TokenBase_t.FlagsContain(this._flags, 's');

                this._arrayDimensions = arrayDimensions;
            }
        }

        /// <summary>
        /// Capture a single modifier token
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("M:{_name}")]
        public class TokenModifier_t : TokenBase_t
        {
            public readonly uint _minNumeric;
            public readonly uint _maxNumeric;
            public readonly uint _modifierSet;

            public TokenModifier_t(uint id, string name, uint minNumeric, uint maxNumeric, uint modifierSet)
                : base(TokenType_t.TokenModifier, id, name)
            {
                this._minNumeric = minNumeric;
                this._maxNumeric = maxNumeric;
                this._modifierSet = modifierSet;
            }
        }

        /// <summary>
        /// Capture a single constant token
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("T:{_name}")]
        public class TokenConstant_t : TokenBase_t
        {
            /// <summary>
            /// Parsed with the invariant culture, so a value like "-3.1416" reads the same whatever
            /// the machine's regional settings are.
            /// </summary>
            public readonly double _value;

            public TokenConstant_t(uint id, string name, double value)
                : base(TokenType_t.Constant, id, name)
            {
                this._value = value;
            }
        }


        /// <summary>
        /// Query the controller to return the token table.
        /// </summary>
        /// <param name="commandQueue">Queue command will be interfaced through</param>
        /// <param name="tokens">tokens returned from motion controller</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if token recieved, false if failed</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, List<TokenBase_t> tokens, ICommunicationsContext context)
        {
            string str;
            if (!TOKENTABLE.ExecuteGetRaw(commandQueue, out str, context))
            {
                return false;
            }

            // Tokenize clears the list first, so after a failed fetch the caller's list is left
            // untouched, while a failed parse leaves it holding only the entries that did parse.
            return Tokenize(str, tokens, context);
        }

        /// <summary>
        /// Orchestrate tokenization of the provided string using the provide error
        /// handling context.
        /// </summary>
        /// <param name="tokenTable">Token table to be tokenized</param>
        /// <param name="tokens">Tokens returned from motion controller</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if tokenized successfully</returns>
        public static bool Tokenize(string tokenTable, List<TokenBase_t> tokens, ICommunicationsContext context)
        {
            // null-check the arguments
            {
                // Both arguments are checked before anything else, so a null argument throws
                // instead of being reported through the context.
                if (context == null)
                {
                    throw new ArgumentNullException("context");
                }
                if (tokens == null)
                {
                    throw new ArgumentNullException("tokens");
                }
            }

            // clear out the old data
            tokens.Clear();

            // if we didn't get a token table string, return an error
            if (String.IsNullOrEmpty(tokenTable))
            {
                context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrTNullOrEmptyStringPassed));
                return false;
            }

            // break out token table into lines
            var lines = tokenTable.Split('\r');

            // if the lines indicate an incorrect token table string, return an error
            if (lines.Length < 3 || !lines[0].Contains("[TOKENTABLE]"))
            {
                context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrTTokenTableStringIncorrect));
                return false;
            }

            // for each subsequent line until the EOT tag...
            foreach (var line in lines.Skip(1))
            {
                // abort if we've found the end of the token table
                if (line.Contains("[EOT]"))
                {
                    break;
                }

                // A bad line is logged in the context and skipped rather than ending the parse, so
                // Tokenize can return true while errors are still recorded.
                var token = ParseLine(line, context);
                if (token != null)
                {
                    tokens.Add(token);
                }
            }

            // OK!
            return true;
        }

        /// <summary>
        /// Returns null, after adding an error to the context, for any line it cannot turn into a
        /// token; it only throws when the context is null.
        /// </summary>
        private static TokenBase_t ParseLine(string tokenLine, ICommunicationsContext context)
        {
            // null-check the line to parse and the context
            {
                if (context == null)
                {
                    throw new ArgumentNullException("context");
                }
                if (String.IsNullOrEmpty(tokenLine))
                {
                    context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLNullOrEmptyStringPassed));
                    return null;
                }
            }

            // make sure the line matches what we expect
            if (!_rx.IsMatch(tokenLine))
            {
                context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLFailedToMatchTokenPatternTo_0_, tokenLine)));
                return null;
            }

            // get the matched groups in the expression
            var groups = _rx.Match(tokenLine).Groups;
            // The pattern cannot match without type, id and name, so these three groups always
            // succeed here; the check that follows only guards against the pattern being changed.
            var groupType = groups["type"];  // the type character
            var groupId = groups["id"];  // the id number
            var groupName = groups["name"];  // the name string

            // ensure we captured the expected header information
            if (!groupType.Success || !groupId.Success || !groupName.Success)
            {
                context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLFailedToExtractTypeNameOrIDFrom_0_, tokenLine)));
                return null;
            }

            // grab the header values
            char type = groupType.Value[0];
            // Even though the group matched only digits, a long digit run can still go beyond
            // 4294967295, and then TryParse fails here.
            uint id;
            if (!groupId.Success || !UInt32.TryParse(groupId.Value, out id))
            {
                context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLInvalidTokenIDIn_0_, tokenLine)));
                return null;
            }
            // The name runs up to the first comma, so it can hold spaces, brackets or angle
            // brackets from the line.
            string name = groupName.Value;

            // parse the remaining information based on the token type
            switch (type)
            {
                // A 'C' entry maps to TokenNormal_t and needs six numbers plus a flag list. For
                // example "C12PRINT,0,1,0,8,0,0<cf>" gives minQuoted 0, maxQuoted 1, minNumeric 0,
                // maxNumeric 8, modifierSet 0, exception 0 and flags "cf".
                case 'C':
                    {
                        var groupParams = groups["params"];
                        var groupFlags = groups["flags"];
                        // Extra numbers beyond the sixth are accepted and ignored.
                        if (!groupParams.Success || groupParams.Captures.Count < 6 || !groupFlags.Success)
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLInvalidCRecordIn_0_, tokenLine)));
                            return null;
                        }
                        uint minQuoted, maxQuoted, minNumeric, maxNumeric, modifierSet, exception;
                        if (!UInt32.TryParse(groupParams.Captures[0].Value, out minQuoted) ||
                            !UInt32.TryParse(groupParams.Captures[1].Value, out maxQuoted) ||
                            !UInt32.TryParse(groupParams.Captures[2].Value, out minNumeric) ||
                            !UInt32.TryParse(groupParams.Captures[3].Value, out maxNumeric) ||
                            !UInt32.TryParse(groupParams.Captures[4].Value, out modifierSet) ||
                            !UInt32.TryParse(groupParams.Captures[5].Value, out exception))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLPFailedToParseCRecordIn_0_, tokenLine)));
                            return null;
                        }
                        return new TokenNormal_t(id, name, minQuoted, maxQuoted, minNumeric, maxNumeric, modifierSet, exception, groupFlags.Value);
                    }
                case 'S':
                    {
                        return new TokenSpecial_t(id, name);
                    }
                // A 'V' entry needs at least one number, the modifier set, and a flag list; the
                // bracketed dimensions are optional. For example "V7AXIS_X,3(4,2)<we>" gives
                // modifierSet 3, dimensions {4,2}, and sets writable and OCX.
                case 'V':
                    {
                        var groupParams = groups["params"];
                        var groupFlags = groups["flags"];
                        var groupArray = groups["array"];
                        if (!groupParams.Success || groupParams.Captures.Count < 1 || !groupFlags.Success)
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLInvalidVRecordIn_0_, tokenLine)));
                            return null;
                        }
                        uint modifierSet;
                        if (!UInt32.TryParse(groupParams.Captures[0].Value, out modifierSet))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLPFailedToParseVRecordIn_0_, tokenLine)));
                            return null;
                        }
                        uint[] arrayDimensions = null;
                        if (groupArray.Success)
                        {

                            // Trim strips every leading and trailing bracket, and the blank items
                            // from ",," or "()" are skipped, so "(4,,2)" gives {4,2}.
                            var items = groupArray.Value.Trim(new char[] { '(', ')' }).Split(new char[] { ',' });
                            var numItems = items.Length;
                            var results = new List<uint>();
                            for (uint i = 0; i < numItems; i++)
                            {
                                if (!String.IsNullOrWhiteSpace(items[i]))
                                {
                                    uint q = 0;
                                    if (!UInt32.TryParse(items[i], out q))
                                    {
                                        context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLPFailedToParseVRecordIn_0_, tokenLine)));
                                        return null;
                                    }
                                    results.Add(q);
                                }
                            }
                            // An empty list becomes null rather than a zero-length array, so
                            // consumers test for null only.
                            arrayDimensions = results.Any() ? results.ToArray() : null;
                        }
                        return new TokenSystemVariable_t(id, name, modifierSet, groupFlags.Value, arrayDimensions);
                    }
                // An 'M' entry needs three numbers, in the order minNumeric, maxNumeric,
                // modifierSet; flags are not read.
                case 'M':
                    {
                        var groupParams = groups["params"];
                        if (!groupParams.Success || groupParams.Captures.Count < 3)
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLInvalidMRecordIn_0_, tokenLine)));
                            return null;
                        }
                        uint minNumeric, maxNumeric, modifierSet;
                        if (!UInt32.TryParse(groupParams.Captures[0].Value, out minNumeric) ||
                            !UInt32.TryParse(groupParams.Captures[1].Value, out maxNumeric) ||
                            !UInt32.TryParse(groupParams.Captures[2].Value, out modifierSet))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLPFailedToParseMRecordIn_0_, tokenLine)));
                            return null;
                        }
                        return new TokenModifier_t(id, name, minNumeric, maxNumeric, modifierSet);
                    }
                // A 'T' entry needs a value with a decimal point, as in ",-1.5". A whole number
                // such as ",5" is read by the pattern as params instead, so value fails to match
                // and the entry is rejected.
                case 'T':
                    {
                        double v;
                        var groupValue = groups["value"];
                        if (!groupValue.Success ||
                            !Double.TryParse(groupValue.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrPLInvalidMRecordIn_0_, tokenLine)));
                            return null;
                        }
                        return new TokenConstant_t(id, name, v);
                    }
                // Lower-case letters never match the type group, so this branch is reached only by
                // upper-case letters other than C, S, V, M and T.
                default:
                    {
                        context.Error.Add(new ErrorContext.MinoLinError("TOKENTABLE", -1, String.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLPUnknownRecordIn_0_, tokenLine)));
                        return null;
                    }
            }
        }

        #endregion
    }
}
