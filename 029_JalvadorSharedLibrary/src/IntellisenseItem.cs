/*
 * Represents one code-completion entry and its XML form: FromXml builds an IntellisenseItem from a
 * keyword node by reading scalar child elements, parsing each parameter list string into a
 * ParamList and collecting Member entries, and SaveAsXml writes the same names back. A ParamList
 * uses the nested ParamScanner to cut a list string into Param objects, each describing one
 * parameter's text span and shape. Each ParamList keeps a reference to its parent item, because a
 * list ending in a variadic parameter takes its maximum count from the parent.
 * UpdateParamsCountsFromVariants and CheckIntegrity tie the item's declared counts to those lists.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Jalvador.SharedLibrary
{
    public class IntellisenseItem
    {
        #region private const string

        /// <summary>
        /// These element and attribute names are shared by FromXml and SaveAsXml, so a saved item
        /// reads back under the same keys. "ignore" is an attribute of the keyword element, "types"
        /// is an attribute of each list element, and the rest are child elements.
        /// </summary>
        private const string s_keyType = "type";
        private const string s_keyName = "name";
        private const string s_keyMinParams = "min_params";
        private const string s_keyMaxParams = "max_params";
        private const string s_keyModifier = "modifier";
        private const string s_keyFlags = "flags";
        private const string s_keyParameters = "parameters";
        private const string s_KeyParamList = "list";
        private const string s_keyParamListTypes = "types";
        private const string s_keyIgnore = "ignore";
        private const string s_keyReturns = "returns";
        private const string s_keyMembers = "members";
        #endregion // private const string

        #region fields

        protected int _minParams;
        protected int _maxParams;
        /// <summary>
        /// Single-character item kind. TokenTypeToChar gives the values used for token types, and
        /// FromXml leaves it '\0' when no type element is present.
        /// </summary>
        protected char _type;
        protected string _name;
        protected string _returnType;
        protected int _modifier;
        protected string _flags;

        /// <summary>
        /// Set from the ignore attribute. FromXml drops ignored items entirely when only items with
        /// parameters are wanted.
        /// </summary>
        protected bool _ignore;

        /// <summary>
        /// One entry per alternative parameter list, that is, each list element inside parameters.
        /// </summary>
        protected List<ParamList> _variants = new List<ParamList>();

        protected List<Member> _members = new List<Member>();
        #endregion // fields

        /// <summary>
        /// Used by FromXml, which assigns the fields directly after parsing.
        /// </summary>
        protected IntellisenseItem()
        { }

        #region public properties

        public int MinParams { get { return _minParams; } }
        public int MaxParams { get { return _maxParams; } }
        /// <summary>
        /// An item whose maximum is 0 counts as taking no parameters, whatever its variants hold.
        /// </summary>
        public bool HasParameters { get { return _maxParams > 0; } }
        public char ItemType { get { return _type; } }
        public string Name { get { return _name; } }
        public string ReturnType { get { return _returnType; } }
        public int Modifier { get { return _modifier; } }
        public string Flags { get { return _flags; } }
        public bool IsIgnored { get { return _ignore; } }
        public IList<ParamList> Variants { get { return _variants; } }

        public IList<Member> Members { get { return _members; } }
        /// <summary>
        /// Takes the delimiter of the first variant that has more than one parameter, because a
        /// variant with zero or one parameter reports the default comma regardless of its text.
        /// With no such variant the default comma is returned.
        /// </summary>
        public char ParamDelimiter
        {
            get
            {
                foreach (ParamList variant in _variants)
                {
                    if (variant.MaxParamCount > 1)
                    {
                        return variant.Delimiter;
                    }
                }
                return ParamList.DefaultDelimiter;
            }
        }
        #endregion // public properties

        #region public methods

        /// <summary>
        /// Widens the item's range to cover every variant's maximum count. Both bounds start from
        /// the current MaxParams, not MinParams, so the new minimum never exceeds the old maximum.
        /// Example: MaxParams 2 with variants of 1 and 3 parameters gives min 1 and max 3. A
        /// variadic variant reports the parent's current MaxParams, which is the starting value, so
        /// it leaves the range unchanged.
        /// </summary>
        public void UpdateParamsCountsFromVariants()
        {
            var min = MaxParams;
            var max = MaxParams;
            foreach (var variant in Variants)
            {
                if (max < variant.MaxParamCount) { max = variant.MaxParamCount; }
                if (min > variant.MaxParamCount) { min = variant.MaxParamCount; }
            }
            _minParams = min;
            _maxParams = max;
        }
        #endregion // public methods

        #region static helper methods

        /// <summary>
        /// Always throws. Callers rely on this to stop before a bad value is stored.
        /// </summary>
        private static void ThrowInvalidXML(string tag)
        {
            throw new ApplicationException(string.Format(Localizable.ErrXmlInvalidDataFor, "<" + tag + ">"));
        }


        /// <summary>
        /// Reads one keyword node. Children are matched by name in any order, unknown children are
        /// ignored, and a repeated child overwrites the earlier value. When onlyWithParameters is
        /// true, null is returned for an ignored item, an item without a parameters element, or one
        /// whose parameters element holds no list entries; otherwise an item is produced. Malformed
        /// type, name, returns or number values raise ApplicationException.
        /// </summary>
        public static IntellisenseItem FromXml(XmlNode element, bool onlyWithParameters)
        {
            IntellisenseItem result = null;
            char type = '\0';
            int modifier = 0;
            int minParams = 0;
            int maxParams = 0;
            string name = null;
            string flags = null;
            string returns = null;
            bool ignore = false;
            List<Member> members = null;
            // Only an element can carry the ignore attribute; other node kinds skip this check.
            var merged_element = element as XmlElement;
            if (merged_element != null)
            {
                var ignoreAttr = merged_element.GetAttribute(s_keyIgnore);
                // The attribute matches "True" in any letter case. Any other value, or no
                // attribute, leaves the item not ignored.
                ignore = !string.IsNullOrEmpty(ignoreAttr) && string.Compare(ignoreAttr, true.ToString(), StringComparison.OrdinalIgnoreCase) == 0;
                if (onlyWithParameters & ignore)
                { return null; }
            }
            foreach (XmlNode subnode in element.ChildNodes)
            {
                if (subnode.Name == s_keyType)
                {
                    char t;
                    // Char.TryParse accepts exactly one character, so an empty or longer type text
                    // is rejected.
                    if (!Char.TryParse(subnode.InnerText, out t))
                    { ThrowInvalidXML(s_keyType); }
                    type = t;
                    continue;
                }
                if (subnode.Name == s_keyName)
                {
                    var text = subnode.InnerText;
                    if (string.IsNullOrEmpty(text))
                    { ThrowInvalidXML(s_keyName); }
                    name = text;
                    continue;
                }
                if (subnode.Name == s_keyReturns)
                {
                    var text = subnode.InnerText;
                    if (string.IsNullOrEmpty(text))
                    { ThrowInvalidXML(s_keyReturns); }
                    returns = text;
                    continue;
                }
                if (subnode.Name == s_keyMinParams)
                {
                    int res;
                    if (!Int32.TryParse(subnode.InnerText, out res))
                    { ThrowInvalidXML(s_keyMinParams); }
                    minParams = res;
                    continue;
                }
                if (subnode.Name == s_keyMaxParams)
                {
                    int res;
                    if (!Int32.TryParse(subnode.InnerText, out res))
                    { ThrowInvalidXML(s_keyMaxParams); }
                    maxParams = res;
                    continue;
                }
                if (subnode.Name == s_keyModifier)
                {
                    int res;
                    if (!Int32.TryParse(subnode.InnerText, out res))
                    { ThrowInvalidXML(s_keyModifier); }
                    modifier = res;
                    // Don't continue as is check for flags below.
                }
                if (subnode.Name == s_keyFlags)
                {
                    flags = subnode.InnerText;
                    continue;
                }
                if (subnode.Name == s_keyParameters)
                {
                    // The item is created here rather than after the loop because each ParamList
                    // needs its parent. The parent's counts are assigned later, which still works
                    // because ParamList reads them only when MaxParamCount is queried.
                    result = new IntellisenseItem();
                    foreach (XmlElement child in subnode.ChildNodes)
                    {
                        if (string.Compare(child.Name, s_KeyParamList) == 0)
                        {
                            // The optional types attribute is a comma-separated list giving each
                            // parameter's type by position.
                            result._variants.Add(new ParamList(child.InnerText,
                                                               result,
                                                               child.GetAttribute(s_keyParamListTypes)));
                        }
                    }
                    continue;
                }

                if (subnode.Name == s_keyMembers)
                {
                    members = new List<Member>();
                    foreach (XmlNode item in subnode.ChildNodes)
                    {
                        // Children that are not member elements come back null and are skipped.
                        var member = Member.FromXml(item);
                        if (member != null)
                        { members.Add(member); }
                    }
                }
            }
            // No parameters element was seen, so the item is either rejected or created with no
            // variants.
            if (result == null)
            {
                if (onlyWithParameters) { return null; }
                result = new IntellisenseItem();
            }
            else if (result._variants.Count == 0 & onlyWithParameters)
            {
                return null;
            }
            // Scalar values are copied last so they apply whether the item came from the
            // parameters branch or was created just above.
            result._flags = flags;
            result._name = name;
            result._minParams = minParams;
            result._maxParams = maxParams;
            result._type = type;
            result._modifier = modifier;
            result._ignore = ignore;
            result._returnType = returns;
            if (members != null)
            {
                result._members.AddRange(members);
            }
            return result;
        }
        
        /// <summary>
        /// Maps a token-table kind to the item type character. Any kind not listed throws
        /// ArgumentException, so only functions, keywords, system variables, operators and types
        /// can become items.
        /// </summary>
        public static char TokenTypeToChar(Jalvador.CommunicationsLibrary.TOKENTABLE.TokenType_t type)
        {
            switch (type)
            {
                case CommunicationsLibrary.TOKENTABLE.TokenType_t.Function:
                    return 'C';
                case CommunicationsLibrary.TOKENTABLE.TokenType_t.Keyword:
                    return 'S';
                case CommunicationsLibrary.TOKENTABLE.TokenType_t.SystemVariable:
                    return 'V';
                case CommunicationsLibrary.TOKENTABLE.TokenType_t.Operator:
                    return 'M';
                case CommunicationsLibrary.TOKENTABLE.TokenType_t.Type:
                    return 'T';
                default:
                    throw new ArgumentException(
                        string.Format(Localizable.StrTokenTypeOfUnknownValue_0_,type));
            }
        }

        #endregion // static helper methods

        /// <summary>
        /// The token kind is converted first, so an unsupported kind fails before the item exists.
        /// </summary>
        public IntellisenseItem(string name, Jalvador.CommunicationsLibrary.TOKENTABLE.TokenType_t type, int minParams, int maxParams, int modifier, string flags)
            : this(name, TokenTypeToChar(type), minParams, maxParams, modifier, flags)
        { }

        /// <summary>
        /// Builds an item with no variants or members. Callers add variants and may then call
        /// UpdateParamsCountsFromVariants.
        /// </summary>
        public IntellisenseItem(string name, char type, int minParams, int maxParams, int modifier, string flags)
        {
            _name = name;
            _type = type;
            _minParams = minParams;
            _maxParams = maxParams;
            _modifier = modifier;
            _flags = flags;
        }

        /// <summary>
        /// Writes the item's content into an element the caller has already opened. The ignore
        /// attribute must come before any child element, so this has to run right after
        /// WriteStartElement. The output uses the names FromXml reads, so an item round-trips. The
        /// returns element is skipped when blank; the flags element is written on every call.
        /// </summary>
        public void SaveAsXml(XmlWriter sw)
        {
            if (_ignore)
            { sw.WriteAttributeString(s_keyIgnore, _ignore.ToString()); }
            sw.WriteElementString(s_keyType, _type.ToString());
            sw.WriteElementString(s_keyName, _name);
            if (!string.IsNullOrWhiteSpace(_returnType))
            { sw.WriteElementString(s_keyReturns, _returnType); }
            sw.WriteElementString(s_keyMinParams, _minParams.ToString());
            sw.WriteElementString(s_keyMaxParams, _maxParams.ToString());
            sw.WriteElementString(s_keyModifier, _modifier.ToString());
            sw.WriteElementString(s_keyFlags, _flags);
            if (_variants.Count > 0)
            {
                sw.WriteStartElement(s_keyParameters);
                foreach (var variant in _variants)
                {
                    sw.WriteStartElement(s_KeyParamList);
                    if (variant != null)
                    {
                        // The types attribute is omitted when no parameter has a type. Otherwise
                        // missing types are written as empty slots to keep positions aligned:
                        // types Integer and null give "Integer,".
                        if (variant.Params.Any(item => !string.IsNullOrWhiteSpace(item.Type)))
                        {
                            sw.WriteAttributeString(s_keyParamListTypes, string.Join(",",variant.Params.Select(item => item.Type??string.Empty).ToArray()));
                        }
                    }
                    // A null variant still yields an empty list element, so the number of list
                    // entries is kept.
                    sw.WriteString(variant != null ? variant.Text : string.Empty);
                    sw.WriteEndElement();
                }
                sw.WriteEndElement();
            }

            if (_members.Count > 0)
            {
                sw.WriteStartElement(s_keyMembers);
                foreach (var member in _members)
                {
                    member.SaveAsXml(sw);
                }
                sw.WriteEndElement();
            }
        }

        /// <summary>
        /// Checks that the declared counts agree with the variants. With variants, the range must
        /// not be 0..0 and min must not exceed max. Without variants, both counts must be 0. No
        /// variant may report more parameters than MaxParams. Example: min 1 and max 2 with a
        /// three-parameter variant fails.
        /// </summary>
        public bool CheckIntegrity()
        {
            if (_variants.Count > 0)
            {
                if (_minParams == 0 && _maxParams == 0 || _minParams > _maxParams)
                { return false; }
            }
            else
            {
                if (_minParams != 0 || _maxParams != 0)
                { return false; }
            }
            foreach (var variant in _variants)
            {
                if (variant != null)
                {
                    if (variant.MaxParamCount > MaxParams) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// One parsed parameter list. The text is stored as given, and an outer bracket pair is
        /// stripped before scanning.
        /// </summary>
        public class ParamList
        {
            public const char DefaultDelimiter = ',';

            /// <summary>
            /// Describes one parameter by its span in the list text. Type can change later through
            /// UpdateTypes and raises a property-changed notification when it does.
            /// </summary>
            public class Param : NotifyPropertyChangedBase
            {
                private string _name;
                private bool _isQuoted;
                private bool _isMulti;
                private bool _isChannel;
                private bool _isNumber;
                private int _startPos;
                private int _length;
                private string _src;
                private bool _namedAssignment;
                private string _type;

                public string Name { get { return _name; } }
                public bool IsQuoted { get { return _isQuoted; } }
                public bool IsMulti { get { return _isMulti; } }
                public bool IsChannell { get { return _isChannel; } }
                public bool IsNumber { get { return _isNumber; } }
                public int StartPos { get { return _startPos; } }
                public int Length { get { return _length; } }
                public string Source { get { return _src; } }
                public bool NamedAssignment { get { return _namedAssignment; } }
                public string Type { get { return _type; } set { if (value != _type) { _type = value; NotifyPropertyChanged("Type"); } } }
                /// <summary>
                /// Derives every flag from the raw span. Example: "count..." gives IsMulti true and
                /// "[count]" gives Name "count". A span starting with a double quote is quoted, one
                /// starting with '#' is a channel, and one of digits only is a number. A named
                /// assignment needs a non-numeric name ending in ":=". Type is assigned through the
                /// property, so it notifies.
                /// </summary>
                public Param(string src, string type, int startPos, int length)
                {
                    _src = src;
                    _length = length;
                    _startPos = startPos;
                    var parName = src.Substring(startPos, length);
                    if (parName.StartsWith("["))
                    {
                        parName = parName.Substring(1);
                    }
                    if (parName.EndsWith("]"))
                    {
                        parName = parName.Substring(0, parName.Length - 1);
                    }
                    _name = parName;
                    _isQuoted = src[startPos] == '"';
                    _isMulti = (length > 0 && src[startPos + length - 1] == '\u2026') ||
                               (length >= 3 && src[startPos + length - 1] == '.' && src[startPos + length - 2] == '.' && src[startPos + length - 3] == '.');
                    _isChannel = src[startPos] == '#';
                    _isNumber = true;
                    // A zero-length span stays numeric, as the loop never runs.
                    for (int i = 0; i < _length; i++)
                    {
                        if (!char.IsDigit(src[i + startPos]))
                        {
                            _isNumber = false;
                            break;
                        }
                    }
                    _namedAssignment = !_isNumber && _name.EndsWith(":=");
                    Type = type;
                }
            }


            /// <summary>
            /// Walks the list text from a start index up to an exclusive end index, returning one
            /// Param per call and null when nothing remains.
            /// </summary>
            private class ParamScanner
            {
                public char Delimiter { get { return _delimiter; } }

                /// <summary>
                /// length is used as the exclusive end position, not a count. With auto-detection
                /// the delimiter is a comma if the whole text contains one anywhere, otherwise a
                /// space; without auto-detection it is a comma. A blank types string sets the index
                /// to -1, so every parameter gets a null type.
                /// </summary>
                public void StartScan(string src, string types, int start, int length, bool autoDetectDelimiter = true)
                {
                    _src = src;
                    _delimiter = autoDetectDelimiter ? src.IndexOf(',') < 0 ? ' ' : ',' : ParamList.DefaultDelimiter;
                    _pos = start;
                    _length = length;
                    if (!string.IsNullOrWhiteSpace(types))
                    {
                        _types = types.Split(',');
                        _typeIdx = 0;
                    }
                    else
                    {
                        _typeIdx = -1;
                    }
                }

                /// <summary>
                /// Angle brackets nest, so delimiters and spaces inside &lt;...&gt; stay part of
                /// the parameter, and an unmatched '&gt;' is ignored. With a comma delimiter,
                /// leading spaces are skipped and later spaces are kept. With a space delimiter,
                /// leading spaces are skipped and the next space ends the parameter. Example: "a,
                /// b&lt;x, y&gt;" yields "a" and "b&lt;x, y&gt;". A trailing empty item yields
                /// nothing, but two adjacent delimiters produce a zero-length Param.
                /// </summary>
                public Param ScanNext()
                {
                    var parStart = _pos;
                    var parLength = 0;
                    Stack<char> bracketStack = new Stack<char>();
                    while (_pos < _length)
                    {
                        var c = _src[_pos];
                        if (c == '<')
                            bracketStack.Push(c);
                        else
                        if (c == '>')
                        {
                            if (bracketStack.Count > 0)
                                bracketStack.Pop();
                        }
                        else
                        if (bracketStack.Count == 0 && c == ' ')
                        {
                            if (_delimiter != ' ')
                            {
                                _pos++;
                                if (parLength > 0)
                                {
                                    parLength++;
                                    continue;
                                }
                                parStart++;
                                continue;
                            }
                            if (parLength == 0)
                            {
                                parStart++;
                                _pos++;
                                continue;
                            }
                            _pos++;
                            return new Param(_src, GetNextType(), parStart, parLength);
                        }
                        else
                        if (bracketStack.Count == 0 && c == _delimiter)
                        {
                            _pos++;
                            return new Param(_src, GetNextType(), parStart, parLength);
                        }
                        _pos++;
                        parLength++;
                    }
                    return parLength > 0 ? new Param(_src, GetNextType(), parStart, parLength) : null;
                }

                /// <summary>
                /// Hands out types in the order parameters are found. Parameters beyond the end of
                /// the types list get null.
                /// </summary>
                private string GetNextType()
                {
                    if (_typeIdx > -1)
                    {
                        if (_typeIdx < _types.Length)
                        {
                            return _types[_typeIdx++];
                        }
                    }
                    return null;
                }

                private string _src = string.Empty;
                private int _pos;
                private int _length;
                private char _delimiter = ParamList.DefaultDelimiter;
                private string[] _types;
                private int _typeIdx;
            }

            /// <summary>
            /// A comma unless the list has two or more parameters, in which case it is the
            /// delimiter the scanner chose.
            /// </summary>
            private char _delimiter;

            #region properties

            public IList<Param> Params { get { return _params; } }
            public char Delimiter { get { return _delimiter; } }

            #endregion // properties
            private List<Param> _params = new List<Param>();

            /// <summary>
            /// Parent must not be null, because a variadic list asks it for its maximum. An opening
            /// bracket at index 0 is skipped and marks the list as bracketed, and the final closing
            /// bracket is dropped only in that case. Example: "(x AS Integer, y AS String)" scans
            /// to two parameters with a comma delimiter. A last parameter ending in an ellipsis
            /// makes the stored count -1.
            /// </summary>
            public ParamList(string fromString, IntellisenseItem parent, string types,
                             char openBracket = '(', char closeBracket = ')', bool autoDetectDelimiter = true)
            {
                if (parent == null) { throw new ArgumentNullException("parent"); }
                _parent = parent;
                _listString = fromString;
                var parenthesisStart = 0;
                var parenthesisEnd = _listString.Length;
                if (!string.IsNullOrEmpty(_listString) && _listString[0] == openBracket)
                {
                    parenthesisStart++;
                    _inBrackets = true;
                    if (_listString[parenthesisEnd - 1] == closeBracket)
                    {
                        parenthesisEnd--;
                    }
                }

                var ps = new ParamScanner();
                ps.StartScan(_listString, types, parenthesisStart, parenthesisEnd, autoDetectDelimiter);
                Param item;
                while ((item = ps.ScanNext()) != null)
                {
                    _params.Add(item);
                }
                _maxParamCount = _params.Count;
                if (_maxParamCount > 0 && _params[_maxParamCount - 1].IsMulti)
                { _maxParamCount = -1; }
                _delimiter = _params.Count > 1 ? ps.Delimiter : DefaultDelimiter;
            }
            bool _inBrackets;

            /// <summary>
            /// Copies types onto target from the one source list that matches it. Candidates are
            /// narrowed by comparing parameter names position by position, ignoring case. The
            /// search stops once exactly one candidate remains; nothing changes when none remains
            /// or several still match at the end. Example: for sources (a,b) and (a,c) and target
            /// (a,c), both match at position 0 and only (a,c) at position 1, so its types are
            /// copied. The copy is by name, not position, and a null source type also overwrites.
            /// </summary>
            public static void UpdateTypes(IEnumerable<ParamList> source, ParamList target)
            {
                var list = source.ToList();
                ParamList paramsFound = null;
                for (int idx = 0; idx < target.Params.Count; idx++)
                {
                    Param currentParam = target.Params[idx];
                    var found = list.Where(item =>
                                            idx < item.Params.Count && string.Compare(item.Params[idx].Name, currentParam.Name, true) == 0).ToList();
                    if (found.Count == 1)
                    {
                        paramsFound = found.First();
                        break;
                    }
                    if (found.Count == 0)
                    {
                        break;
                    }
                    list = found;
                }
                // Do found match
                if (paramsFound != null)
                {
                    foreach (var param in target.Params)
                    {
                        var found = paramsFound.Params.FirstOrDefault(item => string.Compare(item.Name, param.Name, true) == 0);
                        if (found != null)
                        { param.Type = found.Type; }
                    }
                }
            }

            #region public properties

            public string Text { get { return _listString; } }
            /// <summary>
            /// -1 stands for a variadic list, so the parent's current MaxParams is returned
            /// instead.
            /// </summary>
            public int MaxParamCount
            {
                get
                {
                    return _maxParamCount >= 0 ? _maxParamCount : _parent.MaxParams;
                }
            }
            public bool InBrackets { get { return _inBrackets; } }
            public IntellisenseItem Parent { get { return _parent; } }
            #endregion // public properties

            #region private fields

            private string _listString;
            private IntellisenseItem _parent;
            private int _maxParamCount;
            #endregion // private fields
        }
        /// <summary>
        /// A named sub-entry of an item, stored as three attributes on a member element.
        /// </summary>
        public class Member
        {
            #region private const string
            private const string s_keyMember = "member";
            private const string s_keyMemberName = "name";
            private const string s_keyMemberDescription = "description";
            private const string s_keyMemberType = "type";
            #endregion // private const string

            #region public properties
            public string Name { get; set; }
            public string Description { get; set; }
            public string Type { get; set; }
            #endregion // public properties

            public Member()
            {}

            public Member(string name, string type, string description)
            {
                Name = name;
                Type = type;
                Description = description;
            }

            /// <summary>
            /// Returns null for anything other than a member element. Missing attributes come back
            /// from GetAttribute as empty strings.
            /// </summary>
            public static Member FromXml(XmlNode xmlNode)
            {
                var element = xmlNode as XmlElement;
                if (element != null && element.Name == s_keyMember)
                {
                    return new Member(
                        element.GetAttribute(s_keyMemberName),
                        element.GetAttribute(s_keyMemberType),
                        element.GetAttribute(s_keyMemberDescription));
                }
                return null;
            }

            public void SaveAsXml(XmlWriter sw)
            {
                sw.WriteStartElement(s_keyMember);
                sw.WriteAttributeString(s_keyMemberName, Name);
                sw.WriteAttributeString(s_keyMemberDescription, Description);
                sw.WriteAttributeString(s_keyMemberType, Type);
                sw.WriteEndElement();
            }
        }
    }
}
