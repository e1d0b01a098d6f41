/*
 * Watch-window context for one IEC task, optionally qualified by a process number. Each allocated
 * watch entry is wrapped in an IECWatchVariable that parses the entry name into group and path,
 * resolves the variable in the task, subscribes it with the task's debug manager, and pulls string
 * values when GetValues polls. Initialise drops and re-creates the subscriptions of visible
 * entries and hooks the task's PropertyChanged, so any task change sets NeedsUpdate. Reset
 * unsubscribes and forgets all entries. ParseChildren expands arrays into index entries and
 * structures into member entries whose expressions carry the context name as prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3
{
    class IECWatchToolContext : NotifyPropertyChangedBase, IWatchVariableContext, IWatchVariableAutoComplete
    {
        /// <summary>
        /// Captures a name followed by a final bracketed index list. Example: "arr[0-3,1]" gives
        /// name "arr" and indeces_value "0-3,1". With "a[1].b[2]", the name keeps the earlier
        /// brackets ("a[1].b") and only the last group becomes the indices.
        /// </summary>
        private static Regex _arrayMatch = new Regex(@"^\s*(?'name'[\w_][\w_.\-,\d\[\]\\]*)\s*(?'indeces'\[(?'indeces_value'\s*[\s\d,.\-_\w]*\s*)\])\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        #region Subclasses

        /// <summary>
        /// Adapter between one WatchVariableEntry and the debug manager. The displayed value lives
        /// in Entry.Value, which this class both reads and writes.
        /// </summary>
        class IECWatchVariable : NotifyPropertyChangedBase, IK5RuntimeObject, IWatchVariableEntryType
        {
            /// <summary>
            /// An optional group ends with a backslash that the group capture includes, which is
            /// why UpdateVariablePath replaces it and trims. Example: "Grp\a.b" gives group "Grp\"
            /// and path "a.b".
            /// </summary>
            private static Regex _nameMatch = new Regex(@"^\s*(?'optional_group'[\w_][\w_.\d]*\s*\\)?\s*(?'path_to_variable'[\w_][\w_.\-,\[\]\d]*)\s*\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
            /// <summary>
            /// Nothing in this class sets a nonzero value. Subscription counting and unsubscribing
            /// happen only while it is nonzero.
            /// </summary>
            uint _onlineID;
            uint _subscriptionsCount;
            string _groupName = string.Empty;
            string _variablePath = string.Empty;
            ContainerTask _task;
            WatchVariableEntry _entry;
            IECWatchToolContext _context;
            bool _invalidPath = false;
            bool _hasRuntimeValue = false;
            IECObjectVariable _variable;

            public event EventHandler RuntimeValueChanged;

            /// <summary>
            /// Parsing happens here, so path, group and the resolved variable are ready before the
            /// entry is subscribed.
            /// </summary>
            public IECWatchVariable(WatchVariableEntry entry, ContainerTask task, IECWatchToolContext context)
            {
                _entry = entry;
                _task = task;
                _context = context;
                UpdateVariablePath();
            }

            public void RaiseNameChanged()
            {
                Entry.RaiseNameChanged();
            }

            public void RaiseValueChanged()
            {
                Entry.RaiseValueChanged();
            }

            #region IProcessVariable

            public string GetVariablePath(string instanceName)
            {
                return VariablePath;
            }

            /// <summary>
            /// Clears the previous parse before applying the current entry name. Example: "Grp\a.b"
            /// gives _groupName "Grp" and _variablePath "Grp/a.b". Only leaf entries get a runtime
            /// value. The UpdateRuntimeValue call then refreshes Entry.Value, and for non-leaf or
            /// unparsable names that sets it to an empty string.
            /// </summary>
            private void UpdateVariablePath()
            {
                _variablePath = _groupName = string.Empty;
                _hasRuntimeValue = false;
                _invalidPath = false;

                Match match = _nameMatch.Match(_entry.BaseName);

                if (match.Success)
                {
                    _variablePath = match.Groups["path_to_variable"].Value.Trim().Replace('\\', '/');
                    if (match.Groups[1].Success)
                        _groupName = match.Groups["optional_group"].Value.Replace('\\', ' ').Trim();
                    if (!string.IsNullOrEmpty(_groupName))
                        _variablePath = string.Format("{0}/{1}", _groupName, _variablePath);
                    _hasRuntimeValue = _entry.IsLeaf;
                    if (_task == null)
                        Entry.Value = Localizable.StrTaskNotFoundOrNotRunning;
                }
                else
                {
                    _invalidPath = true;
                    Entry.Value = Localizable.StrInvalidVariablePath;
                }
                UpdateRuntimeValue(null, false, null);
                if (!string.IsNullOrEmpty(_variablePath))
                    _variable = _context.FindVariable(string.IsNullOrEmpty(_groupName) ? _variablePath : _groupName + "\\" + _variablePath.Substring(_groupName.Length + 1), _context);
            }

            /// <summary>
            /// Unsubscribe runs before _task changes, so it still talks to the old task's debug
            /// manager.
            /// </summary>
            public void BindTo(ContainerTask task)
            {
                if (task != _task)
                {
                    Unsubscribe();
                    _task = task;
                }
            }

            public WatchVariableEntry Entry
            {
                get { return _entry; }
            }

            /// <summary>
            /// The name is re-parsed while offline, in case the entry was renamed. The debug
            /// manager is asked only for leaf entries of a task that has one. The counter increases
            /// only if OnlineID is nonzero after that request, so repeated calls while online just
            /// count up.
            /// </summary>
            public void Subscribe(CommunicationsLibrary.ICommunicationsContext context)
            {
                if (this.OnlineID == 0)
                    UpdateVariablePath();
                
                if (this.OnlineID == 0 && _task != null && _task.DebugManager != null && _hasRuntimeValue)
                {
                    _task.DebugManager.SubscribeFor(this, _groupName);
                }
                
                if (this.OnlineID != 0)
                    _subscriptionsCount++;
            }

            /// <summary>
            /// Each call removes one count, and the debug manager is told only when the count
            /// reaches zero. Subscribe and Unsubscribe calls must therefore stay balanced.
            /// </summary>
            public void Unsubscribe()
            {
                if (this.OnlineID != 0 && _task != null && _task.DebugManager != null && _subscriptionsCount > 0)
                {
                    _subscriptionsCount--;
                    if (_subscriptionsCount == 0)
                        _task.DebugManager.UnsubscribeFor(this);
                }
            }

            public string VariablePath
            {
                get { return _variablePath; }
            }

            public string VariableType
            {
                get { return _variable?.VariableType ?? Jalvador.SharedLibrary.Properties.Localizable.StrUnknown; }
            }

            public bool IsReadOnly
            {
                get { return _variable?.IsReadOnly ?? false; }
            }

            public string RuntimeValue
            {
                get { return Entry.Value; }
            }

            public bool HasRuntimeValue
            {
                get { return _hasRuntimeValue; }
            }

            public bool IsRuntimeValueValid
            {
                get { return !string.IsNullOrEmpty(Entry.Value); }
            }

            public string SourceString(ICommunicationsContext context)
            {
                return null;
            }

            public uint OnlineID
            {
                get
                {
                    return _onlineID;
                }
                set
                {
                    _onlineID = value;
                    // Resetting the counter together with the ID means a later Unsubscribe does
                    // not call UnsubscribeFor for a registration that no longer exists.
                    if (value == 0)
                        _subscriptionsCount = 0;
                }
            }

            public Type Type
            {
                get
                {
                    if (_variable == null)
                        return null;
                    return _variable?.Type;
                }
            }
 
            public bool IsArray
            {
                get { return _variable?.IsArray ?? false; }
            }

            public bool CanForceRuntimeValue(string value, IECContainer project)
            {
                // Uses the full VariablePath with the group already folded in ("Grp/a.b"), not the
                // group separately as GetStringValue does.
                return (_hasRuntimeValue && project != null && project.DebugManager != null && project.DebugManager.CanSetStringValue(value, VariablePath));
            }

            public void ForceRuntimeValue(string value, IECContainer project)
            {
                // Non-leaf entries and projects without a debug manager return without doing
                // anything.
                if (_hasRuntimeValue && project != null && project.DebugManager != null)
                    project.DebugManager.SetStringValue(value, Type, VariablePath);
            }
            #endregion

            #region IK5RuntimeObject

            /// <summary>
            /// The checks run in a fixed order: non-leaf gives empty, a missing or stopped task
            /// gives a message, an invalid path gives a message, and an entry being edited is
            /// skipped. Returns true when a new value was stored or when the update was skipped for
            /// editing, and false when the refreshed value equals the current one. An empty value
            /// for a symbol the debug manager does not know marks the path invalid until the next
            /// UpdateVariablePath.
            /// </summary>
            public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
            {
                bool needUpdate = true;
                string value = string.Empty;
                if (!_hasRuntimeValue)
                {
                    value = string.Empty;
                }
                else if (_task == null || _task.DebugManager == null || !_task.IsRunning)
                {
                    value = Localizable.StrTaskNotFoundOrNotRunning;
                }
                else if (_invalidPath)
                {
                    value = Localizable.StrInvalidVariablePath;
                }
                else if (Entry.IsNotBeingEdited)
                {
                    value = _task.DebugManager.GetStringValue(VariablePath, Type, _groupName);

                    if (string.IsNullOrEmpty(value) && !_task.DebugManager.HasSymbol(VariablePath))
                    {
                        _invalidPath = true;
                        value = Localizable.StrInvalidVariablePath;
                    }
                }
                else
                    needUpdate = false;

                if (needUpdate && value != Entry.Value)
                {
                    Entry.Value = value;
                    return true;
                }
                else
                    return !needUpdate;
            }

            public void NotifyRuntimeValueChanged()
            {
                NotifyPropertyChanged("RuntimeValue");
                this.RuntimeValueChanged?.Invoke(this, new EventArgs());
            }

            void IRefCountedObject.AddRef()
            {
            }

            void IRefCountedObject.RemoveRef()
            {
            }
            #endregion

            public void SetValueType(object valueType)
            {
                // The argument is ignored. Only a change notification for VariableType is raised,
                // and only once a variable was resolved.
                if (_variable != null)
                    NotifyPropertyChanged("VariableType");
            }

            public void Dispose()
            {
            }
        }
        #endregion

        // This is the context the tool uses to perform tasks
        IToolControl _toolControl;
        /// <summary>
        /// One wrapper per entry, because Allocate ignores duplicates. Every loop iterates over a
        /// ToList copy, so the list can change during a pass without breaking the enumeration.
        /// </summary>
        List<IECWatchVariable> _entries = new List<IECWatchVariable>();
        string _taskName;
        ContainerTask _task;
        /// <summary>
        /// -1 means no process number was given, matching the default of ExtractIECTask.
        /// </summary>
        int _process;

        /// <summary>
        /// Starts true, but NeedsUpdate still reports false while there is no task (read-only
        /// context).
        /// </summary>
        bool _needsUpdate = true;

        public IECWatchToolContext(IToolControl toolControl, string taskName, ContainerTask task, int process)
        {
            _toolControl = toolControl;
            _taskName = taskName;
            _task = task;
            _process = process;
        }

        /// <summary>
        /// Re-parses the context string and compares task name (case-sensitive) and process number.
        /// The resolved task object is not compared.
        /// </summary>
        public bool IsMatch(string contextString)
        {
            string taksName;
            ContainerTask task;
            int process;

            if (!IECWatchToolFactory.ExtractIECTask(_toolControl.Tool.Controller, contextString, out taksName, out task, out process)) 
                return false;
            return _taskName == taksName && _process == process;
        }

        #region ITaskContext implementation
        public bool IsReadOnly
        {
            get { return _task == null; }
        }

        public string Description
        {
            get
            {
                // Example: "Main" without a process, "Main,2" with one. Identifier reuses this
                // text as the expression prefix.
                if (_process < 0)
                    return _taskName;
                else
                    return string.Format("{0},{1}", _taskName, _process);
            }
        }

        public string Identifier
        {
            get { return Description; }
        }

        public bool NeedsUpdate
        {
            get { return (!IsReadOnly) && _needsUpdate; }
            set
            {
                if (_needsUpdate != value)
                {
                    _needsUpdate = value;
                    NotifyPropertyChanged("NeedsUpdate");
                }
            }
        }

        public bool CanBeUpdated(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        public virtual void SyncUpdate()
        {
        }

        /// <summary>
        /// Unsubscribing every entry first brings the counters down before the visible ones are
        /// rebound to the current task and subscribed again. Type and read-only state are refreshed
        /// for every entry, visible or not. The handler is removed before being added so that
        /// repeated calls do not stack it. Returns true if at least one entry is visible.
        /// </summary>
        public bool Initialise(CommunicationsLibrary.ICommunicationsContext context)
        {
            List<IECWatchVariable> entries = _entries.ToList();
            bool needsTimer = false;

            // Unsubscribe all registered variables
            foreach (var variable in entries)
                variable.Unsubscribe();

            // Resubscribe all visible variables
            needsTimer = false;
            foreach (var variable in entries)
            {
                if (variable.Entry.IsVisible)
                {
                    variable.BindTo(_task);
                    variable.Subscribe(context);
                    needsTimer = true;
                }
                var wvc = variable.Entry?.Context;
                wvc?.UpdateVariableType(variable.Entry, context);
                wvc?.UpdateVariableIsReadOnly(variable.Entry, context);
            }

            if (_task != null)
            {
                _task.PropertyChanged -= OnTaskPropertyChanged;
                _task.PropertyChanged += OnTaskPropertyChanged;
            }

            NeedsUpdate = false;
            return needsTimer;
        }

        private void OnTaskPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A rename updates the stored name and refreshes the entry names and Description.
            // Every property change, rename or not, sets NeedsUpdate.
            if (e.PropertyName == "DisplayName")
            {
                _taskName = _task.DisplayName;
                var entries = _entries.ToList();
                foreach (var variable in entries)
                    variable.RaiseNameChanged();
                NotifyPropertyChanged("Description");
            }
            NeedsUpdate = true;
        }

        public void Reset(CommunicationsLibrary.ICommunicationsContext context)
        {
            foreach (IECWatchVariable variable in _entries.ToList())
                variable.Unsubscribe();
            // After clearing, entries must be allocated again before they are polled.
            _entries.Clear();
            NeedsUpdate = false;
            if (_task != null)
                _task.PropertyChanged -= OnTaskPropertyChanged;
        }

        public void GetValues(bool allValues, ICommunicationsContext context)
        {
            foreach (var v in _entries.ToList())
            {
                if (v.Entry.IsVisible)
                {
                    // A false result (value unchanged) triggers an explicit value-changed
                    // notification for the entry.
                    if (!v.UpdateRuntimeValue(context, false, null))
                        v.RaiseValueChanged();
                }
            }
        }

        public bool SetValue(WatchVariableEntry variableEntry, string newValue, ICommunicationsContext context)
        {
            if (_task != null)
            {
                var v = FindEntry(variableEntry);
                if (v != null)
                {
                    // The entry shows newValue at once and true is returned even when
                    // ForceRuntimeValue skips the write, for example for a non-leaf entry.
                    v.ForceRuntimeValue(newValue, _task);
                    variableEntry.Value = newValue;
                    return true;
                }
                return false;
            }
            else
                return false;
        }

        public string GenerateComposedVariableName(string baseName)
        {
            // Example: task "Main" and base "a.b" give "Main\a.b".
            return _taskName + "\\" + baseName;
        }

        public void Allocate(WatchVariableEntry variableEntry)
        {
            if (FindEntry(variableEntry) != null)
                return;
            var v = new IECWatchVariable(variableEntry, _task, this);
            // Storing the wrapper as the entry's VariableType is what lets UpdateVariableType
            // reach SetValueType.
            variableEntry.VariableType = v;
            _entries.Add(v);
        }

        public void Release(WatchVariableEntry variableEntry)
        {
            IECWatchVariable v = null;
            // Loops until no wrapper is left, so duplicates are removed as well.
            while ((v = FindEntry(variableEntry)) != null)
            {
                v.Unsubscribe();
                _entries.Remove(v);
            }
        }

        private IECWatchVariable FindEntry(WatchVariableEntry entry)
        {
            var variables = _entries.ToList();
            foreach (var var in variables)
                if (var.Entry == entry)
                    return var;
            return null;
        }

        /// <summary>
        /// Example: "arr[0-3]" creates index entries for "0-3" under name "arr". Children then
        /// continue only if the parent is a leaf, which also marks it as an expanded array. A
        /// resolved array that is not expanded gets its expression rewritten to the full range.
        /// Otherwise each structure member becomes a child "Ctx\base.member", and array members use
        /// DisplayText instead of SymbolName.
        /// </summary>
        public void ParseChildren(string baseName, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children)
        {
            Match match = _arrayMatch.Match(baseName);
            bool childrenCreated = true;
            bool isArray = false;
            if (match.Success)
            {
                if (match.Groups["name"].Success && match.Groups["indeces"].Success && match.Groups["indeces_value"].Success)
                {
                    string name = match.Groups["name"].Value.Trim();

                    WatchVariableEntry.CreateArrayEntries(match.Groups["indeces_value"].Value.Trim().ToLower().Split(','), name, parent, children, '[', ']');
                    childrenCreated = isArray = parent.IsLeaf; // If the array is expanded, check the IsLeaf flag of the parent
                }
            }
            if (childrenCreated)
            {
                IECObjectVariable variable = FindVariable(baseName, parent.Context as IECWatchToolContext);
                if (variable != null)
                {
                    // If the variable isn't expanded, that is what we do when we _must_ create the array expression representation
                    if (variable.IsArray && !isArray)
                    {
                        // Example: context "Main", base "arr", dimensions "10" gives
                        // "Main\arr[0-9]".
                        parent.Expression = string.Format(@"{0}\{1}[{2}]", parent.ContextName, baseName, MultyDimensionsToRanges(variable.ArrayMultyDimension));
                    }
                    else
                    {
                        VariableTreeNode node = variable.TreeNode;
                        if (node != null)
                        {
                            node = node.SkipToNext();
                            if (node != null && node.SubItems != null)
                            {
                                foreach (var sub in node.SubItems)
                                {
                                    WatchVariableEntry new_child = new WatchVariableEntry(parent);

                                    new_child.Context = parent.Context;
                                    new_child.Expression = string.Format(@"{0}\{1}.{2}", parent.ContextName, baseName, sub.IsArray ? sub.DisplayText : sub.SymbolName);
                                    children.Add(new_child);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits at the first backslash: "Grp\a.b" gives group "Grp" and path "a.b". A backslash
        /// at position 0 is not treated as a group separator. It searches the task of the given
        /// context, which may differ from this one.
        /// </summary>
        private IECObjectVariable FindVariable(string baseName, IECWatchToolContext context)
        {
            if (context._task == null)
                return null;
            string groupName = string.Empty;
            int groupEnd = baseName.IndexOf('\\');
            if (groupEnd > 0)
            {
                groupName = baseName.Substring(0, groupEnd);
                baseName = baseName.Substring(groupEnd + 1);
            }
            return context._task.FindVariableByPath(baseName, groupName, false);
        }

        /// <summary>
        /// Turns sizes into zero-based inclusive ranges. Example: "10,5" gives "0-9,0-4". A
        /// non-numeric dimension makes int.Parse throw.
        /// </summary>
        private string MultyDimensionsToRanges(string arrayMultyDimensions)
        {
            string[] dimensions = arrayMultyDimensions.Split(',');

            StringBuilder range_builder = new StringBuilder();
            bool first = true;
            for (int i = 0; i < dimensions.Length; ++i)
            {
                if (!first)
                    range_builder.Append(',');
                else
                    first = false;
                range_builder.Append(string.Format(@"0-{0}", int.Parse(dimensions[i]) - 1));
            }
            return range_builder.ToString();
        }

        IEnumerable<string> IWatchVariableAutoComplete.GetSuggestions(out string token)
        {
            token = null;
            // Suggestions come from the task's variables, and token is always null.
            return IECObjectPOU.ListVariablesSuggestions(_task, null);
        }

        IAsyncResult IWatchVariableAutoComplete.BeginGetSuggestions()
        {
            return new IECObjectPOU.BeginGetSuggestionsAsyncResult(this);
        }
        #endregion

        #region Register of IWatchVariableContext
        public void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc)
        {
            // Relies on VariableType having been assigned, as Allocate does.
            variable.VariableType.SetValueType(null);
        }

        public void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc)
        {
            IECWatchVariable v = FindEntry(variable);

            if (v != null)
                variable.IsReadOnly = v.IsReadOnly;
        }

        public virtual string UpdateVariableValue(WatchVariableEntry variable)
        {
            return variable.Value;
        }

        public string GetVariableFromExpression(string expression, out string baseName)
        {
            // Removes a case-insensitive "Identifier\" prefix. Example: "Main,2\a.b" gives
            // baseName "a.b". The expression itself is returned unchanged.
            string prefix = Identifier + @"\";
            if (expression?.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) == true)
                baseName = expression.Substring(Identifier.Length + 1);
            else
                baseName = expression;
            return expression;
        }
        #endregion
    }
}
