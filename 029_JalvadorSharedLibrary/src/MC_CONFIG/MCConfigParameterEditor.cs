/*
 * Edits the parameter list of the project item named MC_CONFIG: Load reads parameters through the
 * item's reader, Save writes all of them back through its writer and then reloads every live
 * editor. Callers obtain parameters with RequestParameter or AddParameters and give them back with
 * ReleaseParameter; a reference count per parameter keeps it in the list until its last holder
 * releases it. Allowed parameter names and modifiers come from the controller's token table,
 * gathered once on first use. Additions, removals and property edits are recorded in an undo
 * manager as the edit-action classes at the end of the file, which replay through the same editor
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.SharedLibrary.MC_CONFIG
{
    public class MCConfigParameterEditor : IMCConfigParameterEditor, IDisposable, INotifyPropertyChanged, IMCConfigParameterValidator, IEditableObjectWithUndo, IEditableObject
    {
        public IController Controller { get { return _controller; } }

        public IMCConfigParameterValidator DefaultValidator { get { return this; } }

        public IEnumerable<IMCConfigParameter> Parameters { get { return _parameters; } }

        /// <summary>
        /// Calling UpdateParameters first fills the name list on first access.
        /// </summary>
        public IEnumerable<string> ParameterNames { get { UpdateParameters(); return _names; } }

        /// <summary>
        /// The undo manager must exist before Load, which resets its stack; Load also clears
        /// IsModified set by the collection handler while loading.
        /// </summary>
        public MCConfigParameterEditor(IProject project)
        {
            _project = project;
            _controller = project.Controller;
            _tokenTable = _controller.TokenTable;
            _parameters.CollectionChanged += OnParametersCollectionChanged;
            _undoManager = new UndoManager<IMCConfigParameterEditor>(this);
            Load();
            _instances.Add(this);
        }

        /// <summary>
        /// Looks the item up by display name; when asked to create and no fixed-name descriptor is
        /// registered, returns null, otherwise creates the item and reports it as newly added.
        /// </summary>
        private IProjectItem FindOrCreateMC_CONFIG(bool createIfNotPresent)
        {
            IProjectItem mc_cfg = _project.Items.FirstOrDefault(p => p.DisplayName == MC_CONFIG_NAME);
            if (mc_cfg == null && createIfNotPresent)
            {
                IProjectItemDescriptor descriptor = RegistryProjectItemDescriptors.GetFixedNameDescriptor(MC_CONFIG_NAME);
                if (descriptor == null) { return null; }
                mc_cfg = _project.CreateAndAddItem(descriptor.GetItemName(string.Empty), descriptor);
                if (mc_cfg != null) { mc_cfg.OnAddedByUser(_project.MainWindow.Window, ItemOrigin.New); }
            }
            return mc_cfg;
        }

        private void AddRefParameter(IMCConfigParameter p)
        {
            // A parameter's first reference sets the count to 1; later requests for the same
            // object increment it.
            if (!_parameterRefCounts.ContainsKey(p)) { _parameterRefCounts.Add(p, 1); }
            else { _parameterRefCounts[p]++; }
        }

        /// <summary>
        /// Returns true only when this release drops the count to zero and the entry is removed;
        /// e.g. a parameter requested twice returns false on the first release and true on the
        /// second. Unknown parameters return false.
        /// </summary>
        private bool ReleaseRefParameter(IMCConfigParameter p)
        {
            if (_parameterRefCounts.ContainsKey(p))
            {
                if (_parameterRefCounts[p] > 0) { _parameterRefCounts[p]--; }
                if (_parameterRefCounts[p] == 0)
                {
                    _parameterRefCounts.Remove(p);
                    return true;
                }
            }
            return false;
        }

        private void AddParameter(IMCConfigParameter p, int position = -1)
        {
            // Any position outside 0..Count, including the default -1, appends instead of
            // inserting.
            if (position >= 0 && position <= _parameters.Count) { _parameters.Insert(position, p); }
            else { _parameters.Add(p); }
            AddRefParameter(p);
            // Subscriptions let edits mark the editor modified and record an undo action before
            // each change.
            p.PropertyChanged += OnParameterPropertyChanged;
            p.PropertyChanging += OnParameterPropertyChanging;
        }

        /// <summary>
        /// Fills _parameterData and _names only while _parameterData is null, so the token data is
        /// read once and not rebuilt. With no token table the dictionary stays empty and every name
        /// lookup later fails.
        /// </summary>
        private void UpdateParameters()
        {
            if (_parameterData == null)
            {
                _parameterData = new Dictionary<string, Collection<string>>();
                if (_tokenTable != null)
                {
                    foreach (TokenBase_t token in _tokenTable.Tokens)
                    {
                        if (token._type == TokenType_t.SystemVariable)
                        {
                            TokenSystemVariable_t t = token as TokenSystemVariable_t;
                            if (t != null && t._isAvailableToMC_CONFIG)
                            {
                                // Dictionary keys are the bare uppercase names, while the sorted
                                // display list gets the array form; e.g. dimensions 4 and 2
                                // produce NAME(0-3,0-1), and a zero dimension shows as 0-0.
                                string key = t._name.ToUpper();
                                string keyFull = key;
                                if (t._arrayDimensions != null)
                                {
                                    StringBuilder keyBuilder = new StringBuilder();
                                    keyBuilder.Append(key);
                                    keyBuilder.Append("(");
                                    keyBuilder.Append(t._arrayDimensions.Format(@",", (dim) => string.Format(@"0-{0}", dim > 0 ? (dim - 1) : 0)));
                                    keyBuilder.Append(")");
                                    keyFull = keyBuilder.ToString();
                                }
                                // Duplicate system-variable names keep the first entry and add
                                // only one display name.
                                if (!_parameterData.Keys.Contains(key))
                                {
                                    _parameterData[key] = new Collection<string>();
                                    _names.InsertSorted(keyFull);
                                }
                            }
                        }
                    }
                    // Second pass runs after all keys exist: a modifier is listed for a variable
                    // whose modifier set shares any bit with the modifier's mask, stored
                    // uppercase, sorted and without repeats.
                    foreach (TokenBase_t token in _tokenTable.Tokens)
                    {
                        if (token._type == TokenType_t.TokenModifier)
                        {
                            TokenModifier_t t = token as TokenModifier_t;
                            if (t != null)
                            {
                                uint modifierMask = _tokenTable.GetModifierMask(t._name);
                                foreach (string tokenKey in _parameterData.Keys)
                                {
                                    TokenSystemVariable_t sysVar = _tokenTable.FindToken<TokenSystemVariable_t>((toks) => string.Compare(toks._name, tokenKey, true) == 0);
                                    if (sysVar != null && (sysVar._modifierSet & modifierMask) != 0 && !_parameterData[tokenKey].Contains(t._name.ToUpper())) { _parameterData[tokenKey].InsertSorted(t._name.ToUpper()); }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void OnParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.IsModified = true;
        }

        private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsModified = true;
        }

        /// <summary>
        /// Called before the change, so the Modify action snapshots the old value and comment.
        /// </summary>
        private void OnParameterPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            _undoManager.OnActionExecuted(new MC_CONFIGEditAction_Modify(sender as IMCConfigParameter));
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion

        #region IMCConfigEditor Members
        public event EventHandler ParametersUpdated;

        public event EventHandler<MCConfigEditorContextEventArgs> ParameterAdded;

        public event EventHandler<MCConfigEditorContextEventArgs> ParameterRemoved;

        /// <summary>
        /// Returns the sorted modifier names allowed for a parameter, using the first part from
        /// ParseModifier when the name splits; any name not in the token data returns null through
        /// the caught KeyNotFoundException.
        /// </summary>
        public IEnumerable<string> ModifiersForParameter(string parameterName)
        {
            try
            {
                UpdateParameters();
                parameterName = FormatParameterString(parameterName);
                string n, m;
                if (MCConfigParameterBase.ParseModifier(parameterName, out n, out m)) { return _parameterData[n]; }
                return _parameterData[parameterName];
            }
            catch (KeyNotFoundException) { return null; }
        }

        /// <summary>
        /// Expects name already normalized; the stored name is normalized here and compared
        /// case-insensitively. An empty modifier matches only parameters without a modifier, a
        /// non-empty one matches the modifier's text ignoring case.
        /// </summary>
        private IMCConfigParameter FindExisting(string name, string modifier)
        {
            foreach (IMCConfigParameter p in _parameters)
            {
                if (string.Compare(FormatParameterString(p.Name), name, true) == 0 &&
                    ((string.IsNullOrEmpty(modifier) && p.Modifier == null) || (!string.IsNullOrEmpty(modifier) && p.Modifier != null && string.Compare(modifier, p.Modifier.ToString(), true) == 0))) { return p; }
            }
            return null;
        }

        /// <summary>
        /// Returns the existing parameter with its count raised, or creates, adds and announces a
        /// new one with a count of 1. Blank names return null.
        /// </summary>
        public IMCConfigParameter RequestParameter(string name, string modifier)
        {
            if (string.IsNullOrWhiteSpace(name)) { return null; }
            UpdateParameters();

            name = FormatParameterString(name);
            modifier = FormatParameterString(modifier);
            string n = string.Empty;
            string m = string.Empty;
            string fullname = name;
            // The lookup keeps the full name with its index part, while modifier checks use only
            // the base name.
            if (MCConfigParameterBase.ParseModifier(name, out n, out m)) { name = n; }

            IMCConfigParameter p = FindExisting(fullname, modifier);
            if (p != null)
            {
                this.AddRefParameter(p);
                return p;
            }

            IMCConfigModifier mod = null;
            // A modifier is attached only when the token data lists it for the base name; an
            // unlisted modifier leaves the new parameter without one. A base name missing from the
            // token data makes this lookup throw KeyNotFoundException, which is not caught here.
            if (!string.IsNullOrEmpty(modifier))
            {
                string modName = string.Empty;
                m = string.Empty;
                if (!MCConfigParameterBase.ParseModifier(modifier, out modName, out m)) { modName = modifier; }
                if (_parameterData[name].Contains(modName)) { mod = new MCConfigModifierBase(modName, m); }
            }
            p = MCConfigParameterFactory.CreateParameter(fullname, mod, string.Empty, string.Empty);
            AddParameter(p);
            RaiseParameterAdded(p);
            return p;
        }

        /// <summary>
        /// Same normalization and matching as RequestParameter, but it never creates a parameter or
        /// changes a reference count.
        /// </summary>
        public IMCConfigParameter FindParameter(string name, string modifier)
        {
            UpdateParameters();
            name = FormatParameterString(name);
            modifier = FormatParameterString(modifier);
            return FindExisting(name, modifier);
        }

        /// <summary>
        /// Ignores null and parameters not in the list; the parameter leaves the list, loses its
        /// handlers and is announced only when its last reference is released.
        /// </summary>
        public void ReleaseParameter(IMCConfigParameter parameter)
        {
            if (parameter != null && _parameters.Contains(parameter) &&
                ReleaseRefParameter(parameter))
            {
                parameter.PropertyChanged -= OnParameterPropertyChanged;
                parameter.PropertyChanging -= OnParameterPropertyChanging;
                _parameters.Remove(parameter);
                RaiseParameterRemoved(parameter);
            }
        }

        /// <summary>
        /// The Add action keeps a clone, so later edits to the live parameter don't change what
        /// redo restores.
        /// </summary>
        private void RaiseParameterAdded(IMCConfigParameter parameter)
        {
            if (ParameterAdded != null) { ParameterAdded(this, new MCConfigEditorContextEventArgs(parameter)); }
            _undoManager.OnActionExecuted(new MC_CONFIGEditAction_Add(parameter));
        }

        private void RaiseParameterRemoved(IMCConfigParameter parameter)
        {
            if (ParameterRemoved != null) { ParameterRemoved(this, new MCConfigEditorContextEventArgs(parameter)); }
            _undoManager.OnActionExecuted(new MC_CONFIGEditAction_Delete(parameter));
        }

        public IEnumerable<IMCConfigParameter> AddParameters(string fullParameterString)
        {
            return this.AddParameters(fullParameterString, -1);
        }

        /// <summary>
        /// Parses the text into parameters with this editor and inserts new ones from position
        /// onward; e.g. position 3 with two new parameters puts them at 3 and 4. A parameter that
        /// already exists is not duplicated: its count rises, it is returned, and it does not
        /// advance the position. A position of -1 appends each one.
        /// </summary>
        private IEnumerable<IMCConfigParameter> AddParameters(string fullParameterString, int position, bool checkForExisting = true)
        {
            int i = position;
            List<IMCConfigParameter> added = new List<IMCConfigParameter>();
            foreach (IMCConfigParameter p in MCConfigParameterBase.Parse(new LineIteratorText(fullParameterString), this))
            {
                if (checkForExisting)
                {
                    IMCConfigParameter existing = FindExisting(p.Name, p.Modifier != null ? p.Modifier.ToString() : string.Empty);
                    if (existing != null)
                    {
                        AddRefParameter(existing);
                        added.Add(existing);
                        continue;
                    }
                }
                AddParameter(p, i);
                added.Add(p);
                RaiseParameterAdded(p);
                if (i > -1) { i++; }
            }
            return added;
        }

        /// <summary>
        /// The index is taken before releasing, so the commented text is re-parsed into the same
        /// slot; e.g. the text A=1 is added back as 'A=1.
        /// </summary>
        public void CommentParameter(IMCConfigParameter parameter)
        {
            if (parameter != null)
            {
                int index = _parameters.IndexOf(parameter);
                string[] split = parameter.ToString().Split('\n');
                ReleaseParameter(parameter);
                StringBuilder newParams = new StringBuilder();
                foreach (string s in split)
                {
                    newParams.Append('\'');
                    newParams.Append(s);
                    newParams.Append('\n');
                }
                AddParameters(newParams.ToString(), index);
            }
        }

        /// <summary>
        /// Strips one leading apostrophe from each line and trims it; checkForExisting is false, so
        /// restored lines are added as new entries even if an equal parameter is already present.
        /// </summary>
        public void UncommentParameter(IMCConfigParameter commentSection)
        {
            if (commentSection != null)
            {
                int index = _parameters.IndexOf(commentSection);
                string[] split = commentSection.ToString().Split('\n');
                ReleaseParameter(commentSection);
                StringBuilder newParams = new StringBuilder();
                foreach (string s in split)
                {
                    if (s.StartsWith("'")) { newParams.Append(s.Substring(1).Trim()); }
                    else { newParams.Append(s); }
                    newParams.Append('\n');
                }
                AddParameters(newParams.ToString(), index, false);
            }
        }

        /// <summary>
        /// Removes every space, not only the ends, and uppercases; e.g. " ab (1) " becomes "AB(1)".
        /// Null or empty input gives an empty string.
        /// </summary>
        public string FormatParameterString(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                return parameter.Trim().Replace(" ", string.Empty).ToUpper();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The second part from ParseModifier is split on commas and each piece trimmed, so a
        /// second part of "1, 2" yields "1" and "2". When the name does not split, values stays
        /// null and the result is false.
        /// </summary>
        public bool ParseParameterArrayIndexers(string parameterName, out string name, out IEnumerable<string> values)
        {
            values = null;
            name = string.Empty;
            string part2;
            if (MCConfigParameterBase.ParseModifier(parameterName, out name, out part2))
            {
                string[] indexSplit = part2.Split(',');
                for (int i = 0; i < indexSplit.Length; ++i) { indexSplit[i] = indexSplit[i].Trim(); }
                values = indexSplit;
                return true;
            }
            return false;
        }

        public bool ParseParameterArrayIndexers(IMCConfigParameter p, out string name, out IEnumerable<string> values)
        {
            return this.ParseParameterArrayIndexers(p.Name, out name, out values);
        }

        /// <summary>
        /// Fails for null, a blank name or value, or a base name absent from the token data. A base
        /// name that has allowed modifiers needs a modifier, and a given modifier needs a non-blank
        /// value.
        /// </summary>
        public bool Validate(IMCConfigParameter parameter)
        {
            UpdateParameters();
            if (parameter == null) { return false; }
            if (string.IsNullOrWhiteSpace(parameter.Name) || string.IsNullOrWhiteSpace(parameter.Value)) { return false; }

            string pName = FormatParameterString(parameter.Name);
            string n = string.Empty;
            string mod = string.Empty;
            try
            {
                if (!MCConfigParameterBase.ParseModifier(pName, out n, out mod)) { n = pName; }
                if (_parameterData[n].Count() > 0 && parameter.Modifier == null) { return false; }
                if (parameter.Modifier != null && string.IsNullOrWhiteSpace(parameter.Modifier.Value)) { return false; }
            }
            catch (KeyNotFoundException) { return false; }
            return true;
        }

        #endregion

        #region IProjectEditor Members

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // Raises PropertyChanged only on an actual change.
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged(nameof(IsModified));
                }
            }
        }

        /// <summary>
        /// Save to file. Will call load when set to as well another editors exist
        /// </summary>
        public void Save()
        {
            // Creates the MC_CONFIG item if needed, rewrites it from the whole list, then reloads
            // this and every other live editor so all share the written content. The reload
            // replaces the parameter objects, resets reference counts to 1 and clears undo
            // history.
            if (FindOrCreateMC_CONFIG(true) is IMCConfigWriter writer)
            {
                //Rewrite the entire file
                writer.WriteParameters(_parameters.Select(p => p));
                Load();
                foreach (MCConfigParameterEditor e in _instances)
                {
                    if (e != this) { e.Load(); }
                }
            }
        }

        public void Load()
        {
            // Old parameters are unhooked so edits to discarded objects no longer reach this
            // editor.
            foreach (IMCConfigParameter p in _parameters)
            {
                p.PropertyChanged -= this.OnParameterPropertyChanged;
                p.PropertyChanging -= this.OnParameterPropertyChanging;
            }
            _parameters.Clear();
            _parameterRefCounts.Clear();
            // Reads only an existing item; with none the list stays empty. Each parameter read
            // gets a count of 1.
            if (FindOrCreateMC_CONFIG(false) is IMCConfigReader reader)
            {
                foreach (IMCConfigParameter p in reader.ReadParameters())
                {
                    AddParameter(p);
                }
            }
            if (this.ParametersUpdated != null) { this.ParametersUpdated(this, EventArgs.Empty); }
            // Undo history and IsModified are reset last, after the clear and the additions that
            // set IsModified.
            this._undoManager.ResetUndoStack();
            IsModified = false;
        }

        public IDocumentControl OpenEditor()
        {
            // Saving first means the opened editor shows the current parameters, and ensures the
            // item exists.
            Save();
            IProjectItem mc_cfg = _project.Items.FirstOrDefault(p => p.DisplayName == MC_CONFIG_NAME);
            if (mc_cfg != null) { return _project.MainWindow.OpenDefaultEditor(mc_cfg, true); }
            return null;
        }


        #endregion

        #region IEditableObject Members

        /// <summary>
        /// Actions recorded between BeginEdit and EndEdit form one undo group; CancelEdit ends the
        /// group with false instead of true.
        /// </summary>
        public void BeginEdit()
        {
            _undoManager.BeginUndoGroup();
        }

        public void CancelEdit()
        {
            _undoManager.EndUndoGroup(false);
        }

        public void EndEdit()
        {
            _undoManager.EndUndoGroup(true);
        }

        #endregion

        #region IEditableObjectWithUndo Members

        public void ExecuteUndo()
        {
            _undoManager.ExecuteUndo();
        }

        public bool CanUndo { get { return _undoManager.CanUndo; } }

        public void ExecuteRedo()
        {
            _undoManager.ExecuteRedo();
        }

        public bool CanRedo { get { return _undoManager.CanRedo; } }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.OnDispose(true);
        }

        /// <summary>
        /// Runs once; removing the editor from the static list stops later saves from reloading it.
        /// </summary>
        private void OnDispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                if (isDisposing) { _instances.Remove(this); }
                _isDisposed = true;
            }
        }
        private bool _isDisposed = false;
        /// <summary>
        /// Shared by all editors so that Save can reload every other live instance.
        /// </summary>
        private static List<MCConfigParameterEditor> _instances = new List<MCConfigParameterEditor>();

        #endregion

        #region Private Attributes
        private IProject _project;
        private IController _controller;
        private ObservableCollection<IMCConfigParameter> _parameters = new ObservableCollection<IMCConfigParameter>();
        /// <summary>
        /// Reference counts per parameter object; a parameter is in this map while it is in
        /// _parameters.
        /// </summary>
        private Dictionary<IMCConfigParameter, uint> _parameterRefCounts = new Dictionary<IMCConfigParameter, uint>();
        private bool _isModified;
        private ITokenTable _tokenTable;
        /// <summary>
        /// Maps each uppercase base parameter name to its sorted allowed modifier names; null until
        /// UpdateParameters first runs.
        /// </summary>
        private Dictionary<string, Collection<string>> _parameterData;
        /// <summary>
        /// Sorted display names, including array ranges such as NAME(0-3).
        /// </summary>
        private Collection<string> _names = new Collection<string>();
        private const string MC_CONFIG_NAME = "MC_CONFIG";
        private UndoManager<IMCConfigParameterEditor> _undoManager;

        #endregion

    }

    static class MCConfigParameterFactory
    {
        /// <summary>
        /// REGISTER_KEYWORD text becomes a keyword function named by the first argument without
        /// quotes, with the rest as its value; e.g. REGISTER_KEYWORD(FOO, 1, 2) gets name FOO and
        /// value " 1, 2" after the outer comma is trimmed. The \b in that pattern keeps
        /// DEREGISTER_KEYWORD text from matching it, so the second pattern handles it. Any other
        /// name becomes a plain parameter whose value is set only when non-empty.
        /// </summary>
        public static IMCConfigParameter CreateParameter(string name, IMCConfigModifier modifier, string value, string comment)
        {
            System.Text.RegularExpressions.Match m = s_regexREGISTER_KEYWORD.Match(name);
            if (m.Success)
            {
                MCConfigKeywordFunc kw = new MCConfigKeywordFunc(@"REGISTER_KEYWORD", m.Groups["name"].Value.Trim().Trim('"'), 3, comment);
                kw.Value = m.Groups["values"].Value.Trim().Trim(',');
                return kw;
            }
            m = s_regexDEREGISTER_KEYWORD.Match(name);
            if (m.Success) { return new MCConfigKeywordFunc(@"DEREGISTER_KEYWORD", m.Groups["name"].Value.Trim().Trim('"'), 0, comment); }

            MCConfigParameterBase p = new MCConfigParameterBase(name, modifier);
            p.Comment = comment;
            if (!string.IsNullOrEmpty(value)) { p.Value = value; }
            return p;
        }

        private static readonly System.Text.RegularExpressions.Regex s_regexREGISTER_KEYWORD = new System.Text.RegularExpressions.Regex(@"\bREGISTER_KEYWORD\s*\(\s*(?<name>[\w_\d""]+)\s*(?<values>(?<value>\s*\,\s*[\w_\d""]+\s*)+)?\)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        private static readonly System.Text.RegularExpressions.Regex s_regexDEREGISTER_KEYWORD = new System.Text.RegularExpressions.Regex(@"DEREGISTER_KEYWORD\s*\(\s*(?<name>[\w\d]+)\s*\)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Add action holding a clone; Undo releases the matching parameter and Do brings it back.
    /// </summary>
    class MC_CONFIGEditAction_Add : IUndoableAction<IMCConfigParameterEditor>
    {
        public MC_CONFIGEditAction_Add(IMCConfigParameter added)
        {
            _parameter = added.Clone();
        }
        public virtual bool Undo(IMCConfigParameterEditor context)
        {
            IMCConfigParameter existing = context.FindParameter(_parameter.Name, (_parameter.Modifier != null) ? _parameter.Modifier.ToString() : null);
            if (existing != null) { context.ReleaseParameter(existing); }
            return true;
        }

        public virtual bool Do(IMCConfigParameterEditor context)
        {
            // Comment sections are re-added from their text; when exactly one parameter results,
            // it replaces the stored copy.
            if (_parameter.IsCommentSection)
            {
                IEnumerable<IMCConfigParameter> c = context.AddParameters(_parameter.ToString());
                if (c != null && c.Count() == 1) { _parameter = c.First(); }
            }
            else
            {
                // Other parameters are requested by name and modifier, then given the stored value
                // and comment.
                IMCConfigParameter p = context.RequestParameter(_parameter.Name, (_parameter.Modifier != null) ? _parameter.Modifier.ToString() : null);
                if (p != null)
                {
                    p.Value = _parameter.Value;
                    p.Comment = _parameter.Comment;
                }
            }
            return true;
        }

        private IMCConfigParameter _parameter;
    }

    /// <summary>
    /// Delete is the inverse of Add, made by swapping Do and Undo.
    /// </summary>
    class MC_CONFIGEditAction_Delete : MC_CONFIGEditAction_Add
    {
        public MC_CONFIGEditAction_Delete(IMCConfigParameter deleted) : base(deleted) { }

        public override bool Undo(IMCConfigParameterEditor context)
        {
            return base.Do(context);
        }

        public override bool Do(IMCConfigParameterEditor context)
        {
            return base.Undo(context);
        }
    }

    /// <summary>
    /// Modify action made from PropertyChanging, so the stored value and comment are those before
    /// the edit.
    /// </summary>
    class MC_CONFIGEditAction_Modify : IUndoableAction<IMCConfigParameterEditor>
    {
        public MC_CONFIGEditAction_Modify(IMCConfigParameter modified)
        {
            _parameter = modified;
            _comment = _parameter.Comment;
            _value = _parameter.Value;
        }
        /// <summary>
        /// Swaps the stored and current value and comment, so each call reverses the last one; e.g.
        /// stored 5 and current 7 becomes current 5 and stored 7, and Do then restores 7.
        /// </summary>
        public virtual bool Undo(IMCConfigParameterEditor context)
        {
            IMCConfigParameter existing = context.FindParameter(_parameter.Name, (_parameter.Modifier != null) ? _parameter.Modifier.ToString() : null);
            if (existing != null)
            {
                string tempc = existing.Comment;
                string tempv = existing.Value;
                existing.Value = _value;
                existing.Comment = _comment;

                _comment = tempc;
                _value = tempv;
            }
            return true;
        }

        public virtual bool Do(IMCConfigParameterEditor context)
        {
            return this.Undo(context);
        }

        private string _comment;
        private string _value;
        private IMCConfigParameter _parameter;
    }
}
