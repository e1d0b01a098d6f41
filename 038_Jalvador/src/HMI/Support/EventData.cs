/*
 * Holds the action strings configured for one event of a control, local variable or other
 * component, turns them into handler objects once, and links those handlers into an executable
 * chain. Resolve parses each string and optionally subscribes ExecActions to the component's
 * event. It then makes a single pass that wires Next links for straight-line code and, matched
 * through a stack, NextFalse links for IF, WHILE, REPEAT, SELECT_CASE, FOR and EXIT_LOOP.
 * ExecActions later walks that chain from the first handler under a configured time limit. Attach
 * and Detach bind the instance to at most one component at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Jalvador.HMI.Controls;
using Jalvador.HMIClient.Inspector;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// Contains all the parsed event handlers assigned to a control or a local variable
	/// </summary>
	internal class EventData : ITGDResolvable, IDisposable
	{
		public readonly string EventName;
		public readonly List<string> Actions;
		/// <summary>
		/// Parsed handlers in the order of Actions, filled by Resolve; strings that fail or yield
		/// null leave no entry, so indexes need not match Actions.
		/// </summary>
		public readonly List<EventHandlerBase> Handlers;

		/// <summary>
		/// Milliseconds added to the global ExecActions timeout for this event.
		/// </summary>
		private uint m_ExtraTimeout = 0;

		bool m_IsResolved = false;

		/// <summary>
		/// Component the event is attached to; null while detached, and also the source named in
		/// parse and runtime errors.
		/// </summary>
		object m_component;

		public EventData(string name, List<string> actions, uint extraTimeout)
		{
			this.EventName = name;
			this.Actions = actions;
			Handlers = new List<EventHandlerBase>(actions.Count);
			this.m_ExtraTimeout = extraTimeout;
		}

		/// <summary>
		/// The copy shares the Actions list but starts with empty Handlers, unresolved and
		/// detached, so it must be resolved on its own.
		/// </summary>
		protected EventData(EventData other)
		{
			this.EventName = other.EventName;
			this.Actions = other.Actions;
			Handlers = new List<EventHandlerBase>(other.Actions.Count);
			this.m_ExtraTimeout = other.m_ExtraTimeout;
		}

		/// <summary>
		/// Label used for the inspector's event scope; falls back to "&lt;???&gt;" for senders it
		/// does not recognise.
		/// </summary>
		static string GetObjectName(object obj)
		{
			System.Windows.Forms.Control control = obj as System.Windows.Forms.Control;
			if (control != null)
				return control.Name;
			LocalVariable variable = obj as LocalVariable;
			if (variable != null)
				return variable.Name;
			if (obj is KeyHooksHelper)
				return String.Format("Key {0}", ((KeyHooksHelper)obj).CurrentKey);
			return "<???>";
		}

		public void ExecActions(object sender, EventArgs e)
		{
			// Does nothing until Resolve has produced at least one handler.
			if (this.Handlers != null && this.Handlers.Count > 0)
			{
				using (InspectorForm.EventScope eventScope = new InspectorForm.EventScope(GetObjectName(sender) + "." + EventName))
				{
					try
					{
						int etct = Jalvador.HMIClient.Program.config.ExecActionsTimeout;
						// The deadline is computed once: with a 5000 ms global limit, 2000 ms
						// extra and TickCount at 100000, new actions may start until 107000. A
						// global limit of 0 disables the check entirely, extra time included.
						int stoptime = System.Environment.TickCount + etct + (int)m_ExtraTimeout;
						EventHandlerBase eh = Handlers[0];
						// Execution follows each handler's Following property from the first
						// handler, so the handlers decide control flow through the links built in
						// Resolve, not through list order.
						while (eh != null)
						{
							// The check runs before each handler, so a single long handler is
							// never interrupted; only the next step fails.
							if (etct != 0 && stoptime < System.Environment.TickCount)
								throw new TGDRuntimeException(m_component, "Timeout occurred while executing action list for {0} event.", EventName);
							eh.handleEvent(sender, e);
							eh = eh.Following;
						}
					}
					catch (HMIException error)
					{
						// HMI errors are reported against the object the exception names, and
						// other exceptions against the attached component; either way the rest of
						// the chain is abandoned.
						ProblemReport.AddMsgAndLog(error.SourceObject, error.Message);
					}
					catch ( Exception ex)
					{
						ProblemReport.AddMsgAndLog(m_component, ex.Message );
					}
				}
			}
		}

		#region Resolution

		public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
		{
			Resolve(context, owner, true);
		}

		public bool IsResolved
		{
			get { return m_IsResolved; }
		}

		enum IfState { NoSuccessYet = 0, InSuccess = 0x1, AfterSuccess = 0x2, InElse = 0x3 }

		public void Resolve(ITGDResolveContext context, ComponentMetadata owner, bool subscribe)
		{
			// The work below runs once, and later calls only set the flag again. Each parse
			// failure is reported and that action skipped, so the rest of the list still resolves.
			if (!m_IsResolved && this.Actions != null)
			{
				foreach (string str in this.Actions)
				{
					EventHandlerBase handler;
					try
					{
						// THIS operation very expensive and messy to clean up when the page changes. Do it once.
						handler = TGD.EventActionHandlerFromString(str, owner, m_ExtraTimeout);
						// Null results, and handlers that throw during their own resolution, are
						// left out of Handlers.
						if (handler != null)
						{
							handler.SpyOwnerName = this.EventName;
							if (TelteRix.IsLogging(LogLevel.Verbose))
								TelteRix.WriteLine("Action added: {0}", str);
							ITGDResolvable resolvable = handler as ITGDResolvable;
							if (resolvable != null)
								resolvable.Resolve(context, owner);
							this.Handlers.Add(handler);
						}
					}
					catch (Exception x)
					{
						ProblemReport.AddMsgAndLog(owner, x.Message);
					}
				}
				// Subscription happens before linking, so a parse exception thrown by the linking
				// pass leaves the event attached while m_IsResolved stays false.
				if (subscribe)
					Attach(owner.Component);

				// resolve statements like IF/ENDIF, WHILE/WEND, REPEAT/UNTIL, SELECT_CASE/CASE/END_CASE,
				// FOR/NEXT, - I believe this is all the possible block structures
				{
					EventHandlerBase prev = null;
					// for control flow Statements (ENDIF, NEXT, WEND, UNTIL, END_CASE), keep track 
					// of (TRUE) nested levels of IF, REPEAT, WHILE, SELECT_CASE or FOR.
					Stack<StatementEventHandler> blockStatements = null;
					// prev is the handler that the next straight-line action should follow;
					// blockStatements holds the open block openers, innermost on top.
					foreach (EventHandlerBase action in Handlers)
					{
						StatementEventHandler statement = action as StatementEventHandler;
						if (statement == null)
						{
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						}
						switch (statement.Statement)
						{
						// Block delimiters stay out of the chain entirely: they get no Next link,
						// and prev stays on the preceding action.
						case Statement.BEGIN:
						case Statement.END:
						case Statement.THEN:
						case Statement.ENDTHEN:
							continue;
						case Statement.IF:
							StatementEventHandler_IF statementIF = statement as StatementEventHandler_IF;
							// An IF without a ThenAction opens a block and is pushed; a
							// single-line IF is not pushed, but an EXIT_LOOP as its action must
							// still find its enclosing loop.
							if (statementIF.ThenAction == null)
							{
								if (blockStatements == null)
									blockStatements = new Stack<StatementEventHandler>();
								blockStatements.Push(statementIF);
							}
							else
							{
								var exitLoopIf = statementIF.ThenAction as StatementEventHandler_EXIT_LOOP;
								if (exitLoopIf != null) // fix up EXIT_LOOP as condition of an IF statement
									resolveStatementEXIT_LOOP(exitLoopIf, blockStatements, m_component);
							}
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						case Statement.ELSEIF:
						case Statement.ELSE:
							// ELSE and ELSEIF are appended to the end of the open IF's NextFalse
							// chain instead of being linked from prev, so the preceding branch
							// body ends without a Next until ENDIF fills it in.
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "{0} without previous IF", statement.Statement.ToString());
							StatementEventHandler_Branch curIf = blockStatements.Peek() as StatementEventHandler_Branch;
							if (curIf == null || curIf.Statement != Statement.IF)
								throw new TGDParseException(m_component, "{0} after {1}", statement.Statement.ToString(), curIf.Statement.ToString());
							while (curIf.NextFalse != null)
							{
								curIf = curIf.NextFalse as StatementEventHandler_Branch;
								if (curIf == null)
									throw new TGDParseException(m_component, "{0} after {1}", statement.Statement.ToString(), curIf.Statement.ToString());
							}
							curIf.NextFalse = statement;
							prev = action;
							continue;
						case Statement.ENDIF:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "ENDIF without previous IF");
							// ENDIF closes the innermost block, which must be an IF, and walks its
							// branch chain: each branch's Next chain gets ENDIF at its end, and a
							// branch with no false target gets ENDIF there. For IF a, X, ELSE, Y,
							// ENDIF: X.Next becomes ENDIF through the IF's Next chain, and Y.Next
							// through prev.
							StatementEventHandler_Branch ifbranch = blockStatements.Pop() as StatementEventHandler_Branch;
							if (ifbranch == null || ifbranch.Statement != Statement.IF)
								throw new TGDParseException(m_component, "ENDIF at the end of {0}", ifbranch.Statement.ToString());
							while (ifbranch != null)
							{
								EventHandlerBase lastIf = ifbranch;
								for(; lastIf.Next != null; lastIf = lastIf.Next)
									;
								lastIf.Next = statement;
								if (ifbranch.NextFalse == null)
									ifbranch.NextFalse = statement;
								ifbranch = ifbranch.NextFalse as StatementEventHandler_Branch;
							}
							prev.Next = action;
							prev = action;
							continue;
						case Statement.WHILE:
							// WHILE is pushed so that the matching WEND, and any EXIT_LOOP inside,
							// can find it.
							StatementEventHandler_WHILE statement_WHILE = statement as StatementEventHandler_WHILE;
							if (statement_WHILE != null)
							{
								if (blockStatements == null)
									blockStatements = new Stack<StatementEventHandler>();
								blockStatements.Push(statement_WHILE);
							}
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						case Statement.WEND:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "WEND without previous WHILE");
							StatementEventHandler_WEND statement_WEND = statement as StatementEventHandler_WEND;
							if (statement_WEND != null)
							{
								StatementEventHandler fixup = blockStatements.Pop();
								// The popped opener must be a WHILE; any other block left open is
								// reported as a parse error.
								StatementEventHandler_WHILE fixup_WHILE = fixup as StatementEventHandler_WHILE;
								if (fixup_WHILE == null)
									throw new TGDParseException(m_component, "WEND at the end of {0}", fixup.Statement.ToString());
								statement_WEND.NextFalse = fixup_WHILE;  // linking corresponding WHILE to WEND
								fixup_WHILE.NextFalse = statement_WEND;  // FALSE of a WHILE is WEND (unconditional jump)
							}
							prev.Next = action;
							prev = action;
							continue;
						case Statement.REPEAT:
							StatementEventHandler_REPEAT statement_REPEAT = statement as StatementEventHandler_REPEAT;
							if (statement_REPEAT != null)
							{
								if (blockStatements == null)
									blockStatements = new Stack<StatementEventHandler>();
								blockStatements.Push(statement_REPEAT);
							}
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						case Statement.UNTIL:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "UNTIL without previous REPEAT");
							StatementEventHandler_UNTIL statement_UNTIL = statement as StatementEventHandler_UNTIL;
							StatementEventHandler handler = blockStatements.Pop() as StatementEventHandler;
							StatementEventHandler_REPEAT statement_rpt = handler as StatementEventHandler_REPEAT;
							if (statement_rpt == null)
								throw new TGDParseException(m_component, "UNTIL without matching REPEAT");
							// UNTIL jumps back to its REPEAT through NextFalse, and the REPEAT
							// keeps a reference to its UNTIL.
							statement_UNTIL.NextFalse = statement_rpt;
							statement_rpt.UNTIL = statement_UNTIL;
							prev.Next = action;
							prev = action;
							continue;
						case Statement.SELECT_CASE:
							StatementEventHandler_SELECT_CASE statement_select_case = statement as StatementEventHandler_SELECT_CASE;
							if (statement_select_case != null)
							{
								if (blockStatements == null)
									blockStatements = new Stack<StatementEventHandler>();
								blockStatements.Push(statement_select_case);
							}
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						case Statement.CASE:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "CASE without previous SELECT_CASE");
							StatementEventHandler_CASE statement_case = statement as StatementEventHandler_CASE;
							if (statement_case != null)
							{
								// Each CASE is appended to the end of the SELECT_CASE's NextFalse
								// chain, which therefore lists SELECT_CASE, the first CASE, the
								// second CASE and so on; like ELSE, a CASE is not linked from
								// prev.
								StatementEventHandler_Branch curcase = blockStatements.Peek() as StatementEventHandler_Branch;
								StatementEventHandler_SELECT_CASE curselect = curcase as StatementEventHandler_SELECT_CASE;
								if (curselect == null)
									throw new TGDParseException(m_component, "CASE after {0}", curcase.Statement.ToString());
								statement_case.SELECT_CASE = curselect;
								while (curcase.NextFalse != null)
								{
									StatementEventHandler_CASE nextcase = curcase.NextFalse as StatementEventHandler_CASE;
									if (nextcase == null)
										throw new TGDParseException(m_component, "Unexpected statement {0} in CASE chain", 
											curcase.NextFalse.GetType().Name);
									curcase = nextcase;
								}
								curcase.NextFalse = statement;
							}
							prev = action;
							continue;
						case Statement.END_CASE:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "END_CASE without previous SELECT_CASE");
							StatementEventHandler_Branch endcase = blockStatements.Pop() as StatementEventHandler_Branch;
							StatementEventHandler_SELECT_CASE select;
							if ((select = endcase as StatementEventHandler_SELECT_CASE) == null)
								throw new TGDParseException(m_component, "END_CASE at the end of {0}", endcase.Statement.ToString());

							// END_CASE walks the CASE chain as ENDIF does: every Next chain ends
							// at END_CASE. The last entry without a false target jumps to
							// END_CASE, or, when it is a CASE with Values and the SELECT_CASE has
							// a Next, to that Next.
							while (endcase != null)
							{
								EventHandlerBase lastCase = endcase;
								for (; lastCase.Next != null; lastCase = lastCase.Next)
									;
								lastCase.Next = statement;
								if (endcase.NextFalse == null)
								{
									StatementEventHandler_CASE endcase_as_CASE = endcase as StatementEventHandler_CASE;
									if (endcase_as_CASE != null && endcase_as_CASE.Values != null && select.Next != null)
										endcase.NextFalse = select.Next; // VBCL fallthrough
									else
										endcase.NextFalse = statement;
								}
								endcase = endcase.NextFalse as StatementEventHandler_Branch;
							}
							prev.Next = action;
							prev = action;
							continue;
						case Statement.FOR:
							StatementEventHandler_FOR statement_FOR = statement as StatementEventHandler_FOR;
							if (statement_FOR != null)
							{
								if (blockStatements == null)
									blockStatements = new Stack<StatementEventHandler>();
								blockStatements.Push(statement_FOR);
							}
							if (prev != null)
								prev.Next = action;
							prev = action;
							continue;
						case Statement.NEXT:
							if (blockStatements == null || blockStatements.Count == 0)
								throw new TGDParseException(m_component, "NEXT without previous FOR");
							StatementEventHandler_NEXT statement_NEXT = statement as StatementEventHandler_NEXT;
							StatementEventHandler_FOR statement_For = blockStatements.Pop() as StatementEventHandler_FOR;
							if (statement_For == null)
								throw new TGDParseException(m_component, "NEXT without matching FOR");
							// A NEXT may omit its variable; when it names one, the name must equal
							// the FOR variable, ignoring case.
							if ( !string.IsNullOrEmpty(statement_NEXT.VariableString) && !String.Equals(statement_NEXT.VariableString, statement_For.VariableString, StringComparison.OrdinalIgnoreCase))
								throw new TGDParseException(m_component, "NEXT variable does not match FOR");
							prev.Next = action;
							prev = action;

							// The false target of NEXT is the first action of the loop body, the
							// handler already linked after FOR.
							statement_NEXT.NextFalse = statement_For.Next;

							statement_NEXT.FOR = statement_For;
							statement_For.NEXT = statement_NEXT;
							continue;
						case Statement.EXIT_LOOP:
							// EXIT_LOOP binds to the innermost open loop and still stays in the
							// straight-line chain.
							resolveStatementEXIT_LOOP(statement, blockStatements, m_component);
							prev.Next = action;
							prev = action;
							continue;
						} ;
					}
				}
			}
			// Set even when Actions is null, so such an instance counts as resolved with no
			// handlers.
			m_IsResolved = true;
		}

		private void resolveStatementEXIT_LOOP(StatementEventHandler s, Stack<StatementEventHandler> stack, Object source)
		{
			Statement_LoopStart loop = null;
			if (stack != null)
			{
				// Stack enumeration starts at the top, so the first entry with the LoopStart flag
				// bits is the innermost enclosing loop; IF or SELECT_CASE blocks in between are
				// passed over.
				foreach (var stmt in stack)
				{
					if ((stmt.Statement & Statement.LoopStart) == Statement.LoopStart)
					{
						loop = stmt as Statement_LoopStart;
						break;
					}
				}
			}
			if (loop == null)
				throw new TGDParseException(source, "EXIT_LOOP without previous FOR, WHILE or REPEAT");
			var statementExitLoop = s as StatementEventHandler_EXIT_LOOP;
			// Only a StatementEventHandler_EXIT_LOOP records the loop; other statements get just
			// the existence check.
			if (statementExitLoop != null)
				statementExitLoop.LoopStart = loop;
		}
		#endregion

		#region Attach and detach

		public void Attach(object target)
		{
			// Only the first target is kept; later calls are ignored until Detach clears it.
			// GotFocus and LostFocus on a TVBTextBox are not subscribed here, though the component
			// is still recorded.
			if (m_component == null)
			{
				m_component = target;
				TVBTextBox textbox = m_component as TVBTextBox;
				if (!(textbox != null && (string.CompareOrdinal(EventName, "LostFocus") == 0 || string.CompareOrdinal(EventName, "GotFocus") == 0)))
				{
					ComponentMetadata.AttachEventHandler(m_component, EventName, new EventHandler(ExecActions));
				}
			}
		}

		public void Detach()
		{
			if (m_component != null)
			{
				if (this.Handlers != null)
				{
					if (TelteRix.IsLogging(LogLevel.Verbose))
						TelteRix.WriteLine("Event handler removed {0}", this.EventName);
					TVBTextBox textbox = m_component as TVBTextBox;
					// Uses the same text box exclusion as Attach, so only subscriptions made there
					// are removed; a new delegate over the same instance and method compares
					// equal, so the removal matches the original.
					if (textbox == null || (string.CompareOrdinal(EventName, "LostFocus") != 0 && string.CompareOrdinal(EventName, "GotFocus") != 0))
						ComponentMetadata.DetachEventHandler(m_component, EventName, new EventHandler(ExecActions));
				}
				m_component = null;
			}
		}

		#endregion

		/// <summary>
		/// Releases nothing; the event subscription is removed only through Detach.
		/// </summary>
		public void Dispose()
		{ 
		}

		public string SpyEventName
		{
			get
			{
				// Shows the extra timeout next to the event name only when one is set, for example
				// "Click (+t:2000)".
				if (m_ExtraTimeout != 0)
					return string.Format("{0} (+t:{1})", EventName, m_ExtraTimeout);
				else
					return EventName;
			}
		}

		string _spyActions;
		public string SpyActions
		{ 
			get 
			{
				// Built once and cached; with no actions the value stays null and is recomputed on
				// each read.
				if ((_spyActions == null) && Actions != null && Actions.Count > 0)
				{
					StringBuilder buf = new StringBuilder(128);
					foreach (string act in Actions)
						buf.AppendLine(InspectorForm.RemoveActionPrefix(act));
					if (buf.Length > 0)
						buf.Length -= 2;	// -2 removes any trailing CRLF
					_spyActions = buf.ToString();
				}
				return _spyActions; 
			}
		}
	}
}
