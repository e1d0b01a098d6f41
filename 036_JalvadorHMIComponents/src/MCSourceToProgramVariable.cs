/*
 * Binds a UI element to a variable inside a named controller program, optionally to one element of
 * an array, in a given process and at a given bit. The same state (program, variable, indices,
 * process number, bit) is rendered three ways: the binding string PROGRAM:var(i,j):prog:proc, a
 * display string, and BASIC LOOKUP(...) expressions for read, write and toggle built by
 * ToLOOKUP_ExecString. CreateFromTGDBinding parses the binding string and CreateFromExpression
 * parses LOOKUP reads. The Construct...Regex helpers build patterns for writes in an older form
 * with a type code and a newer assignment form. ValidateNodeData asks the controller whether the
 * program, process, variable and indices exist, and copies the variable's type into ValueType; the
 * value-type properties combine that type with whether indices are set.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;

using Jalvador.TGDLib;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.HMIComponents
{
    public class MCSourceToProgramVariable : MCSourceBase
    {
        #region Data
        private string _programName;

        bool _hasValidProgramName;

        private string _variableName;

        bool _hasValidVariableName;

        /// <summary>
        /// Null means the whole variable is addressed; otherwise there is one index per visible
        /// dimension, which turns an array variable into a scalar element.
        /// </summary>
        private int[] _arrayIndex;

        bool _hasValidArrayIndex;

        /// <summary>
        /// True selects the assignment form LOOKUP(...)=value for writes; false selects the form
        /// with a write type code and the value passed as an argument.
        /// </summary>
        bool _useAssignmentForWrite = true;

        bool _hasValidProcessNumber;

        /// <summary>
        /// A process number equal to this adds no PROC(...) suffix and passes validation without
        /// asking the controller.
        /// </summary>
        public const int DefaultProcessID = -1;

        #endregion

        #region Constructors

        public MCSourceToProgramVariable()
        {
        }

        #endregion

        #region Properties

        public string ProgramName
        {
            get
            {
                return _programName;
            }

            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    NotifyPropertyChanged("ProgramName");
                    FireValidationEvent();
                }

                
            }
        }

        public bool HasValidProgramName
        {
            get
            {
                return _hasValidProgramName;
            }
            set
            {
                if (_hasValidProgramName != value)
                {
                    _hasValidProgramName = value;
                    NotifyPropertyChanged("HasValidProgramName");
                }
            }
        }

        public string VariableName
        {
            get
            {
                return _variableName;
            }

            set
            {
                if (_variableName != value)
                {
                    _variableName = value;
                    NotifyPropertyChanged("VariableName");
                    FireValidationEvent();
                }
            }
        }

        public bool HasValidVariableName
        {
            get
            {
                return _hasValidVariableName;
            }
            set
            {
                if (_hasValidVariableName != value)
                {
                    _hasValidVariableName = value;
                    NotifyPropertyChanged("HasValidVariableName");
                }
            }
        }

        public bool UseAssignmentForWrite
        {
            get
            {
                return _useAssignmentForWrite;
            }

            set
            {
                if (_useAssignmentForWrite != value)
                {
                    _useAssignmentForWrite = value;
                    NotifyPropertyChanged("UseAssignmentForWrite");
                }
            }
        }

        public override bool CanSetBit
        {
            get
            {
                // Bits can only be addressed on numeric values, which includes a single indexed
                // element of a numeric array.
                return IsNumericValueType;
            }
        }

        public override bool IsArrayValueType
        {
            get
            {
                return base.IsArrayValueType && (_arrayIndex == null); // _arrayIndex != null means indexed access, a scalar value
            }
        }

        public override bool IsStringValueType
        {
            get
            {
                // An indexed element of a string array is itself a string.
                return base.IsStringValueType || ((ValueType == (VariableType._F_Array | VariableType.String)) && (_arrayIndex != null));
            }
        }

        public override bool IsNumericValueType
        {
            get
            {
                // An indexed element of a numeric array, or of an array typed both numeric and
                // string, counts as numeric.
                return base.IsNumericValueType || ((ValueType == (VariableType._F_Array | VariableType.Numeric) || ValueType == (VariableType._F_Array | VariableType.Numeric | VariableType.String)) && (_arrayIndex != null));
            }
        }

        /// <summary>
        /// With indexedAccess true, the indices are sized from the variable's dimensions; with
        /// false, or with a null variable, ArrayIndex is cleared so the whole variable is
        /// addressed.
        /// </summary>
        public void SetVariable(VariableEntry var, bool indexedAccess)
        {
            if (var == null)
            {
                VariableName = null;
                ArrayIndex = null;
            }
            else
            {
                VariableName = var.name;
                InitArrayIndexing(indexedAccess ? var : null);
            }
        }

        public int[] ArrayIndex
        {
            get
            {
                return _arrayIndex;
            }

            set
            {
                // Array references are compared, so assigning a new array with the same contents
                // still raises the notifications and validation.
                if (_arrayIndex != value)
                {
                    _arrayIndex = value;
                    NotifyPropertyChanged("ArrayIndex");
                    if (ValueType.HasFlag(VariableType._F_Array))
                    {
                        // update this indirectly dependent property because its value most probably has changed
                        NotifyPropertyChanged("IsArrayValueType");
                    }
                    if (ValueType == (VariableType._F_Array | VariableType.Numeric))
                    {
                        // update this indirectly dependent property because its value most probably has changed
                        NotifyPropertyChanged("IsNumericValueType");
                    }
                    if (ValueType == (VariableType._F_Array | VariableType.String))
                    {
                        // update this indirectly dependent property because its value most probably has changed
                        NotifyPropertyChanged("IsStringValueType");
                    }
                    FireValidationEvent();
                }
            }
        }

        private void InitArrayIndexing(VariableEntry var)
        {
            // A plain string, a variable without dimension data or no variable at all needs no
            // indices.
            if (var == null || var.dimension_size == null || var.type == VariableType.String)
            {
                InitArrayIndexing(0);
                return;
            }
            // For example, a string array with dimensions [10, 20] gets one index, and a
            // one-dimensional string array gets none.
            if (var.type == (VariableType._F_Array | VariableType.String))
                //
                // In SMC the last dimension of a multi-dim string array is regarded a syntactic standard for string
                // length only because all strings in a dapp program are of uniform fixed length.
                // We hide this dimension by decrementing the dimension count here
                InitArrayIndexing(Math.Max(var.dimension_size.Length - 1, 0));
            else
                InitArrayIndexing(var.dimension_size.Length);
        }

        private void InitArrayIndexing(int arrayLength)
        {
            if (arrayLength <= 0)
            {
                ArrayIndex = null;
                return;
            }
            // Existing indices are kept when the dimension count is unchanged, so switching
            // between variables of the same rank keeps the entered values; otherwise a zero-filled
            // array of the new length replaces them.
            if (_arrayIndex == null || arrayLength != _arrayIndex.Length)
            {
                int[] newArray = new int[arrayLength];
                for (int index = 0; index < arrayLength; index++)
                    newArray[index] = 0;
                ArrayIndex = newArray;
            }
        }

        public bool HasValidArrayIndex
        {
            get
            {
                return _hasValidArrayIndex;
            }
            set
            {
                if (_hasValidArrayIndex != value)
                {
                    _hasValidArrayIndex = value;
                    NotifyPropertyChanged("HasValidArrayIndex");
                }
            }
        }

        public int ProcessNumber
        {
            get
            {
                return _processNumber;
            }

            set
            {
                if (_processNumber != value)
                {
                    _processNumber = value;
                    NotifyPropertyChanged("ProcessNumber");
                    FireValidationEvent();
                }
            }
        }

        public bool HasValidProcessNumber
        {
            get
            {
                return _hasValidProcessNumber;
            }
            set
            {
                if (_hasValidProcessNumber != value)
                {
                    _hasValidProcessNumber = value;
                    NotifyPropertyChanged("HasValidProcessNumber");
                }
            }
        }


        public override string TGDString
        {
            get
            {
                if (HasBitNumber)
                {
                    return ToExecRead();
                }
                else
                {
                    // Example: variable pos, indices {1,2}, program MAIN and process -1 give
                    // PROGRAM:pos(1,2):MAIN:-1, which the parser regex reads back because it
                    // accepts a negative process number. With a bit number the LOOKUP read
                    // expression is stored instead, since this form has no bit field.
                    string variableName = GetIndexedName(_variableName, false, _arrayIndex);
                    return string.Format("PROGRAM:{0}:{1}:{2}", variableName, _programName, _processNumber);
                }
            }
        }

        public override string UIString
        {
            get
            {
                string varIdent = GetIndexedName(_variableName, false, _arrayIndex);
                // The four formats decide whether the bit and the process number appear; e.g.
                // pos(1,2) with bit 3, program MAIN and process 2 gives pos(1,2).3, then the
                // localized Str_in text, then MAIN,2.
                return string.Format(_processNumber != -1 ? (HasBitNumber ? "{0}.{1} {2} {3},{4}" : "{0} {2} {3},{4}") : (HasBitNumber ? "{0}.{1} {2} {3}" : "{0} {2} {3}"),
                    varIdent, _bitNumber, Properties.Localizable.Str_in, _programName, _processNumber);
            }
        }

        public override string ToExecRead()
        {
            // Reads use type code 3 for numeric values and 5 otherwise, and allow the bit suffix,
            // e.g. LOOKUP("MAIN","pos(1,2)",3) PROC(2).4.
            return ToLOOKUP_ExecString(IsNumericValueType ? FormatLOOKUP.NumericRead : FormatLOOKUP.StringRead, null, /*append bit*/ true);
        }

        public override string ToExecWrite(string value)
        {
            // For a bit write, the read expression is built without the bit suffix and passed with
            // the new value to ConstructWriteExpressionForPerBitSet; its result becomes the value
            // written to the whole variable.
            if (IsNumericValueType)
                return ToLOOKUP_ExecString(UseAssignmentForWrite ? FormatLOOKUP.Default : FormatLOOKUP.NumericWrite, HasBitNumber ? ConstructWriteExpressionForPerBitSet(ToLOOKUP_ExecString(FormatLOOKUP.NumericRead, null, false), value) : value, /*append bit*/ false);
            else if (IsStringValueType)
                return ToLOOKUP_ExecString(UseAssignmentForWrite ? FormatLOOKUP.Default : FormatLOOKUP.StringWrite, value, /*append bit*/ false);
            // Any other value type is written in the assignment form regardless of
            // UseAssignmentForWrite.
            return ToLOOKUP_ExecString(FormatLOOKUP.Default, value, /*append bit*/ false);
        }

        public override string ToToggleExpression()
        {
            if (IsNumericValueType)
            {
                // A bit is flipped by XOR with a shifted mask, e.g. bit 2 writes (read XOR
                // (1<<2)); without a bit, the written value is the comparison of the current value
                // with 0.
                if (HasBitNumber)
                    return ToLOOKUP_ExecString(UseAssignmentForWrite ? FormatLOOKUP.Default : FormatLOOKUP.NumericWrite, string.Format("({0} XOR (1<<{1}))", ToLOOKUP_ExecString(FormatLOOKUP.NumericRead, null, false), BitNumber), /*append bit*/ false);
                else
                    return ToLOOKUP_ExecString(UseAssignmentForWrite ? FormatLOOKUP.Default : FormatLOOKUP.NumericWrite, string.Format("({0}=0)", ToLOOKUP_ExecString(FormatLOOKUP.NumericRead, null, false)), /*append bit*/ false);
            }
            // not applicable
            return string.Empty;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Examples: ("pos", false, {1,2}) gives pos(1,2), and with addSpaceChar it gives pos
        /// (1,2); null indices return the name unchanged, and an empty array gives pos().
        /// </summary>
        public static string GetIndexedName(string name, bool addSpaceChar, int[] indices)
        {
            if (indices == null)
                return name;
            if (indices.Length == 1)
                return string.Format(addSpaceChar ? "{0} ({1})" : "{0}({1})", name, (int)indices[0]);
            return string.Format(addSpaceChar ? "{0} ({1})" : "{0}({1})", name, ArrayToString(indices, DefaultElementSeparator[0]));
        }

        /// <summary>
        /// Values are joined without padding, e.g. {3,0,7} with ',' gives 3,0,7; null gives null
        /// and an empty array gives an empty string.
        /// </summary>
        public static string ArrayToString(int[] array, char separatorChar)
        {
            if (array == null)
                return null;
            if (array.Length == 0)
                return string.Empty;
            if (array.Length == 1)
                return ((int)array[0]).ToString();
            StringBuilder sb = new StringBuilder(8);
            sb.Append(((int)array[0]).ToString());
            for (int ix = 1; ix < array.Length; ix++)
            {
                sb.Append(separatorChar);
                sb.Append(((int)array[ix]).ToString());
            }
            return sb.ToString();
        }

        public static int[] StringToArray(string val, char[] separatorChar)
        {
            if (val == null || val.Length == 0)
                return null;
            // A null separator or a single whitespace separator splits on runs of whitespace and
            // drops empty pieces; other separators keep empty pieces, which then fail to parse.
            StringSplitOptions options = (separatorChar == null || (separatorChar.Length == 1 && Char.IsWhiteSpace(separatorChar[0])) ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            string[] val_array = val.Split(separatorChar, options);
            if (val_array.Length == 0)
                return null;
            int[] intArray = new int[val_array.Length];
            for (int ix = 0; ix < val_array.Length; ix++)
            {
                int n;
                // Int32.TryParse accepts surrounding whitespace, so " 1, 2 " gives {1,2}; a single
                // piece that is not an int, such as a number too large for int, makes the whole
                // result null.
                if (!Int32.TryParse(val_array[ix], out n))
                    return null;
                intArray[ix] = (int)n;
            }
            return intArray;
        }

        /// <summary>
        /// The numeric values are the type codes placed in LOOKUP's third argument; Default adds no
        /// code and means either a plain read or the assignment form for writes.
        /// </summary>
        public enum FormatLOOKUP : int
        {
            Default = -1,
            NumericRead = 3,
            NumericWrite = 4,
            StringRead = 5,
            StringWrite = 6,
        };

        public string ToLOOKUP_ExecString(FormatLOOKUP format, string value = null, bool append_bit = false)
        {
            // Example with program MAIN, variable pos, indices {1,2}, process 2: NumericRead with
            // append_bit and bit 4 gives LOOKUP("MAIN","pos(1,2)",3) PROC(2).4, NumericWrite with
            // value 9 gives LOOKUP("MAIN","pos(1,2)",4,9) PROC(2), and Default with value 9 gives
            // LOOKUP("MAIN","pos(1,2)") PROC(2)=9.
            StringBuilder lookupInvocationString = new StringBuilder("LOOKUP(", 96);
            lookupInvocationString.Append("\"");
            lookupInvocationString.Append(_programName);
            lookupInvocationString.Append("\",\"");
            lookupInvocationString.Append(_variableName);
            string index = ArrayToString(_arrayIndex, DefaultElementSeparator[0]);
            if (!String.IsNullOrEmpty(index))
            {
                lookupInvocationString.Append('(');
                lookupInvocationString.Append(index);
                lookupInvocationString.Append(')');
            }
            lookupInvocationString.Append("\"");
            if (format != FormatLOOKUP.Default)
            {
                lookupInvocationString.Append(',');
                lookupInvocationString.Append((int)format);
            }
            // The value goes inside the parentheses only for the two write codes; for Default it
            // follows the closing parenthesis and any PROC suffix.
            if (format == FormatLOOKUP.NumericWrite || format == FormatLOOKUP.StringWrite)
            {
                lookupInvocationString.Append(',');
                lookupInvocationString.Append(value);
            }
            lookupInvocationString.Append(')');
            if (_processNumber != DefaultProcessID)
            {
                lookupInvocationString.Append(" PROC(");
                lookupInvocationString.Append(_processNumber);
                lookupInvocationString.Append(')');
            }
            // The bit suffix is appended only to numeric reads, and only when the caller asks, so
            // write and toggle code can reuse the read expression without it.
            if (append_bit && HasBitNumber && format == FormatLOOKUP.NumericRead)
            {
                lookupInvocationString.Append('.');
                lookupInvocationString.Append(_bitNumber);
            }
            // A null or empty value leaves a Default expression as a plain read.
            if (format == FormatLOOKUP.Default && !String.IsNullOrEmpty(value))
            {
                lookupInvocationString.Append('=');
                lookupInvocationString.Append(value);
            }
            return lookupInvocationString.ToString();
        }

        #endregion


        #region Implementation of MCSourceBase

        /// <summary>
        /// Checks run in the order program, process, variable, indices. The variable check needs a
        /// valid program, and only when the variable exists is ValueType copied from the
        /// controller's entry and the indices checked against its dimensions. Errors are added for
        /// a bad program, process or variable, but the variable error is skipped when the program
        /// is already missing.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            bool noError = true;
            HasValidProgramName = validator.MC.HasProgram(ProgramName);
            if (!HasValidProgramName)
            {
                AddError(string.Format(Properties.Localizable.StrMissingOrUncompiledProgramX, String.IsNullOrEmpty(ProgramName) ? Properties.Localizable.Str_Unspecified_ : ProgramName));
                noError = false;
            }
            HasValidProcessNumber = (ProcessNumber == DefaultProcessID) || validator.MC.IsProcessIDValid(ProcessNumber);
            if (!HasValidProcessNumber)
            {
                AddError(string.Format(Properties.Localizable.StrInvalidProcessNumberX, ProcessNumber));
                noError = false;
            }
            HasValidVariableName = HasValidProgramName && validator.MC.HasVariable(ProgramName, VariableName);
            if (HasValidVariableName)
            {
                string fileName = String.Empty;
                VariableEntry var = validator.MC.GetProgramVariable(ProgramName, VariableName, out fileName);
                if (var != null)
                {
                    HasValidValueType = true;
                    // ValueType is set before the index check; when indices are present it decides
                    // IsNumericValueType and IsStringValueType, which ToExecRead and ToExecWrite
                    // depend on.
                    ValueType = var.type;
                    int faultyDim;
                    // No indices is accepted here; otherwise the variable entry checks the indices
                    // against its dimensions.
                    HasValidArrayIndex = (_arrayIndex == null) || (var.CheckVarIndexValidity(_arrayIndex, out faultyDim));
                }
                else
                {
                    HasValidValueType = false;
                    HasValidArrayIndex = false;
                }
            }
            else
            {
                HasValidValueType = false;
                if (HasValidProgramName)
                {
                    AddError(string.Format(Properties.Localizable.StrInvalidProgramVariableX, String.IsNullOrEmpty(VariableName) ? Properties.Localizable.Str_Unspecified_ : VariableName));
                    noError = false;
                }
            }
            // An index outside the variable's dimensions makes the result false through
            // HasValidArrayIndex.
            return noError && HasValidProgramName && HasValidProcessNumber && HasValidVariableName && HasValidArrayIndex;
        }

        #endregion



        #region Attribute serialization and deserialization via parsing

        public override bool IsEditable => true;

        private int _processNumber = DefaultProcessID;

        public static readonly char[] DefaultElementSeparator = new char[] { ',' };

        /// <summary>
        /// The binding form is PROGRAM:var[(i,j,...)]:prog:[proc], with $ allowed in the variable
        /// name, e.g. PROGRAM:pos(1, 2):MAIN:-1; an empty process field is accepted.
        /// </summary>
        private static Regex _regexMCSourceParser = new Regex(@"^PROGRAM:(?'var'[\w\$]+)(?:\((?'index'\s*\d+\s*(,\s*\d+\s*)*)\))?:(?'prog'\w+):(?'proc'-?\d+)?$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// The read form is anchored at the start position by \G:
        /// LOOKUP("prog","var[(i,...)]"[,3|5]) with optional PROC(n) and .bit, running to the end
        /// of input. The variable must start with a letter, and only the read type codes 3 and 5
        /// are accepted.
        /// </summary>
        private static Regex _regexExecSourceParser = new Regex(@"\G\s*LOOKUP\s*\(\s*""(?'prog'\w+)""\s*,\s*""(?'varfull'(?'var'[a-z]\w*)(?:\((?'index'\s*\d+\s*(?:,\s*\d+\s*)*)\))?)""\s*(?:,\s*(?'vartype'[35])\s*)?\)(?:\s*PROC\s*\(\s*(?'proc'\d+)\s*\))?(?:\s*\.\s*(?'bit'\d+))?\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);


        #region Serialization (UI to TGD bindings)
        // --> see base class
        #endregion Serialization (UI to TGD bindings)

        #region Deserialization (TGD to UI bindings)

        new public static MCSourceBase CreateFromTGDBinding (string mcSource)
        {
            Match match = _regexMCSourceParser.Match(mcSource); 
            if (!match.Success)
                return null;

            MCSourceToProgramVariable pbs = new MCSourceToProgramVariable();
            pbs.VariableName = match.Groups["var"].Value;
            pbs.ProgramName = match.Groups["prog"].Value;
            if (match.Groups["index"].Success)
            {
                // The regex admits arbitrarily long digit runs, so an index beyond int range comes
                // back null here and raises an ApplicationException that carries the whole source.
                int[] intArray = StringToArray(match.Groups["index"].Value, DefaultElementSeparator);
                if (intArray == null)
                    throw new ApplicationException(Properties.Localizable.StrUnknownVariableIndexingSyntax + mcSource);
                pbs.ArrayIndex = intArray;
            }
            // An empty process field, which the regex allows, leaves the default -1.
            if (match.Groups["proc"].Success)
                pbs.ProcessNumber = int.Parse(match.Groups["proc"].Value);
            else
                pbs.ProcessNumber = DefaultProcessID;

            return pbs;
        }


        /// <summary>
        /// Old write form with the type code and value as arguments,
        /// LOOKUP("prog","var",code,value) PROC(n); {0} and {1} are regex fragments for the code
        /// and the value.
        /// </summary>
        const string _formatStringOldWriteLOOKUPRegex = @"\G\s*LOOKUP\s*\(\s*""(?'prog'\w+)""\s*,\s*""(?'varfull'(?'var'[a-z]\w*)(?:\((?'index'\s*\d+\s*(?:,\s*\d+\s*)*)\))?)""\s*,\s*(?'vartype'{0})\s*,\s*{1}\s*\)(?:\s*PROC\s*\(\s*(?'proc'\d+)\s*\))?\s*$";

        /// <summary>
        /// New write form as an assignment, LOOKUP("prog","var") PROC(n) = value; {0} is the value
        /// fragment.
        /// </summary>
        const string _formatStringNewWriteLOOKUPRegex = @"\G\s*LOOKUP\s*\(\s*""(?'prog'\w+)""\s*,\s*""(?'varfull'(?'var'[a-z]\w*)(?:\((?'index'\s*\d+\s*(?:,\s*\d+\s*)*)\))?)""\s*\)(?:\s*PROC\s*\(\s*(?'proc'\d+)\s*\))?\s*=\s*(?:{0})\s*$";


        /// <summary>
        /// A null or empty type pattern selects the new assignment form, and a non-empty one
        /// selects the old form; neither accepts a bit suffix on the written variable.
        /// </summary>
        public static Regex ConstructWriteLOOKUPParserRegex(string writeValueTypeRegex, string valueRegex)
        {
            return new Regex(
                string.IsNullOrEmpty(writeValueTypeRegex) ? 
                string.Format(_formatStringNewWriteLOOKUPRegex, valueRegex) :
                string.Format(_formatStringOldWriteLOOKUPRegex, writeValueTypeRegex, valueRegex),
                 RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The back-references \k'prog' and \k'varfull' make this match an inner read of the same
        /// program and the same full variable text as the outer write, so it only works inside a
        /// pattern that defines those groups first; the inner PROC and bit are captured as procr
        /// and bitr.
        /// </summary>
        const string _formatStringLOOKUPBackRef = @"\s*LOOKUP\s*\(\s*""\k'prog'""\s*,\s*""\k'varfull'""\s*,\s*{0}\s*\)(?:\s*PROC\s*\(\s*(?'procr'\d+)\s*\))?(?:\s*\.\s*(?'bitr'\d+))?\s*";
        public static Regex ConstructLOOKUPParserWithBackRefRegex(string writeValueTypeRegex, string formatStringValueWithBackRefRegex, string readValueFormatRegex)
        {
            string valueRegex = string.Format(_formatStringLOOKUPBackRef, readValueFormatRegex);
            // formatStringValueWithBackRefRegex is used as a format string with the read pattern
            // at {0}, so any literal braces it needs as regex quantifiers must be doubled. The
            // result, for example a (read XOR (1<<n)) shape, becomes the value pattern of the
            // write regex.
            string readRegex = string.Format(formatStringValueWithBackRefRegex, valueRegex);
            return ConstructWriteLOOKUPParserRegex(writeValueTypeRegex, readRegex);
        }

        public static bool CheckIfProcSuffixMatches(Match m)
        {
            Group procrGroup = m.Groups["procr"]; // the 'procr' group is defined in _formatStringLOOKUPBackRef 
            Group procGroup = m.Groups["proc"]; // the 'proc' group is defined in _formatString(New|Old)WriteLOOKUPRegex
            // True only when both PROC suffixes are absent, or both are present with the same
            // digits, e.g. PROC(2) outside and PROC(2) inside.
            return !procGroup.Success && !procrGroup.Success || (procGroup.Success && procGroup.Success && procGroup.Value == procrGroup.Value);
        }

        new public static MCSourceBase CreateFromExpression(string s, int start)
        {
            // The \G in the pattern makes the match start exactly at start.
            return CreateFromExpression(_regexExecSourceParser.Match(s, start));
        }

        /// <summary>
        /// Matches from the write regexes built above are accepted too, as long as they define prog
        /// and varfull.
        /// </summary>
        new public static MCSourceBase CreateFromExpression(Match m)
        {
            if (m == null || !m.Success)
                return null;

            Group progGroup = m.Groups["prog"];
            if (!progGroup.Success)
                return null;
            if (!m.Groups["varfull"].Success)
                return null;

            MCSourceToProgramVariable pbs = new MCSourceToProgramVariable();
            pbs.ProgramName = progGroup.Value;
            pbs.VariableName = m.Groups["var"].Value;
            Group indexGroup = m.Groups["index"];
            if (indexGroup.Success)
            {
                int[] intArray = StringToArray(indexGroup.Value, DefaultElementSeparator);
                if (intArray == null)
                    throw new ApplicationException(Properties.Localizable.StrUnknownVariableIndexingSyntax + indexGroup.Value);
                pbs.ArrayIndex = intArray;
            }
            Group procGroup = m.Groups["proc"];
            if (procGroup.Success)
                pbs.ProcessNumber = int.Parse(procGroup.Value);
            else
                pbs.ProcessNumber = DefaultProcessID;
            // Unlike a missing process number, which becomes DefaultProcessID, a missing bit is
            // stored explicitly as -1.
            Group bitGroup = m.Groups["bit"];
            if (bitGroup.Success)
                pbs.BitNumber = int.Parse(bitGroup.Value);
            else
                pbs.BitNumber = -1;
            Group vartypeGroup = m.Groups["vartype"];
            if (vartypeGroup.Success)
            {
                // A type code means the expression used the old argument form, so writes keep that
                // form; 3 maps to Numeric and 5 to String, and any other code leaves ValueType as
                // it was.
                pbs.UseAssignmentForWrite = false;
                string varTypeString = vartypeGroup.Value;
                if (varTypeString == "3")
                    pbs.ValueType = VariableType.Numeric;
                else if (varTypeString == "5")
                    pbs.ValueType = VariableType.String;
            }

            return pbs;
        }
        #endregion Deserialization (TGD to UI bindings)

        #endregion Attribute deserialization
    }
}
