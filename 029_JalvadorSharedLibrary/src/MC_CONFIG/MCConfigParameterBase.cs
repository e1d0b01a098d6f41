/*
 * Represents one name = value line of an MC config, with an optional modifier and comment, and
 * converts between text and parameter lists. Parse reads lines from an ILineIterator: comment
 * lines build up in a comment accumulator, a blank line moves that accumulator into the list as a
 * comment-section entry, and a parameter line takes the pending comment text and is built through
 * MCConfigParameterFactory. Format writes a list back with one empty line between entries, and
 * ToString renders each parameter as apostrophe-prefixed comment lines followed by Name Modifier =
 * Value. Setters raise PropertyChanging before storing a value and PropertyChanged after.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.MC_CONFIG
{
    public class MCConfigParameterBase : BaseLib.NotifyPropertyChangedBase, IMCConfigParameter, INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Private fields - Public Constants - Events
        private string _name;
        private string _comment;
        private string _value;
        private IMCConfigModifier _modifier;

        private void NotifyPropertyChanging([CallerMemberName] string propertyName = null)
        {
            var eh = this.PropertyChanging;
            if (eh != null)
                eh(this, new PropertyChangingEventArgs(propertyName));
        }
        public event PropertyChangingEventHandler PropertyChanging;
        #endregion

        #region Ctor
        public MCConfigParameterBase(string name, string comment)
        {
            this._name = name;
            this._comment = comment;
        }

        /// <summary>
        /// Leaves comment and value null until they are assigned, as Clone does through its object
        /// initializer.
        /// </summary>
        public MCConfigParameterBase(string name, IMCConfigModifier modifier)
        {
            this._name = name;
            this._modifier = modifier;
        }
        #endregion

        #region Default interface implementation IMCConfigParameter
        public string Name { get { return this._name; } }

        public string Comment
        {
            get { return this._comment; }
            set
            {
                if (this._comment != value)
                {
                    // PropertyChanging fires before the field is written, so listeners can still
                    // read the old value.
                    this.NotifyPropertyChanging("Comment");
                    this._comment = value;
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        public IMCConfigModifier Modifier
        {
            get { return this._modifier; }
            set
            {
                if (this._modifier != value)
                {
                    this.NotifyPropertyChanging("Modifier");
                    this._modifier = value;
                    NotifyPropertyChanged("Modifier");
                }
            }
        }

        public string Value
        {
            get { return this._value; }
            set
            {
                // String.Compare treats two nulls as equal but ranks null below any string, so a
                // change from null to empty counts as a change.
                if (String.Compare(this._value, value) != 0)
                {
                    this.NotifyPropertyChanging("Value");
                    this._value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public bool IsComplete(IMCConfigParameterValidator validator)
        {
            // A blank name or value is always incomplete; otherwise a null validator means
            // complete, and a given validator decides.
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Value)) return false;
            return !(validator != null && !validator.Validate(this));
        }

        public IMCConfigParameter Clone()
        {
            // The modifier goes through its own Clone rather than being shared with the copy.
            return new MCConfigParameterBase(this.Name, Modifier == null ? null : Modifier.Clone())
            {
                Comment = this.Comment,
                Value = this.Value
            };
        }

        public bool IsCommentSection { get { return false; } }

        #endregion

        #region Public methods
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            if (!string.IsNullOrWhiteSpace(this.Comment))
            {
                string[] comment = this.Comment.Split('\n');
                foreach (var item in comment)
                {
                    string line = item.Trim();
                    if (!line.StartsWith("'"))
                    {
                        line = "'" + line;
                    }

                    stringBuilder.Append(line);
                    stringBuilder.Append("\n");
                }
            }

            // Example: name Speed, modifier Unit with value mm, and value 10 give Speed Unit(mm) =
            // 10; the " = " is written even when the value is blank.
            if (!string.IsNullOrWhiteSpace(Name))
                stringBuilder.Append(Name);
            if (Modifier != null && !string.IsNullOrWhiteSpace(Modifier.Name))
                stringBuilder.Append(" " + Modifier.ToString());
            stringBuilder.Append(" = ");
            if (!string.IsNullOrWhiteSpace(Value))
                stringBuilder.Append(Value);
            return stringBuilder.ToString();
        }
        #endregion Public methods

        #region Static private methods - fields
        /// <summary>
        /// Matches a line whose first non-space character is an apostrophe and captures everything
        /// after it.
        /// </summary>
        private static readonly Regex _regexComment =
            new Regex(@"^\s*\'(?<Comment>.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Captures a name with optional parenthesised indices, an optional X(...) modifier, an
        /// optional = value and an optional trailing ' comment, with no end anchor. Example:
        /// Speed(1) Unit(mm) = 10.5 'max gives Name Speed(1), Modifier Unit(mm), Value 10.5 and
        /// Comment max.
        /// </summary>
        private static readonly Regex _regexParameterWithModifier =
            new Regex(@"^\s*(?<Name>[\w\d_]+(?<ArrayIndeces>\s*\(\s*[\d\s\w"",]+\s*\))?)\s*" +
                        @"(?<Modifier>\S+?\(.*?\))?" +
                        @"(?<optional_value>\s*\=\s*(?<Value>[-\w.,""""\$]+)?)?" +
                        @"(\s*\'(?<Comment>.*))?",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Splits modifier text into the part before the parentheses and the text inside them; for
        /// example, Unit(mm) gives Unit and mm.
        /// </summary>
        private static readonly Regex _regexModifier =
            new Regex(@"^\s*(?<ModifierName>\S+)\s*(\((?<ModifierValue>.*)\))\s*",
                        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public static bool ParseModifier(string text, out string name, out string value)
        {
            // Both outputs are empty strings, not null, when the text does not match.
            name = value = string.Empty;

            Match match = _regexModifier.Match(text);
            if (match.Success)
            {
                Group groupName = match.Groups["ModifierName"];
                Group groupValue = match.Groups["ModifierValue"];

                name = groupName.Value;
                value = groupValue.Value;
                return true;
            }

            return false;
        }

        private static bool ParseModifier(Group group, out string name, out string value)
        {
            name = value = string.Empty;
            // An absent or unmatched group returns false with both outputs empty.
            if (group == null || !group.Success)
                return false;

            return ParseModifier(group.Value, out name, out value);
        }

        private static void AddCommentSection(ref MCConfigCommentSection.CommentAccumulator currentComment, List<IMCConfigParameter> parameters, ref int currentCommentSectionIndex)
        {
            string dummy = string.Empty;
            // A non-null result means there was comment text to keep: the section is added, and an
            // accumulator with the next index replaces the used one. A null result adds nothing
            // and leaves the index as it is.
            IMCConfigParameter commentSection = currentComment.ReleaseAccumulator(out dummy);

            if (commentSection != null)
            {
                parameters.Add(commentSection);
                currentCommentSectionIndex++;
                currentComment = MCConfigCommentSection.CreateCommentSection(currentCommentSectionIndex);
            }
        }
        #endregion

        public static IEnumerable<IMCConfigParameter> Parse(ILineIterator iterator, IMCConfigParameterEditor context)
        {
            List<IMCConfigParameter> parameterList = new List<IMCConfigParameter>();

            int currentCommentSectionIndex = 0;
            if (context != null)
            {
                // Numbering continues after the comment sections already in the editor, so
                // sections from this parse take the next free indices; without a context the count
                // starts at 1.
                currentCommentSectionIndex = context.Parameters.OfType<MCConfigCommentSection>().Count();
            }

            currentCommentSectionIndex++;

            var currentComment = MCConfigCommentSection.CreateCommentSection(currentCommentSectionIndex);
            while (iterator.MoveNext())
            {
                string text = iterator.Text;

                // A blank line ends a comment block: any pending comment goes to AddCommentSection
                // as a stand-alone entry instead of attaching to the next parameter.
                if (string.IsNullOrWhiteSpace(text))
                {
                    AddCommentSection(ref currentComment, parameterList, ref currentCommentSectionIndex);
                    continue;
                }

                Match match = _regexComment.Match(text);
                if (match.Success)
                {
                    // Group 1 is the Comment group; comment lines that are blank after the
                    // apostrophe are dropped rather than pushed.
                    string commentString = match.Groups[1].Value;
                    if (!string.IsNullOrWhiteSpace(commentString))
                    {
                        currentComment.Push(commentString);
                    }

                    continue;
                }

                // Lines that match neither pattern are skipped without an error.
                match = _regexParameterWithModifier.Match(text);
                if (match.Success)
                {
                    Group groupParameterName = match.Groups["Name"];
                    Group groupModifier = match.Groups["Modifier"];
                    Group groupValue = match.Groups["Value"];
                    Group groupComment = match.Groups["Comment"];

                    if (groupParameterName != null && groupParameterName.Success)
                    {
                        IMCConfigModifier modifier = null;
                        string parameterName = string.Empty;

                        if (groupModifier != null && groupModifier.Success)
                        {
                            string modifierName;
                            string modifierValue;
                            // If the modifier text cannot be split, the parameter is still
                            // created, just without a modifier.
                            if (ParseModifier(groupModifier, out modifierName, out modifierValue))
                            {
                                modifier = new MCConfigModifierBase(modifierName, modifierValue);
                            }

                            parameterName = groupParameterName.Value;
                        }
                        else
                        {
                            parameterName = groupParameterName.Value;
                        }

                        // The trailing comment is pushed after any comment lines above it, so it
                        // ends up last in the parameter's comment.
                        if (groupComment != null && groupComment.Success && !string.IsNullOrWhiteSpace(groupComment.Value))
                        {
                            currentComment.Push(groupComment.Value);
                        }

                        string comment = string.Empty;
                        // The text released from the accumulator becomes this parameter's comment;
                        // that accumulator has received the comment lines above plus the trailing
                        // comment.
                        currentComment.ReleaseAccumulator(out comment);

                        // The factory picks the concrete parameter type; a missing value is passed
                        // as an empty string.
                        IMCConfigParameter parameter =
                            MCConfigParameterFactory.CreateParameter(parameterName, modifier,
                                                                        groupValue != null && groupValue.Success ? groupValue.Value : string.Empty,
                                                                        comment);

                        parameterList.Add(parameter);
                    }
                }
            }

            // Flushes comment lines left after the last parameter so they are kept as a final
            // comment section.
            AddCommentSection(ref currentComment, parameterList, ref currentCommentSectionIndex);
            return parameterList;
        }

        public static void Format(IEnumerable<IMCConfigParameter> parameters, System.IO.TextWriter stream)
        {
            bool firstEntry = true;
            foreach (IMCConfigParameter parameter in parameters)
            {
                if (firstEntry)
                {
                    firstEntry = false;
                }
                else
                {
                    // Two line breaks end the previous entry and leave one empty line before the
                    // next, which Parse reads as the end of a comment block; nothing is written
                    // after the last entry.
                    stream.WriteLine();
                    stream.WriteLine();
                }

                // Writes the text that the parameter's ToString produces.
                stream.Write(parameter);
            }
        }
    }
}
