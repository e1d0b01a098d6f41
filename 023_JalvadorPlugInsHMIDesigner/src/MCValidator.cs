/*
 * Checks HMI designer input against the project, its HMI data and the connected controller, all
 * reached through the DesignItem given at construction. Conversion methods pass strings to the
 * action and source parsers and return null when parsing fails. Range checks read their limits
 * from the controller's static data. System variable and axis parameter lists are rebuilt from the
 * controller token table on every request. Program variables are fetched from the controller on a
 * worker thread and cached per program for two seconds. Commands are first rewritten with
 * placeholders for references and quoted strings, then parsed by the controller, with results
 * cached through RootItem.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class MCValidator : IMCValidator
    {
        /// <summary>
        /// Per-program variable cache, created on the first variable lookup; keys use the default
        /// case-sensitive comparer, so lookups must pass the same spelling to hit an entry.
        /// </summary>
        private Dictionary<string, ExpiringVarList> _progVarsCache;
        /// <summary>
        /// Every query goes through this item: its project and controller, its private TGT's
        /// parent, its owner's tags and its HMI client.
        /// </summary>
        private DesignItem _design;

        public MCValidator(DesignItem design)
        {
            _design = design;
        }


        #region IMCValidator Members

        /// <summary>
        /// Returns null when the TGD action text cannot be turned into an action.
        /// </summary>
        public string TGDActionToExpression(string tgdAction)
        {
            EventActionBase action = EventActionBase.FromTGDAction(tgdAction);
            if (action != null)
                return action.ExpressionString;

            return null;
        }

        /// <summary>
        /// Parses from position 0 and returns null when the expression gives no action.
        /// </summary>
        public string ExpressionToTGDAction(string expr)
        {
            EventActionBase action = EventActionBase.FromExpression(expr, 0);
            if (action != null)
                return action.TGDString;
            
            return null;
        }

        /// <summary>
        /// Parses the binding with the same true flag used by MCSourceToValidatable and renders it
        /// as a read expression.
        /// </summary>
        public string MCSourceToExpression(string tgdMcSource)
        {
            return MCSourceBase.FromTGDBinding(tgdMcSource, true).ToExecRead();
        }

        public string ExpressionToMCSource(string expr)
        {
            MCSourceBase mcs = MCSourceBase.FromExpression(expr, 0, true);
            if (mcs == null)
                return null;

            return mcs.TGDString;
        }

        /// <summary>
        /// Returns the parsed action itself, which is null for text the parser cannot build.
        /// </summary>
        public IValidatable TGDActionToValidatable(string tgdAction)
        {
            return EventActionBase.FromTGDAction(tgdAction);
        }

        public IValidatable MCSourceToValidatable(string tgdMcSource)
        {
            return MCSourceBase.FromTGDBinding(tgdMcSource, true);
        }

        /// <summary>
        /// Name match ignores case; valueType is set even when nothing is found, by passing a null
        /// type name to TypeToVariableType.
        /// </summary>
        public bool HasGlobalHmiVariable(string varName, out VariableType valueType)
        {
            Variable v = _design.PrivateTGT.ParentTGT.GlobalVariables.FirstOrDefault(x => string.Equals(x.Name, varName, StringComparison.OrdinalIgnoreCase));
            valueType = UserVariableBase.TypeToVariableType(v == null ? null : v.TypeName);
            return v != null;
        }

        public IEnumerable<string> GlobalVariables
        {
            get { return _design.PrivateTGT.ParentTGT.GlobalVariables.Select(v => v.Name); }
        }

        /// <summary>
        /// A name with no global variable still passes when an HMI tag has that name, and the value
        /// is then not checked; for a global variable, a null parse result or any exception from
        /// ParseValue means invalid.
        /// </summary>
        public bool IsValueValidForGlobalVariable(string value, string variableName)
        {
            Variable v = _design.PrivateTGT.ParentTGT.GlobalVariables.FirstOrDefault(x => string.Equals(x.Name, variableName, StringComparison.OrdinalIgnoreCase));
            if (v == null) {
                if (_design.Owner.FindTag(variableName) != null)
                    return true;

                return false;
            }
            try {
                return Serializers.ParseValue(value, v.ValueType, null) != null;
            }
            catch { }

            return false;
        }

        public bool HasHmiTag(string tagName)
        {
            return _design.Owner.FindTag(tagName) != null;
        }

        public IEnumerable<string> HmiTags
        {
            get { return _design.Owner.Tags.Select(v => v.Name); }
        }

        /// <summary>
        /// Passes only when the name is among ProgramNames and a project item of the same program
        /// type and name, ignoring case, implements IRunnableItem; compilation is tried only when
        /// asked for, not yet compiled and allowed, and the result is the compiled flag read
        /// afterwards.
        /// </summary>
        public bool IsProgramCompiled(string programName, bool compile)
        {
            if (!HasProgram(programName))
                return false;

            IRunnableItem pi = _design.Project.Items.FirstOrDefault(p => p.Type == ProgramType_t.MotionPerfect && string.Equals(p.ItemName, programName, StringComparison.OrdinalIgnoreCase)) as IRunnableItem;
            if (pi == null)
                return false;

            if (compile && !pi.IsCompiled && pi.CanCompile)
                pi.Compile();

            return pi.IsCompiled;
        }

        /// <summary>
        /// Display names of the controller's remote program states of that type, sorted; HasProgram
        /// matches against this list.
        /// </summary>
        public IEnumerable<string> ProgramNames
        {
            get
            {
                return from p in _design.Project.Controller.RemoteStates
                       where p.Type == ProgramType_t.MotionPerfect
                       orderby p.DisplayName
                       select p.DisplayName;
            }
        }

        /// <summary>
        /// Serves the cached list while it is fresh, otherwise asks the controller and caches the
        /// answer for 2000 ms; errorMessage carries any error stored with the cached list or
        /// returned by the fetch.
        /// </summary>
        public IEnumerable<VariableEntry> GetProgramVariables(string progName, out string errorMessage)
        {
            errorMessage = string.Empty;

            ExpiringVarList state = null;
            // The dictionary is created on the first call, so there is no state to look up in that
            // case.
            if (_progVarsCache == null)
                _progVarsCache = new Dictionary<string,ExpiringVarList>();
            else
            {
                _progVarsCache.TryGetValue(progName, out state);
            }

            // A fresh entry is returned with its stored error message and no controller traffic.
            if (state != null && !state.IsExpired)
            {
                if (!string.IsNullOrEmpty(state.ErrorMessage))
                    errorMessage = state.ErrorMessage;
                return state.Vars;
            }

            // Program lookup ignores case here, unlike the cache key.
            IProjectItemRemoteState programState = _design.Project.Controller.RemoteStates.FirstOrDefault(r => string.Compare(r.ItemName, progName, true) == 0);
            if (programState != null)
            {
                IProgramVariablesList vList = programState as IProgramVariablesList;
                if (vList != null)
                {
                    string token = string.Empty;
                    IEnumerable<VariableEntry> variables = null;
                    string getVariableErrorMessage = string.Empty;
                    // The fetch runs with a 500 limit; if it does not finish, variables stays null
                    // and token stays empty.
                    CancelableOperation.ExecuteInThread(
                        (SimpleCommunicationsContext oc) =>
                        {
                            variables = vList.GetVariables(out token, out getVariableErrorMessage, oc);
                        },
                        new SimpleCommunicationsContext(),
                        500
                    );
                    errorMessage = getVariableErrorMessage;
                    // When the expired entry and the new fetch report the same non-empty token,
                    // the old list is returned and the fetched variables are not stored.
                    if (state != null && !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(state.Token) && state.Token == token)
                        return state.Vars; //still valid;

                    // A new entry replaces any old one; a null fetch result gives an empty list
                    // that is still cached with its error message until it expires.
                    state = new ExpiringVarList();
                    _progVarsCache[progName] = state;
                    state.RefreshState(variables, 2000, token, errorMessage);
                    return state.Vars;
                }
            }

            // Reached when no remote state matches or it cannot list variables; nothing is cached
            // in that case.
            errorMessage = string.Format(Jalvador.HMIComponents.Properties.Localizable.StrMissingOrUncompiledProgramX, progName);
            return Enumerable.Empty<VariableEntry>();            
        }

        /// <summary>
        /// Uses the cached list only while it is fresh; otherwise it queries the single variable
        /// from the controller and does not fill the cache.
        /// </summary>
        public VariableEntry GetProgramVariable(string progName, string variableName, out string errorMessage)
        {
            errorMessage = string.Empty;

            ExpiringVarList state = null;
            if (_progVarsCache == null)
                _progVarsCache = new Dictionary<string,ExpiringVarList>();
            else
            {
                _progVarsCache.TryGetValue(progName, out state);
            }

            // A fresh cache with no such name gives null without asking the controller.
            if (state != null && !state.IsExpired)
            {
                if (!string.IsNullOrEmpty(state.ErrorMessage))
                    errorMessage = state.ErrorMessage;
                return state.Vars.FirstOrDefault(v => string.Equals(v.name, variableName, StringComparison.OrdinalIgnoreCase));
            }

            IProjectItemRemoteState programState = _design.Project.Controller.RemoteStates.FirstOrDefault(r => string.Equals(r.ItemName, progName, StringComparison.OrdinalIgnoreCase));
            if (programState != null)
            {
                var vList = programState as IProgramVariablesList;
                if (vList != null)
                {
                    IEnumerable<VariableEntry> variables = null;
                    CancelableOperation.ExecuteInThread(
                        (SimpleCommunicationsContext oc) => {
                            variables = vList.GetVariable(variableName, oc);
                        },
                        new SimpleCommunicationsContext(),
                        500
                    );
                    // A call that does not finish leaves variables null, giving null; the result is
                    // matched by name ignoring case.
                    return variables == null ? null : variables.FirstOrDefault(v => string.Equals(v.name, variableName, StringComparison.OrdinalIgnoreCase));
                }
            }

            return null;
        }

        /// <summary>
        /// Slot -1 is accepted besides 0 up to CommsSlots - 1; with 4 comms slots, -1 to 3 pass and
        /// 4 fails.
        /// </summary>
        public bool IsSlotValid(int slot)
        {
            return slot >= -1 && slot < _design.Project.Controller.StaticData.CommsBus.CommsSlots;
        }

        /// <summary>
        /// Both bounds are inclusive, so MaxProcesses itself is a valid ID.
        /// </summary>
        public bool IsProcessIDValid(int processID)
        {
            return processID >= _design.Project.Controller.StaticData.Programs.FirstProcessIndex && processID <= _design.Project.Controller.StaticData.Programs.MaxProcesses;
        }

        /// <summary>
        /// Lazily yields -1 first when addDefault is set, then every ID accepted by
        /// IsProcessIDValid; with a first index of 2 and a maximum of 5 that gives -1, 2, 3, 4, 5.
        /// </summary>
        public IEnumerable<int> GetProcessIDs(bool addDefault)
        {
            if (addDefault)
                yield return -1;

            for (int id = _design.Project.Controller.StaticData.Programs.FirstProcessIndex; id <= _design.Project.Controller.StaticData.Programs.MaxProcesses; id++)
                yield return id;
        }

        public bool IsPortValid(int port)
        {
            return port >= 0;
        }

        /// <summary>
        /// Upper bound is the controller's RealDV count, exclusive.
        /// </summary>
        public bool IsDV_IndexValue(int index)
        {
            return index >= 0 && index < _design.Project.Controller.RealDV;
        }

        /// <summary>
        /// Names come from the Known.DeviceVars table rather than the controller; editableOnly
        /// keeps writable entries.
        /// </summary>
        public IEnumerable<string> GetDV_Names(bool editableOnly)
        {
            return Known.DeviceVars.Where(dv => !editableOnly || dv.IsWritable).Select(dv => dv.Name);
        }

        /// <summary>
        /// Rebuilds the token data, then returns names for the modifier, matched ignoring case; an
        /// unknown modifier gives null, which IsSystemVariableNameValid treats as invalid.
        /// </summary>
        public IEnumerable<string> GetSystemVariables(string modifier, bool editableOnly)
        {
            InitTokenTableData();

            if (_systemVariableLists.ContainsKey(modifier))
            {
                IEnumerable<string> r = _systemVariableLists[modifier].Where(sv => !editableOnly || sv._isWritable).Select(sv => sv._name);
                // The Global list also gets the special tokens and is sorted again as a whole,
                // since concatenation would leave them at the end.
                if (modifier == "Global")
                    r = r.Concat(MCSourceToSystemVariableBase.SpecialTokens).OrderBy(s => s);
                return r;
            }

            return null;
        }

        /// <summary>
        /// Clears and refills both the per-modifier system variable lists and the two axis
        /// parameter dictionaries from the controller's current token table.
        /// </summary>
        private void InitTokenTableData()
        {
            if (_systemVariableLists != null)
            {
                _systemVariableLists.Clear();

                IController channel = _design.Project.Controller;
                ITokenTable tokens = channel.TokenTable;

                // Modifier tokens are taken once and reused for every system variable.
                IEnumerable<TokenModifier_t> modifierTokens = tokens.Tokens.OfType<TokenModifier_t>();

                // Variables are visited in name order, so each per-modifier list ends up sorted by
                // name.
                foreach (TokenSystemVariable_t tn in tokens.Tokens.OfType<TokenSystemVariable_t>().OrderBy(tt_ => tt_._name))
                {
                    AddSysVariable(tn, "Global");
                    foreach (var tm in modifierTokens)
                    {
                        // A variable belongs to a modifier when it has all of that modifier's
                        // bits; a modifier mask of 0b0100 matches a variable set of 0b0110, since
                        // 0b0110 AND 0b0100 equals 0b0100.
                        if ((tn._modifierSet & tm._modifierSet) == tm._modifierSet)
                            AddSysVariable(tn, tm._name);
                    }
                }

                // New dictionaries are built each time, so callers holding the old ones keep their
                // previous contents.
                _axisParameterGroups = new Dictionary<string, List<string>>();
                _axisParameterGroupsWritableOnly = new Dictionary<string, List<string>>();

                // The AXIS mask selects, per token group, the system variables that carry every
                // AXIS bit; the second dictionary keeps only writable ones.
                uint axisModifier = channel.TokenTable.GetModifierMask("AXIS");
                
                foreach (KeyValuePair<string, IEnumerable<TokenBase_t>> tn in channel.TokenTable.TokenGroups)
                {
                    _axisParameterGroups.Add(tn.Key, new List<string>(
                        from t in tn.Value.OfType<TokenSystemVariable_t>()
                        where (t._modifierSet & axisModifier) == axisModifier
                        orderby t._name
                        select t._name));

                    _axisParameterGroupsWritableOnly.Add(tn.Key, new List<string>(
                        from t in tn.Value.OfType<TokenSystemVariable_t>()
                        where (t._modifierSet & axisModifier) == axisModifier && t._isWritable
                        orderby t._name
                        select t._name));
                }
            }
        }

        
        /// <summary>
        /// Keys ignore case, so GetSystemVariables finds "global" as well as "Global".
        /// </summary>
        private Dictionary<string, List<TokenSystemVariable_t>> _systemVariableLists = new Dictionary<string, List<TokenSystemVariable_t>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A null modifier is stored under the empty key, and a missing or null list is created
        /// before the variable is appended.
        /// </summary>
        private void AddSysVariable(TokenSystemVariable_t sysVar, string modifier)
        {
            modifier = modifier == null ? string.Empty : modifier;
            List<TokenSystemVariable_t> l;
            if (!_systemVariableLists.ContainsKey(modifier) || _systemVariableLists[modifier] == null)
                _systemVariableLists[modifier] = l = new List<TokenSystemVariable_t>();
            else
                l = _systemVariableLists[modifier];

            l.Add(sysVar);
        }

        /// <summary>
        /// Returns a count rather than an index: a MaxAxisIndex of 7 gives 8, so IsAxisIndexValid
        /// accepts 0 to 7.
        /// </summary>
        internal int GetMaxAxisNumber()
        {
            return _design.Project.Controller.StaticData.Axes.MaxAxisIndex + 1;
        }

        internal int GetMaxVRIndex()
        {
            return _design.Project.Controller.StaticData.Memory.MaxVRs;
        }

        internal int GetMaxTableIndex()
        {
            return (int)_design.Project.Controller.StaticData.Memory.MaxTableEntries;
        }

        internal int GetMaxINIndex()
        {
            return _design.Project.Controller.StaticData.IO.Digital.TotalChannels;
        }

        /// <summary>
        /// Each bank covers eight inputs; with 4 banks fetched at once, a range may span at most 32
        /// inputs.
        /// </summary>
        internal int GetMaxINRange()
        {
            return _design.Project.Controller.StaticData.IO.Digital.NumBanksToFetchAtOnce * 8;
        }

        internal int GetMaxAINIndex()
        {
            return _design.Project.Controller.StaticData.IO.Analogue.TotalChannels;
        }

        protected Dictionary<string, List<string>> _axisParameterGroups;
        protected Dictionary<string, List<string>> _axisParameterGroupsWritableOnly;


        /// <summary>
        /// Checks the inside of one quoted string, given by start and length without the quotes,
        /// for references.
        /// </summary>
        internal bool ValidateQutedString(IValidatorContext validator, string s, int start, int length, string contextControlName, List<string> errorReport)
        {
            bool canExecute = true;
            // All references in the span are searched for, not just the first.
            Utilities.ReferenceParsedData refs = Utilities.DetectReferences(s, start, length, int.MaxValue, true);
            if (refs == null)
            {
                // Text with no detected reference but containing '%' is reported with
                // StrUseDoublePrecent and fails.
                if (s.IndexOf('%', start, length) >= 0)
                {
                    errorReport.Add(Jalvador.HMIComponents.Properties.Localizable.StrUseDoublePrecent);
                    canExecute = false;
                }
            }
            else
            {
                // References with an empty inner part are dropped before the rest are validated.
                refs.RemoveAll(x => x.InnerLength == 0);
                canExecute = Utilities.ValidatePropRef(validator, s, refs, contextControlName, errorReport);
            }
            return canExecute;
        }

        /// <summary>
        /// Rewrites a command so it can be parsed without live values: the text from the first
        /// apostrophe outside a quoted string on is dropped, each detected reference becomes VR(0),
        /// and each quoted string is checked and becomes "0". outCmd stays null when the command is
        /// empty or holds only references and quoted strings.
        /// </summary>
        internal bool PreValidateCommand(IValidatorContext validator, string cmd, string contextControlName, out string outCmd, List<string> errorReport)
        {
            outCmd = null;
            if (string.IsNullOrEmpty(cmd))
            {
                errorReport.SafeAdd(Jalvador.HMIComponents.Properties.Localizable.StrEmptyExpression);
                return false;
            }

            string outs = cmd;

            // Stops at the first apostrophe that IsInQuotedString reports as outside a string;
            // when none exists, p ends as -1 and nothing is cut.
            int p = 0;
            int inq = 0;
            while ((p = outs.IndexOf('\'', p)) >= 0)
            {
                if (!Parser_BAS.IsInQuotedString(outs, p, out inq))
                    break;

                p++;
            }

            if (p >= 0)
                outs = outs.Substring(0, p);

            outs = outs.Trim();

            bool canExecute = true;

            // Counts the characters not covered by references or quoted strings; it reaching zero
            // means nothing remains to parse.
            int length = outs.Length;
            StringBuilder sb = null;

            int start = 0;
            // split string on quotes
            int tln = outs.Length;
            // Each pass handles the unquoted text before the next quoted string, then the quoted
            // string itself.
            while (start < tln)
            {
                int pos = tln;
                Span qs = Utilities.NextQuotedString(outs, start, tln - start);
                if (!qs.IsEmpty)
                    pos = qs._pos;

                if (start < pos)
                {
                    // extract refs
                    var validRefs = Utilities.DetectReferences(outs, start, pos - start, 1, false);
                    if (validRefs != null)
                    {
                        // Only one reference is detected per pass; after it is replaced, the loop
                        // starts again from its end and finds the next quoted string anew.
                        if (!Utilities.ValidatePropRef(validator, outs, validRefs, contextControlName, errorReport))
                            canExecute = false;

                        if (sb == null)
                            sb = new StringBuilder(outs.Length);

                        // copy text before ref to output
                        sb.Append(outs, start, validRefs[0].Start - start);
                        // the skip until end of ref
                        start = validRefs[0].End;

                        length -= validRefs[0].Length;
                        // VR(0) stands in for the reference so the controller parses a valid
                        // expression.
                        sb.Append("VR(0)");
                        continue;
                    }

                    if (sb == null)
                        sb = new StringBuilder(outs.Length);
                    // copy pre-quoted string
                    sb.Append(outs, start, pos - start);
                    start = pos;
                }

                if (qs.IsEmpty)
                    break;

                // The quotes themselves are excluded: checking starts one character in and spans
                // two fewer characters.
                if (!ValidateQutedString(validator, outs, qs._pos + 1, qs._length - 2, contextControlName, errorReport))
                    canExecute = false;

                length -= qs._length;

                if (sb == null)
                    sb = new StringBuilder(outs.Length);

                // The string is replaced by "0", so its contents never reach the controller.
                sb.Append("\"0\"");

                start = qs.End;
            }

            // For a command such as "abc" with its quotes, the quoted string's length 5 is
            // subtracted from 5, and the method returns without setting outCmd.
            if (length == 0)
                return canExecute;

            // Line feeds left in the text are written as a closed string joined by CHR(10) and
            // reopened, keeping the command on one line.
            if (outs.IndexOf('\n') >= 0)
            {
                if (sb == null)
                    sb = new StringBuilder(outs.Trim());
                sb.Replace("\n", "\"+CHR(10)+\"");
            }

            outCmd = sb != null ? sb.ToString() : outs;
            return canExecute;
        }

        /// <summary>
        /// Pre-validation must pass first; text that is empty after rewriting, a single quoted
        /// string, or a call to a local function of the parent TGT is accepted without asking the
        /// controller.
        /// </summary>
        public bool IsCommandValid(IValidatorContext validator, string cmd, string contextControlName, bool testViaPrint, List<string> errorReport)
        {
            string vCmd;
            bool preCanExecute = PreValidateCommand(validator, cmd, contextControlName, out vCmd, errorReport);
            if (!preCanExecute)
                return false;

            // NextQuotedString with length -1 covering the whole text means it is one quoted
            // string.
            if (string.IsNullOrEmpty(vCmd) || Utilities.NextQuotedString(vCmd, 0, -1)._length == vCmd.Length)
                return true; // Any string containing only quoted strings can pass without further execution

            TGT tgtCodelet = _design.PrivateTGT.ParentTGT;
            if (tgtCodelet != null && tgtCodelet.LocalFunctions != null)
            {
                int end;
                var fn = Parser.GetFunctionName(vCmd, 0, -1, out end);
                // Function names are lowered before lookup in the local function dictionary.
                if (!fn.IsEmpty && tgtCodelet.LocalFunctionsDictionary.ContainsKey(fn.Substring(vCmd).ToLower()))
                    return true;
            }

            // Wraps the command in a print: "VR(0)+1" becomes "?(VR(0)+1)", while text with more
            // than one comma-separated parameter gets a bare "?" prefix so the parentheses do not
            // join the list.
            if (testViaPrint)
            {
                int n;
                int p = Parser_BAS.CountParameters(vCmd, ',', 0, vCmd.Length, out n, null);
                if (p > 1)
                    vCmd = string.Format("?{0}", vCmd);
                else
                    vCmd = string.Format("?({0})", vCmd);
            }

            string error = null;
            bool canCache;
            // A cached result holds its error text, or null for a command that passed; new results
            // are stored only when CheckEXECCommand allows it.
            if (!RootItem.TryGetCachedCommand(vCmd, out error))
            {
                CheckEXECCommand(vCmd, out error, out canCache);
                if (canCache)
                    RootItem.SetCachedCommand(vCmd, error);
            }

            if (error != null)
                errorReport.SafeAdd(error);

            return error == null;
        }

        /// <summary>
        /// Asks the controller's command queue to parse cmd within the connection's command
        /// timeout; error is null on success.
        /// </summary>
        private static bool CheckEXECCommand(string cmd, out string error, out bool canCacheCommand)
        {
            error = null;
            // Uses the shared controller from MPSingletons, not the one reached through the
            // design.
            IController c = MPSingletons.Controller;

            canCacheCommand = true;
            TimeoutCommunicationsContext ctx = new TimeoutCommunicationsContext(c.ConnectionSettings.TimeoutCommand);

            if (!EXECUTE.ExecuteParse(c.CommandQueue, cmd, ctx))
            {
                CancelReasons cr = ctx.CancelReasons;
                // Any cancel reason marks the result as not cacheable, so a timed-out or cancelled
                // check is retried next time.
                if (cr != CancelReasons.None)
                    canCacheCommand = false;

                if (cr.IsTimeout())
                    error = Jalvador.SharedLibrary.Properties.Localizable.ErrReceiveCmdResponseTimeout;
                else if (string.IsNullOrEmpty(ctx.Error.ErrorString))
                    error = string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectExpressionX, cmd.Trim());
                else
                {
                    // Keeps only the text after "Error message=", which is 14 characters long;
                    // otherwise the whole error string is used.
                    int idx = ctx.Error.ErrorString.IndexOf("Error message=");
                    error = idx >= 0 ? ctx.Error.ErrorString.Substring(idx + 14) : ctx.Error.ErrorString;
                }

                return false;
            }

            error = null;
            return true;
        }

        public bool HasProgram(string programName)
        {
            return ProgramNames.Any(pn => string.Equals(pn, programName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Goes through GetProgramVariable, so a fresh cache answers without controller traffic.
        /// </summary>
        public bool HasVariable(string programName, string variableName)
        {
            string errorMessage;
            return GetProgramVariable(programName, variableName, out errorMessage) != null;
        }

        public bool IsAxisIndexValid(int number)
        {
            return number >= 0 && number < GetMaxAxisNumber();
        }

        public bool IsVRIndexValid(int index)
        {
            return index >= 0 && index < GetMaxVRIndex();
        }

        public bool IsTABLEIndexValid(int index)
        {
            return index >= 0 && index < GetMaxTableIndex();
        }

        public bool IsINIndexValid(int index)
        {
            return index >= 0 && index < GetMaxINIndex();
        }

        /// <summary>
        /// The start must be a valid input and the span must be positive and within GetMaxINRange;
        /// with 4 banks, 0 to 32 passes and 0 to 33 fails.
        /// </summary>
        public bool IsINRangeValid(int index, int endIndex)
        {
            if (!IsINIndexValid(index))
                return false;

            int range = endIndex - index;
            return range > 0 && range <= GetMaxINRange();
        }

        public bool IsAINIndexValid(int index)
        {
            return index >= 0 && index < GetMaxAINIndex();
        }

        public bool IsRefreshTimeValid(int milliseconds)
        {
            return milliseconds >= 0;
        }

        /// <summary>
        /// Empty input fails; when the client lists no input types, any other value passes.
        /// </summary>
        public bool IsKeyPadInputTypeValid(string inputType)
        {
            if (string.IsNullOrEmpty(inputType))
                return false;

            if (_design.HMIClient.KeyPadInputTypes == null)
                return true;

            // Trimmed and upper-cased, then compared exactly with each entry's Item1.
            string name = inputType.Trim().ToUpper();
            return _design.HMIClient.KeyPadInputTypes.Any(t => t.Item1 == name);
        }

        /// <summary>
        /// Returns null when the client lists no types; onlyWithEnterKey keeps entries whose Item2
        /// is true.
        /// </summary>
        public IEnumerable<string> GetKeyPadInputTypes(bool onlyWithEnterKey)
        {
            if (_design.HMIClient.KeyPadInputTypes == null)
                return null;

            if (!onlyWithEnterKey)
                return _design.HMIClient.KeyPadInputTypes.Select(it => it.Item1);

            return _design.HMIClient.KeyPadInputTypes.Where(it => it.Item2).Select(it => it.Item1);
        }

        /// <summary>
        /// Name match ignores case; a null list for an unknown modifier fails.
        /// </summary>
        public bool IsSystemVariableNameValid(string sysVariableName, string modifier, bool editableOnly)
        {
            IEnumerable<string> names = GetSystemVariables(modifier, editableOnly);
            return names != null && names.Contains(sysVariableName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for one double-quoted string with optional surrounding whitespace, where a doubled
        /// quote inside is an escape: `  "a""b" ` passes, `"a" x` fails.
        /// </summary>
        public static bool IsQuotedString(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length < 2)
                return false;

            int pos = 0;
            while (pos < str.Length && char.IsWhiteSpace(str[pos]))
                pos++;

            if (pos == str.Length || str[pos] != '"')
                return false;

            while (pos < str.Length)
            {
                pos = str.IndexOf('"', pos + 1);
                if (pos < 0)
                    return false;

                // a doubled quote is an escaped quote inside the string
                if (pos >= str.Length - 1 || str[pos + 1] != '"')
                    break;

                pos++;
            }

            // only whitespace may follow the closing quote
            for (pos++; pos < str.Length; pos++)
            {
                if (!char.IsWhiteSpace(str[pos]))
                    return false;
            }

            return true;
        }

        public int ControllerModificationsId
        {
            get { return _design.Owner.ControllerModificationsId; }
        }

        /// <summary>
        /// Rebuilds the token data first, then returns either all AXIS parameter names per group or
        /// only the writable ones.
        /// </summary>
        public Dictionary<string, List<string>> GetAxisParameterGroups(bool writableOnly)
        {
            InitTokenTableData();

            if (!writableOnly)
                return _axisParameterGroups;

            return _axisParameterGroupsWritableOnly;
        }

        public bool CanInputText(string controlTypeName)
        {
            return _design.PrivateTGT.ParentTGT.CheckCanInputText(controlTypeName);
        }

        public bool IsLocalFunction(string functionName, bool writableOnly)
        {
            // Name match ignores case; writableOnly also requires the function to be writable.
            return _design.PrivateTGT.ParentTGT.LocalFunctions.Any(lf => lf.Name.Equals(functionName, StringComparison.OrdinalIgnoreCase) && (!writableOnly || lf.IsWritable));
        }

        /// <summary>
        /// Upper bound is the design's HMI local variable count, exclusive.
        /// </summary>
        public bool IsHmiLocalVarIndexValid(int index)
        {
            return index >= 0 && index < _design.HmiLocalVarCount;
        }

        #endregion


        /// <summary>
        /// Holds one program's sorted variable list, the token and error message of the fetch that
        /// produced it, and the tick count at which it stops being fresh.
        /// </summary>
        private class ExpiringVarList
        {
            /// <summary>
            /// Starts at -1, so an entry counts as expired until RefreshState sets a real end time.
            /// </summary>
            private int _validityEndTicks;
            private List<VariableEntry> _vars;

            public ExpiringVarList()
            {
                _validityEndTicks = -1;
                _vars = new List<VariableEntry>();
            }

            public string Token
            {
                get;
                private set;
            }

            public string ErrorMessage
            {
                get;
                private set;
            }


            /// <summary>
            /// Compares against Environment.TickCount, which counts milliseconds, so the lifetime
            /// is in milliseconds too.
            /// </summary>
            public bool IsExpired
            {
                get
                {
                    return Environment.TickCount > _validityEndTicks;
                }
            }

            /// <summary>
            /// Copies vars into a new list, so later changes to the source do not reach the cache;
            /// a null vars leaves the list empty.
            /// </summary>
            public void RefreshState(IEnumerable<VariableEntry> vars, int lifeTimeTicks, string token, string errorMessage)
            {
                _vars = new List<VariableEntry>();
                if (vars != null)
                {
                    foreach (VariableEntry v in vars)
                        _vars.Add(v);

                    // Ordinal sort by name, so letter case affects the order.
                    _vars.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                }
                // With TickCount at 10000 and a lifetime of 2000, the entry counts as fresh until
                // TickCount passes 12000.
                _validityEndTicks = Environment.TickCount + lifeTimeTicks;
                this.Token = token;
                this.ErrorMessage = errorMessage;
            }

            public IEnumerable<VariableEntry> Vars
            {
                get { return _vars; }
            }
        }
    }
}
