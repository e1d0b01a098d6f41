/*
 * Represents one motion-controller value (an axis parameter, program variable, system variable, VR
 * or TABLE entry) that the HMI reads and writes through the shared TECP client. FromString parses
 * a text binding into an instance. When a poll registry is supplied, that instance is backed by a
 * poll entry. CreateWithOffset derives a neighbouring element from an existing source. Resolve
 * must run before GetValue or SetValue, because it fills the TECP variable name and format they
 * use, and both throw while unresolved. Dispose clears that resolved state, so Resolve must run
 * again afterwards.
 */
using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	#region MC Data Sources

	/// <summary>
	/// State splits into the binding identity (block type, program, variable, index) fixed at
	/// construction, and the TECP name and format that only Resolve sets and Dispose clears.
	/// </summary>
	internal class MCSource: Pollable, IDataPoint, IDisposable, ITGDResolvable
	{
		#region Constructors

		/// <summary>
		/// m_Index means the process index for PB_PROG bindings and the element or axis index for
		/// every other block type.
		/// </summary>
		public MCSource(ParamBlockType dataType, string progName, string varName, int index)
		{
			// PB_DUMMY is the "no type yet" value that FromString starts from and that Description
			// reports as not initialized, so it is refused here.
			if (dataType == ParamBlockType.PB_DUMMY)
			{
				throw new ArgumentException("dataType");
			}
			m_parmBlkType = dataType;
			m_DataSessionID = 0;
			m_IsResolved = false;
			m_tecpFormat = DataFormat.DF_UNDEFINED;

			m_ProgName = progName;
			m_VarName = varName;
			m_Index = index;

			// When the variable name starts with the READ_OP marker, for example "READ_OP(5)"
			// built by FromString, SetValue writes through SetDigitalOutput instead of VarSet.
			m_isDigitalOutput = Utilities.MatchWord(varName, 0, PB_READ_OP_MARKER, StringComparison.Ordinal);
		}

		/// <summary>
		/// Keeps the poll entry so that reads use its cached value and session id, and writes
		/// update it.
		/// </summary>
		public MCSource(PollEntry pollData)
			: this(pollData.m_Type, pollData.m_ProgName, pollData.m_VarName, pollData.m_Index1)
		{
			if (pollData == null)
			{
				throw new ArgumentNullException("pollData");
			}

			m_PollData = pollData;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Stays DF_UNDEFINED until Resolve runs, and again after Dispose.
		/// </summary>
		public DataFormat TECPFormat
		{
			get{ return m_tecpFormat;}
		}

		/// <summary>
		/// Poll-backed sources refresh their cached value only when the entry's session id differs
		/// from the one last seen, so repeated calls within one poll cycle return the same object.
		/// Direct sources issue a synchronous VarGet on every call.
		/// </summary>
		public object GetValue(out int sessionID)
		{
			if (!IsResolved)
			{
				throw new TGDRuntimeException(null, "Unresolved: {0}", Description);
			}
			if (m_PollData != null)
			{
				PollRegistry pollRegistry;
				Page page = SharedEnvironment.Instance.Dynamic.PageManager.SelectedPage;
				if (page != null)
				{
					pollRegistry = page.PollRegistry;
				}
			}
			try
			{
				if (m_PollData != null)
				{
					if (m_PollData.SessionID != m_DataSessionID)
					{
						m_Value = m_PollData.GetValue();
						m_DataSessionID = m_PollData.SessionID;
					}
				}
				else
				{
					object result = null;
					// Only program variables carry a process index; every other block passes -1.
					// For example, PROGRAM with proc 2 gives 2, but VR(10) gives -1 even though
					// m_Index is 10.
					int procIndex = m_parmBlkType == ParamBlockType.PB_PROG ? m_Index : -1;
					string error;
					TECPErrorCode errorCode =
						SharedEnvironment.Instance.Dynamic.TECPClient.VarGet(m_tecpVarName,
						                    m_ProgName, procIndex, out result,
						                        TECPClient.SyncMode.SYNC_TIMEOUT,
						                        SharedEnvironment.Instance.TransmitTimeout, out error);
					// A reported TECP error is logged and turned into TGD.UndefinedValue rather
					// than an exception, so displays keep running.
					if (errorCode != TECPErrorCode.NO_ERROR)
					{
						var mess = string.Format("Getting variable '{0}' failed: ({1}) {2}",
							Description, errorCode, error);
						TelteRix.WriteLine(mess);
						result = TGD.UndefinedValue;
					}
					m_Value = result;
				}
				// On the direct path m_DataSessionID is not changed here, so the caller gets
				// whatever the SessionID getter or SetValue last left.
				sessionID = m_DataSessionID;
				return m_Value;
			}
			catch
			{
				// Any exception from the poll entry or the client is swallowed. The caller sees
				// null with session 0, which differs from the UndefinedValue returned for a
				// reported TECP error.
				sessionID = 0;
				return null;
			}
		}

		/// <summary>
		/// Null and UndefinedValue are ignored and only the current session id is returned. Unlike
		/// GetValue, a failed write is logged and then thrown.
		/// </summary>
		public int SetValue(object value)
		{
			if (!IsResolved)
			{
				throw new TGDRuntimeException(null, "Unresolved: {0}", Description);
			}
			if (value != null && value != TGD.UndefinedValue)
			{
				// The value is converted to the resolved format first. If the conversion yields
				// null, nothing is written.
				value = ChangeType(value, m_tecpFormat);
			    if (value != null)
			    {
			        // The poll constructor copies the entry's type and Index1 into m_parmBlkType
			        // and m_Index, so both branches give the same number.
			        var procIndex = m_PollData != null
			                            ? m_PollData.m_Type == ParamBlockType.PB_PROG ? m_PollData.m_Index1 : -1
			                            : m_parmBlkType == ParamBlockType.PB_PROG ? m_Index : -1;
			        TECPErrorCode errorCode;
			        string error;
			        if (!m_isDigitalOutput)
			        {
			            errorCode =
			                SharedEnvironment.Instance.Dynamic.TECPClient.VarSet(m_tecpVarName,
			                                                                     m_ProgName, procIndex, value,
			                                                                     m_tecpFormat,
			                                                                     TECPClient.SyncMode.SYNC_TIMEOUT,
			                                                                     SharedEnvironment.Instance.
			                                                                         TransmitTimeout, out error);
			        }
			        else
			        {
			            // Any non-zero value switches the output on, so 0.5 writes 1 and only 0.0
			            // writes 0. m_Index is passed as both the first and the second argument.
			            errorCode =
			                SharedEnvironment.Instance.Dynamic.TECPClient.SetDigitalOutput(m_Index, m_Index,
			                                                                               ((double) value == 0.0) ? 0 : 1,
			                                                                               TECPClient.SyncMode.SYNC_TIMEOUT,
			                                                                               SharedEnvironment.Instance.
			                                                                                   TransmitTimeout,
			                                                                               out error);

			        }
			        if (errorCode != TECPErrorCode.NO_ERROR)
			        {
			            var mess = string.Format(
			                "Set variable '{0}' of program '{1}' process '{2}' to value {3} failed: ({4}) {5}",
			                m_tecpVarName, m_ProgName, procIndex, value, errorCode, error);
			            TelteRix.WriteLine(mess);
			            throw new TGDRuntimeException(null, mess);
			        }
			        // The local cache and the poll entry are updated at once, so the next GetValue
			        // returns the written value without waiting for a poll. The returned session
			        // id lets the caller recognise that value.
			        m_Value = value;
			        if (m_PollData != null)
			        {
			            m_PollData.SetValue(value);
			            m_DataSessionID = m_PollData.SessionID;
			        }
			        else
			        {
			            // Direct sources have no poll session, so the id is reset to 0.
			            m_DataSessionID = 0;
			        }
			    }
			}
			return m_DataSessionID;
		}

		public Type ValueType
		{
			get
			{
				// Returns null for formats whose table slot is empty.
				return s_DataFormat2Type[(int) m_tecpFormat];
			}
		}

		/// <summary>
		/// Null input throws. A format with no mapped type returns the value unchanged. Otherwise
		/// ObjectFactory converts it using the shared culture.
		/// </summary>
		private object ChangeType(object value, DataFormat targetFormat)
		{
			if (value == null)
			{
				throw new TGDRuntimeException(null, "value is <null>");
			}
			var targetType = s_DataFormat2Type[(int) targetFormat];
			if (targetType != null)
			{
				return ObjectFactory.ChangeType(value, targetType,
				                                SharedEnvironment.Instance.Culture, false);
			}
			return value;
		}

		#endregion Public methods

		#region IDataPoint implementation

		public int SessionID
		{
			get
			{
				// Direct sources return the counter and then increment it, so two reads in a row
				// give, for example, 5 then 6. Poll-backed sources report the entry's own session.
				if (m_PollData == null)
				{
					return m_DataSessionID++;
				}
				return m_PollData.SessionID;
			}
		}

		public DataPointCode ContentCode
		{
			get
			{
				return DataPointCode.MCValue;
			}
		}

		public string SpyName
		{
			get
			{
				return Description;
			}
		}

		public string SpyValue
		{
			get
			{
				// Gives an empty string for null; UndefinedValue shows its own ToString text.
				if (m_Value == null)
				{
					return string.Empty;
				}
				return m_Value.ToString();
			}
		}

		#endregion

		#region FromString

		/// <summary>
		/// Split results hold one start and one length per part, with part p at [2p] and [2p+1].
		/// The length check runs before the case-insensitive text comparison.
		/// </summary>
		private static bool MatchSplitValue(string str, int[] splitResult, int partIndex, string compareTo)
		{
			return splitResult[partIndex * 2 + 1] == compareTo.Length &&
				   string.Compare(str, splitResult[partIndex * 2], compareTo, 0, 
							partIndex * 2 + 1, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static string GetSplitValue(string str, int[] splitResult, int partIndex)
		{
			return str.Substring(splitResult[partIndex * 2], splitResult[partIndex * 2 + 1]);
		}

		private static int GetSplitValueLength(int[] splitResult, int partIndex)
		{
			return splitResult[partIndex * 2 + 1];
		}

		/// <summary>
		/// The markers are tried at z_start in a fixed order, and only the first matching branch is
		/// parsed. On success z_nextPos is the position after the consumed text; otherwise it is -1
		/// and the result is null. Without a registry, direct sources are created.
		/// </summary>
		public static MCSource FromString(string z_expr, int z_start, int z_length, out int z_nextPos, PollRegistry z_pollRegistry)
		{
			int nextPos = -1;
			MCSource result = null;
			PollEntry pollData = null;
			ParamBlockType dataType = ParamBlockType.PB_DUMMY;
			string tmp = null;

			if (Utilities.MatchWord(z_expr, z_start, PB_AXIS_MARKER, StringComparison.Ordinal))
			{
				// Expects exactly three colon parts, giving six ints, as in "AXIS:SPEED:2": part 1
				// is the parameter name "SPEED" and part 2 is the index 2.
				int[] tempResult = Utilities.Split(z_expr, z_start, z_length, ':', 3);
				int index = -1;
				if (tempResult.Length == 6 && MatchSplitValue(z_expr, tempResult, 0, PB_AXIS_MARKER) &&
					Serializers.TryParseInt32(z_expr, tempResult[4], tempResult[5], out index))
				{
					if (z_pollRegistry != null)
					{
						pollData = z_pollRegistry.GetOrCreateAxisParameterSource(GetSplitValue(z_expr, tempResult, 1), index, true);
					}
					nextPos = tempResult[4] + tempResult[5];
					result = pollData != null
								 ? new MCSource(pollData)
								 : new MCSource(ParamBlockType.PB_AXIS, string.Empty, GetSplitValue(z_expr, tempResult, 1), index);
				}
			}
			else if (Utilities.MatchWord(z_expr, z_start, PB_PROG_MARKER, StringComparison.Ordinal))
			{
				// Expects exactly four parts "PROGRAM:var:prog:proc". For example,
				// "PROGRAM:count:main:1" gives variable "count", program "main" and process 1.
				int[] tempResult = Utilities.Split(z_expr, z_start, z_length, ':', 4);
				int procIndex = -1;
				if (tempResult.Length == 8 && MatchSplitValue(z_expr, tempResult, 0, PB_PROG_MARKER) &&
					Serializers.TryParseInt32(z_expr, tempResult[6], tempResult[7], out procIndex))
				{
					var progName = GetSplitValue(z_expr, tempResult, 2);
					var varName = GetSplitValue(z_expr, tempResult, 1);
					if (z_pollRegistry != null)
					{
						pollData = z_pollRegistry.GetOrCreateProgVariableSource(progName, varName, procIndex, true);
					}
					nextPos = tempResult[6] + tempResult[7];
					result = pollData != null
								 ? new MCSource(pollData)
								 : new MCSource(ParamBlockType.PB_PROG, progName, varName, procIndex);
				}
			}
			else if (Utilities.MatchWord(z_expr, z_start, PB_SYS_MARKER, StringComparison.Ordinal))
			{
				int[] tempResult = Utilities.Split(z_expr, z_start, z_length, ':', 2);
				if (tempResult.Length >= 4 && MatchSplitValue(z_expr, tempResult, 0, PB_SYS_MARKER))
				{
					string varName = tempResult.Length > 4
										 ? GetSplitValue(z_expr, tempResult, 1) + " " + GetSplitValue(z_expr, tempResult, 2)
										 : GetSplitValue(z_expr, tempResult, 1);
					dataType = ParamBlockType.PB_SYS;
					if (z_pollRegistry != null)
					{
						pollData = z_pollRegistry.GetOrCreateSysVariableSource(varName, -1, true);
					}
					// Parsing resumes after part 1, the system variable name.
					nextPos = tempResult[2] + tempResult[3];
					result = pollData != null
								 ? new MCSource(pollData)
								 : new MCSource(dataType, string.Empty, varName, -1);
                }
			}
            else if (Utilities.MatchWord(z_expr, z_start, PB_VR_MARKER, StringComparison.Ordinal))
            {
                // VR index
                int index;
                // The index follows the marker as ":n" or "(n)", so "VR:12" and "VR(12)" both give
                // 12, and ParseIndex sets nextPos past it.
                if (ParseIndex(z_expr, z_start + PB_VR_MARKER.Length, z_length - PB_VR_MARKER.Length, out index, out nextPos))
                {
                    dataType = ParamBlockType.PB_VR;
                    if (z_pollRegistry != null)
                    {
                        pollData = z_pollRegistry.GetOrCreateVRSource(index, true);
                    }
                    result = pollData != null
                                 ? new MCSource(pollData)
                                 : new MCSource(dataType, string.Empty, null, index);
                }
            }
            else if (Utilities.MatchWord(z_expr, z_start, PB_TABLE_MARKER, StringComparison.Ordinal))
            {
                // TABLE index
                int index;
                if (ParseIndex(z_expr, z_start + PB_TABLE_MARKER.Length, z_length - PB_TABLE_MARKER.Length, out index, out nextPos))
                {
                    dataType = ParamBlockType.PB_TABLE;
                    if (z_pollRegistry != null)
                    {
                        pollData = z_pollRegistry.GetOrCreateTableSource(index, true);
                    }
                    result = pollData != null
                                 ? new MCSource(pollData)
                                 : new MCSource(dataType, string.Empty, null, index);
                }
            }

            else if (Utilities.MatchWord(z_expr, z_start, PB_READ_OP_MARKER, StringComparison.Ordinal) ||
                Utilities.MatchWord(z_expr, z_start, PB_IN_MARKER, StringComparison.Ordinal))
				{
				int[] tempResult = Utilities.Split(z_expr, z_start, z_length, ':', 2);
				if ((tempResult.Length == 4 && MatchSplitValue(z_expr, tempResult, 0, PB_IN_MARKER)) ||
					MatchSplitValue(z_expr, tempResult, 0, PB_READ_OP_MARKER))
				{
					// For "IN:3", part 0 is "IN" and part 1 is "3", giving the normalised name
					// "IN(3)". ParseIndex then reads ":3" after the marker, giving index 3.
					string varName = string.Format("{0}({1})", GetSplitValue(z_expr, tempResult, 0), GetSplitValue(z_expr, tempResult, 1)); 
					dataType = ParamBlockType.PB_SYS;
					int varShift = GetSplitValueLength(tempResult, 0);
					int index;
					if (ParseIndex(z_expr, z_start + varShift, z_length - varShift, out index, out nextPos))
					{
						if (z_pollRegistry != null)
						{
							pollData = z_pollRegistry.GetOrCreateSysVariableSource(varName, index, true);
						}
						result = pollData != null
									 ? new MCSource(pollData)
									 : new MCSource(dataType, string.Empty, varName, index);
						// Overrides the ParseIndex position with the end of part 1; for "IN:3"
						// both point just past "3".
						nextPos = tempResult[2] + tempResult[3];
					}
				}
			}
			else if (// One of the system variable with index parameter
				Utilities.MatchWord(z_expr, z_start, tmp = PB_AIN_MARKER, StringComparison.Ordinal) ||
				Utilities.MatchWord(z_expr, z_start, tmp = PB_AOUT_MARKER, StringComparison.Ordinal) ||
				Utilities.MatchWord(z_expr, z_start, tmp = PB_DV_IN_MARKER, StringComparison.Ordinal) ||
				Utilities.MatchWord(z_expr, z_start, tmp = PB_DV_STATUSWORD_MARKER, StringComparison.Ordinal) ||
				Utilities.MatchWord(z_expr, z_start,  tmp = PB_DV_OUT_MARKER, StringComparison.Ordinal) ||
				Utilities.MatchWord(z_expr, z_start, tmp = PB_DV_CONTROLWORD_MARKER, StringComparison.Ordinal))
			{
				// tmp holds the marker that matched, because each test assigns it before calling
				// MatchWord and || stops at the first success. "AIN:4" and "AIN(4)" both become
				// the name "AIN(4)" with index 4.
				var predSize = tmp.Length;
				int index;
				if (ParseIndex(z_expr, z_start + predSize, z_length - predSize, out index, out nextPos))
				{
					var varName = string.Format("{0}({1})", tmp, index);
					dataType = ParamBlockType.PB_SYS;
					if (z_pollRegistry != null)
					{
						pollData = z_pollRegistry.GetOrCreateSysVariableSource(varName, index, true);
					}
					result = pollData != null
						? new MCSource(pollData)
						: new MCSource(dataType, string.Empty, varName, index);
				}
			}
			// Any position set by a branch that built no source is discarded.
			z_nextPos = result == null ? -1 : nextPos;
			return result;
		}

		/// <summary>
		/// Scans back over the digits before a final ')' and requires a '(' with at least one
		/// character before it. For example, "arr(3)" with offset 2 gives "arr(5)", while "(3)",
		/// "arr()" and "arr(x)" give null.
		/// </summary>
		private static string TryToOffsetArrayElement(string variable, int offset)
		{
			if (string.IsNullOrEmpty(variable) || variable[variable.Length - 1] != ')')
			{
				return null;
			}
			int start = variable.Length - 2;
			int n = start;
			while (n >= 0 && char.IsDigit(variable, n)) n--;

			if (n <= 0 || start == n) return null; // too short or empty index
			if (variable[n] != '(') return null;

			// Only digits reach int.Parse, but a run too long for an int makes it throw
			// OverflowException.
			var idx = int.Parse(variable.Substring(n+1, start - n));

			return variable.Substring(0, n + 1) + (idx + offset).ToString() + ')';
		}

		/// <summary>
		/// Creates source from another one using binding offset. Valid for VR, TABLE, IN, READ_OP, AIN, AOUT, DV_ and one dimensional array variables
		/// </summary>
		public static MCSource CreateWithOffset(MCSource source, int offset, PollRegistry pollRegistry)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			// The new source keeps the block type and program of the original; only the name and
			// index change. It is a new, unresolved instance, so Resolve must run on it.
			var varName = source.m_VarName;
			var index = source.m_Index;
			PollEntry pollData = null;

			switch (source.m_parmBlkType)
			{
				case ParamBlockType.PB_SYS:
					// Rewrites recognised indexed names. For example, "AIN(4)" with offset 3
					// becomes "AIN(7)" and the index goes from 4 to 7. Other system names throw.
					if (GetIndexedSysSourceWithOffset(source.m_VarName, offset, ref varName))
					{
						index += offset;
						if (pollRegistry != null)
						{
							pollData = pollRegistry.GetOrCreateSysVariableSource(varName, index, true);
						}
					}
					else throw new TGDRuntimeException(null, "Source binding is not of range type e.g. VR, TABLE, IN, READ_OP, AIN, AOUT, DV_XXX or one dimensional array variable");
					break;
				case ParamBlockType.PB_VR:
					// For VR and TABLE the index alone moves: VR(10) with offset 2 gives VR(12).
					index += offset;
					if (pollRegistry != null)
					{
						pollData = pollRegistry.GetOrCreateVRSource(index, true);
					}
					break;
				case ParamBlockType.PB_TABLE:
					index += offset;
					if (pollRegistry != null)
					{
						pollData = pollRegistry.GetOrCreateTableSource(index, true);
					}
					break;
				case ParamBlockType.PB_PROG:
					// m_Index is the process index here and stays unchanged. Only the array
					// element in the name moves, so "arr(3)" on proc 1 with offset 2 gives
					// "arr(5)" on proc 1.
					varName = TryToOffsetArrayElement(source.m_VarName, offset);
					if (varName == null)
						throw new TGDRuntimeException(null, "Source binding is not one dimensional array variable");
					if (pollRegistry != null)
					{
						pollData = pollRegistry.GetOrCreateProgVariableSource(source.m_ProgName, varName, source.m_Index, true);
					}
					break;
				default:
					// AXIS bindings and any other type cannot be offset.
					throw new TGDRuntimeException(null, "Source binding is not of range type e.g. VR, TABLE, IN, READ_OP, AIN, AOUT, DV_XXX or one dimensional array variable");
			}
			return pollData != null ? new MCSource(pollData) : new MCSource(source.m_parmBlkType, source.m_ProgName, varName, index);
		}

		/// <summary>
		/// The prefix includes "(" and the caller has already checked the trailing ')'. The minimum
		/// length guarantees at least one character between them. The prefix match ignores case,
		/// but the rebuilt name uses the prefix's own case, so "in(2)" with offset 1 gives "IN(3)".
		/// </summary>
		private static bool CheckForPrefixAndExtractIndex(string mcSource, string prefix, int offset, ref string newSource)
		{
			if (mcSource.Length >= prefix.Length + 2) //IN(x)
			{
			    if (mcSource.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					int n = 0;
					for (int i = prefix.Length; i < mcSource.Length - 1; i++)
					{
						var ch = mcSource[i];
						if (!char.IsDigit(ch))
						{
							// Any non-digit between the parentheses, such as "IN(-1)" or "IN(a)",
							// rejects this prefix.
							return false;
						}
						n *= 10;
						n += ch - '0';
					}
					newSource = string.Format("{0}{1})", prefix, n + offset);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The prefixes are tried in turn, and the first match writes newSource. Because "(" is
		/// part of each prefix, "IN(" does not match "AIN(4)".
		/// </summary>
		private static bool GetIndexedSysSourceWithOffset(string mcSource, int offset, ref string newSource)
		{
			return mcSource != null && mcSource.Length >= 4 && mcSource[mcSource.Length - 1] == ')' &&
				   (CheckForPrefixAndExtractIndex(mcSource, PB_IN_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_READ_OP_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_AIN_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_AOUT_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_DV_IN_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_DV_STATUSWORD_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_DV_OUT_MARKER + "(", offset, ref newSource) ||
					CheckForPrefixAndExtractIndex(mcSource, PB_DV_CONTROLWORD_MARKER + "(", offset, ref newSource));
		}

		/// <summary>
		/// Leading spaces are skipped, then either ":n" or "(n)" is accepted. A negative or
		/// overlong length is clamped to the rest of the string. On failure both outputs are set to
		/// -1.
		/// </summary>
		private static bool ParseIndex(string str, int start, int length, out int index, out int nextPos)
		{
			int begin = start;
			if (length < 0 || length + start > str.Length)
			{
				length = str.Length - begin;
			}
			int end = begin + length;
			if (!string.IsNullOrEmpty(str) && begin < end)
			{
				int noSpaces = start + Utilities.CountSpaces(str, start, end - begin);
				if (noSpaces < end)
				{
					if (str[noSpaces] == ':')
					{
						// The text after the colon must form exactly one part, one start and one
						// length, which must parse as an int; nextPos is set to its end.
						int[] tempResult = Utilities.Split(str, noSpaces + 1, end - (noSpaces + 1), ':', 1);
						if (tempResult.Length > 0 &&
						    Serializers.TryParseInt32(str, tempResult[0], tempResult[1], out index) && tempResult.Length == 2)
						{
							nextPos = tempResult[0] + tempResult[1];
							return true;
						}
					}
					else if (str[noSpaces] == '(')
					{
						++noSpaces;
						int nSp = str.IndexOf(')', noSpaces);
						// The closing parenthesis must lie inside the allowed range. For "VR(12)"
						// parsed from after "VR", the index is 12 and nextPos is just past ")".
						if (nSp > 0 && nSp < end &&
						    Serializers.TryParseInt32(str, noSpaces, nSp - noSpaces, out index))
						{
							nextPos = nSp + 1;
							return true;
						}
					}
				}
			}
			nextPos = index = -1;
			return false;
		}

		#endregion FromString

		#region ITGDResolvable implementaion

		/// <summary>
		/// Does nothing once resolved. m_IsResolved is set only after a branch succeeds, so a
		/// failed Resolve can be retried.
		/// </summary>
		public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{
			if (!IsResolved)
			{
				switch (m_parmBlkType)
				{
					case ParamBlockType.PB_PROG:
						{
							object varInfo;
							string error;

							// Program variables are the only type whose format is queried from the
							// controller; the info result is converted to an int and cast to
							// DataFormat.
							TECPErrorCode errorCode =
								SharedEnvironment.Instance.Dynamic.TECPClient.VarInfo(m_VarName,
								                    m_ProgName, out varInfo,
								                        TECPClient.SyncMode.SYNC_TIMEOUT,
								                        SharedEnvironment.Instance.TransmitTimeout, out error);

							// The owner is passed to the exception so the error can be tied to the
							// component being resolved.
							if (errorCode != TECPErrorCode.NO_ERROR || varInfo == null)
							{
							    throw new TGDRuntimeException(owner, string.Format(
							        "Getting info for variable '{0}' in program '{1}' failed: ({2}) {3}\nIs the program running?",
							        m_VarName, m_ProgName,
							        errorCode, error));
							}
							m_tecpVarName = m_VarName;
							m_tecpFormat = (DataFormat) Convert.ToInt32(varInfo);
						}
						break;
                    case ParamBlockType.PB_AXIS:
                        // For example, variable "SPEED" with index 2 becomes "SPEED AXIS(2)"; all
                        // non-program types are treated as numbers.
                        m_tecpVarName = string.Format("{0} AXIS({1})", m_VarName, m_Index);
                        m_tecpFormat = DataFormat.DF_NUMBER;
                        break;
					case ParamBlockType.PB_SYS:
						m_tecpVarName = m_VarName;
						m_tecpFormat = DataFormat.DF_NUMBER;
						break;
					case ParamBlockType.PB_VR:
						m_tecpVarName = string.Format("VR({0})", m_Index);
						m_tecpFormat = DataFormat.DF_NUMBER;
						break;
					case ParamBlockType.PB_TABLE:
						m_tecpVarName = string.Format("TABLE({0})", m_Index);
						m_tecpFormat = DataFormat.DF_NUMBER;
						break;
					default:
						throw new ArgumentException(string.Format("Unknown ParamBlockType type: {0}", m_parmBlkType));
				}
				m_IsResolved = true;
			}
		}

		public bool IsResolved
		{
			get{return m_IsResolved;}
		}

		#endregion

		#region IDisposable implementation
		/// <summary>
		/// Used in error messages and as SpyName; poll-backed sources append their current session
		/// id.
		/// </summary>
		public string Description
		{
			get
			{
				var info = m_PollData != null ? string.Format(" [poll, session:{0}]", m_PollData.SessionID) : string.Empty;
				switch (m_parmBlkType)
				{
                    case ParamBlockType.PB_DUMMY:
                        return "{{not initialized}}";
				    case ParamBlockType.PB_AXIS:
                        return string.Format("{{{0} AXIS({1}) {2}}}", m_VarName, m_Index, info);
					case ParamBlockType.PB_PROG:
						return string.Format("{{PROGRAM({0}).{1} proc:{2}{3}}}", m_ProgName, m_VarName, m_Index, info);
					case ParamBlockType.PB_SYS:
						return string.Format("{{{0}{1}}}", m_VarName, info);
					case ParamBlockType.PB_TABLE:
						return string.Format("{{TABLE({0}){1}}}", m_Index, info);
					case ParamBlockType.PB_VR:
						return string.Format("{{VR({0}){1}}}", m_Index, info);
				}
				return "{{unknown}}";
			}
		}

		/// <summary>
		/// Keeps the binding fields and m_PollData but clears everything Resolve set, so GetValue
		/// and SetValue throw until Resolve runs again.
		/// </summary>
		public void Dispose()
		{
			m_DataSessionID = 0;
			m_Value = TGD.UndefinedValue;
			m_IsResolved = false;
			m_tecpVarName = null;
			m_tecpFormat = DataFormat.DF_UNDEFINED;
		}

		#endregion

		#region Implementation

		private string m_ProgName;
		private string m_VarName;
		private int m_Index;

		private ParamBlockType m_parmBlkType;

		/// <summary>
		/// Holds the last poll session seen by GetValue or set by SetValue; for direct sources the
		/// SessionID getter also advances it.
		/// </summary>
		private volatile int m_DataSessionID;

		private DataFormat m_tecpFormat;
		private bool m_IsResolved;
		private string m_tecpVarName;
		private bool m_isDigitalOutput;

		/// <summary>
		/// Starts as UndefinedValue, so SpyValue shows it before the first read.
		/// </summary>
		private object m_Value = TGD.UndefinedValue;
		#endregion

		#region Type mapping

		/// <summary>
		/// Indexed by the integer value of DataFormat; null slots leave values unconverted in
		/// ChangeType, and a format beyond the last slot would throw IndexOutOfRangeException.
		/// </summary>
		private static Type[] s_DataFormat2Type = new Type[]
		{
			null, typeof(int), typeof(double), null, null, null, typeof(Boolean), null, null, null, typeof(String), null
		};

		#endregion
		#region Constants

		/// <summary>
		/// FromString matches these markers at the start of the text with ordinal comparison, while
		/// the offset helpers compare prefixes ignoring case.
		/// </summary>
		private const string PB_AXIS_MARKER = "AXIS";
		private const string PB_PROG_MARKER = "PROGRAM";
		private const string PB_SYS_MARKER = "SYSTEM";
		private const string PB_READ_OP_MARKER = "READ_OP";
		private const string PB_IN_MARKER = "IN";
		private const string PB_AIN_MARKER = "AIN";
		private const string PB_AOUT_MARKER = "AOUT";
		private const string PB_DV_IN_MARKER = "DV_IN";
		private const string PB_DV_STATUSWORD_MARKER = "DV_STATUSWORD";
		private const string PB_DV_OUT_MARKER   = "DV_OUT";
		private const string PB_DV_CONTROLWORD_MARKER = "DV_CONTROLWORD";
		private const string PB_VR_MARKER = "VR";
        private const string PB_TABLE_MARKER = "TABLE";
		#endregion Constants
	}

	#endregion MC Data Sources
}
