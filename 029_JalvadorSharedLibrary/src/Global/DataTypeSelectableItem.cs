/*
 * Builds the items offered when a user picks a data type in a WPF text box, and drives
 * autocompletion and checking of the typed text. The factory methods on DataTypeSelectableItem
 * sort a type into a TypeGroup. For the string system type they return a
 * StringDataTypeSelectableItem, and otherwise a plain item. The base class completes a name by
 * replacing the box text and selecting the part not yet typed. The string item does the same for a
 * bracketed byte size such as STRING[80], where the default and maximum size is SizeInBits / 8.
 * IsMatch ranks typed text against an item for filtering, and IsValid decides whether a finished
 * declaration is acceptable.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.Global
{
    public class DataTypeSelectableItem : DataTypeSelectableItemBase
    {
        /// <summary>
        /// Only one of these two is set, depending on which constructor built the item.
        /// </summary>
        private readonly ISystemDataType _systemDataType;
        private readonly DataType _dataType;

        private DataTypeSelectableItem(ISystemDataType systemDataType, TypeGroup group) :
            base(systemDataType.Name, group, systemDataType.Description, string.Empty)
        {
            _systemDataType = systemDataType;
        }

        private DataTypeSelectableItem(DataType dataType, TypeGroup group) :
            base(dataType.Name, group, dataType.Comment, string.Empty)
        {
            _dataType = dataType;
        }

        /// <summary>
        /// Makes a bare item whose description is the name itself, with no help id.
        /// </summary>
        public static IDataTypeSelectableItem FromName(string name, TypeGroup group)
        {
            return new DataTypeSelectableItemBase(name, group, name, string.Empty);
        }

        /// <summary>
        /// The string type is recognised by its name, so it gets size completion. Every other
        /// system type is Basic unless it is an enum or a structure system type.
        /// </summary>
        public static IDataTypeSelectableItem FromSystemDataType(ISystemDataType systemDataType)
        {
            if (systemDataType.Name == SystemDataTypes.String.Name)
            {
                // The constructor throws ArgumentException if this object is not a StringDataType,
                // even though the name matched.
                return new StringDataTypeSelectableItem(systemDataType);
            }

            var group = TypeGroup.Basic;
            if (systemDataType is SystemDataTypeEnum)
                group = TypeGroup.Enum;
            else if (systemDataType is SystemDataTypeStruct)
                group = TypeGroup.Structure;

            return new DataTypeSelectableItem(systemDataType, group);
        }

        public static IDataTypeSelectableItem FromDataType(DataType dataType)
        {
            // The checks run in order and the first one that fits picks the group. A type that
            // matches none of them stays Basic.
            var group = TypeGroup.Basic;
            if (dataType is DataTypeEnum)
                group = TypeGroup.Enum;
            else if (dataType is DataTypeBitField)
                group = TypeGroup.BitField;
            else if (dataType is DataTypeStructure)
                group = TypeGroup.Structure;
            else if (dataType is DataTypeUnion)
                group = TypeGroup.Union;

            return new DataTypeSelectableItem(dataType, group);
        }
    }

    /// <summary>
    /// Completion and matching for the string type written with a byte size in brackets. The item
    /// is always grouped as Structure, whatever the caller's type was.
    /// </summary>
    internal class StringDataTypeSelectableItem : DataTypeSelectableItemBase
    {
        /// <summary>
        /// Unanchored: it finds the first '[' in the text, followed by up to three digits and an
        /// optional ']'. A successful match therefore always contains the bracket. The size group
        /// may be empty, as for text ending in '['.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _stringSize =
            new System.Text.RegularExpressions.Regex(
                @"(?<open_bracket>\[)(?<size>(\d{0,3})?)(?<close_bracket>\]?)",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Anchored at both ends; IsValid is the place that checks the size range.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _validateExpressoin =
            new System.Text.RegularExpressions.Regex(@"^STRING\[(?<size>(\d{1,3}))\]\z",
                System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// This is the object passed to the constructor, so its Name equals the base Name. Its
        /// SizeInBits / 8 gives both the offered and the maximum size.
        /// </summary>
        private readonly StringDataType _stringDataType;

        internal StringDataTypeSelectableItem(ISystemDataType systemDataType) : base(systemDataType.Name,
            TypeGroup.Structure, systemDataType.Description, string.Empty)
        {
            var stringType = systemDataType as StringDataType;
            // A non-string type is rejected here, so _stringDataType is never null afterwards.
            if (stringType == null)
                throw new ArgumentException(systemDataType.Name, nameof(systemDataType));
            _stringDataType = stringType;
        }

        /// <summary>
        /// Forces a full suggestion, then selects only the digits between the brackets so that
        /// typing replaces the size. Example: 'STRING[80]' has its ']' at index 9, found by
        /// searching from the end of the name, so the selection starts at 7 with length 2.
        /// </summary>
        public override void InsertTo(TextBox tBox)
        {
            if (FillSuggestionCore(tBox, true))
            {
                var closingBracketPosition = tBox.Text.IndexOf("]", Name.Length, StringComparison.OrdinalIgnoreCase);
                if (closingBracketPosition > 0)
                {
                    tBox.SelectionLength = 0;
                    tBox.SelectionStart = 0;
                    tBox.CaretIndex = 0;
                    tBox.SelectionStart = Name.Length + 1;
                    tBox.SelectionLength = closingBracketPosition - (Name.Length + 1);
                }
            }
        }

        public override void FillSuggestion(TextBox tBox)
        {
            FillSuggestionCore(tBox);
        }

        /// <summary>
        /// Returns true when the box text was replaced. With force set, text that cannot be
        /// completed is overwritten by the full NAME[max] form instead of being left alone.
        /// </summary>
        private bool FillSuggestionCore(TextBox tBox, bool force = false)
        {
            var text4Suggestion = tBox.Text;
            // Text no longer than the name: a case-insensitive prefix of the name, or any text
            // when forced, becomes NAME[max], and the typed part stays unselected. Example: 'str'
            // with SizeInBits 640 becomes 'STRING[80]' with a selection from index 3, length 7.
            if (text4Suggestion.Length <= _stringDataType.Name.Length)
            {
                if (_stringDataType.Name.StartsWith(text4Suggestion, StringComparison.OrdinalIgnoreCase) || force)
                {
                    SetMaxSizeExpressoin(tBox, text4Suggestion.Length);
                    return true;
                }
            }
            else
            {
                // For longer text the suggestion is always rebuilt from Name, so whatever precedes
                // the '[' is replaced.
                var sizeMatch = _stringSize.Match(text4Suggestion);
                if (sizeMatch.Success)
                {
                    var suggestion = new System.Text.StringBuilder(Name);

                    if (sizeMatch.Groups["open_bracket"] != null)
                        suggestion.Append("[");

                    var group = sizeMatch.Groups["size"];
                    // Typed digits are kept, but at most three, because the pattern stops there:
                    // 'STRING[1234' becomes 'STRING[123]'.
                    if (group?.Success == true && !string.IsNullOrWhiteSpace(group.Value))
                    {
                        suggestion.Append(sizeMatch.Groups["size"].Value);
                    }
                    else if (text4Suggestion.Length <= (Name.Length + 1))
                    {
                        // Only the bracket has been typed (the text is the name plus one
                        // character), so the maximum is offered: 'STRING[' becomes 'STRING[80]'
                        // with '80]' selected.
                        suggestion.Append(_stringDataType.SizeInBits / 8);
                    }
                    else
                    {
                        // Any other case, such as 'STRING[]', is not completed unless forced.
                        if (force)
                        {
                            SetMaxSizeExpressoin(tBox, 0);
                            return true;
                        }

                        return false;
                    }

                    suggestion.Append("]");
                    // The selection starts after the typed text, so 'STRING[12' becomes
                    // 'STRING[12]' with only the ']' selected.
                    SetSuggesion(tBox, suggestion.ToString(), text4Suggestion.Length);

                    return true;
                }

                // No '[' was found in text longer than the name.
                if (force)
                {
                    SetMaxSizeExpressoin(tBox, 0);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds NAME[max] from the string type's own name and SizeInBits / 8, and selects from
        /// startSelection to the end.
        /// </summary>
        private void SetMaxSizeExpressoin(TextBox tBox, int startSelection)
        {
            var sizeExpression =
                $"{_stringDataType.Name}[{_stringDataType.SizeInBits / 8}]";

            SetSuggesion(tBox, sizeExpression, startSelection);
        }

        /// <summary>
        /// Replaces the whole box text. Math.Max keeps the selection length at zero when the typed
        /// text was longer than the suggestion.
        /// </summary>
        private void SetSuggesion(TextBox tBox, string text, int sStart)
        {
            tBox.Text = text;
            tBox.SelectionStart = sStart;
            tBox.CaretIndex = tBox.SelectionStart;

            tBox.SelectionLength = Math.Max(0, text.Length - sStart);
        }

        /// <summary>
        /// Text up to the name's length is ranked as a name. A full name match is reported only as
        /// PartialBegin, because a string declaration still needs its size.
        /// </summary>
        public override MatchLevel IsMatch(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return MatchLevel.None;

            if (expression.Length <= Name.Length)
            {
                var nameMatch = base.IsMatch(expression);
                if (nameMatch == MatchLevel.Full)
                    nameMatch = MatchLevel.PartialBegin;
                return nameMatch;
            }

            if (!expression.StartsWith(Name + "[", StringComparison.OrdinalIgnoreCase))
                return MatchLevel.None;

            // Scans the characters after '['; digitsOffset 1 is the first of them. 'STRING[12]'
            // gives Full and 'STRING[12' gives PartialBegin. 'STRING[]', 'STRING[1a' and the
            // fourth digit of 'STRING[1234' all give None. The size range is not checked, so
            // 'STRING[0]' is Full.
            var digitsOffset = 1;
            var openBracketPosition = Name.Length;
            while (openBracketPosition + digitsOffset < expression.Length)
            {
                if (!char.IsDigit(expression[openBracketPosition + digitsOffset]))
                {
                    if (digitsOffset == 1)
                        return MatchLevel.None;

                    if (expression[openBracketPosition + digitsOffset] == ']')
                    {
                        if (digitsOffset == 1)
                            return MatchLevel.None;

                        if (openBracketPosition + digitsOffset != expression.Length - 1)
                            return MatchLevel.None; // there are characters after closing bracket

                        return MatchLevel.Full;
                    }

                    return MatchLevel.None; // there's some unexpeced character 
                }

                if (digitsOffset > 3)
                    return MatchLevel.None; // the size is too long

                digitsOffset++;
            }

            // in any other case, it's just partial match at beginning of name
            return MatchLevel.PartialBegin;
        }

        /// <summary>
        /// Requires exactly STRING[n], ignoring case, with one to three digits and 1 &lt;= n &lt;=
        /// SizeInBits / 8. With SizeInBits 640, 'string[80]' is valid, while 'STRING[81]' and
        /// 'STRING[0]' are not.
        /// </summary>
        public override bool IsValid(string declaration)
        {
            var match = _validateExpressoin.Match(declaration);
            if (match.Success)
            {
                if (int.TryParse(match.Groups["size"]?.Value, out var size))
                {
                    return 0 < size && size <= _stringDataType.SizeInBits / 8;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Plain item for a named type. Completion inserts the name, and matching compares the text
    /// with the name, ignoring case.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name = {Name}")]
    public class DataTypeSelectableItemBase : IDataTypeSelectableItem
    {
        public DataTypeSelectableItemBase(string name, TypeGroup group, string description, string helpId)
        {
            Name = name;
            Group = group;
            Description = description;
            HelpId = helpId;
        }

        public string Name { get; }
        public TypeGroup Group { get; }
        public string Description { get; }
        public string HelpId { get; }

        /// <summary>
        /// Leaves the box alone when it already holds the name, or holds text the name does not
        /// start with. Otherwise InsertTo writes the name and the untyped rest is selected: 'uin'
        /// with the name UINT leaves 'T' selected from index 3.
        /// </summary>
        public virtual void FillSuggestion(TextBox tBox)
        {
            var text = tBox.Text;
            if (string.Equals(Name, text, StringComparison.OrdinalIgnoreCase))
                return;

            // An empty or blank box gets the whole name, all of it selected.
            if (string.IsNullOrWhiteSpace(text))
            {
                InsertTo(tBox);
                tBox.SelectionStart = 0;
                tBox.SelectionLength = Name.Length;
            }
            else
            {
                if (Name.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    InsertTo(tBox);
                    tBox.SelectionStart = text.Length;
                    tBox.CaretIndex = tBox.SelectionStart;
                    tBox.SelectionLength = Name.Length - text.Length;
                }
            }
        }

        /// <summary>
        /// A null box does nothing. Otherwise the caret goes to the end of the inserted name.
        /// </summary>
        public virtual void InsertTo(TextBox tBox)
        {
            if (tBox != null)
            {
                tBox.Text = Name;
                tBox.CaretIndex = Name.Length;
            }
        }

        /// <summary>
        /// Against UINT, 'uint' is Full, 'ui' is PartialBegin, 'int' is PartialInside and 'x' is
        /// None.
        /// </summary>
        public virtual MatchLevel IsMatch(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return MatchLevel.None;

            if (string.Equals(Name, expression, StringComparison.OrdinalIgnoreCase))
                return MatchLevel.Full;

            var pos = Name.IndexOf(expression, StringComparison.OrdinalIgnoreCase);
            if (pos == 0)
                return MatchLevel.PartialBegin;

            if (pos > 0)
                return MatchLevel.PartialInside;

            return MatchLevel.None;
        }

        /// <summary>
        /// A declaration is valid only when it is the name itself, ignoring case.
        /// </summary>
        public virtual bool IsValid(string declaration)
        {
            return string.Equals(Name, declaration, StringComparison.OrdinalIgnoreCase);
        }
    }
}
