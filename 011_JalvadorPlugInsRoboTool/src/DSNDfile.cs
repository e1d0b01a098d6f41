/*
 * Reads text files of key=value lines into a tree where each dot-separated key segment,
 * upper-cased, is one Node level and any node may hold a value. Load skips blank and comment
 * lines, splits each remaining line at its first '=' and passes the key to AddItem. AddItem
 * creates missing nodes and consults a merge handler when a key already has a value. Lookups split
 * paths the same way, so keys match case-insensitively, and return raw strings, parsed numbers or
 * every value under a branch. Static Node helpers extract single items from comma-separated value
 * lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jalvador.PlugIns.RoboTool
{
	public class DSNDfile
	{
		#region New

		public DSNDfile()
		{
		}

		public void AddItem(string path, string value, Func<string, string, string, DataMergeMode> mergeValueHandler = null)
		{
			string[] ps = Node.SplitPath(path, Node.Sep);
			int prefixLen = 0;
			Node node = this._level0;
			for (int i = 0; i < ps.Length; i++)
			{
				prefixLen += ps[i].Length;
				Node child;
				if (!node.TryGetValue(ps[i], out child))
				{
					// prefixLen plus i, the number of dots passed, is the length of the original
					// key up to this segment: for "Robot.Tool.X", i=1 gives 9+1=10, "Robot.Tool".
					// A new node keeps that original-case prefix as FullKey while its dictionary
					// key is upper-cased.
					node = (node[ps[i]] = new Node(path.Substring(0, prefixLen + i)));
				}
				else
				{
					node = child;
				}
				if (i == ps.Length - 1)
				{
					// For a duplicate key with a handler, the handler decides: KeepExisting leaves
					// the first value, and any other result overwrites it. Without a handler the
					// value always overwrites.
					if (node.Value != null && mergeValueHandler != null)
					{
						if (mergeValueHandler(path, node.Value, value) == DataMergeMode.KeepExisting)
						{
							break;
						}
					}
					node.Value = value;
					break;
				}
			}
		}
		public static DSNDfile FromFile(string file, char commentChar = ';')
		{
			DSNDfile dsnd = new DSNDfile();
			dsnd.Load(file, DataMergeMode.Overwrite, commentChar);
			return dsnd;
		}

		public void Load(string file, Func<string, string, string, DataMergeMode> mergeValue = null, char commentChar = ';')
		{
			using (TextReader r = new StreamReader(file))
			{
				for (; ; )
				{
					string line = r.ReadLine();
					if (line == null)
					{
						break;
					}
					if (line.Length > 0)
					{
						int i = 0;
						for (; i < line.Length; i++)
						{
							if (!Char.IsWhiteSpace(line[i]))
							{
								break;
							}
						}
						// Lines of only whitespace are skipped, and the comment character counts
						// only as the first non-blank character.
						if (i != line.Length)
						{
							if (line[i] != commentChar)
							{
								int eqPos = line.IndexOf('=');
								// A line without '=' gives -1 and is rejected; a line starting
								// with '=' gives an empty key. Example: "  Tool.X = 1.5" stores
								// "1.5" under TOOL.X, and any later '=' signs stay in the value.
								if (eqPos < i)
								{
									throw new ApplicationException(string.Format(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrInvalidDataLine_0_, (object)line));
								}
								this.AddItem(line.Substring(i, eqPos - i).Trim(), line.Substring(eqPos + 1).Trim(), mergeValue);
							}
						}
					}
				}
			}
		}

		public void Load(string file, DataMergeMode mode = DataMergeMode.Overwrite, char commentChar = ';')
		{
			// Wraps the fixed mode in a handler that ignores the key and both values.
			this.Load(file, (string key, string oldValue, string newValue) => mode, commentChar);
		}

		public void Clear()
		{
			this._level0.Clear();
		}
		public Node FindNode(string path)
		{
			return this._level0.FindChild(path);
		}

		public string GetValue(string path)
		{
			var n = this.FindNode(path);
			if (n == null)
			{
				return null;
			}
			return n.Value;
		}
		public bool GetValueI(string path, out int v, int defaultValue = 0)
		{
			var s = this.GetValue(path);
			int val;
			// Parsing uses the current culture; a missing key or unparsable text yields
			// defaultValue and false.
			if (s != null && int.TryParse(s, out val))
			{
				v = val;
				return true;
			}
			v = defaultValue;
			return false;
		}

		public bool GetValueD(string path, out double v, double defaultValue = 0)
		{
			var s = this.GetValue(path);
			double val;
			if (s != null && double.TryParse(s, out val))
			{
				v = val;
				return true;
			}
			v = defaultValue;
			return false;
		}
		#endregion
		#region member

		private char[] _eq = new char[] { '=' };
		private Node _level0 = new Node(string.Empty);

		#endregion

		#region Node

		public class Node : Dictionary<string, Node>
		{
			public string Value;
			public readonly string FullKey;
			public Node(string fullKey)
			{
				if (fullKey == null)
				{
					throw new ArgumentNullException("fullKey");
				}
				this.FullKey = fullKey;
			}

			/// <summary>
			/// Collects, depth-first, every value at or below this node, keyed by FullKey minus its
			/// first pathLength characters; v stays null when nothing is found.
			/// </summary>
			public void GetBranchValues(int pathLength, ref List<KeyValuePair<string, string>> v)
			{
				if (this.Value != null)
				{
					if (v == null)
					{
						v = new List<KeyValuePair<string, string>>();
					}
					v.Add(new KeyValuePair<string, string>(this.FullKey.Substring(pathLength), this.Value));
				}
				if (this.Count > 0)
				{
					foreach (var ch in this.Values)
					{
						ch.GetBranchValues(pathLength, ref v);
					}
				}
			}

			public Node FindNode(string path)
			{
				return this.FindNode(SplitPath(path, Sep));
			}

			public Node FindNode(string[] path)
			{
				var node = this;
				for (int i = 0; i < path.Length; i++)
				{
					Node child;
					if (!node.TryGetValue(path[i], out child))
					{
						node = null;
						break;
					}
					node = child;
					if (i == path.Length - 1)
					{
						break;
					}
				}
				return node;
			}

			public static readonly char[] Sep = new char[] { '.' };
			public static string[] SplitPath(string path, char[] sep)
			{
				// Upper-cases with the current culture and splits on dots; a null path throws.
				return path.ToUpper().Split(Sep);
			}
			public Node FindChild(string path)
			{
				return this.FindNode(SplitPath(path, Sep));
			}

			public List<KeyValuePair<string, string>> GetValues(string path)
			{
				return this.GetValues(SplitPath(path, Sep));
			}

			public List<KeyValuePair<string, string>> GetValues(string[] path)
			{
				List<KeyValuePair<string, string>> v = null;
				var node = this.FindNode(path);
				if (node != null)
				{
					// Cutting the branch's own key length leaves keys that start with a dot: under
					// "Robot", "Robot.Tool.X" comes back as ".Tool.X", and the branch's own value
					// has an empty key.
					node.GetBranchValues(node.FullKey.Length, ref v);
				}
				return v;
			}
			public string GetValue(string path)
			{
				var ch = this.FindChild(path);
				if (ch == null)
				{
					return null;
				}
				return ch.Value;
			}
			public bool GetValueI(string path, out int v, int defaultValue = 0)
			{
				var s = this.GetValue(path);
				int val;
				if (s != null && int.TryParse(s, out val))
				{
					v = val;
					return true;
				}
				v = defaultValue;
				return false;
			}

			public bool GetValueD(string path, out double v, double defaultValue = 0)
			{
				var s = this.GetValue(path);
				double val;
				if (s != null && double.TryParse(s, out val))
				{
					v = val;
					return true;
				}
				v = defaultValue;
				return false;
			}

			private static bool GetValueSegment(string valueList, int index, out int start, out int length, char listSeparator = ',')
			{
				// Item positions are 0-based. For "a,b,c", index 1 yields start 2, length 1 ("b"),
				// and index 3 fails because only two separators exist. Empty items give length 0;
				// a negative index or a null or empty list gives false with both outputs -1.
				if (index >= 0 && !string.IsNullOrEmpty(valueList))
				{
					int end = 0;
					start = 0;
					int cnt = 0;
					for (; ; )
					{
						end = valueList.IndexOf(listSeparator, start);
						if (end < 0)
						{
							end = valueList.Length;
							break;
						}
						if (cnt++ >= index)
						{
							break;
						}
						start = end + 1;
					}
					if (cnt >= index)
					{
						length = end - start;
						return true;
					}
				}
				start = length = -1;
				return false;
			}

			public static bool GetValueFromList(string valueList, int index, out string v, string defaultValue = null, char listSeparator = ',')
			{
				int start, length;
				if (GetValueSegment(valueList, index, out start, out length, listSeparator))
				{
					v = valueList.Substring(start, length);
					return true;
				}
				v = defaultValue;
				return false;
			}
			public static bool GetValueFromList(string valueList, int index, out int v, int defaultValue = 0, char listSeparator = ',')
			{
				int start, length;
				if (GetValueSegment(valueList, index, out start, out length, listSeparator))
				{
					// When the item exists but does not parse, TryParse leaves v at 0, not
					// defaultValue.
					return int.TryParse(valueList.Substring(start, length), out v);
				}
				v = defaultValue;
				return false;
			}

			public static bool GetValueFromList(string valueList, int index, out double v, double defaultValue = 0, char listSeparator = ',')
			{
				int start, length;
				if (GetValueSegment(valueList, index, out start, out length, listSeparator))
				{
					return double.TryParse(valueList.Substring(start, length), out v);
				}
				v = defaultValue;
				return false;
			}

		public static bool MatchValueInList(string valueList, int index, char listSeparator, StringComparison comparison, params string[] values)
			{
				int start, length;
				if (GetValueSegment(valueList, index, out start, out length, listSeparator))
				{
					foreach (var v in values)
					{
						// Compares v with the v.Length characters that start at the item, so "AB"
						// also matches an item "ABC".
						if (string.Compare(valueList, start, v, 0, v.Length, comparison) == 0)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public enum DataMergeMode
		{
			Overwrite = 0,
			KeepExisting = 1
		}

		#endregion
	}
}
