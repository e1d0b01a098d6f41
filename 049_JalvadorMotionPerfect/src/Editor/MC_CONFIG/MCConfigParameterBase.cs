#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

using Jalvador.BaseLib;


using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using System.IO;
#endregion

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// Represents a lightweight model of a MCConfig parameter. The data participates in validation and undo/redo functionality although 
	/// it does not have visual representation.
	/// </summary>
	internal class MCConfigParameterBase : NotifyPropertyChangedBase, IMCConfigParameter
	{
        /*
			=======================================================================
			== Private data
			======================================================================= 
			*/
        private String _name;
		private String _comment;
		private String _value;
		private IMCConfigModifier? _modifier;

		/*
		=======================================================================
		== Events
		======================================================================= 
		*/
		public event PropertyChangingEventHandler? PropertyChanging;

		/// <summary>
		/// Raised before each backing field changes so undo support can capture the old value; the
		/// matching changed notification follows the assignment.
		/// </summary>
		private void NotifyPropertyChanging([CallerMemberName] string? propertyName = null)
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Used by the parser; the value is set afterwards, and the modifier only when one was
		/// found on the line.
		/// </summary>
		public MCConfigParameterBase(String name, string comment)
		{
			_name = name;
			_comment = comment;
		}

        public MCConfigParameterBase(String name, IMCConfigModifier modifier)
        {
            _name = name;
            _modifier = modifier;
        }

        /*
			=======================================================================
			== Properties
			======================================================================= 
			*/
        /// <summary>
        /// Gets the name of this parameter.
        /// </summary>
        public String Name => _name;

		/// <summary>
		/// The comment to be associated with this parameter. Typically, a comment would describe the parameter(s) that are subsequent
		/// so from a display standpoint, we show the comment above the parameter.
		/// </summary>
		public string Comment { get => _comment; set
			{
				if (_comment != value)
				{
                    NotifyPropertyChanging(nameof(Comment));
					_comment = value;
					NotifyPropertyChanged(nameof(Comment));
				}
			} }

		/// <summary>
		/// Gets the modifier (a function call) associated with this parameter
		/// </summary>
		public IMCConfigModifier? Modifier { get => _modifier; set {
				if (_modifier != value)
				{
                    NotifyPropertyChanging(nameof(Modifier));
                    _modifier = value;
                    NotifyPropertyChanged(nameof(Modifier));
                }
            } }

		/// <summary>
		/// Gets or sets state of the parameter value-portion as modified by view. Data changed here results in Modified event firing.
		/// </summary>
		public string Value
		{
			get => _value;
			set
			{
				// Ordinal, case-sensitive comparison, so a change in letter case alone still
				// counts as a change and raises both notifications.
				if (String.Compare(_value, value, false) != 0)
				{
					NotifyPropertyChanging(nameof(Value));
					_value = value;
					NotifyPropertyChanged(nameof(Value));
				}
            }
		}

        /// <summary>
        /// Answers if the parameter is complete
        /// </summary>
        /// <returns></returns>
        public bool IsComplete(IMCConfigParameterValidator? validator) {
			// A parameter with a blank name or value is never complete; the validator is only
			// consulted once both are present.
			if(String.IsNullOrWhiteSpace(Name) || String.IsNullOrWhiteSpace(Value))
			{
				return false;
			}

			if (validator != null && !validator.Validate(this))
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Answers a unique clone of this object
        /// </summary>
        /// <returns></returns>
        public IMCConfigParameter Clone()
        {
            // The modifier is cloned so later edits to the copy never reach this parameter's
            // modifier.
            return new MCConfigParameterBase(Name, Modifier?.Clone()) { Comment = this.Comment, Value = Value };
        }

        
		public bool IsCommentSection => false;

		/// <summary>
		/// Gets a valid MCConfig configuration-line representing this parameter. A configuration line will look like:
		/// MOTOR1(START_VELOCITY) = 1950 'This is a comment tied to the next value
		/// </summary>
		/// <returns></returns>
		public override String ToString()
        {
			StringBuilder results = new StringBuilder();
			if(!String.IsNullOrWhiteSpace(Comment))
			{
				// Each comment line is written back with a leading apostrophe, added only when
				// missing, so it reparses as a comment line.
				foreach(var line in Comment.Split('\n'))
				{
					var commentLine = line.Trim();
					if (!commentLine.StartsWith("'"))
						commentLine = $"'{commentLine}";

					results.Append(commentLine);
					results.Append("\n");
				}
			}

			if(!String.IsNullOrWhiteSpace(Name))
			{
				results.Append(Name);
			}

			if (Modifier != null && !String.IsNullOrWhiteSpace(Modifier.Name))
			{
				results.Append($" {Modifier.ToString()}");
			}

			// The equals sign is always written, so a parameter without a value still reads back
			// as a parameter line.
			results.Append(" = ");

			if(!String.IsNullOrWhiteSpace(Value))
			{
				results.Append(Value);
			}

			return results.ToString();
        }



        /*
			=======================================================================
			== Private data
			======================================================================= 
			*/
        static readonly Regex _regexComment = new Regex(@"^\s*\'(?<Comment>.*)" 
			, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

		/// <summary>
		/// Regex to match a valid line in a MCCONFIG.OEM file.
		/// </summary>
		static readonly Regex _regexParameterWithModifier = new Regex(@"^\s*" +
			@"(?<Name>\S+(?<ArrayIndeces>\([\d\s,]+\))?)" +
			@"\s*" +
			@"(?<Modifier>\S+?\(.*\))?" +	// ? is NOT greedy
			@"\s*=\s*" +
			@"(?<Value>[-\w.,""\$]+)?" +
			@"(\s*\'(?<Comment>.*))?",

			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

		/// <summary>
		/// Splits text such as "ON (POWER_UP)" into the name "ON" and the value "POWER_UP", the
		/// text between the outer parentheses.
		/// </summary>
		static readonly Regex _regexModifier = new Regex(@"^\s*(?<ModifierName>\S+)\s*" +
															@"(\((?<ModifierValue>.*)\))\s*",
															RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);



        /// <summary>
        /// Parses a modifier into its parts.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ParseModifier(String text, out String name, out String value) {
			Match m = _regexModifier.Match(text);

			// Both outputs are empty whenever the text does not match.
			name = value = String.Empty;

			if (m.Success) {
				var modifierName = m.Groups["ModifierName"];
				var modifierValue = m.Groups["ModifierValue"];

				name = modifierName.Value;
				value = modifierValue.Value;

				return true;
			}

			return false;
		}


        private static bool ParseModifier(Group? group, out string name, out string value)
        {
			name = value = string.Empty;
			// A missing or unmatched group yields false with empty outputs.
			return group != null && group.Success && ParseModifier(group.Value, out name, out value);
        }


        /// <summary>
        /// Emits the accumulated comments, if any, as a standalone comment section and starts a
        /// fresh accumulator with the next index, so every section gets its own number.
        /// </summary>
        private static void AddCommentSection(ref MCConfigCommentSection.CommentAccumulator currentComment, List<IMCConfigParameter> parameters, ref int currentCommentSectionIndex)
        {
            String tempCommentSink = String.Empty;

            IMCConfigParameter? commentSection = currentComment.ReleaseAccumulator(out tempCommentSink);
            if (commentSection != null)
            {
                parameters.Add(commentSection);
                ++currentCommentSectionIndex;
                currentComment = MCConfigCommentSection.CreateCommentSection(currentCommentSectionIndex);
            }
        }

        public static IEnumerable<IMCConfigParameter> Parse(ILineIterator iterator, IMCConfigParameterEditor? context) {
            List<IMCConfigParameter> parameters = new List<IMCConfigParameter>();

            // We will keep track of the number of consecutive comment sections to have unique IDs for each. When a blank line occurs, the comment section group ends
            // and we reset it appropriately.
            int currentCommentSectionNumber = 0;

            //This is to make NEW comment sections to be able to be named to take into account existing comment sections.
            if (context != null)
                currentCommentSectionNumber = context.Parameters.OfType<MCConfigCommentSection>().Count();

            // Numbering starts one past the sections the editor already holds, so sections from
            // newly added text never share a number with existing ones.
            currentCommentSectionNumber++;  

            MCConfigCommentSection.CommentAccumulator currentComment = MCConfigCommentSection.CreateCommentSection(currentCommentSectionNumber);

            while(iterator.MoveNext())
            {
                String text = iterator.Text;

				if(!String.IsNullOrWhiteSpace(text))
				{
                    // Look for a comment, save it as the next parameter's comment
                    var commentMatch = _regexComment.Match(text);
                    if (commentMatch.Success)
                    {
                        // Group 1 is the named Comment group, the text after the apostrophe; blank
                        // comment lines are dropped rather than pushed.
                        var commentValue = commentMatch.Groups[1].Value;
                        if(!String.IsNullOrWhiteSpace(commentValue))
                        {
                            currentComment.Push(commentValue);
                        }

                        // Comment lines are tested first because the parameter pattern could also
                        // match a comment line that contains an equals sign.
                        continue;
                    }

                    // Example: ECAT_DC1(AXIS_ON) = ON (POWER_UP) 'Example Modifier / Parameter / Comment
                    commentMatch = _regexParameterWithModifier.Match(text);
                    if (commentMatch.Success)
                    {
                        var nameGroup = commentMatch.Groups[nameof(Name)];
                        var modifierGroup = commentMatch.Groups["Modifier"];
                        var valueGroup = commentMatch.Groups[nameof(Value)];
                        var comment = commentMatch.Groups[nameof(Comment)];

                        if (nameGroup != null && nameGroup.Success)
                        {
                            IMCConfigModifier? modifier = null;
                            String parameterName = String.Empty;                            

                            if (modifierGroup != null && modifierGroup.Success)
                            {
                                String name, value;
                                if (ParseModifier(modifierGroup, out name, out value))
                                {
                                    modifier = new MCConfigModifierBase(name, value);
                                }

                                parameterName = nameGroup.Value;
                            }
                            else
                            {
                                parameterName = nameGroup.Value;
                            }

                            // If this command has a 'comment' on the same line, push it into the comment stack (Like a postscript comment)
                            if(comment != null && comment.Success && !String.IsNullOrWhiteSpace(comment.Value))
                            {
                                // A trailing comment on the same line is merged into the pending
                                // comments, so it is written back above the parameter rather than
                                // after it.
                                currentComment.Push(comment.Value);
                            }

                            // Grab the comment section
                            var commentSection = String.Empty;
                            // Releasing hands every pending comment to this parameter and empties
                            // the accumulator, so comments attach to the next parameter that
                            // follows them.
                            currentComment.ReleaseAccumulator(out commentSection);

                            var parameter = new MCConfigParameterBase(parameterName, commentSection);
                            parameter.Modifier = modifier;

                            if (valueGroup != null && valueGroup.Success)
                                parameter.Value = valueGroup.Value;

                            parameters.Add(parameter);

                            continue;
                        }
                    }
                }
				else
				{
					// A blank line ends a comment group; comments not yet claimed by a parameter
					// become their own section.
					AddCommentSection(ref currentComment, parameters, ref currentCommentSectionNumber);
				}

			}

            // Flushes comments left after the last parameter, so trailing comments are kept.
            AddCommentSection(ref currentComment, parameters, ref currentCommentSectionNumber);


            return parameters;
		}



        public static void Format(IEnumerable<IMCConfigParameter> parameters, TextWriter stream)
		{
			Boolean isFirst = true;

			foreach(var parameter in parameters)
			{
				if (isFirst)
				{
					isFirst = false;
				}
				else 
				{
					// Parameters are separated by one blank line; no newline is written after the
					// last one.
					stream.WriteLine();
					stream.WriteLine();
				}

				stream.Write(parameter);
			}
		}

    }
}
