/*
 * Shows the parameters of an IMCConfigParameterEditor context in an editable WPF data grid, and
 * keeps a toolbox of parameter snippets that can be dragged onto the page. Initialize subscribes
 * to the context's added, removed and updated events and fills an ObservableCollection of
 * ParameterEntry wrappers, which the grid binds to. Editing a row's name or modifier makes the
 * entry ask the page for a matching parameter from the context; the entry then swaps to that
 * instance and releases the old one. Routed commands add, delete, comment and uncomment rows,
 * mostly inside EditableObjectScopeHelper scopes. Toolbox favourites are read from XML on first
 * use and rewritten whenever they change.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.SharedLibrary
{
    public partial class MCConfigEditorPage_General : UserControl, IMCConfigEditorPage, IXmlSerializable, IToolBoxContentProvider, INotifyPropertyChanged
    {
        #region Constants and Data

        /// <summary>
        /// Set only while RequestParameter is calling into the context. OnParameterAdded checks it
        /// and skips inserting a row, because the ParameterEntry that made the request will wrap
        /// the returned parameter itself.
        /// </summary>
        bool _isRequestingParameter;
        /// <summary>
        /// The parameter store being edited. It is null until Initialize runs, and most commands
        /// and entry updates check it before use.
        /// </summary>
        IMCConfigParameterEditor _context;
        /// <summary>
        /// Grid rows. RebuildEntries and OnParameterAdded keep them in the context's order, but
        /// AddNewParameter appends at the end. The CollectionChanged handler set in the constructor
        /// gives a context to entries that arrive without one.
        /// </summary>
        ObservableCollection<ParameterEntry> _parameters = new ObservableCollection<ParameterEntry>();

        /// <summary>
        /// True from the grid's BeginningEdit until CellEditEnding. IsEditing reads it to decide
        /// whether a pending row edit must be committed before the edit mode flips.
        /// </summary>
        bool _isGridCellEditing;
        /// <summary>
        /// Page edit mode. It gates Add, Delete, Comment, Uncomment, text drops, and grid edits on
        /// rows that have no parameter.
        /// </summary>
        bool _isEditing;
        bool _displayCommentSections;
        /// <summary>
        /// Re-entrancy guard around CommitEdit. Committing a row can raise CellEditEnding again,
        /// and that handler would otherwise start another CommitEdit.
        /// </summary>
        bool _commiting;

        // toolbox related stuff
        ToolBoxContentControl _toolboxContent;
        /// <summary>
        /// Built-in snippets read from the file under the main assembly folder; they cannot be
        /// deleted through the favourites commands.
        /// </summary>
        ObservableCollectionEx<IToolBoxComponent> _stdComponents;
        /// <summary>
        /// User favourites. This list is what SaveToolBoxContent writes back to the app-data file.
        /// </summary>
        ObservableCollectionEx<IToolBoxComponent> _userComponents;
        /// <summary>
        /// Receives every component from both lists; additions and removals are mirrored into it
        /// alongside the category lists.
        /// </summary>
        ToolBoxComponentListener _toolBoxListner;
        ToolBoxCategory _stdCategory;
        ToolBoxCategory _userCategory;
        /// <summary>
        /// The two categories shown by the toolbox control, standard first and then user-defined.
        /// </summary>
        ObservableCollectionEx<ToolBoxCategory> _categories;
        /// <summary>
        /// Element names for the favourites file: a root ToolBox element holding one Items element,
        /// which holds one Item element per favourite text.
        /// </summary>
        const string _keyToolBox = "ToolBox";
        const string _keyToolBoxItems = "Items";
        const string _keyToolBoxItem = "Item";

        // Commands
        public static readonly RoutedUICommand Cmd_Add = new RoutedUICommand(Localizable.StrAddParameter, "Cmd_Add", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_Delete = new RoutedUICommand(Localizable.StrDeleteParameter, "Cmd_Delete", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_AddFavourite = new RoutedUICommand(Localizable.StrAddToFavourites, "Cmd_AddFavourite", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_DeleteFavourite = new RoutedUICommand(Localizable.StrDeleteFromFavourites, "Cmd_DeleteFavourite", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_OpenToolBox = new RoutedUICommand(Localizable.StrToolBox, "Cmd_OpenToolBox", typeof(MCConfigEditorPage_General));
        /// <summary>
        /// The comment and uncomment commands are plain RoutedCommands with no display text, unlike
        /// the UI commands declared above.
        /// </summary>
        public static RoutedCommand Cmd_Comment = new RoutedCommand("Cmd_Comment", typeof(MCConfigEditorPage_General));
        public static RoutedCommand Cmd_Uncomment = new RoutedCommand("Cmd_Uncomment", typeof(MCConfigEditorPage_General));

        #endregion // Constants and Data

        /// <summary>
        /// Parameter entry
        /// </summary>
        public class ParameterEntry : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Owning page, used to find and request parameters and to drop the row once it becomes
            /// empty. It is null for entries made by the parameterless constructor until
            /// AssignContext runs.
            /// </summary>
            protected MCConfigEditorPage_General _page;
            IMCConfigParameterEditor _context;
            IMCConfigParameter _parameter;
            /// <summary>
            /// Kept uppercased when set through Name; the constructors store their arguments
            /// unchanged.
            /// </summary>
            string _name;
            /// <summary>
            /// Modifier name and value are held separately and joined by FullModifier into the text
            /// sent to the context.
            /// </summary>
            string _modifierName;
            string _modifierValue;

            /// <summary>
            /// The underlying parameter instance
            /// </summary>
            public IMCConfigParameter Parameter
            {
                get { return _parameter; }
                // Moves the PropertyChanged subscription from the old instance to the new one,
                // then raises change notifications for every property that reads through the
                // parameter. Only after that is the old parameter handed back to the context.
                private set
                {
                    // A reference check, so assigning the same instance again does nothing at all,
                    // including no release.
                    if (!Object.ReferenceEquals(_parameter, value))
                    {
                        if (_parameter != null)
                            _parameter.PropertyChanged -= OnParameterPropertyChanged;

                        IMCConfigParameter oldParamter = _parameter;

                        _parameter = value;

                        if(_parameter != null)
                            _parameter.PropertyChanged += OnParameterPropertyChanged;

                        NotifyPropertyChanged("Parameter");
                        NotifyPropertyChanged("Modifiers");
                        NotifyPropertyChanged("HasModifier");
                        NotifyPropertyChanged("HasSingleModifier");
                        NotifyPropertyChanged("Value");
                        NotifyPropertyChanged("ActualValue");
                        NotifyPropertyChanged("Comment");
                        NotifyPropertyChanged("IsValueEditable");
                        NotifyPropertyChanged("IsCommentSection");
                        NotifyPropertyChanged("HasNameError");
                        NotifyPropertyChanged("HasModifierError");

                        // Release needs both an old parameter and a context. Entries created
                        // without a context therefore never release anything.
                        if (oldParamter != null && _context != null)
                            _context.ReleaseParameter(oldParamter);
                    }
                }
            }

            /// <summary>
            /// Only Value and Comment are forwarded. ActualValue and the flags are refreshed only
            /// when the wrapped instance itself is swapped.
            /// </summary>
            void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // only forward Value/Comment changes of the parameter
                if (e.PropertyName == "Value" || e.PropertyName == "Comment")
                    NotifyPropertyChanged(e.PropertyName);
            }

            /// <summary>
            /// Rebinds the entry to the context parameter matching the current Name and
            /// FullModifier. When no such parameter existed before, the old row's value and comment
            /// are copied onto the new one. Example: changing the modifier from AXIS(0) to AXIS(1)
            /// on a row with value 5 gives AXIS(1) the value 5 if it was new; if it already
            /// existed, its own value is kept.
            /// </summary>
            void UpdateParameterInstance()
            {
                if (this._context != null)
                {
                    // Cached before the swap, because Value and Comment read through _parameter,
                    // which the request below replaces.
                    string cachedValue = Value;
                    string cachedComment = Comment;
                    
                    // The lookup must run before RequestParameter, since the request itself may
                    // create the parameter and make this lookup succeed afterwards.
                    bool updatedValues = _page.FindParameter(Name, FullModifier) == null;

                    Parameter = _page.RequestParameter(this.Name, this.FullModifier);

                    // if updated to new parameter, store previous entry values
                    if (updatedValues)
                    {
                        Value = cachedValue;
                        Comment = cachedComment;
                    }
                }
            }

            /// <summary>
            /// The name of the underlying parameter
            /// </summary>
            public virtual string Name
            {
                get
                {
                    return _name;
                }
                // Stores the new name, resets the modifier to the first one the context offers for
                // that name, clears the modifier value, and then rebinds to a matching parameter.
                set
                {
                    if (_name != value)
                    {
                        // Null or empty becomes an empty string; any other text is stored
                        // uppercased invariantly.
                        _name = string.IsNullOrEmpty(value) ? string.Empty : value.ToUpperInvariant();

                        NotifyPropertyChanged("Name");

                        if (_context != null)
                        {
                            // The default modifier is chosen before UpdateParameterInstance runs,
                            // so the request already uses the reset modifier fields.
                            var modifiers = _context.ModifiersForParameter(value);
                            if (modifiers != null && modifiers.Count() > 0)
                                _modifierName = modifiers.ElementAt(0);
                            else
                                _modifierName = string.Empty;

                            _modifierValue = string.Empty;

                            UpdateParameterInstance();
                            
                            NotifyPropertyChanged("ModifierName");
                            NotifyPropertyChanged("ModifierValue");
                            NotifyPropertyChanged("FullModifier");
                            NotifyPropertyChanged("FullModifierDisplay");
                        }
                    }

                    // Runs even when the name did not change, so committing an empty name on an
                    // otherwise blank row still schedules that row's removal.
                    _page.RemoveParameterIfEmpty(this, _page.__colName);
                }
            }

            /// <summary>
            /// Whether the parameter has an error with its name
            /// </summary>
            public bool HasNameError
            {
                get
                {
                    // True when a name has been typed but the entry wraps no parameter for it.
                    return !string.IsNullOrWhiteSpace(Name) && Parameter == null;
                }
            }

            /// <summary>
            /// The modifier name of the underlying parameter
            /// </summary>
            public virtual string ModifierName
            {
                get
                {
                    return _modifierName;
                }
                // Notifies first and then rebinds through UpdateParameterInstance. The modifier
                // value is kept, so FullModifier combines the new name with the old value.
                set
                {
                    if (_modifierName != value)
                    {
                        _modifierName = value;

                        NotifyPropertyChanged("ModifierName");
                        NotifyPropertyChanged("FullModifier");
                        NotifyPropertyChanged("FullModifierDisplay");

                        UpdateParameterInstance();
                    }

                    _page.RemoveParameterIfEmpty(this, _page.__colModifier);
                }
            }

            /// <summary>
            /// The modifier value of the underlying parameter
            /// </summary>
            public string ModifierValue
            {
                get
                {
                    return _modifierValue;
                }
                // Like ModifierName, a change here rebinds the entry to the parameter for the new
                // full modifier, carrying the value and comment over if that parameter is new.
                set
                {
                    if (_modifierValue != value)
                    {
                        _modifierValue = value;

                        NotifyPropertyChanged("ModifierValue");
                        NotifyPropertyChanged("FullModifier");
                        NotifyPropertyChanged("FullModifierDisplay");

                        UpdateParameterInstance();
                    }

                    _page.RemoveParameterIfEmpty(this, _page.__colModifier);
                }
            }

            /// <summary>
            /// The full modifier including name and value
            /// </summary>
            public string FullModifier
            {
                // Examples: name AXIS with value 2 gives AXIS(2); name AXIS with no value gives
                // AXIS. A value with no name gives an empty string, so a value alone never reaches
                // the context.
                get
                {
                    if (string.IsNullOrEmpty(ModifierValue))
                    {
                        if (string.IsNullOrEmpty(ModifierName))
                            return string.Empty;
                        else
                            return ModifierName;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ModifierName))
                            return string.Empty;
                        else
                            return string.Format("{0}({1})", ModifierName, ModifierValue);
                    }
                }
            }

            /// <summary>
            /// Text for the grid cell. When a modifier name is set but its value is blank or
            /// whitespace, the name is followed by the localized click-to-set text in brackets;
            /// otherwise it equals FullModifier.
            /// </summary>
            public string FullModifierDisplay
            {
                get
                {
                    if(string.IsNullOrWhiteSpace(ModifierValue))
                    {
                        if (string.IsNullOrEmpty(ModifierName))
                            return string.Empty;
                        else
                            return string.Format("{0}({1})", ModifierName, Localizable.StrClickToSet_Italic);
                    }
                    return FullModifier;
                }
            }

            /// <summary>
            /// Whether the parameter has a modified-related error
            /// </summary>
            public bool HasModifierError
            {
                get
                {
                    // True when the row shows a modifier and wraps a parameter whose own modifier
                    // is missing or has a blank value.
                    return
                        !string.IsNullOrWhiteSpace(FullModifier) &&
                        (Parameter != null) &&
                        (Parameter.Modifier == null || string.IsNullOrWhiteSpace(Parameter.Modifier.Value));
                }
            }

            private bool StringsAreEqual(string a, string b)
            {
                // Null, empty and whitespace-only strings all count as equal. Other strings use
                // string.Compare, which is case-sensitive and culture-sensitive. Example: setting
                // Value to an empty string when the parameter holds null changes nothing.
                return (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b)) || string.Compare(a, b) == 0;
            }

            /// <summary>
            /// The value of this parameter
            /// </summary>
            public virtual string Value
            {
                get
                {
                    // Empty when no parameter is wrapped, which is also why the setter ignores
                    // writes in that state.
                    return _parameter == null ? string.Empty : _parameter.Value;
                }
                set
                {
                    if (_parameter != null && !StringsAreEqual(_parameter.Value, value))
                    {
                        // The write is wrapped in a scope on the context, as the other context
                        // writes in Comment, RequestParameter and the commands are.
                        using (new EditableObjectScopeHelper(_context))
                        {
                            _parameter.Value = value;
                        }
                        
                        NotifyPropertyChanged("Value");
                        NotifyPropertyChanged("ActualValue");
                    }
                }
            }

            /// <summary>
            /// Reads the live system variable for this name and full modifier through
            /// TypedMCConfigParameter, separately from the edited Value. It shows the localized
            /// not-set text when that read is empty, and the N/A text when the entry wraps no
            /// parameter.
            /// </summary>
            public virtual string ActualValue
            {
                get
                {
                    if (_parameter != null)
                    {
                        var value = TypedMCConfigParameter<string>.ReadSystemVariable(_context, this.Name, FullModifier);
                        if (!string.IsNullOrEmpty(value))
                            return value;
                        return Localizable.Str_not_set;
                    }
                    return Localizable.StrNA;
                }
            }
            
            /// <summary>
            /// The comment of this parameter
            /// </summary>
            public virtual string Comment
            {
                get
                {
                    return _parameter == null ? string.Empty : _parameter.Comment;
                }
                set
                {
                    // Same rules as the Value setter: no parameter means no change, and
                    // blank-to-blank edits are ignored.
                    if (_parameter != null && !StringsAreEqual(_parameter.Comment, value))
                    {
                        using (new EditableObjectScopeHelper(_context))
                        {
                            _parameter.Comment = value;
                        }

                        NotifyPropertyChanged("Comment");
                    }
                }
            }

            /// <summary>
            /// All available parameter names
            /// </summary>
            public IEnumerable<string> Names
            {
                get
                {
                    // An empty list instead of null when there is no context, so the bound list of
                    // names is never null.
                    if (_context == null)
                        return new List<string>();

                    return _context.ParameterNames;
                }
            }

            /// <summary>
            /// All available modifier names
            /// </summary>
            public IEnumerable<string> Modifiers
            {
                get
                {
                    // Null when there is no parameter or context. The lookup uses the wrapped
                    // parameter's name rather than the entry's Name text.
                    if (_parameter == null || _context == null)
                        return null;
                    return _context.ModifiersForParameter(_parameter.Name);
                }
            }

            /// <summary>
            /// Whether this entry has any modifiers at all
            /// </summary>
            public bool HasModifier
            {
                // Both flags require a wrapped parameter. HasSingleModifier is the case where the
                // context lists exactly one modifier name.
                get { return IsValueEditable && Modifiers != null && Modifiers.Count() > 0; }
            }

            /// <summary>
            /// Whether the underlying parameter has a modifier with only one value
            /// </summary>
            public bool HasSingleModifier
            {
                get { return IsValueEditable && Modifiers != null && Modifiers.Count() == 1; }
            }

            public bool IsValueEditable
            {
                get { return _parameter != null; }
            }

            public bool IsCommentSection
            {
                get { return _parameter != null && _parameter.IsCommentSection; }
            }

            /// <summary>
            /// Wraps an existing parameter. Parameter is assigned before the fields, so its
            /// notifications fire while _name is still null. The name and modifier are then copied
            /// straight into the backing fields, which skips the setters and so makes no new
            /// request and no empty-row check.
            /// </summary>
            public ParameterEntry(IMCConfigParameter parameter, IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;
                Parameter = parameter;

                if (parameter != null)
                {
                    _name = parameter.Name;
                    _modifierName = parameter.Modifier != null ? parameter.Modifier.Name : string.Empty;
                    _modifierValue = parameter.Modifier != null ? parameter.Modifier.Value : string.Empty;
                }
            }

            /// <summary>
            /// The modifier text goes entirely into ModifierName, with no value. Example: name
            /// SPEED with modifier AXIS(2) gives FullModifier AXIS(2). The name is stored as given,
            /// not uppercased, and the request goes through the page so OnParameterAdded does not
            /// add a second row.
            /// </summary>
            public ParameterEntry(string name, string modifier, IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;
                _name = name;
                _modifierName = modifier;

                Parameter = _page.RequestParameter(name, this.FullModifier);
            }

            /// <summary>
            /// Makes an entry with no page or context. AssignContext must run before the Name,
            /// ModifierName or ModifierValue setters or IsLast are used, because they dereference
            /// _page. OnParametersCollectionChanged does this when such an entry enters the page's
            /// collection.
            /// </summary>
            public ParameterEntry()
            {
                _page = null;
                _context = null;
            }

            /// <summary>
            /// Attaches the entry and, when a context is given, requests the parameter for the
            /// current Name and FullModifier. For a fresh entry that means a null name and an empty
            /// modifier.
            /// </summary>
            public void AssignContext(IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;
                if (_context != null)
                {
                    Parameter = _page.RequestParameter(Name, FullModifier);
                }
            }

            public bool HasContext
            {
                get { return _context != null; }
            }

            /// <summary>
            /// Used by RemoveParameterIfEmpty. Whitespace counts as empty, and Value and Comment
            /// read as empty when no parameter is wrapped.
            /// </summary>
            public bool HasAnyProperty
            {
                get 
                {
                    return !string.IsNullOrWhiteSpace(Name) || !string.IsNullOrWhiteSpace(FullModifier) ||
                        !string.IsNullOrWhiteSpace(Value) || !string.IsNullOrWhiteSpace(Comment);
                }
            }

            public bool IsLast
            {
                get
                {
                    // Compares by reference with the page's last row, which requires _page to be
                    // set.
                    return _page.Parameters.LastOrDefault() == this;
                }
            }
        }

        /// <summary>
        /// Toolbox item built from one string, which serves as its name, id and keyword. Dragging
        /// it copies that string, and OnPreviewDrop reads it back as text and passes it to the
        /// context to add parameters.
        /// </summary>
        class ParameterToolBoxComponent : NotifyPropertyChangedBase, IToolBoxComponent
        {
            bool _isUser;
            Boolean _selected;
            IFindReplaceTextParams _filter;
            Boolean _matchFilter = true;

            String _value = String.Empty;

            /// <summary>
            /// Whether the component is user defined
            /// </summary>
            public bool IsUser
            {
                get { return _isUser; }
            }

            /// <summary>
            /// External name
            /// </summary>
            public String Name
            {
                get { return _value; }
            }

            /// <summary>
            /// Unique id
            /// </summary>
            public String Id
            {
                get { return Name; }
            }

            /// <summary>
            /// Lookup keyword
            /// </summary>
            public String Keyword
            {
                get { return Name; }
            }

            public ResourceKey IconKey
            {
                get { return null; }
            }

            /// <summary>
            /// Whether the component is selected
            /// </summary>
            public bool IsSelected
            {
                get
                {
                    return _selected;
                }
                set
                {
                    if (_selected != value)
                    {
                        _selected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            /// <summary>
            /// Whether item is visible
            /// </summary>
            public bool IsVisible
            {
                get { return true; }
                set
                {
                }
            }

            /// <summary>
            /// Is this item enabled?
            /// </summary>
            public bool IsEnabled
            {
                get { return true; }
            }

            /// <summary>
            /// Help keyword
            /// </summary>
            public string HelpKeyword
            {
                // A fixed help keyword shared by every item.
                get { return "MotionPerfect/MC_CONFIG_Editor"; }
            }

            /// <summary>
            /// Comment
            /// </summary>
            public String Comment
            {
                get { return String.Empty; }
            }

            /// <summary>
            /// Description
            /// </summary>
            public String Description
            {
                get { return String.Empty; }
            }

            #region IToolBoxComponent Members

            public IFindReplaceTextParams Filter
            {
                get { return _filter; }
                set
                {
                    if (_filter != value)
                    {
                        _filter = value;
                        // A match is a case-insensitive substring test using current-culture
                        // uppercasing. A null filter or empty search string matches everything.
                        // Example: the search text spe matches an item named SPEED=1.
                        _matchFilter = _filter == null || String.IsNullOrEmpty(_filter.SearchString) || Name.ToUpper().Contains(_filter.SearchString.ToUpper());
                        NotifyPropertyChanged("Filter");
                        NotifyPropertyChanged("MatchesFilter");
                    }
                }
            }

            /// <summary>
            /// Whether the component matches the current filter
            /// </summary>
            public Boolean MatchesFilter
            {
                get { return _matchFilter; }
            }

            #endregion

            #region IDragDropSource Members

            public void DoDragDrop(DependencyObject source)
            {
                // The plain string is the drag payload, offered with the Copy effect only.
                DragDrop.DoDragDrop(source, _value, DragDropEffects.Copy);
            }

            #endregion

            public ParameterToolBoxComponent(string value, bool isUser)
            {
                _value = value;
                _isUser = isUser;
            }
        }

        #region Public methods

        /// <summary>
        /// Unique processor id
        /// </summary>
        public string ToolBoxId
        {
            // Fixed key that identifies this toolbox content provider.
            get { return "MCConfig"; }
        }

        /// <summary>
        /// Find a parameter in this editor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="modifier"></param>
        /// <returns></returns>
        public IMCConfigParameter FindParameter(string name, string modifier)
        {
            // Passes the lookup straight to the context. UpdateParameterInstance calls it only
            // after the entry has checked its own context.
            return _context.FindParameter(name, modifier);
        }

        ParameterEntry FindParameterEntry(IMCConfigParameter parameter)
        {
            // First throws InvalidOperationException when no row wraps the given instance. The
            // match is by reference.
            return _parameters.First(p => p.Parameter == parameter);
        }

        /// <summary>
        /// Position of the instance in the context's enumeration, compared by reference, or -1 when
        /// it is absent.
        /// </summary>
        int FindParameterIndex(IMCConfigParameter parameter)
        {
            int index = 0;

            foreach (var param in _context.Parameters)
            {
                if (param == parameter)
                    return index;

                ++index;
            }

            return -1;
        }

        /// <summary>
        /// Requests a new or existing parameter instance with the specified name and modifier
        /// </summary>
        /// <param name="name"></param>
        /// <param name="modifier"></param>
        /// <returns></returns>
        public IMCConfigParameter RequestParameter(string name, string modifier)
        {
            // The flag covers the whole call, and the finally sits outside the using. So the flag
            // stays set while the scope is disposed, and an added-parameter event raised then is
            // ignored too. The finally also clears the flag if the request throws.
            try
            {
                using (new EditableObjectScopeHelper(_context))
                {
                    _isRequestingParameter = true;
                    return _context.RequestParameter(name, modifier);
                }
            }
            finally
            {
                _isRequestingParameter = false;
            }
        }

        /// <summary>
        /// Add new parameter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="modifier"></param>
        /// <param name="value"></param>
        /// <param name="comment"></param>
        public void AddNewParameter(string name, string modifier, string value, string comment)
        {
            // The entry's constructor requests the parameter before the row exists. Value and
            // comment are applied only when they are non-blank. The entry already has a context,
            // so the collection handler leaves it alone.
            ParameterEntry entry = new ParameterEntry(name, modifier, _context, this);

            if (!string.IsNullOrWhiteSpace(value))
                entry.Value = value;

            if (!string.IsNullOrWhiteSpace(comment))
                entry.Comment = comment;

            _parameters.Add(entry);

            // Selection is deferred to a later dispatcher pass, after the grid has handled the Add
            // and created the new row.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                __grid.SelectedItem = entry;
                // if no name entered, start edit on name
                if (string.IsNullOrEmpty(name))
                {
                    // A nameless row gets its name cell made current and opened for editing, so
                    // the user can type straight away.
                    __grid.CurrentCell = new DataGridCellInfo(entry, __colName);
                    __grid.BeginEdit();
                }
            }));
        }

        #region Commands

        void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _isEditing && _context != null;
        }

        void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The blank row this creates starts in name editing through AddNewParameter.
            AddNewParameter(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        IEnumerable<ParameterEntry> SelectedItems
        {
            // Evaluated lazily on each use. Handlers that remove rows call ToList first, so
            // removing rows does not change the selection being iterated.
            get { return __grid.SelectedItems.OfType<ParameterEntry>(); }
        }

        void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _isEditing && _context != null && 
                SelectedItems.Count() > 0;
        }

        /// <summary>
        /// Each selected row is removed from the grid and then its parameter is released, all in
        /// one edit scope. An exception is logged as a warning and stops the loop, so later rows
        /// stay.
        /// </summary>
        void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (new EditableObjectScopeHelper(_context))
                {
                    foreach (var param in SelectedItems.ToList())
                    {
                        _parameters.Remove(param);

                        _context.ReleaseParameter(param.Parameter);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        void Cmd_AddFavourite_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least one selected row whose parameter passes the context's default
            // validator. Unlike the editing commands, it does not require edit mode.
            e.CanExecute = _context != null && SelectedItems.Where(p => p.Parameter != null && 
                p.Parameter.IsComplete(_context.DefaultValidator)).Count() > 0;
        }

        void Cmd_AddFavourite_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            foreach(ParameterEntry entry in SelectedItems)
            {
                if (entry.Parameter != null && entry.Parameter.IsComplete(_context.DefaultValidator))
                {
                    // The favourite text is the parameter's ToString result. Existing favourites
                    // are not checked, so adding the same parameter twice lists it twice.
                    var component = new ParameterToolBoxComponent(entry.Parameter.ToString(), true);
                    _userComponents.Add(component);
                    _toolBoxListner.Components.Add(component);
                }
            }

            // Saved once after the loop, rewriting the whole user list.
            SaveToolBoxContent();
        }

        void Cmd_DeleteFavourite_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The sender is the element whose DataContext is the toolbox item, and only user
            // favourites qualify, so standard snippets cannot be removed this way.
            e.CanExecute = (sender as FrameworkElement)?.DataContext is ParameterToolBoxComponent param && param.IsUser;
        }

        void Cmd_DeleteFavourite_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (((sender as FrameworkElement)?.DataContext is ParameterToolBoxComponent param) && param.IsUser)
            {
                _userComponents.Remove(param);
                _toolBoxListner.Components.Remove(param);

                SaveToolBoxContent();
            }
        }

        void Cmd_OpenToolBox_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_context != null)
            {
                // The tool window is opened through the main window's RunTryCatchBlock, so
                // failures are handled there rather than in this handler.
                _context.Controller.MainWindow.RunTryCatchBlock(() =>
                {
                    _context.Controller.MainWindow.OpenToolWindow("tool_ToolBoxControl", true);
                });
            }
        }

        void Cmd_Comment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled in edit mode when at least one selected row wraps a parameter that is not
            // already a comment section.
            e.CanExecute = _isEditing && _context != null && SelectedItems.Where(p => p.Parameter != null && !p.Parameter.IsCommentSection).Count() > 0;
        }

        /// <summary>
        /// Only non-comment rows are processed. Each row is removed from the grid before the
        /// context is asked to comment its parameter, inside one edit scope, and failures are
        /// logged as warnings.
        /// </summary>
        void Cmd_Comment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (new EditableObjectScopeHelper(_context))
                {
                    foreach (var param in SelectedItems.ToList().Where(p => p.Parameter != null && !p.Parameter.IsCommentSection))
                    {
                        _parameters.Remove(param);
                        _context.CommentParameter(param.Parameter);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        void Cmd_Uncomment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _isEditing && _context != null && SelectedItems.Where(p => p.Parameter != null && p.Parameter.IsCommentSection).Count() > 0;
        }

        /// <summary>
        /// Mirror of the comment command: only comment-section rows are removed and handed to the
        /// context to uncomment.
        /// </summary>
        void Cmd_Uncomment_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                using (new EditableObjectScopeHelper(_context))
                {
                    foreach (var param in SelectedItems.ToList().Where(p => p.Parameter != null && p.Parameter.IsCommentSection))
                    {
                        _parameters.Remove(param);

                        _context.UncommentParameter(param.Parameter);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
            }
        }

        #endregion // Commands

        /// <summary>
        /// Initializes the editor to the specified context
        /// </summary>
        /// <param name="context"></param>
        public void Initialize(IMCConfigParameterEditor context)
        {
            // Detaches from the previous context first, so a replaced context no longer changes
            // this page. Then it attaches to the new one and rebuilds the rows; passing null
            // leaves the grid empty.
            if (_context != null)
            {
                _context.ParametersUpdated -= OnCollectionChanged;
                _context.ParameterAdded -= OnParameterAdded;
                _context.ParameterRemoved -= OnParameterRemoved;
            }

            _context = context;

            if (_context != null)
            {
                _context.ParametersUpdated += this.OnCollectionChanged;
                _context.ParameterAdded += this.OnParameterAdded;
                _context.ParameterRemoved += this.OnParameterRemoved;
            }

            RebuildEntries();
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            // If a cell edit is open when the mode flips, the row is committed first, so the typed
            // text goes through the entry setters while the old mode still applies. The guard
            // stops CellEditEnding from starting a nested commit.
            set
            {
                if (value != this._isEditing)
                {
                    if (_isGridCellEditing && !_commiting)
                    {
                        _commiting = true;
                        __grid.CommitEdit(DataGridEditingUnit.Row, true);
                        _commiting = false;
                    }

                    _isEditing = value;
                    NotifyPropertyChanged("IsEditing");
                }
            }
        }

        void OnParameterRemoved(object sender, MCConfigEditorContextEventArgs e)
        {
            // Every row that wraps the removed instance, matched by reference, is dropped.
            foreach (var entry in _parameters.ToList().Where(p => p.Parameter == e.Parameter))
            {
                if (entry.Parameter == e.Parameter)
                    _parameters.Remove(entry);
            }
        }

        /// <summary>
        /// Inserts a row at the parameter's position in the context. Example: with context
        /// parameters A, B and C, where C is the new one, the loop stops at index 2 and the row
        /// goes to position 2. If C is not found, the loop runs to the end and leaves the last
        /// index. Only an empty or missing list leaves -1, which appends.
        /// </summary>
        void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e)
        {
            if (_isRequestingParameter)
                return;

            int index = -1;

            if (_context != null && _context.Parameters != null)
            {
                foreach (var param in _context.Parameters)
                {
                    ++index;

                    if (param == e.Parameter)
                        break;
                }
            }

            _parameters.Insert((index > -1) ? index : _parameters.Count, new ParameterEntry(e.Parameter, _context, this));
        }


        /// <summary>
        /// Any bulk update from the context triggers a full rebuild, which discards the current
        /// rows and the grid selection.
        /// </summary>
        void OnCollectionChanged(object sender, EventArgs e)
        {
            RebuildEntries();
        }

        /// <summary>
        /// One row per context parameter, in the context's order. Each is built with the context
        /// already set, so the collection handler makes no extra requests.
        /// </summary>
        void RebuildEntries()
        {
            _parameters.Clear();

            if (_context != null)
            {
                foreach (var entry in _context.Parameters)
                {
                    _parameters.Add(new ParameterEntry(entry, _context, this));
                }
            }
        }

        #endregion

        #region IMCConfigEditorPage interface

        public string Category
        {
            // Category label, taken from the localized all text.
            get { return Localizable.Str_ALL_; }
        }

        public UIElement UI
        {
            get { return this; }
        }

        IEnumerable ToolBarItems
        {
            // The toolbar elements come from the page's resources as an array. The same instances
            // are moved into the host toolbar, so a WPF element can sit in only one toolbar until
            // ClearToolBar removes it again.
            get { return this.Resources["ToolBarItems"] as Array; }
        }

        public void FillToolBar(ToolBar control)
        {
            foreach (FrameworkElement element in ToolBarItems.OfType<FrameworkElement>())
            {
                control.Items.Add(element);
                // Need to do it this way so that the button knows where to look for bindings
                element.DataContext = this;
            }
        }

        public void ClearToolBar(ToolBar control)
        {
            // Removes every resource element; removing one that the toolbar does not hold has no
            // effect.
            foreach (UIElement element in ToolBarItems)
            {
                control.Items.Remove(element);
            }
        }
        #endregion

        #region IXmlSerializable interface

        /// <summary>
        /// Reads nothing from the given element, and ToXml below returns null, so this page adds no
        /// saved state.
        /// </summary>
        public void FromXml(XElement element)
        {

        }

        public XElement ToXml(string elementName)
        {
            return null;
        }

        #endregion

        #region Constructor

        public MCConfigEditorPage_General()
        {
            // Hooked before anything is added, so every later row passes through the context
            // check.
            _parameters.CollectionChanged += OnParametersCollectionChanged;

            // toolbox code
            _stdComponents = new ObservableCollectionEx<IToolBoxComponent>();
            // The toolbox lists and categories are built before InitializeComponent, and
            // DataContext is set to this, so bindings created while loading the markup can find
            // them.
            _userComponents = new ObservableCollectionEx<IToolBoxComponent>();
            _toolBoxListner = new ToolBoxComponentListener();
            _stdCategory = new ToolBoxCategory(Localizable.StrStandard, _stdComponents);
            _userCategory = new ToolBoxCategory(Localizable.StrUserDefined, _userComponents);
            _categories = new ObservableCollectionEx<ToolBoxCategory>();
            _categories.Add(_stdCategory);
            _categories.Add(_userCategory);

            DataContext = this;
            InitializeComponent();

            // Enables drops, which OnPreviewDrop accepts only in edit mode.
            AllowDrop = true;
        }

        /// <summary>
        /// Schedules removal of a row that no longer has a name, modifier, value or comment. The
        /// removal is deferred through the dispatcher so it happens after the grid has finished
        /// committing the row, since WPF refuses Remove during an open edit transaction. Removing a
        /// row that is already gone does nothing.
        /// </summary>
        public void RemoveParameterIfEmpty(ParameterEntry entry, DataGridColumn activeColumn)
        {
            // remove if becomes empty as a result of editing
            if (!entry.HasAnyProperty)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _parameters.Remove(entry);
                }));
            }
        }

        void OnParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace are inspected. Entries created without a context, for example
            // by the parameterless constructor, get this page and its context and then request
            // their parameter.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (ParameterEntry entryAdded in e.NewItems.OfType<ParameterEntry>())
                {
                    if (!entryAdded.HasContext)
                        entryAdded.AssignContext(_context, this);
                }
            }
        }

        public bool DisplayCommentSections
        {
            get
            {
                return _displayCommentSections;
            }
            // Stored and announced to bindings only; no code in this class reads it.
            set
            {
                if (_displayCommentSections != value)
                {
                    _displayCommentSections = value;
                    NotifyPropertyChanged("DisplayCommentSections");
                }
            }
        }

        #endregion

        public IEnumerable<ParameterEntry> Parameters
        {
            // The live row collection, which IsLast compares against.
            get { return _parameters; }
        }

        #region Event handling

        void OnEditorControlLoaded(object sender, RoutedEventArgs e)
        {
            // Gives focus to the control that has just loaded, unless it already has focus.
            if (sender is FrameworkElement fe && !fe.IsFocused)
                fe.Focus();
        }

        static string GetUserToolBoxPathName()
        {
            // Per-user favourites file in the app-data folder; SaveToolBoxContent writes it.
            return string.Format("{0}\\{1}", AppFolders.s_AppDataAbsFolder, "MC_CONFIGToolBox.def");
        }

        static string GetStdToolBoxPathName()
        {
            // Standard snippets file under the main assembly folder; it is only ever read.
            return string.Format("{0}\\{1}", AppFolders.s_MainAssemblyFolder, "XMLData\\MC_CONFIG\\MC_CONFIGToolBox.xml");
        }

        /// <summary>
        /// Returns the text of each Item under the root's Items element. A missing file or missing
        /// Items element gives an empty list, while malformed XML makes XElement.Load throw, and
        /// this method does not catch it.
        /// </summary>
        IEnumerable<string> LoadToolBoxContent(string pathName)
        {
            List<string> list = new List<string>();
            string filename = pathName;

            if (File.Exists(filename))
            {
                XElement doc = XElement.Load(filename);
                XElement items = doc.Element(_keyToolBoxItems);

                if (items != null)
                {
                    foreach (var item in items.Elements(_keyToolBoxItem))
                    {
                        list.Add(item.GetValueOrDefault(string.Empty));
                    }
                }
            }

            return list;
        }
        void SaveToolBoxContent()
        {
            // Rebuilds the file from scratch. With no favourites it still writes an empty Items
            // element, so the loader always finds the same shape.
            XElement doc = new XElement(_keyToolBox);

            if (_userComponents.Count > 0)
            {
                XElement[] items = new XElement[_userComponents.Count];

                int i = 0;
                // The cast assumes every user component is a ParameterToolBoxComponent, which
                // holds for everything this class adds.
                foreach (ParameterToolBoxComponent component in _userComponents)
                {
                    items[i] = new XElement(_keyToolBoxItem, component.Name);
                    ++i;
                }

                doc.Add(new XElement(_keyToolBoxItems, items));
            }
            else
            {
                doc.Add(new XElement(_keyToolBoxItems));
            }

            doc.Save(GetUserToolBoxPathName());
        }

        /// <summary>
        /// Loads user favourites first and standard snippets second, skipping blank entries and
        /// keeping duplicates. It runs only from the first ToolBoxContent access, so both lists
        /// stay empty until then.
        /// </summary>
        void LoadToolBoxContent()
        {
            foreach (var value in LoadToolBoxContent(GetUserToolBoxPathName()))
            {
                if (!string.IsNullOrWhiteSpace(value))
                {                    
                    var component = new ParameterToolBoxComponent(value, true);
                    _userComponents.Add(component);
                    _toolBoxListner.Components.Add(component);
                }
            }

            foreach (var value in LoadToolBoxContent(GetStdToolBoxPathName()))
            {
                if (!string.IsNullOrWhiteSpace(value))
                {                    
                    var component = new ParameterToolBoxComponent(value, false);
                    _stdComponents.Add(component);
                    _toolBoxListner.Components.Add(component);
                }
            }            
        }

        #endregion

        #region IToolBoxContentProvider Members

        public UIElement ToolBoxContent
        {
            get
            {
                // Created once and then cached. The item context menu comes from this control's
                // resources, and the settings button is hidden.
                if (_toolboxContent == null)
                {
                    _toolboxContent = new ToolBoxContentControl(null) { Categories = _categories, ToolBoxItemContextMenu = TryFindResource("ToolBoxItemContextMenu") as ContextMenu, ShowToolSettingsButton=false };
                    LoadToolBoxContent();
                }
                return _toolboxContent;
            }
        }

        #endregion

        /// <summary>
        /// Clears only the user favourites from the listener and the list, then saves an empty
        /// Items file. Standard snippets stay in place.
        /// </summary>
        public void ResetToolBox()
        {
            foreach (IToolBoxComponent component in _userComponents)
                _toolBoxListner.Components.Remove(component);

            _userComponents.Clear();
            SaveToolBoxContent();
        }

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            // Drops are ignored outside edit mode, but the base preview handling has already run.
            if (!IsEditing)
                return;

            try
            {
                string[] formats = e.Data.GetFormats();

                if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    string text = e.Data.GetData(DataFormats.Text) as string;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // The dropped text, such as a toolbox item's string, is handed to the
                        // context with Environment.NewLine appended.
                        _context.AddParameters(text + Environment.NewLine);
                    }

                    // Marked handled only when text data was present; other formats pass through
                    // untouched. Any exception in this block is swallowed.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rows without a parameter can never edit the comment or value columns, and can edit the
        /// rest only in edit mode. That IsEditing check sits inside the first block, so it applies
        /// only to such rows. Comment-section rows lock the name and value columns.
        /// </summary>
        void OnParameterBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            _isGridCellEditing = true;

            var entry = e.Row.Item as ParameterEntry;
            if (entry == null || !entry.IsValueEditable)
            {
                if (e.Column == __colComment || e.Column == __colValue || !IsEditing)
                    e.Cancel = true;
            }

            if (entry != null && entry.IsCommentSection && (e.Column == __colName || e.Column == __colValue))
                e.Cancel = true;
        }

        void OnGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Committing one cell commits the whole row, so the entry setters run and the row's
            // edit transaction closes. The guard stops the nested CellEditEnding from repeating
            // this.
            if (e.EditAction == DataGridEditAction.Commit && !_commiting)
            {
                _commiting = true;
                __grid.CommitEdit(DataGridEditingUnit.Row, true);
                _commiting = false;
            }

            _isGridCellEditing = false;
        }

        void OnGridContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // An open row edit is committed before the context menu appears, so menu commands see
            // the committed values.
            var grid = e.Source as DataGrid;

            if (grid != null)
            {
                // in case currently editing, we want commit
                grid.CommitEdit(DataGridEditingUnit.Row, true);
            }
        }

        void OnGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // allow Tab key (and shift tab) to tab through the grid cells
            switch (e.Key)
            {
                // Only acts while the current row is editing. The move is posted at Input priority
                // so the grid's own Tab handling runs first. The row container is then looked up
                // again, and focus goes to the neighbouring column in the same row.
                case Key.Tab:
                    {
                        var cci = __grid.CurrentCell;
                        var row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
                        if (row != null && row.IsEditing)
                        {
                            var back = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);

                            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                            {
                                row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
                                if (row != null)
                                {
                                    var prenster = row.FindVisualChildByType<System.Windows.Controls.Primitives.DataGridCellsPresenter>(true);
                                    if (prenster != null)
                                    {
                                        int indCurrent = __grid.Columns.IndexOf(cci.Column);
                                        int columnCount = __grid.Columns.Count;

                                        if (indCurrent >= 0)
                                        {
                                            int indTarget = back ? (indCurrent - 1) : (indCurrent + 1);

                                            // Tab stops at the row edges. Example: with 4 columns,
                                            // moving forward from index 3 targets 4, which is out
                                            // of range, so nothing happens; Shift+Tab from index 0
                                            // targets -1 and likewise stops.
                                            if (indTarget < 0 || indTarget >= columnCount)
                                                return;

                                            var presenter = prenster.ItemContainerGenerator.ContainerFromIndex(indTarget) as DataGridCell;

                                            if (presenter != null)
                                            {
                                                // Restores the original row as selected and current
                                                // before moving to the target cell, then reopens
                                                // editing if the row has left edit mode.
                                                __grid.SelectedItem = __grid.CurrentItem = cci.Item;

                                                __grid.CurrentCell = new DataGridCellInfo(presenter);
                                                presenter.Focus();

                                                if (!row.IsEditing)
                                                    __grid.BeginEdit();
                                            }
                                        }
                                    }
                                }
                            }));
                        }
                    }
                    break;
                // After the grid's own Enter handling, the selection and current cell are put back
                // on the same row and column.
                case Key.Return:
                    {
                        var cci = __grid.CurrentCell;
                        var row = __grid.ItemContainerGenerator.ContainerFromItem(cci.Item) as DataGridRow;
                        if (row != null && row.IsEditing)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                            {
                                __grid.SelectedItem = __grid.CurrentItem = cci.Item;
                                __grid.CurrentCell = new DataGridCellInfo(cci.Item, cci.Column);
                            }));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The menu item's DataContext is a modifier name. Walking up to the owning ContextMenu
        /// gives the row's entry, and setting ModifierName on it requests the parameter with that
        /// modifier.
        /// </summary>
        void OnModifierClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem item))
                return;

            var propValue = item.DataContext as string;
            if (!string.IsNullOrEmpty(propValue))
            {
                var menu = item.FindVisualParent<ContextMenu>(Int32.MaxValue);
                if (menu != null)
                {
                    var sel = menu.DataContext as ParameterEntry;
                    if (sel != null)
                    {
                        sel.ModifierName = propValue;
                    }
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// CallerMemberName supplies the property name when the caller gives none; the callers here
        /// pass it explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
