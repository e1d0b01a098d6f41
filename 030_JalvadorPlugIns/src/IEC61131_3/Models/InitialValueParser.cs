/*
 * Reads and rewrites one element of an IEC initial-value text, such as a bracketed array literal
 * or a parenthesized list of 'name := value' members. A dotted path is parsed into a linked chain
 * of PathNode segments, and segments with brackets are checked against the container's array
 * variables. The initial value text is parsed into a tree of ValueNode objects. Reading walks that
 * tree along the path and yields empty text where nothing is stored. Writing creates missing nodes
 * along the way and returns the whole tree rendered back to text. Both structures are disposed
 * after each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public static class InitialValueParser
	{
		/// <summary>
		/// The first path segment stands for the variable itself, so the path 'v.a' reads member
		/// 'a' of a structure value.
		/// </summary>
		public static string GetInitialValueFor(string path, string initialValue, IECContainer container)
		{
			using (PathNode rootPath = PathNode.Parse(path, container))
			{
				using (ValueNode rootValue = ValueNode.Parse(initialValue))
				{
					return rootValue.GetValueFor(rootPath);
				}
			}
		}

		/// <summary>
		/// Returns the complete new initial value text, not just the changed element. An empty
		/// current value is rebuilt from the shape of the path.
		/// </summary>
		public static string SetInitialValueFor(string path, string currentValue, string newValue, IECContainer container)
		{
			using (PathNode rootPath = PathNode.Parse(path, container))
			{
				using (ValueNode rootValue = ValueNode.Parse(currentValue))
				{
					return ValueNode.SetValueFor(rootValue, rootPath, newValue);
				}
			}
		}

		/// <summary>
		/// Moves index (and left, the characters still to read) past the string literal that opens
		/// at index; '$' escapes the next character.
		/// </summary>
		internal static void SkipStringLiteral(string initialValue, ref int index, ref int left)
		{
			char quote = initialValue[index];
			index++; left--;
			while (left > 0 && initialValue[index] != quote)
			{
				// A '$' escape consumes two characters only when both remain, so an escape at the
				// very end cannot step past the text.
				int step = initialValue[index] == '$' && left > 1 ? 2 : 1;
				index += step; left -= step;
			}
			// The closing quote is consumed only if it was reached, so an unterminated literal
			// leaves index at the end of the text.
			if (left > 0)
			{
				index++; left--;
			}
		}

		/// <summary>
		/// One segment of a dotted path, linked to the following segment through Next. Only
		/// segments with brackets carry Indeces and Dimensions.
		/// </summary>
		private class PathNode : IDisposable
		{
			public string Symbol { get; private set; }
			public List<int> Indeces { get; private set; }
			public List<int> Dimensions { get; private set; }
			public PathNode Next { get; private set; }

			private PathNode(string path, string current_path, IECContainer container)
			{
				int arrayOpenBracket = path.IndexOf('[');
				// A segment with no '[' (or one starting with it) is kept as a plain symbol, with
				// no lookup in the container.
				if (arrayOpenBracket <= 0)
				{
					Symbol = path;
					return;
				}

				// The lookup joins the preceding segments with this one, brackets included, so 'a'
				// and 'b[1]' give 'a.b[1]'.
				string full_path = String.IsNullOrEmpty(current_path) ? path : current_path + "." + path;
				IECObjectVariable variable = container.FindVariableByPath(full_path, String.Empty, false);
				if (variable == null)
				{
					throw new ArgumentException(String.Format(Localizable.StrInvalidPathToVariableSpecified_0_, full_path));
				}

				if (!variable.IsArray)
				{
					throw new ArgumentException(String.Format(Localizable.StrExpectedArrayVariable_0_, variable.DisplayName));
				}

				int arrayCloseBracket = STParser.MatchOpeningBracket(path, arrayOpenBracket + 1, path.Length - 1, true, '[', ']');

				Symbol = path.Substring(0, arrayOpenBracket);
				Indeces = StringToEnumerableReader.TryReadIntegers(path.Substring(arrayOpenBracket + 1, arrayCloseBracket - arrayOpenBracket - 1), ',');
				// Dimensions come from the variable's declaration, so the path must give exactly
				// one index per declared dimension, or an ArgumentException is thrown.
				Dimensions = StringToEnumerableReader.TryReadIntegers(variable.ArrayMultyDimension, ',');
				if (Indeces.Count != Dimensions.Count)
				{
					throw new ArgumentException(String.Format(Localizable.StrInvalidArrayIndecesSpecifiedForVariable_0_, variable.DisplayName));
				}
			}

			/// <summary>
			/// Disposal follows Next, so disposing the root clears the whole chain.
			/// </summary>
			public void Dispose()
			{
				if (Indeces != null)
				{
					Indeces.Clear();
					Indeces = null;
				}
				if (Dimensions != null)
				{
					Dimensions.Clear();
					Dimensions = null;
				}
				Symbol = String.Empty;
				if (Next != null)
				{
					Next.Dispose();
					Next = null;
				}
			}

			public static PathNode Parse(string path, IECContainer container)
			{
				// An empty path yields null rather than a node.
				if (string.IsNullOrEmpty(path))
				{
					return null;
				}

				// Every '.' starts a new segment. curPath collects the segments already seen, so
				// each segment is resolved under its parents.
				string[] symbols = path.Split(new[] {'.'});
				StringBuilder curPath = new StringBuilder();
				PathNode rootNode = null;
				PathNode curNode = null;
				foreach (string symbol in symbols)
				{
					PathNode newNode = new PathNode(symbol, curPath.ToString(), container);
					if (rootNode == null)
					{
						rootNode = newNode;
					}
					if (curNode != null)
					{
						curNode.Next = newNode;
					}
					curNode = newNode;
					if (curPath.Length > 0)
					{
						curPath.Append('.');
					}

					curPath.Append(symbol);
				}

				return rootNode;
			}
		}

		/// <summary>
		/// Base of the parsed value tree. Get and Set receive the path segment that selected this
		/// node, and Set returns this node's new text.
		/// </summary>
		private abstract class ValueNode : IDisposable
		{
			public abstract string GetValueFor(PathNode node);

			public abstract string SetValueFor(PathNode node, string value);

			public virtual void Dispose()
			{
			}

			public abstract bool IsEmptyValue { get; }

			public static ValueNode Parse(string initialValue)
			{
				int outBeginIndex = -1;
				int outEndIndex = -1;
				bool outIsSpecialSeparator;
				// Only the first token picks the node kind: a leading '[' gives an array and a
				// leading '(' gives a structure. Anything else is kept as one trimmed simple
				// value.
				string token = STParser.EatWord(initialValue, 0, initialValue.Length, out outBeginIndex, out outEndIndex, out outIsSpecialSeparator, STParser.IsCommentSeparatorArrayOrBracketToken);
				if (string.IsNullOrEmpty(token))
				{
					// Empty input maps to one shared EmptyValueNode instance, so callers replace
					// it rather than change it.
					return Singleton<EmptyValueNode>.Instance;
				}
				else
				{
					if (outIsSpecialSeparator)
					{
						if (token == "[")
						{
							int arrayCloseBracket = STParser.MatchOpeningBracket(initialValue, outBeginIndex + 1, initialValue.Length - 1, true, '[', ']');
							// The index is moved to the last character inside the brackets, or to
							// the end of the text when no match is found. For '[1,2]' the close is
							// 4, becomes 3, and the substring is '1,2'.
							arrayCloseBracket = arrayCloseBracket > 0 ? arrayCloseBracket - 1 : initialValue.Length - 1;
							return ArrayNode.ParseArrayValues(initialValue.Substring(outBeginIndex + 1, arrayCloseBracket - outBeginIndex));
						}
						else if (token == "(")
						{
							int complexCloseBracket = STParser.MatchOpeningBracket(initialValue, outBeginIndex + 1, initialValue.Length - 1, true, '(', ')');
							complexCloseBracket = complexCloseBracket > 0 ? complexCloseBracket - 1 : initialValue.Length - 1;
							return ComplexValueNode.ParseComplexValue(initialValue.Substring(outBeginIndex + 1, complexCloseBracket - outBeginIndex));
						}
					}

					return SimpleValueNode.ParseSimpleValue(initialValue);
				}
			}

			public static string SetValueFor(ValueNode rootValue, PathNode rootPath, string newValue)
			{
				// An empty root has no shape, so one is made from the path. It becomes an array
				// when the first segment has indices, a structure when more segments follow, and
				// otherwise a simple value.
				if (rootValue is EmptyValueNode)
				{
					if (rootPath.Dimensions != null)
					{
						rootValue = new ArrayNode();
					}
					else if (rootPath.Next != null)
					{
						rootValue = new ComplexValueNode();
					}
					else
					{
						rootValue = new SimpleValueNode(newValue);
					}
				}

				return rootValue.SetValueFor(rootPath, newValue);
			}
		}

		/// <summary>
		/// Stands for a missing value. Reading it gives empty text and setting it changes nothing,
		/// which is why callers swap it for a real node before setting.
		/// </summary>
		private class EmptyValueNode : ValueNode
		{
			public override string GetValueFor(PathNode node)
			{
				return string.Empty;
			}

			public override string SetValueFor(PathNode node, string value)
			{
				return ToString();
			}

			public override string ToString()
			{
				return string.Empty;
			}

			public override bool IsEmptyValue
			{
				get { return true; }
			}
		}

		private class SimpleValueNode : ValueNode
		{
			public SimpleValueNode(string value)
			{
				_value = value;
			}

			private string _value;

			public override string GetValueFor(PathNode node)
			{
				return _value;
			}

			public override string SetValueFor(PathNode node, string value)
			{
				// Setting ignores the path and replaces the whole text.
				return _value = value;
			}

			public static ValueNode ParseSimpleValue(string initialValue)
			{
				return new SimpleValueNode(initialValue.Trim());
			}

			public override string ToString()
			{
				if (_value == null)
				{
					return string.Empty;
				}

				return _value.ToString();
			}

			public override void Dispose()
			{
				_value = null;
			}

			public override bool IsEmptyValue
			{
				get { return string.IsNullOrWhiteSpace(_value); }
			}
		}

		/// <summary>
		/// Elements sit in one flat list, whatever the number of dimensions.
		/// </summary>
		private class ArrayNode : ValueNode
		{
			private List<ValueNode> _elements = new List<ValueNode>();

			/// <summary>
			/// Combines indices so that the last one varies fastest: offset = idx[k] + dims[k] *
			/// offset(k-1). For dimensions [3,4] and indices [2,1], the result is 1 + 4 * 2 = 9.
			/// </summary>
			private static int CalculateLinearOffset(List<int> indeces, List<int> dimensions, int currentIndex)
			{
				int outOffset = indeces[currentIndex];
				if (currentIndex > 0)
				{
					outOffset += dimensions[currentIndex] * CalculateLinearOffset(indeces, dimensions, currentIndex - 1);
				}

				return outOffset;
			}

			public override string GetValueFor(PathNode node)
			{
				if (node.Indeces == null || node.Indeces.Count <= 0)
				{
					throw new ArgumentNullException("No array indeces provided");
				}

				if (node.Dimensions == null || node.Dimensions.Count <= 0)
				{
					throw new ArgumentNullException("No array dimensions provided");
				}

				int linearOffset = CalculateLinearOffset(node.Indeces, node.Dimensions, node.Indeces.Count - 1);
				// Offsets beyond the parsed elements read as empty text rather than failing.
				if (linearOffset < _elements.Count)
				{
					// The same segment is passed on, and a structure element advances to the next
					// segment itself.
					return _elements[linearOffset].GetValueFor(node);
				}

				return string.Empty;
			}

			public override string SetValueFor(PathNode node, string value)
			{
				if (node.Indeces == null || node.Indeces.Count <= 0)
				{
					throw new ArgumentNullException("No array indeces provided");
				}

				if (node.Dimensions == null || node.Dimensions.Count <= 0)
				{
					throw new ArgumentNullException("No array dimensions provided");
				}

				int linearOffset = CalculateLinearOffset(node.Indeces, node.Dimensions, node.Indeces.Count - 1);
				// Positions up to the offset are padded with the shared empty node.
				while (linearOffset >= _elements.Count)
				{
					_elements.Add(Singleton<EmptyValueNode>.Instance);
				}

				// Empty slots are replaced, never set, because the padding node is shared.
				if (_elements[linearOffset] is EmptyValueNode)
				{
					if (node.Next != null)
					{
						_elements[linearOffset] = new ComplexValueNode();
					}
					else
					{
						_elements[linearOffset] = new SimpleValueNode(value);
					}
				}

				_elements[linearOffset].SetValueFor(node, value);

				return ToString();
			}

			public override string ToString()
			{
				if (!IsEmptyValue)
				{
					// Padded empty positions still take their place in the list, which keeps later
					// elements at their offsets.
					return string.Format("[{0}]", EnumerableToStringFormatter.Format(_elements, ", ", el => el.ToString()));
				}

				return string.Empty;
			}

			public override void Dispose()
			{
				if (_elements != null)
				{
					foreach (ValueNode node in _elements)
					{
						node.Dispose();
					}
					_elements.Clear();
				}
				_elements = null;
			}

			/// <summary>
			/// Splits the text inside the brackets at top-level commas and parses each piece
			/// recursively, so nested arrays and structures become child nodes.
			/// </summary>
			public static ValueNode ParseArrayValues(string initialValue)
			{
				int index = 0;
				int startPos = 0;
				int left = initialValue.Length;
				ArrayNode rootNode = new ArrayNode();

				while (left > 0)
				{
					// array values are delimited by ','
					if (initialValue[index] == ',')
					{
						rootNode._elements.Add(Parse(initialValue.Substring(startPos, index - startPos)));
						index++; left--;
						startPos = index;
					}
					else if (initialValue[index] == '\'' || initialValue[index] == '"')
					{
						// Skips a string literal, so commas inside quotes do not split the element.
						SkipStringLiteral(initialValue, ref index, ref left);
					}
					else if (initialValue[index] == '(')
					{
						int closePos = STParser.MatchOpeningBracket(initialValue, index + 1, initialValue.Length - 1, true, '(', ')');
						closePos = closePos < 0 ? initialValue.Length - 1 : closePos;
						// index lands on the matching bracket, which the next pass steps over, so
						// commas inside the group do not split it. With no match, index goes to
						// the last character.
						int consumed = closePos - index;
						index += consumed;
						left -= consumed;
					}
					else if (initialValue[index] == '[')
					{
						int closePos = STParser.MatchOpeningBracket(initialValue, index + 1, initialValue.Length - 1, true, '[', ']');
						closePos = closePos < 0 ? initialValue.Length - 1 : closePos;
						int consumed = closePos - index;
						index += consumed;
						left -= consumed;
					}
					else
					{
						index++; left--;
					}
				}

				// The last piece is added only if text follows the final comma, so '1,2,' yields
				// two elements.
				if (startPos < index)
				{
					rootNode._elements.Add(Parse(initialValue.Substring(startPos, index - startPos)));
				}

				return rootNode;
			}

			public override bool IsEmptyValue
			{
				get
				{
					if (_elements != null)
					{
						// True when no element holds a value, including when the list is empty.
						// After Dispose it reports false.
						return _elements.FirstOrDefault(e => !e.IsEmptyValue) == null;
					}

					return false;
				}
			}
		}

		/// <summary>
		/// A structure value keyed by member name. Reading and setting match names without regard
		/// to case.
		/// </summary>
		private class ComplexValueNode : ValueNode
		{
			private Dictionary<string, ValueNode> _members = new Dictionary<string, ValueNode>();

			public override string GetValueFor(PathNode node)
			{
				// The incoming segment is the one that selected this structure, so the member name
				// comes from the next segment when there is one.
				node = node != null && node.Next != null ? node.Next : node;

				if (node != null)
				{
					foreach (string symbol in _members.Keys)
					{
						if (string.Compare(symbol, node.Symbol, true) == 0)
						{
							return _members[symbol].GetValueFor(node);
						}
					}

					return string.Empty;
				}

				throw new ArgumentNullException("Expected member name.");
			}

			public override string SetValueFor(PathNode node, string value)
			{
				node = node != null && node.Next != null ? node.Next : node;
				if (node != null)
				{
					// An existing key is matched ignoring case and keeps its original spelling. A
					// new member is created to fit the segment: an array, a nested structure, or a
					// simple value.
					string key = _members.Keys.FirstOrDefault(k => string.Compare(k, node.Symbol, true) == 0);
					if (key == null)
					{
						key = node.Symbol;
						if (node.Dimensions != null)
						{
							_members[key] = new ArrayNode();
						}
						else
						{
							_members[key] = node.Next != null ? (ValueNode) new ComplexValueNode() : new SimpleValueNode(value);
						}
					}

					_members[key].SetValueFor(node, value);
				}
				else
				{
					throw new ArgumentNullException("Expected member name.");
				}

				return ToString();
			}

			public override string ToString()
			{
				if (!IsEmptyValue)
				{
					// Members with empty values are left out, and a structure whose members are
					// all empty renders as empty text rather than '()'.
					return string.Format("({0})", EnumerableToStringFormatter.Format(_members.Where(m => !m.Value.IsEmptyValue), ", ", el => string.Format("{0} := {1}", el.Key, el.Value.ToString())));
				}

				return string.Empty;
			}

			public override void Dispose()
			{
				if (_members != null)
				{
					foreach (ValueNode node in _members.Values)
					{
						node.Dispose();
					}
					_members.Clear();
				}
				_members = null;
			}

			/// <summary>
			/// Reads 'name := value' pairs separated by top-level commas. memberName tells whether
			/// a name or a value is being read, and startPos marks where the current value begins,
			/// or -1 before any ':='.
			/// </summary>
			public static ValueNode ParseComplexValue(string initialValue)
			{
				int index = 0;
				int startPos = -1;
				int left = initialValue.Length;
				StringBuilder name = new StringBuilder();
				bool memberName = true;
				ComplexValueNode rootNode = new ComplexValueNode();

				while (left > 0)
				{
					// Whitespace is skipped in both states, so names never contain blanks. Value
					// text keeps its blanks for the recursive parse.
					if (char.IsWhiteSpace(initialValue[index]))
					{
						index++; left--;
					}
					else if (initialValue[index] == ',')
					{
						// A comma before ':=' or with no name is a syntax error. A repeated name
						// replaces the earlier value.
						if (name.Length == 0 | memberName)
						{
							throw new ArgumentException("Invalid syntax. Expected member name.");
						}

						rootNode._members[name.ToString()] = Parse(initialValue.Substring(startPos, index - startPos));
						index++; left--;
						name.Clear();
						memberName = true;
						startPos = -1;
					}
					else if (memberName)
					{
						if (initialValue[index] == ':')
						{
							if (index < initialValue.Length - 1 && initialValue[index + 1] == '=')
							{
								memberName = false;
								index += 2; left -= 2;
								startPos = index;
							}
							else
							{
								throw new ArgumentException("Unexpected char ':' in member name.");
							}
						}
						else
						{
							name.Append(initialValue[index]);
							index++; left--;
						}
					}
					else if (initialValue[index] == '\'' || initialValue[index] == '"')
					{
						// Skips a string literal, so commas inside quotes do not split the member.
						SkipStringLiteral(initialValue, ref index, ref left);
					}
					else if (initialValue[index] == '(')
					{
						int closePos = STParser.MatchOpeningBracket(initialValue, index + 1, initialValue.Length - 1, true, '(', ')');
						closePos = closePos < 0 ? initialValue.Length - 1 : closePos;
						int consumed = closePos - index;
						index += consumed;
						left -= consumed;
					}
					else if (initialValue[index] == '[')
					{
						int closePos = STParser.MatchOpeningBracket(initialValue, index + 1, initialValue.Length - 1, true, '[', ']');
						closePos = closePos < 0 ? initialValue.Length - 1 : closePos;
						int consumed = closePos - index;
						index += consumed;
						left -= consumed;
					}
					else
					{
						index++; left--;
					}
				}

				// The last member is stored only if ':=' was seen and some text follows it, so a
				// trailing name without a value adds nothing.
				if (startPos >= 0 && startPos < index)
				{
					if (name.Length == 0 | memberName)
					{
						throw new ArgumentException("Invalid syntax. Expected member name.");
					}

					rootNode._members[name.ToString()] = Parse(initialValue.Substring(startPos, index - startPos));
				}

				return rootNode;
			}

			public override bool IsEmptyValue
			{
				get
				{
					if (_members != null)
					{
						return _members.Values.FirstOrDefault(m => !m.IsEmptyValue) == null;
					}

					return false;
				}
			}
		}
	}
}
