/*
 * Builds and evaluates expression trees for HMI data bindings: Operation nodes combine up to two
 * IDataPoint operands through an ExprParser.OpInfo handler, and the static parser turns expression
 * text into such trees. The parser reads tokens with ExprParser.NextToken and pushes operands and
 * operators onto a shared list. It then reduces that list operator by operator, in the order of
 * ExprParser.OpInfo.s_Operations, putting a new Operation in each operator slot and nulling the
 * slots of the operands it takes. When a token cannot be handled locally, parsing unwinds with the
 * MCExecData.MCExecExpr sentinel, and the whole text, or one argument of a local-only function,
 * becomes an MCExecData. At run time GetValue caches its result and recomputes it only when an
 * operand reports a changed or zero session id. SetValue writes a value back into one settable
 * operand through the operator's reverse handler.
 */
using System;
using System.Collections.Generic;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// One node of an expression tree. The parser creates it empty and fills it once through Set.
	/// Either operand may be null for operators that take one side only, but the parser never
	/// builds a node with both operands null.
	/// </summary>
	internal class Operation : IDataPoint, IDisposable, ITGDResolvable
	{
		/// <summary>
		/// Left and right operands, owned by this node and disposed in Dispose; null when the
		/// operator takes nothing on that side.
		/// </summary>
		IDataPoint m_Operand1;
		IDataPoint m_Operand2;
		/// <summary>
		/// Session ids that each operand reported at its last read. SessionID compares them with
		/// the operands' current ids to detect change; they begin at -1.
		/// </summary>
		int m_SessionOp1 = -1;
		int m_SessionOp2 = -1;
		/// <summary>
		/// Result of the last calculation, or the value last written through SetValue; returned
		/// unchanged while no operand session changes.
		/// </summary>
		object m_lastValue;
		/// <summary>
		/// This node's own session id, starting at 0. It advances on each recalculation and each
		/// completed SetValue, so readers of this node can detect change the same way this node
		/// detects it in its operands.
		/// </summary>
		int m_recalcSessionID;
		/// <summary>
		/// Operator descriptor: the forward handler m_OpHandler, optional reverse handlers, the
		/// m_Args flag bits and the text m_strBAS used by Description.
		/// </summary>
		ExprParser.OpInfo m_CalcValueHandler;
		/// <summary>
		/// Called by the parser once for each operator slot it reduces.
		/// </summary>
		public void Set(IDataPoint operand1, IDataPoint operand2, ExprParser.OpInfo op)
		{
			m_Operand1 = operand1;
			m_Operand2 = operand2;
			m_CalcValueHandler = op;
		}

		#region IDataPoint Members

		// Just examine that sessions of operands have not changed and return our own session.
		public int SessionID
		{
			get
			{
				// Signals a pending change by returning one more than the current id, without
				// changing any state; GetValue compares this with m_recalcSessionID. An operand
				// that reports 0 counts as changed every time. Example: current id 4 and operand1
				// last read at 7 but now at 8 gives 5; with both operands unchanged it gives 4.
				return m_Operand1 != null && (m_Operand1.SessionID == 0 || m_Operand1.SessionID != m_SessionOp1)
					|| m_Operand2 != null && (m_Operand2.SessionID == 0 || m_Operand2.SessionID != m_SessionOp2)
					? m_recalcSessionID + 1
					: m_recalcSessionID;
			}
		}

		private object GetOperand1Value()
		{
			return GetOperandValue(m_Operand1, ref m_SessionOp1);
		}
		
		private object GetOperand2Value()
		{
			return GetOperandValue(m_Operand2, ref m_SessionOp2);
		}

		/// <summary>
		/// Stores the session id reported by the operand into the caller's field, which SessionID
		/// later compares against. A null operand yields null and leaves the id untouched.
		/// </summary>
		private static object GetOperandValue(IDataPoint operand, ref int sessionId)
		{
			object res = null;
			if (operand != null)
			{
				res = operand.GetValue(out sessionId);
			}

			return res;
		}


		/// <summary>
		/// Returns the cached value unless SessionID reports a change; the out id lets callers
		/// apply the same change test to this node.
		/// </summary>
		public object GetValue(out int sessionID)
		{
			int newSessionId = SessionID;
			if (m_recalcSessionID != newSessionId)
			{
				// Both operands are read even if only one changed, so both recorded session ids
				// are refreshed together.
				object op1 = GetOperand1Value();
				object op2 = GetOperand2Value();
				try
				{
					// The new id is stored before the handler runs. If the handler throws, the
					// node still counts as up to date and keeps UndefinedValue until an operand
					// changes again.
					m_recalcSessionID = newSessionId;
					m_lastValue = m_CalcValueHandler.m_OpHandler(op1, op2);
				}
				catch
				{
					// Any exception from the handler, for example one caused by unsuitable operand
					// types, yields TGD.UndefinedValue instead of propagating.
					m_lastValue = TGD.UndefinedValue;
				}
				
			}
			sessionID = m_recalcSessionID;
			return m_lastValue;
		}

		public Type ValueType
		{
			get 
			{
				return null; // no any information
			}
		}


		/// <summary>
		/// Writes a value back by inverting the operator and returns this node's session id.
		/// Operand 1 is the target when it is settable, the operator has a reverse handler for it,
		/// and operand 2 is absent, a constant, or has no reverse handler. Otherwise operand 2 is
		/// tried under the mirrored rule. Example: for a settable operand combined with a constant,
		/// operand 1 is the target, and its reverse handler gets the written value and the
		/// constant.
		/// </summary>
		public int SetValue(object value)
		{
			int target = 0;
			if (m_Operand1 != null &&
				(m_Operand1.ContentCode & DataPointCode.MaskSettable) != 0 &&
				m_CalcValueHandler.m_ReversedOpHandler1 != null &&
				(m_Operand2 == null || m_Operand2.ContentCode == DataPointCode.Const || m_CalcValueHandler.m_ReversedOpHandler2 == null))
			{
				target = 1;
			}
			else if (m_Operand2 != null &&
				(m_Operand2.ContentCode & DataPointCode.MaskSettable) != 0 &&
				m_CalcValueHandler.m_ReversedOpHandler2 != null &&
				(m_Operand1 == null || m_Operand1.ContentCode == DataPointCode.Const || m_CalcValueHandler.m_ReversedOpHandler1 == null))
			{
				target = 2;
			}
			else
			{
				// Neither operand can take the value: nothing is written and the current id is
				// returned unchanged.
				return m_recalcSessionID;
			}

			object opOther = null;
			object opTarget = null;
			// Flag bit 4 of m_Args marks reverse handlers that also need the target operand's
			// current value, passed as their third argument.
			bool bRequiresTargetValue = (m_CalcValueHandler.m_Args & 4) != 0;
			IDataPoint dpTarget = null;
			ExprParser.OpInfo.CalculateReversedValueDelegate hndl = null;

			if (target == 1)
			{
				hndl = m_CalcValueHandler.m_ReversedOpHandler1;
				dpTarget = m_Operand1;
				// Reading operands here also refreshes the recorded operand session ids that
				// SessionID compares against.
				opOther = GetOperand2Value();
				if (bRequiresTargetValue)
				{
					opTarget = GetOperand1Value();
				}
				
			}
			else // target == 2
			{
				hndl = m_CalcValueHandler.m_ReversedOpHandler2;
				dpTarget = m_Operand2;
				opOther = GetOperand1Value();
				if (bRequiresTargetValue)
				{
					opTarget = GetOperand2Value();
				}
			}

			// The write is dropped when the other operand's value, or a required target value, is
			// null or UndefinedValue.
			if (hndl == null || opOther == null || opOther == TGD.UndefinedValue ||
				bRequiresTargetValue && (opTarget == null || opTarget == TGD.UndefinedValue))
			{
				return m_recalcSessionID;
			}
			
			// hndl receives the written value, the other operand's value and the target's current
			// value (or null), and returns what the target operand must hold.
			object setValue = hndl(value, opOther, opTarget);
			dpTarget.SetValue(setValue);

			// The written value becomes the cached result directly instead of being recomputed,
			// and the id advances so readers of this node see a change.
			m_lastValue = value;
			m_recalcSessionID++;
			return m_recalcSessionID;
		}

		public string Description
		{
			get
			{
				if (m_Operand1 == null && m_Operand2 == null)
					return "<none>";

				if (m_Operand1 != null && m_Operand2 != null)
					return String.Format("({0} {1} {2})", m_Operand1.Description, m_CalcValueHandler.m_strBAS, m_Operand2.Description);
				else if (m_Operand2 != null)
					return String.Format("({0} {1})", m_CalcValueHandler.m_strBAS, m_Operand2.Description);
				
			 	return String.Format("({0} {1})", m_Operand1.Description, m_CalcValueHandler.m_strBAS);
			}
		}

		public DataPointCode ContentCode
		{
			get
			{
				// ORs both operands' content codes, adding 0x20 for each operand that is present,
				// so the result is 0 only when both are null. Any settable bits of either operand
				// are kept, so a MaskSettable test on this node passes when one operand is
				// settable.
				return (DataPointCode)(
					(m_Operand1 != null ? (int)(m_Operand1.ContentCode) | 0x20 : 0) | 
					(m_Operand2 != null ? (int)(m_Operand2.ContentCode) | 0x20 : 0));
			}
		}

		#endregion

		#region ITGDResolvable Members

		/// <summary>
		/// Forwards resolution to each operand that implements ITGDResolvable. Nested Operations
		/// forward in turn, so one call resolves the whole subtree.
		/// </summary>
		public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{
			ITGDResolvable res1 = m_Operand1 as ITGDResolvable;
			if (res1 != null) res1.Resolve(context, owner);
			
			ITGDResolvable res2 = m_Operand2 as ITGDResolvable;
			if (res2 != null) res2.Resolve(context, owner);
		}

		/// <summary>
		/// Null operands, and operands that are not resolvable, count as resolved.
		/// </summary>
		public bool IsResolved
		{
			get 
			{
				ITGDResolvable res1 = m_Operand1 as ITGDResolvable;
				ITGDResolvable res2 = m_Operand2 as ITGDResolvable;
				return (res1 == null || res1.IsResolved) && (res2 == null || res2.IsResolved);
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// A second call does nothing, because both fields are nulled after disposal.
		/// </summary>
		public void Dispose()
		{
			if (m_Operand1 != null)
			{
				m_Operand1.Dispose();
				m_Operand1 = null;
			}
			
			if (m_Operand2 != null)
			{
				m_Operand2.Dispose();
				m_Operand2 = null;
			}
		}

		#endregion

		#region ISpyableElement Members

		public string SpyName { get { return Description; } }

		public string SpyValue
		{
			get
			{
				// Shows the cached result without triggering a recalculation; it is empty until a
				// value has been calculated or written.
				return m_lastValue == null ? String.Empty : m_lastValue.ToString();
			}
		}

		#endregion


		#region static functions
		/// <summary>
		/// Parses expr from startPos for length characters into a data point. If the parser returns
		/// the MCExecData.MCExecExpr sentinel, the whole span becomes one MCExecData.
		/// </summary>
		public static IDataPoint ParseExpression(string expr, int startPos, int length, ComponentMetadata context, bool usePolling, uint extraTimeout = 0)
		{
			List<object> lst = new List<object>(3); // mask for +-*/ operations.
			int nextPos;
			// Example: with a 20-character expr and startPos 5, a length of 10 gives realLength
			// 10, while a length of -1 or 30 gives 15, meaning up to the end.
			int realLength = expr.Length - startPos;
			if (realLength > length && length >= 0)
			{
				realLength = length;
			}
			IDataPoint res = ParseExpressionPart(expr, startPos, realLength, context, out nextPos, lst, usePolling, extraTimeout);
			// On success the list holds only nulls and the reduced root, so it is cleared before
			// returning.
			if (res != MCExecData.MCExecExpr)
			{
				lst.Clear();
				return res;
			}
			else
			{
				// The sentinel means some token can only be handled as an MCExecData, so the span
				// is handed over as a whole with the true flag, and any partial results are
				// discarded.
				return new MCExecData(expr, startPos, length, true, context, extraTimeout);
			}
		}

		/// <summary>
		/// Tries an MCSource, then a special token, then a component property, and returns the
		/// first match, with nextPos set by that parser. Text starting with '%' or '{' skips the
		/// MCSource attempt. Returns null when nothing matches, and start must index a character of
		/// expr.
		/// </summary>
		public static IDataPoint CreateWritableDataPoint(string expr, int start, int length, ComponentMetadata context, out int nextPos, bool usePolling, uint extraTimeout)
		{
			IDataPoint dp;
			if (expr[start] != '%' && expr[start] != '{') // do not match quoted string and embedded fragment
			{
				// The poll registry is passed only when polling is requested; otherwise
				// MCSource.FromString receives null.
				dp = MCSource.FromString(expr, start, length, out nextPos, usePolling ? context.Page.PollRegistry : null);
				if (dp != null)
				{
					return dp;
				}
			}
			dp = MCSpecialToken.FromString(expr, start, length, out nextPos, context, extraTimeout);
			if (dp != null)
			{
				return dp;
			}
			// Property data points are registered with context so they get resolved later.
			dp = context.ParsePropDataPoint(expr, start, length, out nextPos);
			if (dp != null)
			{
				context.AddResolvable(dp);
			}
			return dp;
		}


		/// <summary>
		/// Records the list length when created and trims the list back to it in Dispose, so a
		/// using block discards everything a nested parse pushed. Dispose clears _stack first, so a
		/// second Dispose does nothing.
		/// </summary>
		struct StackPosRestoreHelper : IDisposable
		{
			List<Object> _stack;
			int _startPos;
			public StackPosRestoreHelper(List<Object> stack)
			{
				_stack = stack;
				_startPos = stack.Count;
			}

			public void Dispose()
			{
				List<Object> stack = _stack;
				_stack = null;
				if (stack != null)
				{
					while (stack.Count > _startPos)
					{
						stack.RemoveAt(stack.Count - 1);
					}
				}
			}
		}

		// parseStack - [Operation](IDataPoint Operation IDataPoint Operation ...) OR [IDataPoint IDataPoint ...]
		// it is extended CLIST from CPL used to parse expresiion with operations '+' '-' '*' '/' '(' ')'
		//
		private static IDataPoint ParseExpressionPart(string expr, int startPos, int length, ComponentMetadata context, out int nextPos, List<Object> parseStack, bool usePolling, uint extraExecTimeout)
		{
			// Empty text cannot be parsed, and nextPos is set to -1 before the exception.
			if (String.IsNullOrEmpty(expr))
			{
				nextPos = -1;
				TGDParseException.ThrowCannotParseExpression(expr, 0, context);
			}
            // Sources are shared through the page's poll registry only when polling is requested;
            // otherwise each token gets its own MCSource.
            TECP.PollRegistry pollRegistry = usePolling ? context.Page.PollRegistry : null;
			// trim endPos to remove not significal spaces to speed up analysis
			int endPos = startPos + length;
			if (endPos > expr.Length)
			{
				endPos = expr.Length;
			}
			// Trailing whitespace is dropped so the loop's end test sees the true end; for example
			// "a + b   " with length 8 becomes length 5.
			while (endPos > startPos && Char.IsWhiteSpace(expr[endPos - 1]))
			{
				endPos--;
			}
			length = endPos - startPos;
			// Items below this index belong to outer calls; this call only tokenizes into, and
			// reduces, the part above it.
			int parseStackStartIdx = parseStack.Count;
			int lpos = startPos;
			IDataPoint lastOperand = null;
			int len;
			int sourceNo;
			string sysIndexedExpr;
			ExprParser.TokenParsedData td = default(ExprParser.TokenParsedData);
			// NextToken returns the token's character count and fills td with its code and spans;
			// the loop stops at a zero length or a zero token code. Each case either pushes one
			// item and continues, or returns the sentinel.
			while ((len = ExprParser.NextToken(expr, lpos, startPos + length, false /* gm*/, ref td)) > 0 && unchecked((uint)td.token) > 0)
			{
				switch (td.token)
				{
					// Operators are pushed as OpInfo entries; precedence is applied later, in the
					// reduction pass.
					case ExprParser.Code.Operation:
						ExprParser.OpInfo oi = ExprParser.OpInfo.ParseOperation(expr, td.span1.start, out nextPos);
						if (oi == null)
						{
							throw new TGDParseException(context, "Operator: {2} error at pos {1} : {0}", expr, td.span1.start, td.span1.Substring(expr));
						}
						parseStack.Add(oi);
						lastOperand = null;
						lpos += len;
						continue;

					case ExprParser.Code.Brackets:
						// The bracket contents are parsed into the same list, and their reduced
						// result stays there in place of the bracket, so lastOperand is not pushed
						// again. A sentinel from inside aborts this level too, with nextPos at the
						// end of the span.
						lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
						if (lastOperand != MCExecData.MCExecExpr)
						{
							lpos += len;
							continue;
						}
						else
						{
							nextPos = startPos + length;
							return MCExecData.MCExecExpr;
						}

					case ExprParser.Code.CONST:
						// An invalid constant is a hard parse error, not a reason to fall back to
						// MCExecData.
						IDataPoint cdp = ConstData.FromString(expr, td.span1.start, td.span1.length, out nextPos);
						if (cdp != null)
						{
							parseStack.Add(cdp);
							lpos += len;
							continue;
						}
						else
						{
							throw new TGDParseException(context, "Erro in constant: {2} at pos {1} : {0}", expr, td.span1.start, td.span1.Substring(expr));
						}

					case ExprParser.Code.FormatString:
						// FormatString receives the tokenizer's td.propRef along with the span.
						lastOperand = FormatString.FromString(expr, td.span1.start, td.span1.length, td.propRef, 0, context);
						parseStack.Add(lastOperand);
						lpos += len;
						continue;

					case ExprParser.Code.UIProp:
						// UI property references are registered with context for later resolution
						// before they are pushed.
						lastOperand = context.ParsePropDataPoint(expr, td.span1.start, td.span1.length, out nextPos);
						context.AddResolvable(lastOperand);
						parseStack.Add(lastOperand);
						lpos += len;
						continue;

					case ExprParser.Code.IN:
						// A literal index builds a source named from the parsed number, for
						// example "IN(3)" with index 3. With a poll registry, the source is
						// fetched or created there, so equal references share one poll object.
						if (Serializers.TryParseInt32(expr, td.span1.start, td.span1.length, out sourceNo))
						{
							sysIndexedExpr = String.Format("IN({0})", sourceNo.ToString());
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysIndexedExpr, sourceNo, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysIndexedExpr, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							// A non-literal index is parsed as its own expression. The helper
							// drops whatever that parse left on the list, and the result becomes
							// the index of an MCSourceWithDynamicIndex; this only happens with
							// polling.
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_SYS, 
									"IN");
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						// Without polling, or when the index itself needs MCExecData, the whole
						// expression falls back to the sentinel.
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.READ_OP:
						// Same three-way handling as IN: a literal index, a dynamic index under
						// polling, and otherwise the sentinel.
						if (Serializers.TryParseInt32(expr, td.span1.start, td.span1.length, out sourceNo))
						{
							sysIndexedExpr = String.Format("READ_OP({0})", sourceNo.ToString());
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysIndexedExpr, sourceNo, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysIndexedExpr, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_SYS, 
									"READ_OP");
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.AIN:
					case ExprParser.Code.AOUT:
						// AIN and AOUT share one branch, and the token picks the name prefix; for
						// example AOUT with index 2 gives "AOUT(2)".
						if (Serializers.TryParseInt32(expr, td.span1.start, td.span1.length, out sourceNo))
						{
							sysIndexedExpr = String.Format(td.token == ExprParser.Code.AIN ? "AIN({0})" : "AOUT({0})", sourceNo.ToString());
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysIndexedExpr, sourceNo, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysIndexedExpr, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_SYS, 
									td.token == ExprParser.Code.AIN ? "AIN" : "AOUT");
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.SystemIndexedRO:
					case ExprParser.Code.SystemIndexedRW:
						// For these tokens span1 holds the variable name and span2 its index, so
						// name N with index 4 gives "N(4)".
						if (Serializers.TryParseInt32(expr, td.span2.start, td.span2.length, out sourceNo))
						{
							sysIndexedExpr = String.Format("{0}({1})", td.span1.Substring(expr), sourceNo.ToString());
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysIndexedExpr, sourceNo, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysIndexedExpr, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span2.start, td.span2.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_SYS, td.span1.Substring(expr));
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.VR:
						// VR sources here, and TABLE sources below, are keyed by index alone, with
						// no name, in their own parameter blocks.
						if (Serializers.TryParseInt32(expr, td.span1.start, td.span1.length, out sourceNo))
						{
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateVRSource(sourceNo, true)) :
								new MCSource(ParamBlockType.PB_VR, null, null, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_VR, null);
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.TABLE:
						if (Serializers.TryParseInt32(expr, td.span1.start, td.span1.length, out sourceNo))
						{
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateTableSource(sourceNo, true)) :
								new MCSource(ParamBlockType.PB_TABLE, null, null, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span1.start, td.span1.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_TABLE, null);
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.SYSTEM:
						// A name that is a special token becomes an MCSpecialToken; any other name
						// becomes a system variable source with index -1.
						string sysName = expr.Substring(td.span1.start, td.span1.length);
						IDataPoint sdp;
						if (MCSpecialToken.IsSpecialToken(sysName, 0, sysName.Length))
						{
							sdp = MCSpecialToken.FromString(sysName, 0, sysName.Length, out nextPos, context, extraExecTimeout);
						}
						else
						{
							sdp = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysName, -1, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysName, -1);
						}
						parseStack.Add(sdp);
						lpos += len;
						continue;

					case ExprParser.Code.AXIS:
						// span1 holds the parameter name and span2 the axis number. Special tokens
						// are reparsed from the rebuilt text "name AXIS(n)", where n is the span2
						// text as written.
						if (MCSpecialToken.IsSpecialToken(expr, td.span1.start, td.span1.length))
						{
							string re = String.Format("{0} AXIS({1})", expr.Substring(td.span1.start, td.span1.length), expr.Substring(td.span2.start, td.span2.length));
							IDataPoint sdp1 = MCSpecialToken.FromString(re, 0, re.Length, out nextPos, context, extraExecTimeout);
							parseStack.Add(sdp1);
							lpos += len;
							continue;
						}
						else if (Serializers.TryParseInt32(expr, td.span2.start, td.span2.length, out sourceNo))
						{
							// Otherwise a literal axis number gives a PB_AXIS source keyed by
							// parameter name and axis.
							string axisParameterName = expr.Substring(td.span1.start, td.span1.length);
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateAxisParameterSource(axisParameterName, sourceNo, true)) :
								new MCSource(ParamBlockType.PB_AXIS, null, axisParameterName, sourceNo);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span2.start, td.span2.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								string axisType = expr.Substring(td.span1.start, td.span1.length);
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_AXIS, axisType);
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.PORT:
					case ExprParser.Code.PROC:
					case ExprParser.Code.SLOT:
						// PORT, PROC and SLOT follow the AXIS pattern, but the token word comes
						// from the enum's ToString. Literal forms become system variables named
						// "type TOKEN(n)" with index -1.
						if (MCSpecialToken.IsSpecialToken(expr, td.span1.start, td.span1.length))
						{
							string sre = String.Format("{0} {1}({2})", expr.Substring(td.span1.start, td.span1.length), td.token.ToString(), expr.Substring(td.span2.start, td.span2.length));
							IDataPoint sdp1 = MCSpecialToken.FromString(sre, 0, sre.Length, out nextPos, context, extraExecTimeout);
							parseStack.Add(sdp1);
							lpos += len;
							continue;
						}
						else if (Serializers.TryParseInt32(expr, td.span2.start, td.span2.length, out sourceNo))
						{
							string type = expr.Substring(td.span1.start, td.span1.length);
							string sysIndexedExpr1 = String.Format("{0} {1}({2})", type, td.token.ToString(), sourceNo.ToString());
							lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateSysVariableSource(sysIndexedExpr1, -1, true)) :
								new MCSource(ParamBlockType.PB_SYS, null, sysIndexedExpr1, -1);
							parseStack.Add(lastOperand);
							lpos += len;
							continue;
						}
						else if (usePolling)
						{
							using (new StackPosRestoreHelper(parseStack))
							{
								lastOperand = ParseExpressionPart(expr, td.span2.start, td.span2.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
							}
							if (lastOperand != null && lastOperand != MCExecData.MCExecExpr)
							{
								string type = expr.Substring(td.span1.start, td.span1.length);
								lastOperand = new MCSourceWithDynamicIndex(lastOperand, ParamBlockType.PB_SYS, type + " " + td.token.ToString());
								parseStack.Add(lastOperand);
								lpos += len;
								continue;
							}
						}
						nextPos = startPos + length;
						return MCExecData.MCExecExpr;

					case ExprParser.Code.ProgVar:

						// span1 and span2 carry the two name parts, span3 an optional numeric
						// index (-1 when absent) and span4 an optional operation code that must
						// parse and be 3 or 5.
						sourceNo = -1;
						if (td.span3.length > 0 && !Serializers.TryParseInt32(expr, td.span3.start, td.span3.length, out sourceNo))
						{
							throw new TGDParseException(context, "Numeric index expected instead of {2} at pos {1} : {0}",
								expr, td.span3.start, td.span3.Substring(expr));
						}
						if (td.span4.length > 0)
						{
							int opCode;
							if (!Serializers.TryParseInt32(expr, td.span4.start, td.span4.length, out opCode) || (opCode != 3 && opCode != 5))
							{
								throw new TGDParseException(context, "Operation code 3 or 5 expected instead of {2} at pos {1} : {0}",
									expr, td.span4.start, td.span4.Substring(expr));
							}
						}
						// In both constructors the span2 text is the first name argument and the
						// span1 text the second.
						lastOperand = pollRegistry != null ? new MCSource(pollRegistry.GetOrCreateProgVariableSource(expr.Substring(td.span2.start, td.span2.length), 
								expr.Substring(td.span1.start, td.span1.length), sourceNo, true)) :
								new MCSource(ParamBlockType.PB_PROG, expr.Substring(td.span2.start, td.span2.length), 
								expr.Substring(td.span1.start, td.span1.length), sourceNo);
						parseStack.Add(lastOperand);
						lpos += len;
						continue;

					case ExprParser.Code.FuncCall:
						int localFuncNameStart;
						int localFuncNameLength;
						// By the checks below, localFuncNameStart serves as the minimum and
						// localFuncNameLength as the maximum argument count. An unknown function
						// sends the whole expression to the sentinel.
						LocalFunc lfIndex = ExprParser.DetectLocalFunc(expr, td.span1.start, td.span1.length, out localFuncNameStart, out localFuncNameLength);
						if (lfIndex == LocalFunc.Unknown)
						{
							nextPos = startPos + length;
							return MCExecData.MCExecExpr;
						}
						// This flag decides, in ParseParam, whether an argument that needs
						// MCExecData aborts the whole expression (UI functions) or becomes an
						// MCExecData argument.
						bool isUIFunc = lfIndex < LocalFunc._LOCAL_ONLY_;
						lpos += len;
						// The function name must be followed by a bracket token; the tokenizer
						// flag is true when either count is zero.
						len = ExprParser.NextToken(expr, lpos, startPos + length, (localFuncNameLength == 0 || localFuncNameStart == 0) /* mc */, ref td);
						if (len <= 0 || td.token != ExprParser.Code.Brackets)
						{
							throw new TGDParseException(context, "{2} expects brackets at pos {1} : {0}", expr, td.span1.start + td.span1.length, td.span1.Substring(expr));
						}
						lpos += len;
						nextPos = lpos;
						int paramCount = 0;
						// Blank brackets give zero arguments. Otherwise arguments are split at
						// top-level commas found by MatchCommaInBracket. Example: "MID(s,2,3)"
						// gives span2 "s", span3 "2", span4 "3" and paramCount 3.
						if (Utilities.CountSpaces(expr, td.span1.start, td.span1.length) != td.span1.length)
						{
							paramCount = 1;
							td.span2.start = td.span1.start;
							td.span2.length = td.span1.length;
							int commaPos = Utilities.MatchCommaInBracket(expr, td.span1.start, td.span1.length, true);
							if (commaPos > 0)
							{
								paramCount++;
								if (localFuncNameLength < paramCount)
								{
									throw new TGDParseException(context, "{2} at most {3} arguments expected at pos {1} : {0}", expr, commaPos, td.span1.Substring(expr), localFuncNameLength);
								}
								td.span2.length = commaPos - td.span2.start;
								td.span3.start = commaPos + 1;
								td.span3.length = td.span1.length - (td.span3.start - td.span1.start);
								commaPos = Utilities.MatchCommaInBracket(expr, td.span3.start, td.span1.start + td.span1.length - td.span3.start, true);
								if (commaPos > 0)
								{
									paramCount++;
									if (localFuncNameLength < paramCount)
									{
										throw new TGDParseException(context, "{2} at most {3} arguments expected at pos {1} : {0}", expr, commaPos, td.span1.Substring(expr), localFuncNameLength);
									}
									td.span3.length = commaPos - td.span3.start;
									td.span4.start = commaPos + 1;
									td.span4.length = td.span1.length - (td.span4.start - td.span1.start);
									commaPos = Utilities.MatchCommaInBracket(expr, td.span4.start, td.span1.start + td.span1.length - td.span4.start, true);
									if (commaPos > 0)
									{
										// A third comma always fails, because local functions take
										// at most three arguments.
										paramCount++;
										throw new TGDParseException(context, "{2} error. Exceeded maximum argument count supported by local functions at {1}: {0}", expr, commaPos, td.span1.Substring(expr));
									}
								}
							}
						}
						// Too few arguments fail here; the maximum was checked as each comma was
						// found.
						if (paramCount < localFuncNameStart)
						{
							throw new TGDParseException(context, "{2} at least {3} arguments expected at pos {1} : {0}", expr, td.span1.start, td.span1.Substring(expr), localFuncNameStart);
						}
						IDataPoint arg1, arg2, arg3;
						arg1 = arg2 = arg3 = null;
						if (paramCount > 0)
						{
							// Each argument is parsed on its own. ParseParam removes its list
							// items, so arguments never join this level's reduction.
							arg1 = ParseParam(expr, context, parseStack, usePolling, ref td.span2, extraExecTimeout, !isUIFunc);
							if (arg1 == MCExecData.MCExecExpr)
							{
								if (isUIFunc) return MCExecData.MCExecExpr;
							}
							if (paramCount > 1)
							{
								arg2 = ParseParam(expr, context, parseStack, usePolling, ref td.span3, extraExecTimeout, !isUIFunc);
								if (arg2 == MCExecData.MCExecExpr)
								{
									if (isUIFunc) return MCExecData.MCExecExpr;
								}
								if (paramCount > 2)
								{
									arg3 = ParseParam(expr, context, parseStack, usePolling, ref td.span4, extraExecTimeout, !isUIFunc);
									if (arg3 == MCExecData.MCExecExpr)
									{
										if (isUIFunc) return MCExecData.MCExecExpr;
									}
								}
							}
						}
						// Each function gets as many arguments as its constructor takes, and the
						// rest stay null; an unmatched enum value throws.
						switch (lfIndex)
						{
							case LocalFunc.STR:      lastOperand = new FuncSTR(arg1, arg2, arg3); break;
							case LocalFunc.VAL:      lastOperand = new FuncVAL(arg1); break;
							case LocalFunc.CHR:      lastOperand = new FuncCHR(arg1, arg2); break;
							case LocalFunc.LEN:      lastOperand = new FuncLEN(arg1); break;
							case LocalFunc.ASC:      lastOperand = new FuncASC(arg1, arg2); break;
							case LocalFunc.INT:      lastOperand = new FuncINT(arg1); break;
							case LocalFunc.LEFT:     lastOperand = new FuncLEFT(arg1, arg2); break;
							case LocalFunc.RIGHT:    lastOperand = new FuncRIGHT(arg1, arg2); break;
							case LocalFunc.MID:      lastOperand = new FuncMID(arg1, arg2, arg3); break;
							case LocalFunc.LCASE:    lastOperand = new FuncLCASE(arg1); break;
							case LocalFunc.UCASE:    lastOperand = new FuncUCASE(arg1); break;
							case LocalFunc.INSTR:    lastOperand = new FuncINSTR(arg1, arg2, arg3); break;
							case LocalFunc.ABS:      lastOperand = new FuncABS(arg1); break;
							case LocalFunc.lcUrpEnumProjects: lastOperand = new FuncURP_ENUM_PROJECTS(arg1); break;
							case LocalFunc.lcUrpEnumPrograms: lastOperand = new FuncURP_ENUM_PROGRAMS(arg1); break;
							case LocalFunc.lcUrpLoadProject: lastOperand = new FuncURP_LOAD_PROJECT(arg1); break;
							case LocalFunc.lcUrpLoadProgram: lastOperand = new FuncURP_LOAD_PROGRAM(arg1, arg2); break;
							case LocalFunc.lcUrpSaveProject: lastOperand = new FuncURP_SAVE_PROJECT(arg1); break;
							case LocalFunc.lcUrpSaveProgram: lastOperand = new FuncURP_SAVE_PROGRAM(arg1, arg2); break;
							case LocalFunc.lcUrpDeleteProgram: lastOperand = new FuncURP_DELETE_PROGRAM(arg1); break;
							case LocalFunc.lcUrpDeleteProject: lastOperand = new FuncURP_DELETE_PROJECT(arg1); break;
							case LocalFunc.lcEnumFolders:      lastOperand = new FuncENUM_FOLDERS(arg1); break;
							case LocalFunc.lcCreateFolder:     lastOperand = new FuncCREATE_FOLDER(arg1); break;
							case LocalFunc.lcDeleteFolder:     lastOperand = new FuncDELETE_FOLDER(arg1); break;
							case LocalFunc.lcEnumFiles:        lastOperand = new FuncENUM_FILES(arg1, arg2); break;
							case LocalFunc.lcLoadFile:         lastOperand = new FuncLOAD_FILE(arg1, arg2, arg3); break;
							case LocalFunc.lcSaveFile:         lastOperand = new FuncSAVE_FILE(arg1, arg2); break;
							case LocalFunc.lcDeleteFile:       lastOperand = new FuncDELETE_FILE(arg1); break;
							case LocalFunc.lcFileReadText:     lastOperand = new FuncFILE_READ_TEXT(arg1); break;
							case LocalFunc.lcFileWriteText:    lastOperand = new FuncFILE_WRITE_TEXT(arg1, arg2, arg3); break;
							case LocalFunc.lcDisplayConnect:   lastOperand = new FuncDISPLAY_CONNECT(); break;
							case LocalFunc.lcDisplayOptions:   lastOperand = new FuncDisplayOptions(arg1); break;
							case LocalFunc.lcHijack:           lastOperand = new FuncHijack(arg1, arg2); break;
							case LocalFunc.lcPages:            lastOperand = new FuncPages(arg1, arg2); break;
							case LocalFunc.lcStrElement:       lastOperand = new FuncStrElement(arg1, arg2, arg3); break;
							case LocalFunc.lcStrElementCount:  lastOperand = new FuncStrElementCount(arg1, arg2); break;
							case LocalFunc.lcHasProperty:      lastOperand = new FuncHasProperty(arg1, arg2); break;
							case LocalFunc.lcHasFunction:      lastOperand = new FuncHasFunction(arg1); break;
							case LocalFunc.lcHasType:          lastOperand = new FuncHasType(arg1); break;
							case LocalFunc.lcDate:             lastOperand = new FuncDate(arg1, arg2, arg3); break;
							case LocalFunc.lcTime:             lastOperand = new FuncTime(arg1, arg2, arg3); break;
							default:
								TGDParseException.ThrowCannotParseExpression(expr, td.span3.start, context);
								break;
						}
						// lpos was already advanced past the name and the brackets, so no further
						// step is needed.
						parseStack.Add(lastOperand);
						continue;
				}
				// Token codes not handled above end parsing with the sentinel, with nextPos at the
				// unhandled token.
				nextPos = lpos;
				return MCExecData.MCExecExpr;
			}
			// Text left over after the token loop stops is a hard error.
			if (lpos < startPos + length)
			{
				TGDParseException.ThrowCannotParseExpression(expr, lpos, context);
			}

			// let's find operations starting with the most low rated operation
			IDataPoint topOperand = null;
			// Counts every non-null item of this level, operators included; each operand a
			// reduction picks lowers the count by one, so a fully reduced level has exactly one.
			// Example: [a, +, b] counts 3; reducing + picks a and b, which leaves 1.
			int operands = 0;
			for (int i = parseStack.Count - 1; i >= parseStackStartIdx; i--)
			{
				if (parseStack[i] != null)
				{
					operands++;
				}
			}
			// Operators are reduced in s_Operations order, so earlier table entries bind tighter;
			// the pass stops once one item remains.
			for (int iop = 0; iop < ExprParser.OpInfo.s_Operations.Length && operands > 0; iop++)
			{
				ExprParser.OpInfo opInfo = ExprParser.OpInfo.s_Operations[iop];
				// Flag 0x20 scans this level right to left, so repeated uses of the operator group
				// from the right. For a op b op c, the right op is built first, and the left one
				// then takes a and that result.
				bool isReverseScan = (opInfo.m_Args & 0x20) != 0;
				for (int iStack = parseStackStartIdx; iStack < parseStack.Count; iStack++)
				{
					// Maps the forward counter onto a reverse index within this level; for
					// example, with start 2 and count 7, iStack 2 maps to 6 and 6 maps to 2.
					int i1 = isReverseScan ? parseStack.Count - 1 + parseStackStartIdx - iStack : iStack;
					if (parseStack[i1] == opInfo)
					{
						IDataPoint operand1, operand2;
						// Flag 1 asks for a left operand, and flag 0x10 lets it be missing; flag 2
						// requires a right operand.
						if ((opInfo.m_Args & 1) != 0)
						{
							operand1 = PickLeft<IDataPoint>(parseStack, i1);
							// A missing left operand is an error unless 0x10 is set, and only a
							// found operand lowers the count.
							if (operand1 == null && (opInfo.m_Args & 0x10) == 0 || operand1 is ExprParser.OpInfo)
							{
								nextPos = -1;
								TGDParseException.ThrowCannotParseExpression(expr, -1, context);
							}
							if (operand1 != null)
								operands--;
						}
						else
						{
							operand1 = null;
						}
						if ((opInfo.m_Args & 2) != 0)
						{
							operand2 = PickRight<IDataPoint>(parseStack, i1);
							if (operand2 == null || operand2 is ExprParser.OpInfo)
							{
								nextPos = -1;
								TGDParseException.ThrowCannotParseExpression(expr, -1, context);
							}
							operands--;
						}
						else
						{
							operand2 = null;
						}
						if (operand1 == null && operand2 == null)
						{
							nextPos = -1;
							TGDParseException.ThrowCannotParseExpression(expr, -1, context);
						}
						// The operator's slot becomes the new node while the picked operand slots
						// are null, which keeps all indices stable for the rest of the scan.
						Operation op = new Operation();
						op.Set(operand1, operand2, opInfo);
						parseStack[i1] = topOperand = op;
						if (operands == 1)
							break;
					}
					else
					{
						// Tracking each operand seen keeps topOperand set when a level has a
						// single operand and no operators.
						if (parseStack[i1] is IDataPoint)
							topOperand = parseStack[i1] as IDataPoint;
					}
				}
				if (operands == 1)
					break;
			}
			// A level with nothing to return, such as whitespace-only text, is an error.
			if (topOperand == null)
			{
				TGDParseException.ThrowCannotParseExpression(expr, -1, context);
			}
			nextPos = lpos;
			return topOperand;
		}

		/// <summary>
		/// Parses one function argument span. If canCreateMCExecData is false, a sentinel is
		/// returned as is so the caller can abort; otherwise the argument alone becomes an
		/// MCExecData with the false flag. Either way the list is trimmed back to its length on
		/// entry.
		/// </summary>
		private static IDataPoint ParseParam(string expr, ComponentMetadata context, List<Object> parseStack, bool usePolling, ref Segment r, uint extraExecTimeout, bool canCreateMCExecData)
		{
			int nextPos;
			int startStackIdx = parseStack.Count;
			IDataPoint operand = ParseExpressionPart(expr, r.start, r.length, context, out nextPos, parseStack, usePolling, extraExecTimeout);
			if (operand == MCExecData.MCExecExpr)
			{
				if (!canCreateMCExecData)
				{
					return operand;
				}
				operand = new MCExecData(expr, r.start, r.length, false, context, extraExecTimeout);
			}
			// clear not needed stack items
			while (parseStack.Count > startStackIdx)
			{
				parseStack.RemoveAt(parseStack.Count - 1);
			}
			return operand;
		}
		
		/// <summary>
		/// Finds the nearest non-null item left of from, skipping consumed slots. If it is a T, its
		/// slot is nulled and the item returned; otherwise it stays and null is returned. Example:
		/// [a, null, op] from 2 returns a and leaves [null, null, op].
		/// </summary>
		private static T PickLeft<T>(List<Object> lst, int from) where T : class
		{
			int i = from - 1;
			for (; i >= 0 && lst[i] == null; i--) {}
			if (i >= 0)
			{
				T v = lst[i] as T;
				if (v != null)
				{
					lst[i] = null;
					return v;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Mirror of PickLeft, scanning to the right of from.
		/// </summary>
		private static T PickRight<T>(List<Object> lst, int from) where T : class
		{
			int i = from + 1;
			for (; i < lst.Count && lst[i] == null; i++) {}
			if (i < lst.Count)
			{
				T v = lst[i] as T;
				if (v != null)
				{
					lst[i] = null;
					return v;
				}
			}
			return null;
		}

		#endregion
		#region IPollable Members

        /// <summary>
        /// Lazily yields the poll objects that Pollable.EnumPollObjects reports for operand 1, then
        /// those for operand 2.
        /// </summary>
        internal IEnumerable<Pollable> EnumPollObjects()
        {
            foreach (Pollable mc in Pollable.EnumPollObjects(this.m_Operand1))
            {
                yield return mc;
            }
            foreach (Pollable mc in Pollable.EnumPollObjects(this.m_Operand2))
            {
                yield return mc;
            }
        }

        #endregion
    }
}
