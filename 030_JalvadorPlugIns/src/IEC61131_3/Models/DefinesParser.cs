using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	/// <summary>
	/// A static class containing method for extraction of defines from text.
	/// </summary>
	public static class DefinesParser
	{
		#region public static methods

		/// <summary>
		/// Parses defines from the specified IEC object text.
		/// </summary>
		/// <param name="objectPOU">The object POU.</param>
		/// <returns>The enumeration of parsed defines.</returns>
		public static IEnumerable<IECObjectDefine> ParseDefines(IECObjectPOU objectPOU)
		{
			return ParseDefines(objectPOU.Text, objectPOU.Container, objectPOU);
		}

		/// <summary>
		/// Parses defines from the specified IEC object text.
		/// </summary>
		/// <param name="globalDefines">The global defines.</param>
		/// <returns>The enumeration of parsed defines.</returns>
		public static IEnumerable<IECObjectDefine> ParseDefines(IECObjectGlobalDefines globalDefines)
		{
			return ParseDefines(globalDefines.Text, globalDefines.Container, globalDefines);
		}

		#endregion

		#region internal static methods

		/// <summary>
		/// Parses defines from the specified IEC object text.
		/// </summary>
		/// <param name="text">The text. [required]</param>
		/// <param name="container">The container. [required]</param>
		/// <param name="parent">The parent IEC object. [required]</param>
		/// <returns>The enumeration of parsed defines.</returns>
		internal static IEnumerable<IECObjectDefine> ParseDefines(string text, IECContainer container, IECObject parent)
		{
			List<IECObjectDefine> result = new List<IECObjectDefine>();

			// Any parsing failure is logged and gives an empty or partial list, so callers never
			// see an exception.
			try
			{
				result.AddRange(
					ParseDefines(text).Select(
						item =>
						new IECObjectDefine(container, parent, item.Name, item.Value, item.Offset, item.Line, item.LineBase, item.Column)));
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, Localizable.StrErrorOccurredDuringDefinitionParsing_, ex);
			}
			return result;
		}

		/// <summary>
		/// Parses defines from the specified text.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>The enumeration of <see cref="DefineInfo"/> structures containing extracted defines.</returns>
		internal static IEnumerable<DefineInfo> ParseDefines(string text)
		{
			List<DefineInfo> result = new List<DefineInfo>();

			int line = 0;

			if (!String.IsNullOrWhiteSpace(text))
			{
				// The loop works one line at a time. beginIndex marks the start of the current
				// line for the comment check.
				for (int i = 0, beginIndex = 0; i < text.Length; i++)
				{
					// Eat comments if any are found.
					if (STParser.IsInComment(i, beginIndex, text))
					{
						int commentRestLength = text.Length - i;
						string comment = STParser.EatComment(text, i, commentRestLength);
						// Skips the whole comment. Newlines inside it still count toward the line
						// number.
						i += comment.Length;
						line += comment.Count(item => item == '\n');
					}

					beginIndex = i;
					int processedBeginIndex = i;

					int endlinePos = text.IndexOf("\n", i);

					string currentText = String.Empty;
					if (endlinePos >= 0)
					{
						line++;
						currentText = text.Substring(i, endlinePos - i);
						// i stops on the newline, and the loop's i++ then moves to the start of
						// the next line.
						i = endlinePos;
					}
					else
					{
						line++;
						currentText = text.Substring(i);
						i = text.Length;
					}

					if (!String.IsNullOrWhiteSpace(currentText))
					{
						Match match = _defineMatch.Match(currentText);
						if (match.Success)
						{
							Group nameGroup = match.Groups["name"];
							string name = nameGroup.Value;
							string value = null;
							int valueBeginIndex = nameGroup.Index + nameGroup.Length;
							// A define with nothing after its name gets a null value.
							if (valueBeginIndex < currentText.Length) // Ensure that there is anything left
							{
								int pos = currentText.Length;
								for (int j = valueBeginIndex; j < currentText.Length; j++)
								{
									try
									{
										// The value ends where a trailing comment starts on the
										// same line.
										if (STParser.IsInComment(j, currentText))
										{
											pos = j;
											break;
										}
									}
									catch (ParserException)
									{
										// Ignore failures in inline comment. E.g. AAA +500 (* T_REMAINING(IN:= AAA +50   += AB) (* *) this will throw an exception because of the unbalanced parentheses within the AAA comment.
										int endOfComment = currentText.IndexOf("*)");
										if (endOfComment >= 0)
										{
											pos = endOfComment;
										}
									}
								}

								// pos below the line length means a comment was found, so only the
								// text before it is kept.
								if (pos < currentText.Length)
								{
									string valueText = currentText.Substring(valueBeginIndex, pos - valueBeginIndex);
									if (!String.IsNullOrWhiteSpace(valueText))
									{
										valueText = valueText.Trim();

										// Chop off the beginning of one-line comment within the value if one has been found
										if (valueText.EndsWith("'"))
										{
											valueText = valueText.Substring(0, valueText.Length - 1);
										}
											// Chop off the beginning of multi-line comment within the value if one has been found
										else if (valueText.EndsWith("(*"))
										{
											valueText = valueText.Substring(0, valueText.Length - 2);
										}

										valueText = valueText.Trim();

										if (valueText.EndsWith(";"))
										{
											valueText = valueText.Substring(0, valueText.Length - 1);
										}

										value = valueText;
									}
								}
								else
								{
									string valueText = currentText.Substring(valueBeginIndex);
									if (!String.IsNullOrWhiteSpace(valueText))
									{
										value = valueText.Trim();
									}
								}

								// Chop off the end of the multi-line comment if one has been preset
								if (!String.IsNullOrWhiteSpace(value) && value.EndsWith("*)"))
								{
									value = value.Substring(0, value.Length - 2).Trim();
								}
							}

							// Only the first definition of a name is kept. Later duplicates are
							// ignored.
							if (!result.Any(item => item.Name == name))
							{
								// The offset is measured in the whole text. The column is the
								// name's index within its line.
								result.Add(new DefineInfo(name, processedBeginIndex + nameGroup.Index, value, line, 1, nameGroup.Index));
							}
						}
					}
				}
			}
			return result;
		}

		#endregion

		#region static data

		/// <summary>
		/// Case-insensitive, so "#DEFINE" also matches. The name must start with a word character.
		/// </summary>
		private static readonly Regex _defineMatch = new Regex(@"^\s*#define\s*(?<name>[\w][\w_.\d]*)\s*",
			RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);

		#endregion

		#region subclasses

		/// <summary>
		/// Internal structure containing information about a define.
		/// </summary>
		internal struct DefineInfo
		{
			#region construction and destruction

			/// <summary>
			/// Initializes a new instance of the <see cref="DefineInfo"/> structure.
			/// </summary>
			/// <param name="name">The define name.</param>
			/// <param name="offset">The define name offset within the container text.</param>
			/// <param name="value">The define value.</param>
			/// <param name="line">The define line.</param>
			/// <param name="lineBase">The define line base.</param>
			/// <param name="column">The define column.</param>
			internal DefineInfo(string name, int offset, string value, int line, int lineBase, int column)
			{
				Name = name;
				Value = value;
				Offset = offset;
				Line = line;
				LineBase = lineBase;
				Column = column;
			}

			#endregion

			#region public members

			internal readonly string Name;
			internal readonly string Value;
			internal readonly int Offset;
			internal readonly int Line;
			internal readonly int LineBase;
			internal readonly int Column;

			#endregion
		}

		#endregion
	}
}
