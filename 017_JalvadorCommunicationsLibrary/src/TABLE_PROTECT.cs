/*
 * Reads and sets TABLE_PROTECT state. The list overload parses each "start:end:PROTECTED" line of
 * the bare reply into a SortedList keyed by start index. The single-address overload sends
 * ?TABLE_PROTECT(address)[0];, and ExecuteSet sends TABLE_PROTECT(start,end,1 or 0).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
	public class TABLE_PROTECT : Command
	{
		/// <summary>
		/// The pattern is case-insensitive and unanchored, so the start:end:PROTECTED text can
		/// appear anywhere within a line.
		/// </summary>
		static readonly Regex s_regexProtected_Range = new Regex(@"(?<startIndex>[0-9]+):(?<endIndex>[0-9]+):PROTECTED",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

		public static bool ExecuteGet(CommandQueue commandQueue, out SortedList<int, int> protectedRanges, ICommunicationsContext context)
		{
			protectedRanges = new SortedList<int, int>();

			string response;
			if (!Execute(commandQueue, "TABLE_PROTECT", out response, context))
			{
				return false;
			}
            // An empty reply still counts as success and returns an empty list; a range is only
            // added when both numbers convert.
            if (!string.IsNullOrEmpty(response))
            {
                string[] lines = response.Split(new char[] { '\r', '\n' });

                foreach (string line in lines)
                {
                    Match match = s_regexProtected_Range.Match(line);
                    if (match.Success)
                    {
                        if (Int32.TryParse(match.Groups["startIndex"].Value.Trim(), out int start) && Int32.TryParse(match.Groups["endIndex"].Value.Trim(), out int end))
                        {
                            // SortedList.Add throws on a repeated start index.
                            protectedRanges.Add(start, end);
                        }
                    }
                }
            }

			return true;
		}

		public static bool ExecuteGet(CommandQueue commandQueue, int address, out bool isProtected, ICommunicationsContext context)
		{
			isProtected = false;

			string response;
			if (!Execute(commandQueue, string.Format("?TABLE_PROTECT({0})[0];", address), out response, context))
			{
				return false;
			}

			// Only the exact replies "0" and "1" count as success; any other reply returns false
			// with isProtected left false.
			isProtected = response == "1";

			return ((response == "0") || (response == "1"));
		}

		public static bool ExecuteSet(CommandQueue commandQueue, int startAddress, int endAddress, bool protect, ICommunicationsContext context)
		{
			// A negative start address is rejected before anything is sent; endAddress is passed
			// on without any check.
			if (startAddress < 0)
			{
				return false;
			}
			if (!Execute(commandQueue, string.Format("TABLE_PROTECT({0},{1},{2})", startAddress, endAddress, protect ? 1 : 0), context))
			{
				return false;
			}
			return true;
		}
	}
}
