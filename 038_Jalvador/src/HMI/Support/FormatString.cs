using System;
using System.Collections.Generic;
using System.Text;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// A read-only String that is built from DataPoints references embedded in a format string
	/// </summary>
	class FormatString : IDataPoint, IDisposable
	{
		// Just for spy.  Will contain the whole expression.
		string m_spyExpr;

		// The format string.
		string m_formatString;

		// A list of all the arguments.
		List<Argument> m_args;

		// The last value and session ID stored in this (in other words: the one we're caching).
		int m_LastSessionID;
		string m_LastValue;

		public IDataPoint CreateDataUIProperty(ComponentMetadata context)
		{
			// Without arguments the text is constant and needs no recomputing wrapper.
			if (m_args == null || m_args.Count == 0)
			{
				return context.GetFixedPathPropDataPoint(m_formatString, 0, m_formatString.Length);
			}

			return new DataUIDynamicProperty(this, context);
		}

		#region Creation

		/// <summary>
		/// Given the arguments parsed from the format string, produce the FormatString DataPoint tree structure.
		/// </summary>
		public static FormatString FromString(string expr, int start, int length, ExprParser.ReferenceParsedData parsed, int parsedIndex, ComponentMetadata context)
		{
			// No references from parsedIndex on, so there is nothing to build.
			if (parsed == null || parsed.Count <= parsedIndex)
			{
				return null;
			}

			List<KeyValuePair<ExprParser.RefSpan, FormatString>> nodes = new List<KeyValuePair<ExprParser.RefSpan, FormatString>>(8);
			int lastDepth = -1;

			FormatString root = new FormatString(expr.Substring(start, length));
			// The root sits at depth -1 so that depth-0 references become its arguments.
			nodes.Add(new KeyValuePair<ExprParser.RefSpan, FormatString>(new ExprParser.RefSpan { Span = new Segment(start, length), depth = -1 }, root));

			for (int i = parsedIndex; i < parsed.Count;)
			{
				ExprParser.RefSpan pair = parsed[i];

				// Same depth as the previous reference: replace the top of the stack and attach to
				// the parent below it.
				if (pair.depth == lastDepth)
				{
					// The parser has identified a... sibling FormatString!
					// First, update the last node (entry in the 'nodes' stack)
					FormatString item = new FormatString(expr.Substring(pair.Span.start, pair.Span.length));
					nodes[nodes.Count - 1] = new KeyValuePair<ExprParser.RefSpan, FormatString>(pair, item);
					// Argument spans are stored relative to the parent's start, not to the whole
					// expression.
					Segment p = nodes[nodes.Count - 2].Key.Span; // The parent itteself.
					nodes[nodes.Count - 2].Value.AddArg(item, pair.Span.start - p.start, pair.Span.length); // Any new FormatString is just an argument
					++i;
				}
				else if (pair.depth > lastDepth)
				{
					FormatString item = new FormatString(expr.Substring(pair.Span.start, pair.Span.length));
					// Deeper reference: it is an argument of the current top, then becomes the new
					// top.
					nodes[nodes.Count - 1].Value.AddArg(item, pair.Span.start - nodes[nodes.Count - 1].Key.Span.start, pair.Span.length); // Any new FormatString is just an argument
					nodes.Add(new KeyValuePair<ExprParser.RefSpan, FormatString>(pair, item));
					lastDepth = pair.depth;
					++i;
					continue;
				}
				else
				{
					// end depth node.
					// Now, go up the stack
					while (nodes.Count > 1 && nodes[nodes.Count - 1].Key.depth > pair.depth)
					{
						nodes.RemoveAt(nodes.Count - 1);
					}
					lastDepth = nodes[nodes.Count - 1].Key.depth;
				}
			}

			// do a final pass over the tree structure
			TranfromRecursive(root, context, 0);

			return root;
		}

		/// <summary>
		/// Convert the data tree structure into DataUIDynamicProperty whereever needed.
		/// Also handle % escapes
		/// </summary>
		private static IDataPoint TranfromRecursive(FormatString node, ComponentMetadata context, int depth)
		{
			if (node.m_args != null)
			{
				StringBuilder handledFmt = null;
				int handledFmt_adjustAllSegments = 0;

				// do this with existing arguments.
				int tail = 0;
				// Runs one pass more than there are arguments, so the text after the last argument
				// is scanned for escapes too.
				for (int i = 0; i <= node.m_args.Count; ++i)
				{
					int end = i < node.m_args.Count ? node.m_args[i].m_span.start : node.m_formatString.Length;

					// handle escape sequences found before this argument (or at the end of the format string).
					int si;
					// Removes one of each doubled percent sign found before this argument, or
					// before the end on the last pass. Example: "a%%b" plus an argument at 4 gives
					// "a%b" and moves that argument's start to 3.
					while ((si = node.m_formatString.IndexOf("%%", tail, end - tail)) >= 0)
					{
						if (handledFmt == null)
						{
							handledFmt = new StringBuilder(node.m_formatString);
						}

						// The match index is in the original string, so subtract the count of
						// characters already removed to find it in the builder.
						handledFmt.Remove(si - handledFmt_adjustAllSegments, 1);
						tail = si + 2;
						handledFmt_adjustAllSegments++;
					}

					// convert argument if needed and adjust.
					if (i < node.m_args.Count)
					{
						// Scanning resumes after the argument, so percent signs inside the
						// reference text are never unescaped here.
						tail = node.m_args[i].m_span.End;
						
						// Adjust according the escapes that we found so far.
						node.m_args[i].m_span.start -= handledFmt_adjustAllSegments;

						FormatString args_item = node.m_args[i].m_source as FormatString;
						if (args_item != null)
						{
							// Children are unescaped and wrapped first; a null result keeps the
							// FormatString in place.
							IDataPoint result = TranfromRecursive(args_item, context, depth + 1);
							if (result != null)
							{
								node.m_args[i].m_source = result;
							}
						}
					}
				}

				if (handledFmt != null)
				{
					node.m_formatString = handledFmt.ToString();
				}
			}

			// I'm going to assume that root is a simple string and does not need to be wrapped
			if (depth > 0)
			{
				// Only nested nodes are wrapped; the root stays a FormatString.
				return node.CreateDataUIProperty(context);
			}
			return node;
		}

		// Private constructors so that it can only be created by FromString
		private FormatString(string formatString)
		{
			this.m_formatString = formatString;
			this.m_spyExpr = formatString;
		}

		// add an argument
		private void AddArg(IDataPoint arg, int spanStart, int spanLength)
		{
			if (m_args == null)
			{
				m_args = new List<Argument>();
			}

			m_args.Add(new Argument(arg, new Segment(spanStart, spanLength)));
		}

		#endregion


		/// <summary>
		/// Class for an individual argument.  Stores the softpoint itself, as well as the GetValue code,
		/// with any caching and such that argument needs.
		/// </summary>
		internal class Argument : IDisposable
		{
			public IDataPoint m_source;
			private object m_lastValue;
			public int m_sessionID;
			public Segment m_span;

			public Argument(IDataPoint source, Segment span)
			{
				this.m_source = source;
				this.m_span = span;
				// One less than the source's ID, so the first SessionID check always reports a
				// change and forces a build.
				this.m_sessionID = m_source.SessionID - 1; // cause a recompute
			}

			public object GetValue()
			{
				// Stores the source's current ID, which later SessionID checks compare against.
				object result = m_source.GetValue(out m_sessionID);
				if (result == TGD.UndefinedValue)
				{
					throw new TGDRuntimeException(null, string.Format("Cannot get value of: {0}", m_source.Description));
				}
				m_lastValue = result;
				return m_lastValue;
			}

			public void Dispose()
			{
				if (m_source != null)
				{
					m_source.Dispose();
					this.m_source = null;
				}
				this.m_lastValue = null;
				this.m_sessionID = -1;
				this.m_span = Segment.Empty;
			}
		}

		/// <summary>
		/// Create the string expression.
		/// - Optimizes for the common cases
		/// - Creates a StringBuilder that has the default capacity calculated already
		/// </summary>
		internal static string BuildString(string fmt, List<Argument> args)
		{
			// The argument covers the whole format, so there is no literal text to copy.
			if (args.Count == 1 && fmt.Length == args[0].m_span.length)
			{
				// Optimize for the case of a single argument that doesn't have escapes
				object value = args[0].GetValue();
				if (value != null && value != TGD.UndefinedValue)
				{
					return value.ToString();
				}
				return string.Empty;
			}
			else
			{
				// Guesses 16 characters per value. Example: a 20-character format with 2 arguments
				// starts at 52.
				StringBuilder result = new StringBuilder(fmt.Length + args.Count * 16);
				int srcIndex = 0;

				int argNdx = 0;
				while (srcIndex < fmt.Length)
				{
					if (argNdx < args.Count)
					{
						int indexOfNextArgument = args[argNdx].m_span.start;

						result.Append(fmt, srcIndex, indexOfNextArgument - srcIndex);
						srcIndex = indexOfNextArgument;

						object value = args[argNdx].GetValue();
						// On a null value the span is not skipped, so the reference text is copied
						// along with the next literal run.
						if (value != null && value != TGD.UndefinedValue)
						{
							result.Append(value.ToString());
							srcIndex += args[argNdx].m_span.length;
						}

						argNdx++;
					}
					else
					{
						int remainingLength = fmt.Length;
						result.Append(fmt, srcIndex, remainingLength - srcIndex);
						srcIndex = remainingLength;
						break;
					}
				}

				return result.ToString();
			}
		}

		#region IDataPoint Members

		/// <value>
		/// Compute fresh value only if the session ID of any of our sources changes.
		/// This calculation must be absoulutely at if no arguments have changed.
		/// </value>
		public object GetValue(out int sessionID)
		{
			if (m_args != null)
			{
				int newSessionID = SessionID;

				// Get the current formatted value of this FormatString.
				if (m_LastSessionID == 0 || newSessionID != m_LastSessionID)
				{
					m_LastValue = BuildString(m_formatString, this.m_args);
					m_LastSessionID = newSessionID;
				}
			}

			sessionID = m_LastSessionID;
			return m_LastValue;
		}

		/// <summary>
		/// Not allowed since this is a computed value
		/// </summary>
		public int SetValue(object value)
		{
			throw new InvalidOperationException("Cannot set value on a FormatString");
		}

		/// <value>
		/// Session ID must be increased only if any of our sources changes their session ID
		/// </value>
		public int SessionID
		{
			get
			{
				bool anySourceHasChanged = false;

				if (m_args != null)
				{
					int count = m_args.Count;
					if (count > 0)
					{
						// We require at least one source to have changed
						for (int i = 0; i < count; i++)
						{
							int source_SessionID = m_args[i].m_source.SessionID;
							if (source_SessionID == 0)
							{
								return 0; // Source has an invalid ID -> therefore also our own one.
							}

							// Stops at the first changed source; one change is enough to report a
							// new ID.
							if (m_args[i].m_sessionID != source_SessionID)
							{
								anySourceHasChanged = true;
								break;
							}
						}
					}
				}

				// No change result in only returning the last session ID.
				// Change cause the session ID to return increased, which the ones above us may cause us to recompute.
				return anySourceHasChanged ? m_LastSessionID + 1 : m_LastSessionID;
			}
		}

		public Type ValueType => typeof(string);

		public string Description => m_formatString;

		public DataPointCode ContentCode => DataPointCode.FormatString;

		public string SpyName => m_spyExpr;

		public string SpyValue
		{
			get
			{
				int sessionID;
				object v = GetValue(out sessionID);
				if (v == null)
				{
					return "<null>";
				}
				return v.ToString();
			}
		}

		public void Dispose()
		{
			if (m_args != null)
			{
				foreach (var arg in m_args)
				{
					// Arguments own their sources, so disposing this disposes the whole tree.
					arg.Dispose();
				}
			}
			m_args = null;
			m_formatString = null;
			m_LastSessionID = 0;
			m_LastValue = null;
		}

		#endregion
	}
}
