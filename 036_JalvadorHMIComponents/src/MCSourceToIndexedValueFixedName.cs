/*
 * Models controller data sources that are addressed by a name and a numeric index. They have two
 * text forms: the binding form NAME:index and the BASIC-style expression NAME(index), which may
 * carry a .bit suffix. Changing Name or Index raises property notifications and a validation
 * event, and the HasValid flags feed IsValid. Derived types supply a name and regexes built by the
 * two helper methods, then call the generic factories, which create the instance with new T() and
 * fill it from named regex groups. The fixed-name subclass sets the name at construction, so later
 * assignments, including those during parsing, leave it unchanged.
 */
using System;
using System.Text.RegularExpressions;

using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public abstract class MCSourceToIndexedValue : MCSourceBase
    {
        #region Data

        /// <summary>
        /// Holds the source name; fixed-name subclasses write it once through base.Name in their
        /// constructor.
        /// </summary>
        private string _name;

        protected MCSourceToIndexedValue()
        {
            // indexed access represents a numeric value, always
            HasValidValueType = true;
            ValueType = CommunicationsLibrary.EDPROG.VariableType.Numeric;
        }

        bool _hasValidName;

        private int _index;

        bool _hasValidIndex;
        
        #endregion

        #region Properties

        public virtual string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                    // Raises the validation event only on a real change; assigning the same name
                    // does nothing.
                    FireValidationEvent();
                }
            }
        }

        public virtual bool HasValidName
        {
            get
            {
                return _hasValidName;
            }
            protected set
            {
                if (_hasValidName != value)
                {
                    _hasValidName = value;
                    NotifyPropertyChanged("HasValidName");
                    // IsValid is derived from this flag, so listeners bound to IsValid are told as
                    // well.
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        public virtual int Index
        {
            get
            {
                return _index;
            }

            set
            {
                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged("Index");
                    FireValidationEvent();
                }
            }
        }

        public bool HasValidIndex
        {
            get
            {
                return _hasValidIndex;
            }
            set
            {
                if (_hasValidIndex != value)
                {
                    _hasValidIndex = value;
                    NotifyPropertyChanged("HasValidIndex");
                    NotifyPropertyChanged("IsValid");
                }
            }
        }
        #endregion
        
        #region Implementation of MCSourceBase

        public override string TGDString
        {
            get
            {
                // The binding form NAME:index has no place for a bit, so with a bit number the
                // BASIC read expression is stored instead, e.g. VR(12).3; otherwise the result is
                // e.g. VR:12.
                if (HasBitNumber)
                {
                    return ToExecRead();
                }
                else
                {
                    return string.Format("{0}:{1}", _name, Index);
                }
            }
        }

        public override string UIString
        {
            get
            {
                return ToExecRead();
            }
        }

        public override string ToExecRead()
        {
            // Passing -1 as the bit tells ConstructIndexedValueExpression there is no bit, and a
            // null value asks for a read expression rather than a write.
            return HasBitNumber ? ConstructIndexedValueExpression(_name, Index, BitNumber, null) : ConstructIndexedValueExpression(_name, Index, -1, null);
        }

        public override string ToExecWrite(string value)
        {
            return HasBitNumber ? ConstructIndexedValueExpression(_name, _index, _bitNumber, value) : ConstructIndexedValueExpression(_name, _index, -1, value);
        }

        public override string ToToggleExpression()
        {
            // The value written back is the current read compared with 0, built from ToExecRead,
            // so a toggle needs no separate read step.
            return ToExecWrite(string.Format("({0} = 0)", ToExecRead()));
        }

        public override bool IsValid
        {
            get
            {
                // All three must hold; a fixed-name subclass reports HasValidName as true, so for
                // it only the base check and the index decide.
                return base.IsValid && HasValidName && HasValidIndex;
            }
        }

        #endregion


        #region Serialization (UI to TGD bindings)
        // --> see base class

        #endregion Serialization (UI to TGD bindings)

        #region Deserialization (TGD to UI bindings)

        public override bool IsEditable => true;

        protected static MCSourceBase CreateFromTGDBinding<T>(string mcSource, Regex pattern) where T : MCSourceToIndexedValue, new()
        {
            Match match = pattern.Match(mcSource);
            if (!match.Success)
                return null;
            // new T() runs the subclass constructor, which for fixed-name types already sets the
            // name.
            MCSourceToIndexedValue pbs = new T();
            string varName = match.Groups["name"].Value;
            // Fixed-name types keep the name from their constructor; the captured text, which
            // IgnoreCase lets differ in letter case, is only used for other types.
            if (!(pbs is MCSourceToIndexedValueFixedName))
                pbs.Name = varName;
            // The binding form has no bit group, so a source read from it never gets a bit number;
            // int.Parse relies on the regex having matched only digits.
            pbs.Index = int.Parse(match.Groups["index"].Captures[0].Value);
            return pbs;
        }

        protected static MCSourceBase CreateFromExpression<T>(string source, int start, Regex pattern) where T : MCSourceToIndexedValue, new()
        {
            // Matching begins at start, and the \G in the BASIC regex pins the match to exactly
            // that position.
            Match match = pattern.Match(source, start);
            if (!match.Success)
                return null;
            MCSourceToIndexedValue pbs = new T();
            string varName = match.Groups["name"].Value;
            if (!(pbs is MCSourceToIndexedValueFixedName))
                pbs.Name = varName;
            pbs.Index = int.Parse(match.Groups["index"].Value);
            // The bit suffix is optional; without it BitNumber keeps the value the constructor
            // left.
            if (match.Groups["bit"].Success)
                pbs.BitNumber = int.Parse(match.Groups["bit"].Value);
            return pbs;
        }

        protected static Regex GetMCSourceParserRegex(string srcName)
        {
            // srcName is inserted as a regex fragment, not escaped; with IgnoreCase, a pattern
            // built for VR accepts vr:12 with index 12, and any extra text before or after makes
            // the match fail.
            return new Regex(string.Format(@"^(?'name'{0}):(?'index'\d+)$", srcName), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        protected static Regex GetBASICSourceParserRegex(string srcName)
        {
            // Whitespace is allowed around every token and the match must run to the end of the
            // input, e.g. TABLE ( 5 ) . 2 gives index 5 and bit 2, while TABLE(5)+1 fails.
            return new Regex(string.Format(@"\G\s*(?'name'{0})\s*\(\s*(?'index'\d+)\s*\)(?:\s*\.\s*(?'bit'\d+))?\s*$", srcName), RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        #endregion Deserialization (TGD to UI bindings)
    }

    public abstract class MCSourceToIndexedValueFixedName : MCSourceToIndexedValue
    {
        protected MCSourceToIndexedValueFixedName(string name) : base()
        {
            // Written through base.Name because the override below discards assignments.
            base.Name = name;
        }

        public override string Name
        {
            get
            {
                return base.Name;
            }

            // Assignments are dropped so the name given to the constructor stays for the object's
            // lifetime.
            set
            {
                // ignored
            }
        }

        public override bool HasValidName
        {
            get
            {
                return true;
            }

            protected set
            {
                // ignored
            }
        }

        /// <summary>
        /// Bits can be set on every fixed-name source, in line with its value type being numeric
        /// from construction.
        /// </summary>
        public override bool CanSetBit
        {
            get
            {
                return true;
            }
        }
    }
}
