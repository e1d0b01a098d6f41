using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public abstract class MCSourceBase : ValidatableNode
    {
        //
        // Properties
        //
        public abstract bool IsEditable { get; }
        public abstract bool CanSetBit { get; }
        public abstract string TGDString { get; }
        public abstract string UIString { get; }

        // returns null if no assignments other than read. Non-null implies "read()->edit()SOURCE->write()" chain
        public abstract string ToExecRead();
        // returns null if no write actions. otherwise, anywhere except the statement level exec declaration, '$' is placeholder for assigned value
        public abstract string ToExecWrite(string value);

        // "toggles" the value. assumed boolean-like name, that is, not strings/arrays not performing any numeric operation on value itself
        public abstract string ToToggleExpression();

        // if true, won't try to read the value
        // NOTE: _modeController's read/write/invalidate all require this to be false
        public bool EditableOnly { get; set; }

        /// <summary>
        /// Accepts one writable target, optionally wrapped in simple arithmetic with numeric
        /// literals on either side. The balancing groups "out", "in", "uie_in" and "uie_out" must
        /// all be empty at the end; the final "(?(out)(?!))" fails any match with an unclosed "(".
        /// </summary>
        static Regex _regexEditable = new Regex(
            @"^\s*" +                                                       // allow leading whitespace
            @"(?:(?<out>\(\s*)?(?:(?:-?\d+(?:\.?\d*)(?:e[+-]?\d+)?)" +      // top-level numeric expressions tend to be upside-down (numeric) conversions, so disallow them
            @"(?<-out>\s*\))?\s*[+\-*/]\s*)?)*" +                           // allow simple "ui +/-/*// ui" math
            @"(?:(?<ui>%(?:[a-z_]\w*)?:?(?:[a-z_]\w*)?\.?(?:[a-z_]\w*)%)" + // "%enum:value%" || "%name:value%" || "%name.%" || "%name.property%"
                                                                            //    don't really need anything other than the '%', but it's best to test for most correct TGD decoration of this text
            @"|(?<uie>(?<uie_out>{)" +                                      // support TGD expressions of the full "{text%...%{text%...}...}" form
            @"(?<uie_in>[\w_.:%]*{)*" +                                     // "{text%...%{text%...}...}"
            @"[\w_.:%]+(?<-uie_in>}[\w_.:%]*)*(?(uie_in)(?!))" +            // "{text%...%{text%...}...}"
            @"(?<-uie_out>}))" +                                            // "{text%...%{text%...}...}"
            
            @"|(?:(?:VR|TABLE|READ_OP|AOUT|LOOKUP|DV_OUT|DV_CONTROLWORD|(?<lf>[a-z_]\w*)" +
            @"|(?:[a-z_]\w*\s+(?:AXIS|SLOT|PORT|PROC)))" +
            @"\s*(?<out>\([^()]*)(?:(?<in>\([^()]*)*(?<-in>\)[^()]*)*)+(?<-out>\))))" + // allow any form of variable/array/function call indexed by any value (string, string concat, uint, many other variations)
            @"(?:\.\d+)?" +                                                 // allow ".N" trailing deference
            @"(?:(?:\s*[+\-*/]\s*(?:(?<out>\(\s*)?" +                       // allow simple "(ui *+/-/*// ui)"
            @"(?:-?\d+(?:\.?\d*)(?:e[+-]?\d+)?))?)*(?<-out>\s*\))?)*" +     // as previously defined
            @"(?(out)(?!))\s*$", // no extra closing parens
             RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns true only when the first statement of the expression matches the editable
        /// pattern. If a validator context is given, the left-most binding must also resolve.
        /// </summary>
        public static bool IsExpressionWritable(string expression, IValidatorContext validatorContext = null)
        {
            bool output = false; // return 'true' if source matches validation regex, and is resolvable

            // PUBLIC API: limit to "first statement if multiple"
            Utilities.SplitExpressionAndComment(expression, 0, out var statement, out _);

            if (!string.IsNullOrEmpty(statement)) // just being nice here
            {
                var match = _regexEditable.Match(statement);
                if (match.Success) // overall assignable
                {
                    output = true;
                    // assignability of UI String is dependent on the UI String having full representation/resolution
                    // however, enum processing imposes a secondary regex, whose failure results in a non-'writable' case,
                    // so we now need to perform that strict validation on our TYPING.UI text here, preferably sans Binding or Context, since this is all design-time
                    if (validatorContext != null)
                    {
                        string source = null;
                        // here, only the 'left-most' binding is processed, since it's a presence-check, returning on first true result
                        if (match.Groups["lf"].Success) // local functions...
                        {
                            source = match.Groups["lf"].Value;
                            // For a local function only the name is checked; the arguments are not
                            // resolved.
                            output = validatorContext.MC.IsLocalFunction(source, true); // ...don't try binding resolution on function or ui string
                        }
                        else
                        {
                            var uiText = match.Groups["ui"].Success ? match.Groups["ui"].Value :
                                        match.Groups["uie"].Success ? match.Groups["uie"].Value :
                                        null;
                        
                            source = uiText; // stash so it's visible below
                            if (!string.IsNullOrWhiteSpace(uiText)) // verified above with success check...
                            {
                                RefSpan refSpan = default;
                                // Writable only if a reference can be found in the UI text; the
                                // span found is not used.
                                output = Utilities.NextReference(source, 0, source.Length, ref refSpan);
                            }
                        }
                    }
                }
            }
            return output;
        }
        //
        // Base Properties
        //
        public VariableType ValueType
        {
            get => _valueType;
            // The derived flags are captured before the change so that change notices go out only
            // for flags whose value actually flipped.
            protected set {
                if (_valueType != value)
                {
                    var v1 = IsArrayValueType;
                    var v2 = IsNumericValueType;
                    var v3 = IsStringValueType;
                    var v4 = HasBitNumber;
                    _valueType = value;
                    NotifyPropertyChanged();
                    if (v1 != IsArrayValueType) { NotifyPropertyChanged(nameof(IsArrayValueType)); }
                    if (v2 != IsNumericValueType) { NotifyPropertyChanged(nameof(IsNumericValueType)); }
                    if (v3 != IsStringValueType) { NotifyPropertyChanged(nameof(IsStringValueType)); }
                    if (v4 != HasBitNumber) { NotifyPropertyChanged(nameof(HasBitNumber)); }
                    // A new value type can change whether the current binding is valid, so
                    // validation is queued after the notices.
                    FireValidationEvent(); // queue possible check of this node
                }
            }
        }
        private VariableType _valueType;

        public bool HasValidValueType
        {
            get => _hasValidValueType;
            set {
                if(_hasValidValueType != value)
                {
                    _hasValidValueType = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool _hasValidValueType;

        public virtual int BitNumber
        {
            get => _bitNumber;
            set {
                if (_bitNumber != value)
                {
                    var v = HasBitNumber;
                    _bitNumber = value;
                    NotifyPropertyChanged();
                    if (v != HasBitNumber) { NotifyPropertyChanged(nameof(HasBitNumber)); }
                }
            }
        }
        /// <summary>
        /// -1 means no bit is selected. HasBitNumber also needs a numeric value type, so a bit
        /// number set on a string or array source is ignored.
        /// </summary>
        protected int _bitNumber = -1; // bit-number > +1 defined on sub-classes that may optionally have bits, to differentiate it from UIValue bit selection
        public bool HasBitNumber => IsNumericValueType && _bitNumber >= 0;

        // the value used to present the UI to the user. may not be valid for editing (restrictions still in effect)
        public virtual bool IsValueValid(IValidatorContext validator, string contextControlName, string value)
        {
            // Arrays are never valid for direct value entry, whatever the text is.
            if (!IsValid || !HasValidValueType || value == null)
                return false;
            if (IsArrayValueType)
                return false;
            if (IsStringValueType) // NOTE: !IsArrayValueType check above, always true
            {
                // we don't bother to check for &q" not certain we should, in the "valid" scheme
                // the validation scheme is valid in all other contexts, however, so say so
                return true;
            }
            else if (IsNumericValueType)
            {
                // A numeric source with a bit only takes boolean-like text. Case and surrounding
                // spaces are ignored, so " on " is accepted and "2" is not.
                if (HasBitNumber)
                {
                    // only values supported *for write* are the canonical zero and one cases
                    var t = value.Trim().ToUpperInvariant();
                    switch(t)
                    {
                        case "0":
                        case "1":
                        case "TRUE":
                        case "FALSE":
                        case "ON":
                        case "OFF":
                            return true;
                    }
                    return false;
                }
                else
                {
                    // Without a bit, the whole text must be detected as one numeric constant.
                    return Serializers.IsNumeric(Serializers.DetectConst(value, 0, value.Length));
                }
            }
            return false;
        }
        public virtual string UIStringWrite => UIString; // attempts to write the value may fail if _isEditable is false
        //
        // Helper Methods
        //
        protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.NotifyPropertyChanged(propertyName);
            // Any other property change can alter the generated strings, so the three string
            // properties are re-announced. Changes to those strings, IsValid or HasValid* are
            // excluded, which stops the notices from re-triggering each other.
            if (propertyName != nameof(TGDString) &&
                propertyName != nameof(UIString) &&
                propertyName != nameof(UIStringWrite) &&
                propertyName != nameof(IsValid) &&
                !propertyName.StartsWith("HasValid")) // HasValid* only for derivative state of DoValidation
            {
                base.NotifyPropertyChanged(nameof(TGDString));
                base.NotifyPropertyChanged(nameof(UIString));
                base.NotifyPropertyChanged(nameof(UIStringWrite));
            }
        }
        //
        // IPathNode
        //
        public override IPathNode NextPathNode(SearchPath.Node node) => null; // we don't participate in this
        public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location) => TraverseResult.Continue;
        //
        // Helper properties
        //
        public virtual bool IsArrayValueType => ValueType.HasFlag((VariableType)VariableType._F_Array);
        public virtual bool IsNumericValueType => ValueType == VariableType.Numeric || ValueType == VariableType.Numeric;
        public virtual bool IsStringValueType => ValueType == VariableType.String;
        //
        // Helper Methods
        //
        public MCSourceBase Clone() => MemberwiseCloneNoEvents() as MCSourceBase;
        public static MCSourceBase FromTGDBinding(string mcSource, bool tryExpression)
        {
            MCSourceBase result = null;
            // Order matters: the first factory in _mcSourceTypes that returns non-null wins. With
            // tryExpression set, each type gets its expression parser before the next type's
            // binding parser is tried.
            for (int i = 0; i < _mcSourceTypes.Length && result == null; ++i)
            {
                if (_mcSourceTypes[i].FromTGDBinding != null)
                    result = _mcSourceTypes[i].FromTGDBinding(mcSource);
                if (tryExpression && result == null && _mcSourceTypes[i].FromExpression != null)
                    result = _mcSourceTypes[i].FromExpression(mcSource, 0);
            }
            // No factory recognised the text, so this throws instead of returning null, unlike
            // FromExpression.
            if (result == null)
                throw new ApplicationException(Properties.Localizable.StrUnknownMCSourceTGDSyntax + mcSource);
            return result;
        }
        // any lookup into the array of supported syntax binding types, starting with current-context native expression syntax
        public static MCSourceBase FromExpression(string source, int start = 0, bool allowMCSourceToExpression = false)
        {
            MCSourceBase result = null;
            // MCSourceToExpression is skipped unless the caller opts in. Its own parsing can call
            // back into FromExpression, so letting it in by default could recurse without end.
            for (int i = 0; i < _mcSourceTypes.Length && result == null; ++i)
                if((allowMCSourceToExpression || _mcSourceTypes[i].ResultType != typeof(MCSourceToExpression)) && // "infinite-recursion guard"
                    _mcSourceTypes[i].FromExpression != null)
                    result = _mcSourceTypes[i].FromExpression(source, start);
            // Null means no syntax type matched at start; callers must handle that.
            return result;
        }
        // construct a cross-product VR/TABLE [n].M binding expression
        public static string ConstructIndexedValueExpression(string name, int index, int bit = -1, string value = null)
        {
            if (value != null) // construct with write
            {
                if (bit >= 0)
                {   // VR(0).15=v
                    return string.Format("{0}({1}).{2}={3}", name, index, bit, value);
                }
                else
                {   // VR(0)=v
                    return string.Format("{0}({1})={2}", name, index, value);
                }
            }
            else // construct read-only
            {
                if (bit >= 0)
                {   // VR(0).15
                    return string.Format("{0}({1}).{2}", name, index, bit);
                }
                else
                {   // VR(0)
                    return string.Format("{0}({1})", name, index);
                }
            }
        }
        // construct a toggle expression for bit in indexed constructs
        public static string ConstructIndexedValueToggleExpression(string name, int index, int bit = -1, bool directBitAssignment = true)
        {
            // if we're not dealing with bits, we're toggling numeric content that isn't enum-typed, but may have an BitNumber specified, which does matter
            if (bit < 0)
            {
                /* VR(0)=VR(0)=0 */
                return string.Format("{0}({1})={0}({1})=0", name, index);
            }
            else if (directBitAssignment)
            {
                /* VR(0).15=VR(0).15=0 */
                return string.Format("{0}({1}).{2}={0}({1}).{2}=0", name, index, bit);
            }
            else
            {
                /* VR(0)=VR(0) XOR (1<<15) */
                return string.Format("{0}({1})={0}({1}) XOR (1<<{2})", name, index, bit);
            }
        }
        protected string ConstructWriteExpressionForPerBitSet(string readSubExpression, string newValue)
        {
            // assumes it can operate natively on the value input
            newValue.Trim();
            // Without a bit number the value goes through unchanged. With one, the bit is cleared
            // and then set from the value. For a read "VR(3)", bit 2 and value "x", the result is
            // "VR(3) AND NOT(1<<2) OR (((x) AND 1)<<2)".
            if (HasBitNumber)
            {
                switch (newValue.Trim().ToUpperInvariant())
                {
                    case "0": // too easy
                    case "FALSE":
                    case "OFF":
                        return string.Format("{0} AND NOT(1<<{1})", readSubExpression, _bitNumber);
                    case "1": // too easy
                    case "TRUE":
                    case "ON":
                        return string.Format("{0} OR (1<<{1})", readSubExpression, _bitNumber);
                    default:
                        // Any other text is treated as an expression whose lowest bit becomes the
                        // target bit, so "3" sets it and "2" clears it.
                        return string.Format("{0} AND NOT(1<<{1}) OR ((({2}) AND 1)<<{1})", readSubExpression, _bitNumber, newValue);
                }
            }
            return newValue; // compiler should have caught errors if value wasn't appropriate
        }

        /// <summary>
        /// Instances come from the factories or from derived constructors.
        /// </summary>
        protected MCSourceBase() { }

        // explicit list of types reflected via HmiMachineControlEngine so we can pass types array to DataContract deserializer
        private static Factory[] _mcSourceTypes = new Factory[]
        {
            new Factory(typeof(MCSourceToVR)),
            new Factory(typeof(MCSourceToTABLE)),
            new Factory(typeof(MCSourceToAxis)),
            new Factory(typeof(MCSourceToSlotVariable)),
            new Factory(typeof(MCSourceToProcessVariable)),
            new Factory(typeof(MCSourceToPortVariable)),
            new Factory(typeof(MCSourceToProgramVariable)),
            new Factory(typeof(MCSourceToIN_OUT)),
            new Factory(typeof(MCSourceToAIN)),
            new Factory(typeof(MCSourceToDV_XXX)),
            new Factory(typeof(MCSourceToSystemVariable)),
            new Factory(typeof(MCSourceToFixedControlProperty)),
            new Factory(typeof(MCSourceToHmiLocalVariable)),
            new Factory(typeof(MCSourceToExpression)),
		};

        private class Factory
        {
            public Type ResultType { get; private set; } // just for reference against explicit serializer selection from hmi-file deserialization
            internal readonly CreateFromString FromTGDBinding;
            internal readonly CreateFromSubstring FromExpression;
            /// <summary>
            /// Each listed type must declare static CreateFromTGDBinding and CreateFromExpression
            /// with matching signatures. Otherwise CreateDelegate throws here during static
            /// initialisation, which breaks the whole class.
            /// </summary>
            internal Factory(Type t)
            {
                ResultType = t;
                FromTGDBinding = Delegate.CreateDelegate(typeof(CreateFromString), t, "CreateFromTGDBinding") as CreateFromString;
                System.Diagnostics.Debug.Assert(FromTGDBinding != null);
                FromExpression = Delegate.CreateDelegate(typeof(CreateFromSubstring), t, "CreateFromExpression") as CreateFromSubstring;
                System.Diagnostics.Debug.Assert(FromExpression != null);
            }
            internal delegate MCSourceBase CreateFromString(string str); // used to parse TGD or Visualizer-designer-time-only machine-control-action binding syntax
            internal delegate MCSourceBase CreateFromSubstring(string str, int start); // used to parse native expression-language syntax
        }
        protected const string StrUndefined = "(?)";
        protected const string FmtEqual = "{0}={1}";
    }
}
