/*
 * Collects the functions defined in each registered program as LibraryFunction items, including
 * their parameters. For a readable program, Parser_BAS splits each non-empty line, and a per-line
 * NewFunctionCreation receives what it detects. That object appends the function to the shared
 * item list when disposed, unless it was reverted. For an encrypted program compiled on the
 * controller, ProgramService fetches the function list on a cancelable worker thread, and each
 * argument string is parsed into ProgramVariable parameters. Every item keeps its program as
 * Location so the next update can remove it first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.CommunicationsLibrary;
using System.Collections.Generic;
using Jalvador.SharedLibrary.ControllerServices;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Text;

namespace Jalvador.SharedLibrary
{
	public class LibraryManager : ItemManager<LibraryFunction, LibraryManager> 
	{
		#region Constructors
		/// <summary>
		/// This name is the key under which the manager attaches itself to the project.
		/// </summary>
		private LibraryManager(IProject owner) : base(owner, "MinoLinLibraryManager_Name")
		{
		}
		#endregion

		#region Public Methods
		public static void Unregister(Program program)
		{
			Unregister(program, Creator);
		}

		public static void Register(Program program)
		{
			Register(program, Creator);
		}

		public static IEnumerable<CodeLabel> GetItems(IProject project)
		{
			return GetItems(project, Creator);
		}

		public static IItemManager GetOrCreateManager(IProject project)
		{
			return GetOrCreateManager(project, Creator);
		}
		#endregion

		/// <summary>
		/// Passed as the creator to the base helpers; the new manager attaches itself to the
		/// project in the base constructor.
		/// </summary>
		private static LibraryManager Creator(IProject project)
		 {
			return new LibraryManager(project);
		}

		/// <summary>
		/// Nothing is cached for libraries, so the base class's calls here have no effect.
		/// </summary>
		protected override void ClearEncryptedItemsCache(IEnumerable<string> libraries)
		{
			;
		}

		protected override void UpdateItemsInProgram(TextProjectItemBase program, ITextLineControl editor, bool onlyRemove)
		{
			#region Cleanup program elements
			// First cleanup all items that where found in program
			// If something was removed, increase token to notify that list has been changed
			var startToken = _itemToken;
			// ToList takes a snapshot of the matches, so removing from _items does not disturb the
			// enumeration.
			var removeItems = _items.Where(item => item.Location == program).ToList();
			if (removeItems.Count > 0)
			{
				foreach (var item in removeItems)
				{
					_items.Remove(item);
				}
				_itemToken++;
			}
			#endregion
			if (onlyRemove)
			{
				return;
			}
			#region Add new program elements
			if (!program.IsItemEncrypted)
			{
				// Try get current editor's ILineIterator
				ILineIterator lineIt = null;
				try
				{
					// With no editor the file on disk is read. An IOException is logged as a
					// warning and leaves lineIt null, so after the cleanup above the program has
					// no functions.
					lineIt = editor != null ? editor.CreateLineIterator() : new LineIteratorFile(program.FileNameAndPath, false);
				}
				catch (System.IO.IOException e)
				{
					Logger.LogMessage(LogMessageType.Warning, e.Message, e, LogMessageSystemInfo.None);
				}
				if (lineIt != null)
				{
					// The iterator is disposed only if it implements IDisposable; using accepts a
					// null reference.
					using (lineIt as IDisposable)
					{
						var creator = new FunctionCreator(_items, program);
						// The token rises at most once per update. If cleanup already raised it
						// from 4 to 5, it stays 5; otherwise it is raised here, even if no
						// function is then found.
						if (startToken == _itemToken)
						{
							// Signal a change in the list of doc items
							_itemToken++;
						}
						// Now with a valid lineIterator we can fill the item list with file content
                        while (lineIt.MoveNext()) // In each iteration we read a line from program or current editor
                        {
                            // Empty lines are skipped but still reach the cancellation check
                            // below.
                            if (!String.IsNullOrEmpty(lineIt.Text))
                            {
                                // Only collecting function definitions!
                                creator.Line = lineIt.LineIndex;
                                var splitLineText = Parser_BAS.GetSplitLineText(lineIt);
                                if (splitLineText != null)
                                {
                                    // Each line gets its own NewFunctionCreation. Disposing it
                                    // adds the captured function, so Revert must run inside the
                                    // using block when the line is not a function definition.
                                    using (var fcc = creator.BeginFunctionDetection())
                                    {
                                        if (
                                            !Parser_BAS.IsFunctionDefinition(splitLineText,
                                                                             fcc.OnFunctionDetected,
                                                                             fcc.OnVaraibleDetected)
                                           )
                                            fcc.Revert();
                                    }
                                }
                            }
                            // Handle cancelation
                            if (lineIt.LineIndex < 0)
                            {
                                // A negative LineIndex marks cancellation; returning keeps the
                                // functions already added from earlier lines.
                                return;
                            }
                        }
                    }
                }
			}
            else
            {
	            // Only compiled encrypted programs are queried; any other encrypted program is
	            // left with no functions after the cleanup.
	            var encryptableItem = program.RemoteState as IRunnableItem;
                
			    if (encryptableItem != null && encryptableItem.IsCompiled)
			    {
				    // Runs on another thread while this one waits; the functions are gathered there and
				    // added to _items here once it has finished, and the 500 is passed on to the operation.
				    List<LibraryFunction> newItems = null;
				    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
					    {
						    CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrLoadingListOfAvailableFunctionsFrom_0, program.ItemName));

						    // The service is disposed after this single query.
						    var localProgramService = program.Project.Controller.ProgrammingServices.GetService<ProgramService>();
							using (localProgramService)
							{
                                var functions = localProgramService.GetFunctions(program.ItemName, oc);

							    // A null or empty result leaves newItems null, so nothing is
							    // replaced below and the token is not raised.
							    if (functions != null && functions.Items.Any())
							    {
								    newItems = new List<LibraryFunction>();
								    foreach (var fi in functions.Items)
								    {
									    var parameters = new List<ProgramVariable>();

									    // Controller usually does not send \r\n as part of the palameter definition,
									    // so we can expect the string in single line format. Though, controller sends ':'
									    // instead ':=' to delimeter the parameter type from its name          
									    if (!string.IsNullOrWhiteSpace(fi.Arguments))
									    {
											// Example: "a:INT, b:REAL" becomes "a:=INT, b:=REAL",
											// the form CreateProgramVariable splits on.
											var normalizedArgs = fi.Arguments.Replace(":", ":=");
										    int parameterCount;
										    
                                            // The callback runs for each parameter span between
                                            // commas. Blank ones are skipped, and the rest become
                                            // function arguments.
                                            Parser_BAS.CountParameters(normalizedArgs, ',', 0, normalizedArgs.Length, out parameterCount, 
										                                            (text, parameterIndex, startSpan, spanLength, startParam, paramLength) =>
										                                     {
											                                     if (!string.IsNullOrWhiteSpace(text))
										                                         {
											                                     parameters.Add(CreateProgramVariable(program, text, parameterIndex, startSpan, spanLength, startParam, paramLength));
											                                     }
										                                     });
									    }
									    else
									    {
										    parameters.Clear();
									    }

									    // Functions reported by the controller carry its line
									    // number and an offset of -1.
									    newItems.Add(new LibraryFunction(fi.Line, -1, fi.Name, program, parameters, fi.ReturnType));
								    }
							    }
						    }
						    CancelableOperation.Progress.LogMessage(Localizable.StrReady, MessageDisplayTarget.StatusBar);
					    }, new SimpleCommunicationsContext(), 500);

				    // An update of this program nested in the wait may have added its functions
				    // already, so they are replaced.
				    if (newItems != null)
				    {
					    foreach (var stale in _items.Where(item => item.Location == program).ToList())
					    {
						    _items.Remove(stale);
					    }
					    foreach (var item in newItems)
					    {
						    _items.Add(item);
					    }
					    if (startToken == _itemToken)
					    {
						    _itemToken++;
					    }
				    }
            }
			#endregion
		    }
		}

		/// <summary>
		/// Splits one parameter at the first ":=" from startParam: the part before it becomes Name,
		/// the rest of the parameter becomes the type. Example: with "b:=REAL" at startParam 8 and
		/// paramLength 7, startKeyword is 9 and b is 11. The type is then the substring at 11 of
		/// length 7-3=4, "REAL", and Name is "b".
		/// </summary>
		private static ProgramVariable CreateProgramVariable(IProjectItem item, string text, int parameterIndex, int startSpan, int spanLength, int startParam, int paramLength)
		{
			var startKeyword = text.IndexOf(":=", startParam);
			var b = startKeyword + 2;
			return new ProgramVariable(item, text.Substring(b, paramLength - (b - startParam)), item.DisplayName, ProgramVariableAttributes.FunctionArgument, null) {Name = text.Substring(startParam, startKeyword - startParam)};
		}

		/// <summary>
		/// Writes straight into the manager's _items. Line holds the current line index, which is
		/// added to the relative line the parser reports.
		/// </summary>
		private class FunctionCreator
		{
            /// <summary>
            /// Buffers one detected function header and its variables, adding the function on
            /// Dispose unless Revert was called.
            /// </summary>
            internal class NewFunctionCreation : IDisposable
			{
				private FunctionCreator _functionCreator;
				private List<ProgramVariable> _parameters = new List<ProgramVariable>();
				private int _line;
				private int _offset;
				private string _name;
				private string _arguments;
				private string _returnType;
				private bool _revert;

				internal NewFunctionCreation(FunctionCreator fc)
				{
					_functionCreator = fc;
				}

				public bool OnFunctionDetected(int line, int offset, string name, string arguments, string returnType)
				{
					_line = line;
					_offset = offset;
					_name = name;
					_arguments = arguments;
					_returnType = returnType;
					return true;
				}

				/// <summary>
				/// Each variable becomes a FunctionArgument, with Static added when flagged. It is
				/// tagged with the function name stored by OnFunctionDetected, so the header must
				/// be reported before its variables.
				/// </summary>
				public bool OnVaraibleDetected(int line, int offset, string name, string type, bool isStatic)
				{
					var variableAttr = ProgramVariableAttributes.FunctionArgument;
					if (isStatic)
					{
						variableAttr |= ProgramVariableAttributes.Static;
					}
					_parameters.Add(new ProgramVariable(_functionCreator._library, type, _name, variableAttr, null) {Name = name});
					return true;
				}

				public void Dispose()
				{
					if (!_revert)
					{
						_functionCreator._functions.Add(new LibraryFunction(_functionCreator.Line + _line, _offset, _name, _functionCreator._library, _parameters, _returnType));
					}
				}

				public void Revert()
				{
					_revert = true;
				}
			}

			private IProjectItem _library;
			private System.Collections.ObjectModel.ObservableCollection<LibraryFunction> _functions;

			public FunctionCreator(System.Collections.ObjectModel.ObservableCollection<LibraryFunction> functions, IProjectItem library)
			{
				_functions = functions;
				_library = library;
			}

			public NewFunctionCreation BeginFunctionDetection()
			{
				return new NewFunctionCreation(this);
			}

			public int Line { get; set; }
		}
	}
}
