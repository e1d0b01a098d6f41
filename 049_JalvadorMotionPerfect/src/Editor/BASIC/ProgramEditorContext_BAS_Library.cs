/*
 * Editor context for library BASIC programs that qualifies variable names with their enclosing
 * function, so symbol lookup, watch selection and debugger variables see locals as F.x.
 * PrependContext finds the enclosing function with ScopeAtLocation and then looks for a matching
 * local. When the program is compiled, it searches the remote variable list, falling back to
 * DefinedVariables on timeout; otherwise it searches DefinedVariables alone. A name with no local
 * match is returned unchanged as a global.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// Context class of the single BASIC program editor for the library files.
    /// </summary>
    class ProgramEditorContext_BAS_Library : ProgramEditorContext_BAS
    {
        protected override string SnippetsFilePathName => "Jalvador.MotionPerfect.Editor.BAS.SnippetsDefinitions_BAS_Library.xml";

        public ProgramEditorContext_BAS_Library(ProgramEditor editor): base(editor, null)
        {
        }

        #region Resolve global variable name

        /// <summary>
        /// Appends the current method or timer name to the variable so that it can be displayed in a watch window.
        /// The name is manipulated by reference as well.
        /// </summary>
        internal string PrependContext(string name, int lineNumber, bool isLocal, bool isArray, ref int nameLength)
        {
            // A bit-number operation is matched on the variable before it, but a qualified result
            // is built from the full original name.
            string nameToCheck = name;
            int _operation;
            string variableBeforeBitNumberOp;
            if (Parser_BAS.IsBitNumberOperation(nameToCheck, out variableBeforeBitNumberOp, out _operation))
            {
                nameToCheck = variableBeforeBitNumberOp;
            }
            // For a local array only the first nameLength characters are compared.
            if (isLocal && isArray)
            {
                nameToCheck = nameToCheck.Substring(0, nameLength);
            }

            // ScopeAtLocation takes 1-based document line numbers, hence the + 1.
            var functionScope = ScopeAtLocation(lineNumber + 1);

            if (_editor.Program.IsCompiled)
            {
                var programVariablesList = _editor.Program?.RemoteState as IProgramVariablesList;
                if (programVariablesList != null)
                {
                    var errorString = string.Empty;
                    var warningString = string.Empty;
                    var timeoutContext = new TimeoutCommunicationsContext(300); //300 ms timeout
                    var declaredVariables = programVariablesList.GetVariables(out errorString, out warningString, timeoutContext);
                    // On timeout the suggestion list is requested and the name is resolved from
                    // DefinedVariables. If that finds nothing, or there is no suggestion provider,
                    // the loop below still runs on whatever the query returned.
                    if (timeoutContext.Cancel && timeoutContext.CancelReasons.IsTimeout())
                    {
                        var suggestProvider = _editor?.Program?.RemoteState as IWatchVariableAutoComplete;
                        if (suggestProvider != null)
                        {
                            suggestProvider.BeginGetSuggestions(); //we request it so that it becomes ready for next access
							//Fails through and try to guess the name based on current scope defined by "functionScope" and
							//the defined variables in the program.
							string result = PrependContextThroughLocalVariables(name, functionScope, nameToCheck, ref nameLength);
							if (!string.IsNullOrWhiteSpace(result))
								return result;
						}
                    }

                    // Remote entry names carry the scope before the first dot. For example, entry
                    // F.x with functionScope F and nameToCheck x returns F.x, and nameLength grows
                    // by the length of F.
                    if (declaredVariables != null)
                    {
                        foreach (var varEntry in declaredVariables)
                        {
                            //First assume it is a local variable, check it here to avoid allocating memory
                            string varName = varEntry.name;
                            string scope = string.Empty;

                            int dot = varEntry.name.IndexOf('.');
                            if(dot > 0)
                            {
                                varName = varEntry.name.Substring(dot + 1);
                                scope = varEntry.name.Substring(0, dot);
                            }
                            
                            if( functionScope != null && String.Compare(scope, functionScope.Name, StringComparison.OrdinalIgnoreCase) == 0 &&
                                String.Compare(varName, nameToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                name = string.Format("{0}.{1}", functionScope.Name, name);
                                nameLength = nameLength + functionScope.Name.Length;
                                return name;
                            }

                            // At global scope, an unscoped match ends the search with the name
                            // unchanged. Inside a function, a same-named global does not stop the
                            // search.
                            if (functionScope == null && string.IsNullOrEmpty(scope) &&
                                String.Compare(varName, nameToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                return name;
                            }
                        }
                    }
                }
            }
            else
            {
                string result = PrependContextThroughLocalVariables(name, functionScope, nameToCheck, ref nameLength);
                if (!string.IsNullOrWhiteSpace(result))
                    return result;
            }
            return name; //(probably) not found, assume global
        }

        /// <summary>
        /// Uses the same matching as the remote loop, but over DefinedVariables, whose entries hold
        /// Scope and Name separately. It returns string.Empty on no match so that callers fall
        /// through.
        /// </summary>
        private string PrependContextThroughLocalVariables(string name, CodeLabel functionScope, string nameToCheck, ref int nameLength)
        {
            foreach (var varEntry in _editor.Program.DefinedVariables)
            {             
                if (functionScope != null &&
                    String.Compare(varEntry.Scope, functionScope.Name, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(varEntry.Name, nameToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                    name = string.Format("{0}.{1}", functionScope.Name, name);
                    nameLength = nameLength + functionScope.Name.Length;
                    return name;
                }

                if (functionScope == null && string.IsNullOrEmpty(varEntry.Scope) &&
                    String.Compare(varEntry.Name, nameToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Determines the enclosing method or program timer at the given location.
        /// if we are at global scope, return null.
        /// </summary>
        public CodeLabel ScopeAtLocation(int lineNumber)
        {
            int originalLineNumber = lineNumber;
            for (; lineNumber > 0; lineNumber--) //Don't include line 0, VR(), etc. should be global
            {
                var line = _editor.Document.GetLineByNumber(lineNumber);
                var lineStr = _editor.Document.GetText(line);

                // The starting line is exempt, so a location on a function's end line still
                // resolves to that function.
                if(originalLineNumber != lineNumber && Parser_BAS.IsFunctionEnd(lineStr))
                {
                    break;
                }
                
                if (Parser_BAS.IsFunctionStart(lineStr))
                {
                    var labels = LibraryManager.GetItems(_editor.Program.Project);
                    foreach (var l in labels)
                        if ((l.Location == _editor.Program) && (l.Line + 1 == lineNumber))
                            return l;
                    // A function start without a matching label gives null, the same as global
                    // scope.
                    break; //not found
                }
            }
            return null;
        }

        public override CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol)
        {
            // Only the symbol text is qualified; the label and location come from the base class
            // unchanged.
            CodeLabel retVal = base.SymbolAtLocation(selectionOnly, ref location, out symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                int tmp = symbol.Length;
                symbol = PrependContext(symbol, location.Line, true, false, ref tmp);
            }
            return retVal;
        }

        public override string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray, out int nameLength)
        {
            // Here nameLength goes back to the caller, grown by the function name's length when a
            // scope is prepended.
            string symbol = base.VariableFromSelection(out lineNumber, out isLocal, out isArray, out nameLength);
            if (!string.IsNullOrEmpty(symbol))
            {
                symbol = PrependContext(symbol, lineNumber, isLocal, isArray, ref nameLength);
            }
            return symbol;
        }
        #endregion

        #region IEditorService IAssert

        public override IProcessVariable CreateVariableFor(int lineIndex, string variable, IEnumerable<ArrayIndexProvider> arrayIndeces, IRunningProcess process)
        {            
            // Qualifies the name as a non-array local before resolving it.
            int _tmp = variable.Length;
            variable = PrependContext(variable, lineIndex, true, false, ref _tmp);
            return GetProcessVariable(process, variable, arrayIndeces, false, true, null);
        }

        protected override IProcessVariable GetProcessVariable(IRunningProcess process, string variable, IEnumerable<ArrayIndexProvider> arrayIndeces, bool checkIfValid, bool updateOnlyInStepMode, Func<ICommunicationsContext, int> activeModifier = null)
        {
            string parentName;
            string objectPrefix;
            // In both branches, a program constant with that name is preferred over a process
            // variable.
            if (Parser_BAS.IsFunctionVariable(variable, out parentName, out objectPrefix))
            {
                IProcessVariable vr = this.GetProgramConst(process, _editor.Program.ItemName, objectPrefix, parentName);
                if (vr != null) return vr;
                return process.GetVariable(_editor.Program.ItemName, objectPrefix, parentName, arrayIndeces, checkIfValid, updateOnlyInStepMode, null);
            }

            IProcessVariable vr2 = GetProgramConst(process, _editor.Program.ItemName, string.Empty, variable);
            if (vr2 != null) return vr2;
            return process.GetVariable(_editor.Program.ItemName, string.Empty, variable, arrayIndeces, checkIfValid, updateOnlyInStepMode, null);
        }
        #endregion
    }
}
