/*
 * Writes and reads ranges of controller TABLE entries. RangeSet_t turns values starting at an
 * address into one or more TABLE(address,v1,v2,...) commands bounded by MaxNumParams and
 * MaxLineSize. ExecuteSet sends those commands and raises progress events when there are several.
 * RangeGet_t builds ?TABLE queries, and the ExecuteGet overloads split the comma-separated reply
 * into nullable doubles in request order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
	public class TABLE : Command
	{
		public struct RangeSet_t
		{

			public int startAddress;
			public string[] values;

			public RangeSet_t(int startAddress, params double[] values)
			{
				this.startAddress = startAddress;
				this.values = values.Select(value => ToStringForController(value)).ToArray();
			}

			public RangeSet_t(int startAddress, params string[] values)
			{
				this.startAddress = startAddress;
				this.values = values;
			}

			/// <summary>
			/// Returns the text and sets commandsList_ to null when everything fits in one command.
			/// Otherwise it returns null and puts every command, in order, into commandsList_. Both
			/// are null when values is null or all blank with no replacement.
			/// </summary>
			public string FormatCommand(out List<string> commandsList_, string emptyElementsReplacement = null)
			{
				string lastCommand = null;
				List<string> commandsList = null;

				var sb = new StringBuilder("TABLE(", MaxLineSize);
				int numParams = 0;

				// Closes the current command, moves the previous one into the lazily created list
				// and resets sb to "TABLE(". Because of this, the last command is only added to
				// the list after the loop.
				Action finishCommand = () =>
				{
					sb.Append(')');
					if (lastCommand != null)
					{
						if (commandsList == null)
						{
							commandsList = new List<string>(4);
						}
						commandsList.Add(lastCommand);
					}
					lastCommand = sb.ToString();
					sb.Length = 6; //TABLE(
					numParams = 0;
				};

				// i holds the address of the current value and also advances past skipped blanks,
				// so each command's first parameter matches the position of its first value.
				int i = startAddress - 1;
				if (values != null)
				{
					foreach (var value in values)
					{
						string p = value;
						++i;
						// A blank without a replacement ends the current command, and the next
						// value starts a new command at its own address. Example: start 10 with
						// values 1, blank, 2, 3 gives TABLE(10,1) and TABLE(12,2,3).
						if (string.IsNullOrWhiteSpace(value))
						{
							if (emptyElementsReplacement == null)
							{
								if (numParams == 0)
								{
									//skip leading empty elements
									continue;
								}
								else
								{
									finishCommand();
									continue;
								}
							}
							p = emptyElementsReplacement;
						}
						// numParams counts the address too, so the default MaxNumParams of 37
						// allows 36 values. The +2 leaves room for the comma and the closing
						// parenthesis, and numParams > 0 lets a fresh command take its first value
						// even when it is long.
						if ((numParams >= MaxNumParams) || ((numParams > 0) && (sb.Length + p.Length + 2 > MaxLineSize)))
						{
							finishCommand();
						}
						if (numParams == 0)
						{
							sb.Append(i);
							numParams = 1;
						}
						sb.Append(',');
						sb.Append(p);
						numParams++;
					}
				}
				if (numParams > 1)
				{
					finishCommand();
				}
				if (commandsList != null)
				{
					commandsList.Add(lastCommand);
				}
				if (commandsList != null)
				{
					commandsList_ = commandsList;
					return null;
				}
				else
				{
					commandsList_ = null;
					return lastCommand;
				}
			}
		}

		public struct RangeGet_t
		{
			public int startAddress;
			public int count;
			public int step;
			public int numFractionalDigits;

			/// <summary>
			/// A negative numFractionalDigits leaves out the [n] suffix; step sets the spacing
			/// between addresses.
			/// </summary>
			public RangeGet_t(int startAddress, int count, int step = 1, int numFractionalDigits = -1)
			{
				this.startAddress = startAddress;
				this.count = count;
				this.step = step;
				this.numFractionalDigits = numFractionalDigits;
			}

			public static string FormatCommand(RangeGet_t[] ranges)
			{
				var cmds = ranges.Select(range => range.FormatCommand());
                // Ranges are joined with the same "," separator used inside a range, followed by
                // ':', so each range's own '?' opens a new statement.
                return string.Join("\",\";:", cmds);
			}

			public string FormatCommand()
			{
				if (count == 1)
				{
					return string.Format(
						(numFractionalDigits >= 0) ? "?TABLE({0})[{1}];" : "?TABLE({0});",
						startAddress, numFractionalDigits);
				}

				// Example: start 100, count 3, step 2 and no digits give
				// ?TABLE(100);",";TABLE(102);",";TABLE(104);. Once a statement runs past 80
				// characters after its '?', a ':' is appended and the next element opens a new '?'
				// statement.
				var sb = new StringBuilder(2 + 22 * count);
				bool firstInLine = true;
				int lineLimit = -1;

				for (int i = 0; i < count; i++)
				{
					if (firstInLine)
					{
						sb.Append('?');
						lineLimit = sb.Length + 80;
						firstInLine = false;
					}
					sb.Append("TABLE(");
					sb.Append(startAddress + i * step);
					sb.Append(')');
					if (numFractionalDigits >= 0)
					{
						sb.Append('[');
						sb.Append(numFractionalDigits);
						sb.Append(']');
					}
					sb.Append(';');
					if (i < (count - 1))
					{
						sb.Append("\",\";");
					}
					if (sb.Length > lineLimit)
					{
						sb.Append(':');
						firstInLine = true;
					}
				}

				return sb.ToString();
			}
		}

		public static int MaxNumParams = 37;
		public static int MaxLineSize = 80;

		public static bool ExecuteSet(CommandQueue commandQueue, RangeSet_t rangeInfo, ICommunicationsContext context)
		{
			List<string> commandsList;
			var command = rangeInfo.FormatCommand(out commandsList);
			if (command != null)
			{
				return Execute(commandQueue, command, context);
			}
			if ((commandsList != null) && (commandsList.Count > 0))
			{
				try
				{
					// Progress events are raised only for writes that need several commands. The
					// finally block always reports 100 and raises progressDestroy, even when a
					// command fails or throws.
					commandQueue.port.RaiseJalvadorEvent(commandQueue.port, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));
					commandQueue.port.RaiseJalvadorEvent(commandQueue.port, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

					int j = 0;
					int l = commandsList.Count;
					foreach (var cmd in commandsList)
					{
						if (!Execute(commandQueue, cmd, context))
						{
							return false;
						}
						// j is read before it is incremented, so with 4 commands the reported
						// positions are 0, 25, 50 and 75, and the finally block adds 100. The
						// first failing command stops the loop, and the remaining commands are not
						// sent.
						commandQueue.port.RaiseJalvadorEvent(commandQueue.port, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 100 * j++ / l));
					}
				}
				finally
				{
					commandQueue.port.RaiseJalvadorEvent(commandQueue.port, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 100));
					commandQueue.port.RaiseJalvadorEvent(commandQueue.port, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
				}
			}

			return true;
		}

		public static bool ExecuteGet(CommandQueue commandQueue, RangeGet_t rangeInfo, double?[] values, ICommunicationsContext context)
		{
			if ((values == null) || (values.Length < rangeInfo.count))
			{
				return false;
			}

			string response;
			if (!Execute(commandQueue, rangeInfo.FormatCommand(), out response, context))
			{
				return false;
			}
            if (String.IsNullOrEmpty(response))
            {
                return false;
            }

			if (rangeInfo.count == 1)
			{
				values[0] = Command.FromStringFromControllerToNullableDouble(response);
			}
			else
			{
				// When several values are requested, the reply is split on ','. It must give
				// exactly count items, otherwise the method returns false and leaves values
				// untouched.
				var valueStrings = response.Split(new char[] { ',' });
				int numReturnedValues = valueStrings.Length;

				if (numReturnedValues != rangeInfo.count)
				{
					return false;
				}

				if ((values == null) || (values.Length < numReturnedValues))
				{
					Array.Resize(ref values, numReturnedValues);
				}
				for (int i = 0; i < numReturnedValues; i++)
				{
					values[i] = Command.FromStringFromControllerToNullableDouble(valueStrings[i]);
				}
			}
			return true;
		}

		public static bool ExecuteGet(CommandQueue commandQueue, RangeGet_t[] ranges, double?[] values, ICommunicationsContext context)
		{
			if (values == null || ranges == null || ranges.Length == 0)
			{
				return false;
			}

            // Values from all ranges are stored one after another, first range first, so values
            // needs room for the sum of all counts.
            int totalValues = ranges.Sum(r => r.count);

			if (values.Length < totalValues)
			{
				return false;
			}

			string response;
			if (!Execute(commandQueue, RangeGet_t.FormatCommand(ranges), out response, context))
			{
				return false;
			}
            if (String.IsNullOrEmpty(response))
            {
                return false;
            }

			string[] valueStrings = response.Split(new char[] { ',' });
			int numReturnedValues = valueStrings.Length;

			if (numReturnedValues != totalValues)
			{
				return false;
			}

			for (int i = 0; i < numReturnedValues; i++)
			{
				values[i] = Command.FromStringFromControllerToNullableDouble(valueStrings[i]);
			}

			return true;
		}
	}
}
