/*
 * Lets the user edit working copies of a page's property bindings, event action lists, user
 * variables and styles, and writes them back to the page editor's hosts only after OK passes its
 * checks. The constructor copies each host's data into observable collections and queues them for
 * one batch validation. It also wraps the validator so that variables edited here resolve before
 * they are committed. A nested ValidityStatusObserver listens to every copy, revalidates changed
 * items on the dispatcher and keeps aggregate validity flags and a modified flag. Each tab's list
 * gets its items source only when that tab is first selected, and the context-menu handlers change
 * an item's control and member while keeping variable entries linked to their bindings. OK clears
 * and rebuilds every host inside one undo group, and closing without OK asks before discarding
 * modified data.
 */
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.Themes;
using Pelrorix.Windows.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

#pragma warning disable 1591

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for BindingsWindow.xaml
    /// </summary>
    public partial class BindingsWindow : TWindow, INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// Fixed help topic key returned through IHelp, so every instance of this window opens the
        /// same help entry.
        /// </summary>
        public string HelpKeyword { get { return "HMI/HMI_Component_Reference"; } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when no argument is
        /// given; the calls in this class that pass an explicit string name the property
        /// themselves.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // INITIALIZATION

        private class MyValidator : ValidatorInEditorContextAggregate
        {
            private BindingsWindow _wnd;

            /// <summary>
            /// Wraps the validator passed to the window so that variables edited in this dialog,
            /// but not yet written to any host, are found during validation and in the member
            /// menus. Every other query goes to the parent through the base aggregate.
            /// </summary>
            public MyValidator(BindingsWindow wnd, IValidatorInEditorContext parent)
                : base(parent)
            {
                _wnd = wnd;
            }
            /// <summary>
            /// Maps a control name to the matching working variable list, or to null. The name is
            /// split into owner and control parts, and only names with no owner or with the current
            /// page as owner resolve. An empty control part, or one equal to the page host's
            /// content name ignoring case, selects the page host's list; otherwise the list whose
            /// target content name matches ignoring case is chosen. A name owned by another page
            /// returns null, which sends callers to the parent validator.
            /// </summary>
            private VarEntriesForUIElement GetVarList(string controlName)
            {
                string control;
                string owner;
                PageEditor pageEditor = PageEditor;
                MCSourceToFixedControlProperty.SplitControlName(controlName, out owner, out control);
                if (string.IsNullOrEmpty(owner) || owner == pageEditor.Page.Name)
                {
                    ContentHost pageHost = pageEditor.PageHost;
                    if (string.IsNullOrEmpty(control) || control.Equals(pageHost.ContentName, StringComparison.OrdinalIgnoreCase))
                    {
                        return _wnd._varLists.FirstOrDefault(vl => vl.Target == pageHost);
                    }
                    else
                    {
                        return _wnd._varLists.FirstOrDefault(vl => control.Equals(vl.Target.ContentName, StringComparison.OrdinalIgnoreCase));
                    }
                }
                else
                {
                    return null;
                }
            }
            /// <summary>
            /// Local working variables win, and the parent is asked only when the resolved list has
            /// no variable of that name. A variable added or renamed in this window therefore
            /// counts as existing before OK writes it to the host.
            /// </summary>
            public override bool HasControlVariable(string controlName, string variableName, out Jalvador.CommunicationsLibrary.EDPROG.VariableType valueType, List<string> errorReport)
            {
                if (HasLocallyDefinedVar(controlName, variableName, out valueType))
                {
                    return true;
                }
                else
                {
                    return base.HasControlVariable(controlName, variableName, out valueType, errorReport);
                }
            }

            public override bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly, out Jalvador.CommunicationsLibrary.EDPROG.VariableType valueType, out bool isVariable, List<string> errorReport)
            {
                // A match on a local variable reports isVariable as true whatever bindableOnly
                // says, because the local lists hold only variables.
                if (HasLocallyDefinedVar(controlName, propVarName, out valueType))
                {
                    isVariable = true;
                    return true;
                }
                else
                {
                    return base.HasControlPropertyOrVariable(controlName, propVarName, bindableOnly, out valueType, out isVariable, errorReport);
                }
            }

            /// <summary>
            /// Returns true when the resolved list holds a variable of this name, compared ignoring
            /// case, and sets valueType from that entry's type info. A missing entry or missing
            /// type info passes null to TypeToVariableType. When no list resolves, valueType is the
            /// enum's default value and the result is false.
            /// </summary>
            private bool HasLocallyDefinedVar(string controlName, string variableName, out Jalvador.CommunicationsLibrary.EDPROG.VariableType valueType)
            {
                var vars = GetVarList(controlName);
                if (vars != null)
                {
                    var varEntry = vars.Variables.FirstOrDefault(v => string.Equals(v.Name, variableName, StringComparison.OrdinalIgnoreCase));
                    valueType = HMIComponents.Editor.UserVariableBase.TypeToVariableType(varEntry == null || varEntry.TypeInfo == null ? null : varEntry.TypeInfo.Type);
                    return varEntry != null;
                }
                else
                {
                    valueType = default(Jalvador.CommunicationsLibrary.EDPROG.VariableType);
                    return false;
                }
            }

            /// <summary>
            /// When the control resolves to a working list, only that list's variables are
            /// returned, each as name, full type name and the caller's marker. The parent's
            /// enumeration is used only for controls outside these lists.
            /// ControlMemberContextMenu_Loaded passes "var" as the marker.
            /// </summary>
            public override IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker)
            {
                var vars = GetVarList(controlName);

                if (vars != null)
                {
                    return vars.Variables.Select(v => Tuple.Create(v.Name, v.TypeInfo.Type.FullName, marker));
                }

                return base.EnumVariablesOfControl(controlName, marker);
            }
        }

        /// <summary>
        /// Static, so the last selected tab survives closing and is applied the next time a window
        /// of this type opens in the same process. OnClosed stores it and the constructor applies
        /// it.
        /// </summary>
        static int _lastTabActive = BindingsWindow.TAB_BINDINGS;

        /// <summary>
        /// The order of steps matters. The validator wrapper must exist before AddHostData, because
        /// VarEntriesForUIElement reads Validator, and the style manager must exist because
        /// AddHostData calls GetOrCreate on it. The collections are sorted before the observer
        /// subscribes to them. The lists are registered for lazy loading only after
        /// InitializeComponent has created the named controls.
        /// </summary>
        public BindingsWindow(PageEditor editor, IValidatorInEditorContext validator)
        {
            Title = string.Format(Properties.Localizable.TitleBindingsEditorX, editor.Page.Name);
            DataContext = this;
            // DataValid stays Validating until the batch scheduled below reports back through
            // OnItemsValidationAccomplished.
            DataValid = DataValidity.Validating;
            _tooltipFieldError = new SharedLibrary.ErrorTooltip();
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }
            _validator = new MyValidator(this, validator);
            // Attaching the wrapper to the window lets ValidatorHelper.GetValidator return it;
            // ControlMemberContextMenu_Loaded asks for it from a context menu.
            ValidatorHelper.SetValidator(this, _validator);
            if (editor == null)
            {
                throw new ArgumentNullException("editor");
            }

            // Collects every binding, action list and variable created below so they are validated
            // together in one batch, whose completion callback sets DataValid.
            var collection = new AsyncValidationHelper.BatchValidation(_validator, OnItemsValidationAccomplished);

            _editor = editor;
            _stylesRoot = new StyleManagerControl.StyleManager(_editor);

            // Control hosts are gathered first and the page host last. That order is not kept,
            // because the three lists are sorted right after.
            foreach (ControlHost host in _editor.EditorControl.Hosts)
                AddHostData(host, collection);

            AddHostData(_editor.PageHost, collection);

            // Scheduled only after all hosts were added, so the batch covers the complete set.
            AsyncValidationHelper.ScheduleValidation(collection);

            // Sorts by control name and then by member name. The null-conditional access tolerates
            // null items, and string.Compare orders a null name before any string. Only this
            // initial content is sorted; items added later, such as those from the New button, go
            // to the end.
            _propertyBindings.Sort((x, y) =>
            {
                var x1 = string.Compare(x?.UIControl, y?.UIControl);
                if (x1 != 0)
                    return x1;
                return string.Compare(x?.UIMember, y?.UIMember);
            });
            _eventActions.Sort((x, y) =>
            {
                var x1 = string.Compare(x?.UIControl, y?.UIControl);
                if (x1 != 0)
                    return x1;
                return string.Compare(x?.UIMember, y?.UIMember);
            });
            // Variable lists are ordered by their host's content name only.
            _varLists.Sort((x, y) => string.Compare(x.Target.ContentName, y.Target.ContentName));

            // The styles tab gets its own sorted copy of the style groups, while StyleSrc returns
            // the unsorted groups themselves.
            var stylesList =
                new ObservableCollection<StyleManagerControl.StyleSet>(_stylesRoot.Groups.OrderBy(x => x.Target.ContentName));

            // Working copy of the refresh period; only ButtonOk_Click writes it back to the
            // editor.
            BindingsRefreshTime = editor.EditorControl.BindingRefreshPeriod;

            // Created after AddHostData and the sorting, so its constructor subscribes to every
            // item already present. Bindings and action lists added later are handled by its
            // collection-changed handlers.
            ValidityObserver = new ValidityStatusObserver(_propertyBindings, _eventActions, _varLists, _validator);

            _stylesRoot.DataChanged += OnStyleDataChanged;

            InitializeComponent();

            // The lists start with no ItemsSource. Each collection waits in this map until
            // OnTabSelectionChanged assigns it when the list's tab is selected.
            _contentLoadedFlag[__PropertyBindingsList] = _propertyBindings;
            _contentLoadedFlag[__EventBindingsList] = _eventActions;
            _contentLoadedFlag[__StyleList] = stylesList;
            _contentLoadedFlag[__VarsList] = _varLists;

            // Subscribed before the stored tab index is applied, so a tab change caused by that
            // assignment loads the restored tab's list.
            __tabbedView.SelectionChanged += OnTabSelectionChanged;
            __tabbedView.SelectedIndex = _lastTabActive;
        }

        /// <summary>
        /// Copies one host's data into the window's working collections. Each property with a
        /// binding becomes a PropertyDataBindingForUIElement, and each event with an action list
        /// becomes an EventActionListForUIElement. The host's variables become one
        /// VarEntriesForUIElement, which also adds the bindings of those variables to
        /// _propertyBindings. Each copy is appended to the validation batch under a content name.
        /// </summary>
        private void AddHostData(ContentHost host, AsyncValidationHelper.BatchValidation toValidate)
        {
            foreach (ContentHost.PropertyHost propertyHost in host.PropertyHosts)
            {
                if (propertyHost.Binding != null)
                {
                    var pdb = new PropertyDataBindingForUIElement(propertyHost.Binding, host.ContentName, propertyHost.Descriptor.Name);
                    _propertyBindings.Add(pdb);
                    toValidate.Append(pdb, pdb.UIControl);
                    // Marked valid as soon as it is created, so the observer, built later in the
                    // constructor, starts its aggregate flags from true for these items instead of
                    // from the unset value.
                    pdb.IsValid = true;
                }
            }

            foreach (ContentHost.EventHost eventHost in host.EventHosts)
            {
                if (eventHost.ActionList != null)
                {
                    var eal = new EventActionListForUIElement(eventHost.ActionList, eventHost.Host.ContentName, eventHost.Descriptor.Name);
                    _eventActions.Add(eal);
                    toValidate.Append(eal, host.ContentName);
                    eal.IsValid = true;
                }
            }

            // Building the list validates each variable once and adds a cloned binding to
            // _propertyBindings for each variable that has one. Hooking Modified keeps VarCount
            // notifications in step with the list.
            var varList = new VarEntriesForUIElement(host, this);
            varList.Modified += OnVarList_Modified;
            _varLists.Add(varList);
            foreach (VarEntriesForUIElement.VarEntryEx v in varList.Variables)
            {
                toValidate.Append(v, host.ContentName);
            }

            // Called for its effect on _stylesRoot; the returned group is not used here.
            _stylesRoot.GetOrCreate(host);
        }

        // ITEMS SOURCE MANAGEMENT
        private ObservableCollection<PropertyDataBindingForUIElement> _propertyBindings = new ObservableCollection<PropertyDataBindingForUIElement>();
        private ObservableCollection<VarEntriesForUIElement> _varLists = new ObservableCollection<VarEntriesForUIElement>();
        private ObservableCollection<EventActionListForUIElement> _eventActions = new ObservableCollection<EventActionListForUIElement>();

        /// <summary>
        /// Maps each list control to the collection it shows. Entries stay for the window's
        /// lifetime. Whether a list was already loaded is read from its ItemsSource being non-null,
        /// not from this map.
        /// </summary>
        private Dictionary<ItemsControl, IEnumerable> _contentLoadedFlag = new Dictionary<ItemsControl, IEnumerable>();

        /// <summary>
        /// Null for a control that was never registered.
        /// </summary>
        private IEnumerable GetItemsSource(ItemsControl target)
        {
            IEnumerable result;
            if (!_contentLoadedFlag.TryGetValue(target, out result))
                return null;
            return result;
        }

        /// <summary>
        /// These four properties expose the working collections for data binding, since the
        /// constructor makes the window its own DataContext.
        /// </summary>
        public IEnumerable BindingSrc { get { return _propertyBindings; } }
        public IEnumerable EventSrc { get { return _eventActions; } }
        public IEnumerable StyleSrc { get { return _stylesRoot.Groups; } }
        public IEnumerable VarSrc { get { return _varLists; } }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes in lists inside the tabs also
        /// bubble here. The handler always reads the tab control's own selection, and the
        /// ItemsSource null check makes repeated calls harmless.
        /// </summary>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes once the editor is disposed, and those raised while OnClosed tears
            // the window down.
            if (_editor.IsDisposed || _inOnClosed)
                return;

            TabItem tab = __tabbedView.SelectedItem as TabItem;
            if (tab != null)
            {
                ItemsControl list = null;
                // Takes the first registered list that is a logical descendant of the selected
                // tab; a tab containing no registered list loads nothing.
                foreach (ItemsControl candidate in _contentLoadedFlag.Keys)
                {
                    if (UIExtensions.IsLogicalDescendantOf(candidate, tab))
                    {
                        list = candidate;
                        break;
                    }
                }

                if (list != null)
                {
                    IEnumerable source = GetItemsSource(list);
                    if (list.ItemsSource == null)
                    {
                        // The source is assigned at Background priority, so the tab switch can
                        // render before a large list is populated. IsLoadingData stays true until
                        // then and is reset in finally even if the assignment throws.
                        IsLoadingData = true;
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    list.ItemsSource = source;
                                }
                                finally
                                {
                                    IsLoadingData = false;
                                }
                            }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the MyValidator wrapper, which is what VarEntriesForUIElement validates new
        /// entries against.
        /// </summary>
        private IValidatorInEditorContext Validator { get { return _validator; } }

        /// <summary>
        /// Watches the window's working bindings, action lists and variable lists, and keeps three
        /// aggregate validity flags plus DataModified. A property change on a binding or action
        /// list schedules one revalidation of that item on the dispatcher. Changes to an action
        /// collection or a variable list update the flags directly. Dispose removes the per-item
        /// subscriptions.
        /// </summary>
        public class ValidityStatusObserver : NotifyPropertyChangedBase, IDisposable
        {
            private ObservableCollection<PropertyDataBindingForUIElement> _propertyBindings;
            private ObservableCollection<EventActionListForUIElement> _eventActions;
            private ObservableCollection<VarEntriesForUIElement> _varLists;
            private IValidatorInEditorContext _validator;
            /// <summary>
            /// Pending revalidations, keyed by item. A further change to an item that already has a
            /// pending operation queues nothing new, so a burst of edits validates the item once.
            /// </summary>
            private Dictionary<ValidatableNode, System.Windows.Threading.DispatcherOperation> _scheduledValidations = new Dictionary<ValidatableNode, System.Windows.Threading.DispatcherOperation>();

            /// <summary>
            /// Items already present are subscribed here, and bindings and action lists added later
            /// are subscribed by the collection-changed handlers. _varLists gets no such handler,
            /// so only the variable lists present at construction are watched.
            /// </summary>
            public ValidityStatusObserver(ObservableCollection<PropertyDataBindingForUIElement> propertyBindings, ObservableCollection<EventActionListForUIElement> eventActions, ObservableCollection<VarEntriesForUIElement> varLists, IValidatorInEditorContext validator)
            {
                if (propertyBindings == null)
                    throw new ArgumentNullException("propertyBindings");
                _propertyBindings = propertyBindings;
                if (eventActions == null)
                    throw new ArgumentNullException("eventActions");
                _eventActions = eventActions;
                if (varLists == null)
                    throw new ArgumentNullException("varLists");
                _varLists = varLists;

                if (validator == null)
                    throw new ArgumentNullException("validator");
                _validator = validator;

                foreach (PropertyDataBindingForUIElement pb in _propertyBindings)
                {
                    SubscribePropertyBindingToNotifyChanged(pb, true);
                }

                foreach (EventActionListForUIElement eal in _eventActions)
                {
                    SubscribeEventsToNotifyChanged(eal, true);
                }

                foreach (VarEntriesForUIElement vl in _varLists)
                {
                    SubscribeVarListToNotifyChanged(vl, true);
                }

                // Add and Remove keep the per-item subscriptions in step. Other actions, such as
                // the Reset raised by Clear, change no subscription and only recompute the flag.
                _propertyBindings.CollectionChanged += (s, e) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                {
                                    foreach (PropertyDataBinding pb in e.NewItems)
                                    {
                                        SubscribePropertyBindingToNotifyChanged(pb, true);
                                    }
                                    break;
                                }
                            case NotifyCollectionChangedAction.Remove:
                                {
                                    foreach (PropertyDataBinding pb in e.OldItems)
                                    {
                                        SubscribePropertyBindingToNotifyChanged(pb, false);
                                    }
                                    break;
                                }
                        }
                        UpdatePropertyBindingsStatus();
                    };

                _eventActions.CollectionChanged += (s, e) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                {
                                    foreach (EventActionListForUIElement actions in e.NewItems)
                                    {
                                        SubscribeEventsToNotifyChanged(actions, true);
                                    }
                                    break;
                                }
                            case NotifyCollectionChangedAction.Remove:
                                {
                                    foreach (EventActionListForUIElement actions in e.OldItems)
                                    {
                                        SubscribeEventsToNotifyChanged(actions, false);
                                    }
                                    break;
                                }
                        }
                        UpdateEventHandlersStatus();
                    };

                // The fields start false, so a first computed value of true raises PropertyChanged
                // for the flag.
                UpdatePropertyBindingsStatus();
                UpdateEventHandlersStatus();
                UpdateVarsStatus();
            }

            /// <summary>
            /// Unsubscribes from every item and drops the collection references. The
            /// collection-changed lambdas stay attached, which is why the Update methods treat a
            /// null collection as a fixed result. For example, when OnClosed clears
            /// _propertyBindings after Dispose, the Reset reaches UpdatePropertyBindingsStatus with
            /// a null field, and it sets true without touching any item.
            /// </summary>
            public void Dispose()
            {
                if (_propertyBindings != null)
                {
                    foreach (PropertyDataBindingForUIElement pb in _propertyBindings)
                    {
                        SubscribePropertyBindingToNotifyChanged(pb, false);
                    }
                    _propertyBindings = null;
                }
                if (_eventActions != null)
                {
                    foreach (EventActionListForUIElement eal in _eventActions)
                    {
                        SubscribeEventsToNotifyChanged(eal, false);
                    }
                    _eventActions = null;
                }
                if (_varLists != null)
                {
                    foreach (VarEntriesForUIElement vl in _varLists)
                    {
                        SubscribeVarListToNotifyChanged(vl, false);
                    }
                    _varLists = null;
                }
            }

            /// <summary>
            /// Adding or removing an action inside a list updates the handler flag at once and
            /// marks the data modified, without scheduling a revalidation.
            /// </summary>
            private void ActionListItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var actList = sender as ObservableCollection<EventActionBase>;
                if (actList != null)
                {
                    UpdateEventHandlersStatus();
                    DataModified = true;
                }
            }

            /// <summary>
            /// Receives PropertyChanged and MCSourcePropertyChanged from bindings, and
            /// PropertyChanged and Action_PropertyChanged from action lists. The last of these
            /// reports the list, not the action, as sender.
            /// </summary>
            private void PropertyChangedOfBindingOrEvent(object sender, PropertyChangedEventArgs e)
            {
                if (_validator == null || _validator.PageEditor == null || _validator.PageEditor.IsDisposed)
                    return;
                // IsValid and the names starting with HasValid are written during validation
                // itself; ValidateNodeData sets the HasValid properties, for example. Reacting to
                // them would schedule another validation after each validation and would mark the
                // data modified although the user changed nothing.
                if (e.PropertyName != "IsValid" && !e.PropertyName.StartsWith("HasValid"))
                {
                    ValidatableNode vb = sender as ValidatableNode;
                    if (vb != null && !_scheduledValidations.Keys.Contains(vb))
                    {
                        ValidatableNode vb1 = vb;
                        // The item is captured in a local for the deferred delegate. The delegate
                        // validates against the wrapped validator, using the item's own control as
                        // context. It then removes the pending entry, so the next change schedules
                        // again, and recomputes the matching aggregate flag.
                        _scheduledValidations[vb] = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                            {
                                // Checked again when the dispatcher runs the operation, since the
                                // editor may be disposed in between.
                                if (_validator == null || _validator.PageEditor == null || _validator.PageEditor.IsDisposed)
                                    return;
                                PropertyDataBindingForUIElement pb = vb1 as PropertyDataBindingForUIElement;
                                if (pb != null)
                                {
                                    pb.ValidateAgainst(_validator, pb.UIControl);
                                    _scheduledValidations.Remove(vb1);
                                    UpdatePropertyBindingsStatus();
                                }
                                else
                                {
                                    EventActionListForUIElement al = vb1 as EventActionListForUIElement;
                                    if (al != null)
                                    {
                                        al.ValidateAgainst(_validator, al.UIControl);
                                        _scheduledValidations.Remove(vb1);
                                        UpdateEventHandlersStatus();
                                    }
                                }
                            }));
                    }
                    // Set for every change that is not a validation result, even when a
                    // revalidation for the item was already pending.
                    DataModified = true;
                }
            }

            /// <summary>
            /// Always removes both handlers first and adds them back only when subscribe is true.
            /// Calling it twice for the same binding therefore never doubles a handler, and the
            /// same method serves for unsubscribing. It takes the base type because the
            /// collection-changed handler casts new items to PropertyDataBinding.
            /// </summary>
            private void SubscribePropertyBindingToNotifyChanged(PropertyDataBinding pb, bool subscribe)
            {
                if (pb != null)
                {
                    pb.PropertyChanged -= PropertyChangedOfBindingOrEvent;
                    pb.MCSourcePropertyChanged -= PropertyChangedOfBindingOrEvent;
                    if (subscribe)
                    {
                        pb.PropertyChanged += PropertyChangedOfBindingOrEvent;
                        pb.MCSourcePropertyChanged += PropertyChangedOfBindingOrEvent;
                    }
                }
            }

            /// <summary>
            /// Same remove-then-add pattern for three things: the list's own changes, its actions'
            /// changes forwarded through Action_PropertyChanged, and additions or removals in its
            /// Actions collection.
            /// </summary>
            private void SubscribeEventsToNotifyChanged(EventActionListForUIElement al, bool subscribe)
            {
                if (al != null)
                {
                    al.PropertyChanged -= PropertyChangedOfBindingOrEvent;
                    al.Action_PropertyChanged -= PropertyChangedOfBindingOrEvent;
                    al.Actions.CollectionChanged -= ActionListItemCollectionChanged;
                    if (subscribe)
                    {
                        al.PropertyChanged += PropertyChangedOfBindingOrEvent;
                        al.Action_PropertyChanged += PropertyChangedOfBindingOrEvent;
                        al.Actions.CollectionChanged += ActionListItemCollectionChanged;
                    }
                }
            }

            /// <summary>
            /// Variable lists report only Modified, so that is the only event watched.
            /// </summary>
            private void SubscribeVarListToNotifyChanged(VarEntriesForUIElement vl, bool subscribe)
            {
                if (vl != null)
                {
                    vl.Modified -= VarListModified;
                    if (subscribe)
                    {
                        vl.Modified += VarListModified;
                    }
                }
            }

            /// <summary>
            /// Variable lists are not revalidated here; the flag reads each entry's IsValid as it
            /// stands.
            /// </summary>
            private void VarListModified(object obj, EventArgs args)
            {
                UpdateVarsStatus();
                DataModified = true;
            }

            /// <summary>
            /// True after Dispose, or when every binding is valid. All returns true on an empty
            /// collection, so a window with no bindings counts as valid.
            /// </summary>
            private void UpdatePropertyBindingsStatus()
            {
                AllPropertyBindingsValid = _propertyBindings == null ||
                    _propertyBindings.All(b => b.IsValid);
            }

            /// <summary>
            /// Reads the IsValid of each action inside every list; the lists' own IsValid is not
            /// consulted. No lists, or lists without actions, count as valid.
            /// </summary>
            private void UpdateEventHandlersStatus()
            {
                AllEventHandlersValid = _eventActions == null || _eventActions.All(el => el.Actions.All(a => a.IsValid));
            }

            /// <summary>
            /// This flag has the opposite sense to the other two: it is true when at least one
            /// variable in any list is invalid, and false after Dispose or when there are no
            /// variables.
            /// </summary>
            private void UpdateVarsStatus()
            {
                AnyVarIsInvalid = _varLists != null && _varLists.Any(vl => vl.Variables.Any(v => !v.IsValid));
            }

            /// <summary>
            /// The backing fields start false, so each public flag is false until the constructor
            /// first computes it.
            /// </summary>
            private bool _allPropertyBindingsValid = false;
            public bool AllPropertyBindingsValid
            {
                get { return _allPropertyBindingsValid; }
                private set
                {
                    if (_allPropertyBindingsValid != value)
                    {
                        _allPropertyBindingsValid = value;
                        NotifyPropertyChanged("AllPropertyBindingsValid");
                    }
                }
            }

            private bool _allEventHandlersValid = false;
            public bool AllEventHandlersValid
            {
                get { return _allEventHandlersValid; }
                private set
                {
                    if (_allEventHandlersValid != value)
                    {
                        _allEventHandlersValid = value;
                        NotifyPropertyChanged("AllEventHandlersValid");
                    }
                }
            }

            private bool _anyVarIsInvalid = false;
            public bool AnyVarIsInvalid
            {
                get { return _anyVarIsInvalid; }
                private set
                {
                    if (_anyVarIsInvalid != value)
                    {
                        _anyVarIsInvalid = value;
                        NotifyPropertyChanged("AnyVarIsInvalid");
                    }
                }
            }

            /// <summary>
            /// Becomes true on the first tracked change and is never reset by this class. OnClosing
            /// reads it to decide whether to ask before discarding.
            /// </summary>
            private bool _dataModified = false;
            public bool DataModified
            {
                get { return _dataModified; }
                private set
                {
                    if (_dataModified != value)
                    {
                        _dataModified = value;
                        NotifyPropertyChanged("DataModified");
                    }
                }
            }
        }

        /// <summary>
        /// Called by the batch validation when it finishes. DataValid is a dependency property,
        /// which may be set only on the window's thread, so the update is posted through the
        /// window's Dispatcher.
        /// </summary>
        private void OnItemsValidationAccomplished(IEnumerable<ValidatableNode> items, bool allValid)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataValid = allValid ? DataValidity.Valid : DataValidity.Invalid;
                }));
        }

        /// <summary>
        /// Adding or removing styles changes the total but modifying one does not, so only actions
        /// other than StyleModified raise StyleCount.
        /// </summary>
        private void OnStyleDataChanged(StyleManagerControl.StyleManager.StyleChangeAction action, StyleManagerControl.StyleItem item)
        {
            if (action != StyleManagerControl.StyleManager.StyleChangeAction.StyleModified)
            {
                NotifyPropertyChanged("StyleCount");
            }
        }

        /// <summary>
        /// Summed over every style group on each read; nothing is cached.
        /// </summary>
        public int StyleCount
        {
            get
            {
                int count = 0;
                foreach (StyleManagerControl.StyleSet ss in _stylesRoot.Groups)
                {
                    count += ss.StyleCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Raised for any change a variable list reports, even one that keeps the count, such as a
        /// rename.
        /// </summary>
        private void OnVarList_Modified(object sender, EventArgs e)
        {
            NotifyPropertyChanged("VarCount");
        }

        /// <summary>
        /// Sum of VarsCount over every working variable list, computed on each read.
        /// </summary>
        public int VarCount
        {
            get
            {
                int count = 0;
                foreach (VarEntriesForUIElement vl in _varLists)
                {
                    count += vl.VarsCount;
                }
                return count;
            }
        }

        /// <summary>
        /// Working copy of one host's user variables. Entries are created through AddVariable; the
        /// VarEntryEx constructor appends the entry to _variables and raises Modified, and
        /// RemoveFromList takes it out again. Modified is also raised when an entry reports one of
        /// the property names that OnVarEntry_PropertyChanged checks for.
        /// </summary>
        public class VarEntriesForUIElement
        {
            /// <summary>
            /// For a variable with a binding, a cloned binding, wrapped with the host's content
            /// name and the variable's name, goes into the window's _propertyBindings and is handed
            /// to the entry. Variable bindings therefore appear and validate alongside property
            /// bindings. Each new entry is validated once, right away.
            /// </summary>
            public VarEntriesForUIElement(ContentHost host, BindingsWindow wnd)
            {
                _wnd = wnd;
                Target = host;
                var validator = wnd.Validator;
                foreach (UserVariable v in host.Variables)
                {
                    PropertyDataBindingForUIElement pdb = null;
                    if (v.Binding != null)
                    {
                        pdb = new PropertyDataBindingForUIElement(
                            v.Binding.Clone(),
                            host.ContentName,
                            v.Name
                            );
                        wnd._propertyBindings.Add(pdb);
                    }
                    // AddVariable looks the type up by full name, so a type missing from
                    // SupportedTypes leaves the entry with null type info.
                    AddVariable(v.Name, v.Type.FullName, v.Value, pdb, v.ActionList, validator).ValidateAgainst(validator, host.ContentName);
                }
            }

            private BindingsWindow _wnd;
            public ContentHost Target
            {
                get;
                private set;
            }
            /// <summary>
            /// Exposed only as IEnumerable, so outside code adds and removes entries only through
            /// AddVariable and RemoveFromList.
            /// </summary>
            ObservableCollection<VarEntryEx> _variables = new ObservableCollection<VarEntryEx>();
            public IEnumerable<VarEntryEx> Variables
            {
                get
                {
                    return _variables;
                }
            }
            public int VarsCount
            {
                get
                {
                    return _variables.Count;
                }
            }

            /// <summary>
            /// A variable entry that knows its owning list and keeps the window's _propertyBindings
            /// in step with its Binding. As IControlAndMember it reports the owner's host as the
            /// control and its own name as the member. Both setters throw, because these values are
            /// fixed by the owner and the name.
            /// </summary>
            public class VarEntryEx : VarEntry, IControlAndMember
            {
                public VarEntriesForUIElement Owner
                {
                    get;
                    private set;
                }
                /// <summary>
                /// When AllowGlobalListUpdate is true, replacing the binding removes the old one
                /// from the window's list. The new one is added only if it is a
                /// PropertyDataBindingForUIElement; a binding of another type is stored but not
                /// listed. Assigning the instance already held does nothing.
                /// </summary>
                public override PropertyDataBinding Binding
                {
                    get
                    {
                        return base.Binding;
                    }

                    set
                    {
                        var oldValue = base.Binding;

                        if (oldValue != value)
                        {
                            if (AllowGlobalListUpdate && oldValue != null)
                            {
                                var oldPdb = oldValue as PropertyDataBindingForUIElement;
                                Owner._wnd._propertyBindings.Remove(oldPdb);
                            }       
                            base.Binding = value;
                            if (AllowGlobalListUpdate && value != null)
                            {
                                var newPdb = value as PropertyDataBindingForUIElement;
                                if (newPdb != null)
                                {
                                    Owner._wnd._propertyBindings.Add(newPdb);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Cleared briefly by AttachToOrDetachFromVarEntryIfNeeded, whose callers manage
                /// the global list themselves, so the Binding setter must not add or remove a
                /// second time.
                /// </summary>
                public bool AllowGlobalListUpdate = true;

                /// <summary>
                /// Registers the entry with its owner: it hooks the owner's property filter,
                /// appends itself to the owner's list and raises Modified. AddVariable needs no
                /// further step.
                /// </summary>
                public VarEntryEx(string name, UserVariableBase.SupportedTypeInfo typeInfo, object value, PropertyDataBinding binding, EventActionList actionList, VarEntriesForUIElement owner, IValidatorInEditorContext validator) : base(name, typeInfo, value, binding, actionList, owner.Target.ContentName, validator)
                {
                    Owner = owner;
                    PropertyChanged += owner.OnVarEntry_PropertyChanged;
                    owner._variables.Add(this);
                    owner.RaiseModified();
                }

                public void RemoveFromList()
                {
                    VarEntriesForUIElement oldOwner = Owner;
                    // Owner is cleared before the entry detaches from it, so a second call finds
                    // no owner and does nothing.
                    Owner = null;
                    if (oldOwner != null)
                    {
                        PropertyChanged -= oldOwner.OnVarEntry_PropertyChanged;
                        oldOwner._variables.Remove(this);
                        oldOwner.RaiseModified();
                    }
                }

                // IControlAndMember implementation
                public string UIControl 
                { 
                    // The control is always the owning list's host; the member is always the
                    // entry's name.
                    get 
                    { 
                        return Owner.Target.ContentName;
                    } 
                    set 
                    { 
                        throw new NotSupportedException();
                    } 
                }
                public string UIMember 
                { 
                    get 
                    { 
                        return Name;
                    } 
                    set 
                    { 
                        throw new NotSupportedException();
                    } 
                }
            }

            /// <summary>
            /// Looks the type name up among the supported types ignoring case, then creates the
            /// entry, which registers itself with this list. The entry is returned so callers can
            /// validate it at once. An unknown type name yields null type info.
            /// </summary>
            public VarEntryEx AddVariable(string varName, string typeName, object value, PropertyDataBinding binding, EventActionList actionList, IValidatorInEditorContext validator)
            {
                var tinfo = UserVariableBase.SupportedTypes.FirstOrDefault(ti => ti.Type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase));
                return new VarEntryEx(varName, tinfo, value, binding, actionList, this, validator);
            }

            /// <summary>
            /// Returns an error text for the entry at index, or null when the name is acceptable.
            /// Empty or blank names are rejected first, then names with invalid characters; after
            /// that every other entry is compared ignoring case. Example: with "Speed" at index 0
            /// and "speed" at index 1, checking index 1 hits entry 0, and checking index 0 hits
            /// entry 1, so both get the already-present message.
            /// </summary>
            private string CheckVariableName(int index, string name)
            {
                string result = null;
                // CheckNames calls this only for existing entries, so the list is never empty
                // there; an empty list would return null.
                if (_variables.Count > 0)
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return string.Format(Properties.Localizable.ErrNameCannotBeEmpty);
                    }
                    if (Jalvador.HMIComponents.Editor.UserVariableBase.HasNameInvalidCharacters(name))
                    {
                        return string.Format(Properties.Localizable.ErrNameContainsInvalidSymbols);
                    }
                    int i = 0;
                    foreach (VarEntryEx v in _variables)
                    {
                        if (i != index && string.Compare(v.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            result = Properties.Localizable.StrNameIsAlreadyPresent;
                            break;
                        }
                        i++;
                    }
                }
                return result;
            }

            /// <summary>
            /// Rechecks every entry rather than only the edited one, because renaming one entry can
            /// create or end a duplicate with another. Each result is stored with SetErrorInName,
            /// null included, so an entry whose conflict is gone receives null.
            /// </summary>
            public void CheckNames()
            {
                for (int i = 0; i < _variables.Count; ++i)
                {
                    var v = _variables[i];
                    v.SetErrorInName(CheckVariableName(i, v.Name));
                }
            }

            /// <summary>
            /// Only these property names count as a change to the list. Other notifications from an
            /// entry, such as IsValid, raise nothing.
            /// </summary>
            private void OnVarEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Name":
                    case "TypeInfo":
                    case "Value":
                    case "HasErrorInValue":
                    case "HasErrorInName":
                    case "Binding":
                    case "ActionList":
                        {
                            RaiseModified();
                            break;
                        }
                }
            }

            public event EventHandler Modified;

            private void RaiseModified()
            {
                // Copied to a local before the null check, so an unsubscribe between the check and
                // the call cannot leave a null delegate to invoke.
                var modified = Modified;
                if (modified != null)
                {
                    modified(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Format for generated variable names; ButtonCreateVar_Click fills in a counter that
        /// starts at 1.
        /// </summary>
        const string DefaultVarName0 = "var{0}";

        /// <summary>
        /// A property binding paired with the control and member it targets, plus flags telling
        /// whether each name was found at the last validation. The control and member live here,
        /// not in the base binding, so they can be edited and checked before OK writes a binding to
        /// a host.
        /// </summary>
        public class PropertyDataBindingForUIElement : PropertyDataBinding, IControlAndMemberValidation
        {
            private string _uiControl;
            private bool _hasValidUIControl;
            public string UIControl
            {
                get { return _uiControl; }
                set
                {
                    if (_uiControl != value)
                    {
                        _uiControl = value;
                        NotifyPropertyChanged("UIControl");
                    }
                }
            }
            public bool HasValidUIControl
            {
                get { return _hasValidUIControl; }
                set
                {
                    if (_hasValidUIControl != value)
                    {
                        _hasValidUIControl = value;
                        NotifyPropertyChanged("HasValidUIControl");
                    }
                }
            }

            private string _uiMember;
            private bool _hasValidUIMember;
            public string UIMember
            {
                get { return _uiMember; }
                set
                {
                    if (_uiMember != value)
                    {
                        _uiMember = value;
                        NotifyPropertyChanged("UIMember");
                    }
                }
            }
            public bool HasValidUIMember
            {
                get { return _hasValidUIMember; }
                set
                {
                    if (_hasValidUIMember != value)
                    {
                        _hasValidUIMember = value;
                        NotifyPropertyChanged("HasValidUIMember");
                    }
                }
            }

            /// <summary>
            /// The getter caps the stored mode at AllowedMode using the enum order, so a stored
            /// mode at or above AllowedMode reads as AllowedMode. The setter stores the raw value
            /// in the base field and notifies only when the capped value changes. Raising a mode
            /// past the allowed limit therefore raises no notification.
            /// </summary>
            public override HMIBindingMode Mode
            {
                get
                {
                    var m = base.Mode;
                    if (m >= AllowedMode)
                    {
                        return AllowedMode;
                    }
                    else
                    {
                        return m;
                    }
                }
                set
                {
                    var old = Mode;
                    _mode = value;
                    if (Mode != old)
                    {
                        NotifyPropertyChanged("Mode");
                    }
                }
            }

            /// <summary>
            /// The member is checked only when the control exists, and it must be a bindable
            /// property or variable of that control. Both flags are set before the base validation
            /// runs, and the item is valid only if all three checks succeed. Failures are reported
            /// into _error.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                HasValidUIControl = validator.HasControl(UIControl, _error);
                HasValidUIMember = HasValidUIControl && validator.HasControlPropertyOrVariable(UIControl, UIMember, true, out VariableType _, out bool _, _error);
                return base.ValidateNodeData(validator, contextControlName, location) && HasValidUIControl && HasValidUIMember;
            }
            /// <summary>
            /// Builds the copy from an existing binding, keeping its mode, allowed mode, write
            /// event and refresh time, and taking a clone of its source.
            /// </summary>
            public PropertyDataBindingForUIElement(PropertyDataBinding binding, string ownerName, string memberName) : base(
                binding.MCSource.Clone(), binding.Mode, binding.AllowedMode, binding.WriteEvent, binding.RefreshTime)
            {
                _uiControl = ownerName;
                _uiMember = memberName;
            }

            /// <summary>
            /// Blank binding for the New button. It has no source, read-only mode and allowed mode,
            /// write event "LostFocus" and refresh time 0, and no control or member yet.
            /// </summary>
            public PropertyDataBindingForUIElement() : base(null, HMIBindingMode.ReadOnly, HMIBindingMode.ReadOnly, "LostFocus", 0)
            {
            }
        }

        /// <summary>
        /// An action list paired with the control and event it handles. It forwards the
        /// PropertyChanged of each contained action as Action_PropertyChanged, with itself as
        /// sender, so the validity observer revalidates the whole list when any action changes.
        /// </summary>
        public class EventActionListForUIElement : EventActionList, IControlAndMemberValidation
        {
            /// <summary>
            /// Backs NamedOwner with an INamed whose Name always reads the current UIControl.
            /// </summary>
            private NamedOwnerProxy _namedOwnerProxy;

            private class NamedOwnerProxy : BaseLib.INamed
            {
                private EventActionListForUIElement _src;
                public NamedOwnerProxy(EventActionListForUIElement src)
                {
                    _src = src;
                }

                public string Name
                {
                    get 
                    { 
                        return _src.UIControl; 
                    }
                }
            }

            public EventActionListForUIElement(EventActionList original, string uiControl, string uiMember)
            {
                // Subscribing before copying means each cloned action passes through
                // OnActions_CollectionChanged and has its PropertyChanged hooked.
                Actions.CollectionChanged += OnActions_CollectionChanged;
                // The actions, the timeout and the continue flag are copied only from a non-null
                // original, together with the names; the New button passes null for all three
                // arguments.
                if (original != null)
                {
                    foreach (EventActionBase ea in original.Actions)
                    {
                        Actions.Add(ea.Clone());
                    }
                    _uiControl = uiControl;
                    _uiMember = uiMember;
                    ExtraExecTimeout = original.ExtraExecTimeout;
                    ContinueOnExecuteError = original.ContinueOnExecuteError;
                    _namedOwnerProxy = new NamedOwnerProxy(this);
                }
            }

            private void OnActions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                var actionList = sender as ObservableCollection<EventActionBase>;

                if (actionList != null)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            {
                                foreach (object action in e.NewItems)
                                {
                                    var eab = action as EventActionBase;
                                    if (eab != null)
                                    {
                                        // Removing before adding guards against hooking the same
                                        // action twice.
                                        eab.PropertyChanged -= OnAction_PropertyChanged;
                                        eab.PropertyChanged += OnAction_PropertyChanged;
                                    }
                                }
                                break;
                            }
                        case NotifyCollectionChangedAction.Remove:
                            {
                                foreach (object action in e.OldItems)
                                {
                                    var eab = action as EventActionBase;
                                    if (eab != null)
                                    {
                                        eab.PropertyChanged -= OnAction_PropertyChanged;
                                    }
                                }
                                break;
                            }
                    }
                }
            }

            /// <summary>
            /// Re-raises the event with the list as sender instead of the action, so listeners
            /// treat the list as the changed item.
            /// </summary>
            private void OnAction_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var discendantEvent = Action_PropertyChanged;
                if (discendantEvent != null)
                {
                    discendantEvent(this, e);
                }
            }

            public event PropertyChangedEventHandler Action_PropertyChanged;

            private string _uiControl;

            public string UIControl
            {
                get { return _uiControl; }
                set
                {
                    if (_uiControl != value)
                    {
                        _uiControl = value;
                        NotifyPropertyChanged("UIControl");
                    }
                }
            }
            private bool _hasValidUIControl;
            public bool HasValidUIControl
            {
                get { return _hasValidUIControl; }
                set
                {
                    if (_hasValidUIControl != value)
                    {
                        _hasValidUIControl = value;
                        NotifyPropertyChanged("HasValidUIControl");
                    }
                }
            }

            private string _uiMember;

            public string UIMember
            {
                get { return _uiMember; }
                set
                {
                    if (_uiMember != value)
                    {
                        _uiMember = value;
                        NotifyPropertyChanged("UIMember");
                    }
                }
            }
            private bool _hasValidUIMember;
            public bool HasValidUIMember
            {
                get { return _hasValidUIMember; }
                set
                {
                    if (_hasValidUIMember != value)
                    {
                        _hasValidUIMember = value;
                        NotifyPropertyChanged("HasValidUIMember");
                    }
                }
            }
            public BaseLib.INamed NamedOwner
            {
                get { return _namedOwnerProxy; }
            }

            /// <summary>
            /// Same pattern as for bindings, except that the member must be an event of the
            /// control.
            /// </summary>
            public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
            {
                HasValidUIControl = validator.HasControl(UIControl, _error);
                HasValidUIMember = HasValidUIControl && validator.HasControlEvent(UIControl, UIMember, _error);
                return base.ValidateNodeData(validator, contextControlName, location) && HasValidUIControl && HasValidUIMember;
            }
        }

        // END INITIALIZATION

        public ValidityStatusObserver ValidityObserver
		{
			// A new observer raises a notification, so bindings to its flags switch to the new
			// instance.
			get { return _validityObserver; }
			set 
			{
				if (value != _validityObserver)
				{
					_validityObserver = value; 
					NotifyPropertyChanged("ValidityObserver");	
				}
			}
		}

        /// <summary>
        /// Brings an invalid item to the user's attention. It selects the item's tab, selects the
        /// item, scrolls the list into view, focuses it, and then shows the error tooltip below the
        /// item's row container. No tooltip appears when that container has not been generated.
        /// </summary>
        private void ErrorOnItem(object item, TabItem tab, Selector view, string errorMessage)
        {
            __tabbedView.SelectedItem = tab;
            view.SelectedItem = item;
            view.BringIntoView();
            view.Focus();
            UIElement container = (UIElement)view.ItemContainerGenerator.ContainerFromItem(item);
            if (container != null)
            {
                _tooltipFieldError.Show(container, errorMessage, false, true, 0, PlacementMode.Bottom);
            }
        }

        /// <summary>
        /// Strips a host of everything this window edits: property bindings, variable bindings and
        /// actions, the variables themselves, and event action lists. ButtonOk_Click then writes
        /// the working copies back.
        /// </summary>
        private void ClearBindingsAndActions(ContentHost host)
        {
            foreach (ContentHost.PropertyHost propertyHost in host.PropertyHosts)
            {
                propertyHost.Binding = null;
            }
            foreach (UserVariable variable in host.Variables)
            {
                variable.Binding = null;
                variable.ActionList = null;
            }
            // Variable bindings and actions are cleared on the old objects before the collection
            // itself is dropped.
            host.Variables = null;
            foreach (ContentHost.EventHost eventHost in host.EventHosts)
            {
                eventHost.ActionList = null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first problem: property bindings, event
        /// action lists, a positive refresh time when any binding exists, then each list's
        /// variables. Only when all pass are the hosts rebuilt inside one undo group and
        /// DialogResult set.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = null;

            // CheckAllValid returns an invalid item, or null when none is found, together with an
            // optional message; an empty message is replaced by a generic one.
            PropertyDataBindingForUIElement invalidBinding = this.CheckAllValid<PropertyDataBindingForUIElement>(_propertyBindings, true, out errorMessage);
            if (invalidBinding != null)
            {
                string message = !string.IsNullOrEmpty(errorMessage) ? errorMessage : Properties.Localizable.MsgInvalidOrIncompleteData;
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                    Properties.Localizable.TitleInvalidBindings, Properties.Localizable.MsgInvalidBindings, true);
                ErrorOnItem(invalidBinding, __tabBindings, __PropertyBindingsList, message);
                return;
            }

            EventActionList invalidActions = this.CheckAllValid<EventActionListForUIElement>(_eventActions, true, out errorMessage);
            if (invalidActions != null)
            {
                string message = !string.IsNullOrEmpty(errorMessage) ? errorMessage : Properties.Localizable.MsgInvalidOrIncompleteData;
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                    Properties.Localizable.TitleInvalidActions, Properties.Localizable.MsgInvalidActions, true);
                ErrorOnItem(invalidActions, __tabActions, __EventBindingsList, message);
                return;
            }

            // _propertyBindings also holds variable bindings, so a variable binding alone also
            // requires a refresh time above zero.
            if (_propertyBindings.Count > 0 && BindingsRefreshTime <= 0)
            {
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                    Properties.Localizable.MsgInvalidValue, Properties.Localizable.MsgRefreshTimeGreaterThanZero, true);
                __RefreshTimeValue.SelectAll();
                __RefreshTimeValue.Focus();
                _tooltipFieldError.Show(__RefreshTimeValue, Properties.Localizable.MsgInvalidValue, false, true, 0, PlacementMode.Bottom);
                return;
            }

            foreach (VarEntriesForUIElement varList in _varLists)
            {
                VarEntriesForUIElement.VarEntryEx invalidVar = this.CheckAllValid<VarEntriesForUIElement.VarEntryEx>(varList.Variables, true, out errorMessage);
                if (invalidVar != null)
                {
                    string message = !string.IsNullOrEmpty(errorMessage) ? errorMessage : Properties.Localizable.MsgInvalidOrIncompleteData;
                    SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                        Properties.Localizable.StrInvalidCustomProperties, message, true);
                    // Variables are shown grouped by list, so the owning list, not the entry, is
                    // selected on the variables tab.
                    ErrorOnItem(invalidVar.Owner, __tabVars, __VarsList, message);
                    return;
                }
            }

            // Records whether the group was opened, so finally closes it only in that case. Every
            // exit after this point closes it, including the return taken when styles fail.
            bool undoGroupOpened = false;
            try
            {
                undoGroupOpened = _editor.EditorControl.OpenUndoGroup(Properties.Localizable.StrModifyPropertyBindingsAndEventActions);

                // From here on the observer no longer tracks the working items, and DataModified
                // keeps the value it has.
                if (_validityObserver != null)
                {
                    _validityObserver.Dispose();
                }

                // Every host is cleared first and then rebuilt from the working collections, so
                // anything deleted in the window disappears from the hosts.
                foreach (ControlHost controlHost in _editor.EditorControl.Hosts)
                {
                    ClearBindingsAndActions(controlHost);
                }
                ClearBindingsAndActions(_editor.PageHost);

                foreach (VarEntriesForUIElement varList in _varLists)
                {
                    ContentHost target = varList.Target;
                    // New UserVariable objects are built from each entry, each with a fresh
                    // PropertyDataBinding copy of the entry's binding and the entry's action list.
                    target.Variables = varList.Variables.Select(v => new UserVariable(target, v.Name, v.TypeInfo.Type.FullName, v.Value)
                    {
                        Binding = v.Binding != null ? new PropertyDataBinding(v.Binding) : null,
                        ActionList = v.ActionList
                    });
                }

                // Each binding is matched to a host by content name and to a property by exact
                // descriptor name. A binding whose host or property is not found is skipped
                // without a message.
                foreach (PropertyDataBindingForUIElement pb in _propertyBindings)
                {
                    ContentHost host = _editor.EditorControl.FindHostByContentName(pb.UIControl);
                    if (host != null)
                    {
                        ContentHost.PropertyHost propertyHost = host.PropertyHosts.FirstOrDefault(x => x.Descriptor.Name == pb.UIMember);
                        if (propertyHost != null)
                        {
                            propertyHost.Binding = new PropertyDataBinding(pb);
                        }
                    }
                }

                foreach (EventActionListForUIElement ea in _eventActions)
                {
                    ContentHost host = _editor.EditorControl.FindHostByContentName(ea.UIControl);
                    if (host != null)
                    {
                        ContentHost.EventHost eventHost = host.EventHosts.FirstOrDefault(x => x.Descriptor.Name == ea.UIMember);
                        if (eventHost != null)
                        {
                            // The event host receives a clone of the working list.
                            eventHost.ActionList = ea.Clone();
                        }
                    }
                }

                // Written before the styles, so it is already applied when the style step cancels.
                _editor.EditorControl.BindingRefreshPeriod = BindingsRefreshTime;

                // Styles are applied last. If ApplyToTargets cancels, its message is shown and the
                // method returns inside the try. The undo group still closes, but DialogResult
                // stays unset and the window remains open.
                var styleArgs = new StyleManagerControl.StyleManager.CancelEventArgsWithMessage();
                _stylesRoot.ApplyToTargets(styleArgs);
                if (styleArgs.Cancel)
                {
                    SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                        Properties.Localizable.StrInvalidName, styleArgs.Message, true);
                    return;
                }
            }
            finally
            {
                if (undoGroupOpened)
                {
                    _editor.EditorControl.CloseUndoGroup();
                }
            }

            // Setting DialogResult closes the dialog; OnClosing then sees true and skips the
            // discard question.
            DialogResult = true;
        }

        /// <summary>
        /// Bindings and EventActions expose the working copies, including edits not yet applied.
        /// </summary>
        public IEnumerable<PropertyDataBinding> Bindings
        {
            get
            {
                return _propertyBindings;
            }
        }
        public IEnumerable<EventActionList> EventActions
        {
            get
            {
                return _eventActions;
            }
        }

        /// <summary>
        /// Removes the row's binding. If that binding also belonged to a variable entry, the
        /// entry's binding is cleared without the entry trying to remove it from the list a second
        /// time.
        /// </summary>
        private void DeleteBinding_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button != null)
            {
                PropertyDataBindingForUIElement binding = button.DataContext as PropertyDataBindingForUIElement;
                if (binding != null)
                {
                    if (_propertyBindings.Contains(binding))
                    {
                        _propertyBindings.Remove(binding);
                    }
                    DetachFromVarEntryIfNeeded(binding);
                }
            }
        }

        /// <summary>
        /// Removal alone is enough, because the observer's collection handler unsubscribes the list
        /// and recomputes the flag.
        /// </summary>
        private void DeleteEventActionList_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button != null)
            {
                EventActionListForUIElement eventActionList = button.DataContext as EventActionListForUIElement;
                if (eventActionList != null)
                {
                    if (_eventActions.Contains(eventActionList))
                    {
                        _eventActions.Remove(eventActionList);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the control of the binding or action list that owns the context menu. A binding is
        /// detached from its variable entry while it still has its old names, and re-attached after
        /// the change, because the entry is looked up by control and member.
        /// </summary>
        private void OnControlName_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The clicked item carries the chosen control's info; clicks without it are
                // ignored.
                DesignItem.ControlInfo ci = item.GetDataContext<DesignItem.ControlInfo>();
                if (ci == null)
                    return;
                ContextMenu ctx = item.CommandParameter as ContextMenu;
                if (ctx != null)
                {
                    IControlAndMemberValidation b = ctx.DataContext as IControlAndMemberValidation;
                    if (b != null)
                    {

                        PropertyDataBindingForUIElement batch = b as PropertyDataBindingForUIElement;

                        DetachFromVarEntryIfNeeded(batch);

                        // The name is qualified with its page when the chosen control lives on
                        // another page or is itself a page; otherwise the plain control name is
                        // used.
                        if (_validator.PageEditor.Page.Name != ci.PageName || ci.ComponentDescriptor.IsPage)
                            b.UIControl = ci.NameWithPage;
                        else
                            b.UIControl = ci.Name;

                        // Clear UIMember if another item already uses this control/member pair
                        HashSet<string> inUse = null;
                        if (b is EventActionListForUIElement)
                        {
                            inUse = GetHashSet(_eventActions, b);
                        }
                        else if (b is PropertyDataBindingForUIElement)
                        {
                            inUse = GetHashSet(_propertyBindings, b);
                        }
                        // GetHashSet skips this item and any item missing a name, and returns null
                        // when no other item has a complete pair, hence the null check.
                        if (inUse != null && inUse.Contains(b.UIControl + "." + b.UIMember))
                        {
                            b.UIMember = null;
                        }

                        var vb = ctx.DataContext as ValidatableNode;

                        if (vb != null)
                        {
                            // Validation uses the new control as context and runs before
                            // UpdateBindingDefaults, which acts only when both HasValid flags came
                            // out true.
                            vb.ValidateAgainst(_validator, b.UIControl);
                            UpdateBindingDefaults(b);
                        }

                        AttachToVarEntryIfNeeded(batch);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the member chosen in the member menu. The item's data is a tuple whose first
        /// element is the member name, as built by ControlMemberContextMenu_Loaded.
        /// </summary>
        private void OnControlMember_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                Tuple<string, string, object> propertyInfo = item.DataContext as Tuple<string, string, object>;
                if (propertyInfo == null)
                    return;
                ContextMenu ctx = item.CommandParameter as ContextMenu;
                if (ctx != null)
                {
                    IControlAndMemberValidation b = ctx.DataContext as IControlAndMemberValidation;
                    if (b != null)
                    {
                        PropertyDataBindingForUIElement batch = b as PropertyDataBindingForUIElement;

                        DetachFromVarEntryIfNeeded(batch);

                        b.UIMember = propertyInfo.Item1;

                        // Sets the allowed mode for the binding. A bindable property or variable
                        // takes the mode the validator allows. The second branch is reached only
                        // for names that the first query rejects but HasControlVariable accepts,
                        // and these get read-write; any other name gets read-only. Both
                        // MyValidator overrides answer true first for variables edited in this
                        // window, so those variables always take the first branch.
                        if (batch != null && !string.IsNullOrEmpty(batch.UIControl) && !string.IsNullOrEmpty(batch.UIMember))
                        {
                            Jalvador.CommunicationsLibrary.EDPROG.VariableType vt;
                            bool unused;


                            if (_validator.HasControlPropertyOrVariable(batch.UIControl, batch.UIMember, true, out vt, out unused, null))
                            {
                                batch.AllowedMode = _validator.GetAllowedBindingMode(batch.UIControl, batch.UIMember);
                            }
                            else if (_validator.HasControlVariable(batch.UIControl, batch.UIMember, out vt, null))
                            {
                                batch.AllowedMode = HMIBindingMode.ReadWrite;
                            }
                            else
                            {
                                batch.AllowedMode = HMIBindingMode.ReadOnly;
                            }

                        }

                        var bnd = b as ValidatableNode;
                        if (bnd != null)
                        {
                            bnd.ValidateAgainst(_validator, b.UIControl);
                        }
                        // Runs even when the item is not a ValidatableNode, using the HasValid
                        // flags as they already stand.
                        UpdateBindingDefaults(b);

                        AttachToVarEntryIfNeeded(batch);
                    }
                }
            }
        }

        /// <summary>
        /// Detach PropertyBinding from VarEntry if this PropertyBinding is attached to VarEntry
        /// </summary>
        /// <param name="pdb">PropertyBinding to detach from VarEntry</param>
        private void DetachFromVarEntryIfNeeded(PropertyDataBindingForUIElement pdb)
        {
            AttachToOrDetachFromVarEntryIfNeeded(pdb, false);
        }

        /// <summary>
        /// Find VarEntry to which PropertyDataBinding should be attached, if owner part of PropertyBinding points to pagehost, and name of PropertyBinding indicates that
        /// it should be bound to this VarEntry - attach it.
        /// </summary>
        /// <param name="pdb">PropertyDataBinding that should be atached to VarEntry</param>
        private void AttachToVarEntryIfNeeded(PropertyDataBindingForUIElement pdb)
        {
            AttachToOrDetachFromVarEntryIfNeeded(pdb, true);
        }

        /// <summary>
        /// Detach PropertyBinding from VarEntry if that PropertyBinding is attached, or attach if needed
        /// </summary>
        /// <param name="pdb"> PropertyDataBinding that should be attached/detached from Varentry</param>
        /// <param name="attach">Attach PropertyDataBinding to VarEntry if 'true'</param>
        private void AttachToOrDetachFromVarEntryIfNeeded(PropertyDataBindingForUIElement pdb, bool attach)
        {

            // Returns at once for action lists, for which callers pass null, and for a binding
            // with no control.
            if (pdb == null || pdb.UIControl == null)
                return;

            // Control name for PageHost can be either Page name, or 'Page:'
            // We will need to check the name of VarList's Target depending on which value actually stored in PropertyBinding
            var ctrlName = pdb.UIControl;
            // If control name is 'Page:', check if it refers to pageHost
            if (ctrlName.EndsWith(":"))
                ctrlName = "Page";
            // Search for VarList whose Target has ContentName == ctrlName
            VarEntriesForUIElement varList = _varLists.FirstOrDefault(vl_ => vl_.Target.ContentName == ctrlName);

            // When attaching, the entry's binding becomes this binding; when detaching, it is
            // cleared. A binding whose control names no variable list, or whose member names no
            // variable, changes nothing.
            if (varList != null)
            {
                // Search for VarEntry whose name matches PropertyBinding's UIMember
                VarEntriesForUIElement.VarEntryEx varEntryForPdb = varList.Variables
                                .FirstOrDefault(v_ => string.Equals(v_.Name, pdb.UIMember, StringComparison.OrdinalIgnoreCase));

                if (varEntryForPdb != null)
                {
                    // We don't need to update PropertyBindings list in result of update of VarEntry's Binding property,
                    // since this adding or removing will be the result of PropertyBindings changes
                    varEntryForPdb.AllowGlobalListUpdate = false;
                    // Detaching clears the entry's binding whatever binding it holds, not only
                    // when that binding is pdb.
                    varEntryForPdb.Binding = attach ? pdb : null;
                    varEntryForPdb.AllowGlobalListUpdate = true;
                }
            }
        }

        /// <summary>
        /// Resets the mode and write event to what the validator reports for the control and
        /// member, overwriting earlier choices. Only bindings are affected, and only when both
        /// names were valid at the last validation. The mode then passes through the cap in
        /// PropertyDataBindingForUIElement.
        /// </summary>
        private void UpdateBindingDefaults(IControlAndMemberValidation cvb)
        {
            if (cvb.HasValidUIControl && cvb.HasValidUIMember)
            {
                PropertyDataBinding pb = cvb as PropertyDataBinding;
                if (pb != null)
                {
                    pb.Mode = _validator.GetAllowedBindingMode(cvb.UIControl, cvb.UIMember);
                    pb.WriteEvent = _validator.GetDefaultWriteEvent(cvb.UIControl, cvb.UIMember);
                }
            }
        }

        /// <summary>
        /// Builds "control.member" keys for all items except one, ignoring items that lack either
        /// part, and returns null instead of an empty set. Example: items A.Value, A.Value and a B
        /// without a member, with except null, give the single key "A.Value".
        /// </summary>
        private static HashSet<string> GetHashSet(IEnumerable<IControlAndMemberValidation> items, IControlAndMemberValidation except)
        {
            HashSet<string> bindingSet = new HashSet<string>();
            foreach (IControlAndMemberValidation pb in items)
            {
                if (except != pb &&
                    !string.IsNullOrEmpty(pb.UIControl) && !string.IsNullOrEmpty(pb.UIMember))
                {
                    bindingSet.Add(pb.UIControl + "." + pb.UIMember);
                }
            }
            return bindingSet.Count > 0 ? bindingSet : null;
        }
        /// <summary>
        /// Fills the control menu with the page's controls that are not popups, but only for a page
        /// whose owner is a RootItem; for other pages the menu keeps the source it already had.
        /// </summary>
        private void PageControlContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu ctx = sender as ContextMenu;
            if (ctx != null)
            {
                if (_editor == null)
                    return;
                HMIPage page = _editor.Page;
                if (page.Owner is RootItem)
                {
                    List<DesignItem.ControlInfo> lci = _editor.Design.GetControlList(page, true,
                        (HMIPage p, ComponentDescriptor cd) =>
                        {
                            return !cd.IsPopup;
                        });
                    ctx.ItemsSource = lci;
                }
            }
        }
        /// <summary>
        /// Builds the member menu for the item that owns the context menu. For a binding it lists
        /// the control's bindable properties and its variables; for an action list it lists the
        /// control's events. The third tuple element is the marker, and a leading "!" flags a
        /// control and member pair already in use.
        /// </summary>
        private void ControlMemberContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            ContextMenu ctx = sender as ContextMenu;
            if (ctx != null)
            {
                IControlAndMemberValidation b = ctx.DataContext as IControlAndMemberValidation;
                if (b != null)
                {
                    HashSet<string> inUse = null;

                    var validator = ValidatorHelper.GetValidator(ctx);
                    var controlName = b.UIControl;
                    var host = _editor.EditorControl.FindHostByContentName(controlName);
                    var control = host == null ? null : host.Content;

                    if (b is PropertyDataBinding)
                    {
                        // With except null, the item's own current pair is also in the set, so its
                        // current member is flagged like any other pair in use.
                        inUse = !string.IsNullOrEmpty(controlName) ? GetHashSet(_propertyBindings, null) : null;

                        List<Tuple<string, string, object>> col = new List<Tuple<string, string, object>>();
                        var pEnum = validator.EnumPropertiesOfControl(controlName, true, "prop");
                        if (pEnum != null)
                        {
                            foreach (var prop in pEnum)
                            {
                                if (inUse != null && inUse.Contains(controlName + "." + prop.Item1))
                                {
                                    col.Add(new Tuple<string, string, object>(prop.Item1, prop.Item2, "!prop"));
                                }
                                else
                                {
                                    col.Add(prop);
                                }
                            }
                        }
                        var vEnum = validator.EnumVariablesOfControl(controlName, "var");
                        if (vEnum != null)
                        {
                            foreach (var vari in vEnum)
                            {
                                if (inUse != null && inUse.Contains(controlName + "." + vari.Item1))
                                {
                                    col.Add(new Tuple<string, string, object>(vari.Item1, vari.Item2, "!var"));
                                }
                                else
                                {
                                    col.Add(vari);
                                }
                            }
                        }
                        // Entries with a non-null marker come before those without; otherwise
                        // names compare ordinally. Entries created here always carry a marker.
                        col.Sort((Tuple<string, string, object> l, Tuple<string, string, object> r) => (l.Item3 != null && r.Item3 == null) ? -1 : ((l.Item3 == null && r.Item3 != null) ? 1 : string.CompareOrdinal(l.Item1, r.Item1)));

                        ctx.ItemsSource = col;
                    }
                    else if (b is EventActionList)
                    {
                        // Event names are sorted and marked "!prop" when the pair is in use and
                        // "prop" otherwise, the same markers used for properties.
                        inUse = !string.IsNullOrEmpty(controlName) ? GetHashSet(_eventActions, null) : null;
                        // GetEventList receives null as the control when no host matches the
                        // control name.
                        ctx.ItemsSource = _editor.EditorControl.GetEventList(control)
                                            .OrderBy(ed => ed.Name).Select(ed => new Tuple<string, string, object>(
                                            ed.Name,
                                            null,
                                            inUse != null && inUse.Contains(controlName + "." + ed.Name) ? "!prop" : "prop"
                                            )
                                            );
                    }
                }
            }
        }

        /// <summary>
        /// The button's Tag holds the type to create, and any other Tag does nothing. A blank
        /// binding or blank action list is appended, the grid scrolls to its last row, and the
        /// container of the grid's selected item, if there is one, gets focus.
        /// </summary>
        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;

            DataGrid grid;

            if (typeof(PropertyDataBinding).Equals(button.Tag))
            {
                _propertyBindings.Add(new PropertyDataBindingForUIElement());
                grid = __PropertyBindingsList;
            }
            else if (typeof(EventActionList).Equals(button.Tag))
            {
                _eventActions.Add(new EventActionListForUIElement(null, null, null));
                grid = __EventBindingsList;
            }
            else
            {
                return;
            }

            object row = grid.Items.Count > 0 ? grid.Items.GetItemAt(grid.Items.Count - 1) : null;
            if (row != null)
            {
                grid.ScrollIntoView(row);
            }
            UIElement ue = grid.ItemContainerGenerator.ContainerFromItem(grid.SelectedItem) as UIElement;
            if (ue != null)
            {
                ue.Focus();
            }
        }

        /// <summary>
        /// Any edit of a variable name rechecks every name in that entry's list, since a duplicate
        /// always involves two entries.
        /// </summary>
        private void OnVarName_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vr = sender.GetDataContext<VarEntriesForUIElement.VarEntryEx>();
            var ve = vr == null ? null : vr.Owner;
            if (ve != null)
            {
                ve.CheckNames();
            }
        }

        /// <summary>
        /// Picks the lowest "var{n}", counting up from 1, that no entry uses, comparing names
        /// exactly. Example: with var1 and var3 present, n=1 is taken and n=2 is free, so var2 is
        /// created. The type and default value follow the last entry when it has type info;
        /// otherwise they are double and 0.0.
        /// </summary>
        private void ButtonCreateVar_Click(object sender, RoutedEventArgs e)
        {
            var ve = (sender as FrameworkElement).DataContext as VarEntriesForUIElement;
            if (ve != null)
            {
                int nextIndex = 1;
                var vars = ve.Variables;
                while (vars.Any(x => x.Name == string.Format(DefaultVarName0, nextIndex)))
                {
                    nextIndex++;
                }
                string typename = typeof(double).FullName;
                object value = 0.0;
                if (ve.VarsCount > 0)
                {
                    var tInfo = vars.Last().TypeInfo;
                    if (tInfo != null)
                    {
                        typename = tInfo.Type.FullName;
                        value = tInfo.DefaultValue;
                    }
                }
                // The new entry registers itself with the list through its constructor and is not
                // validated here.
                ve.AddVariable(string.Format(DefaultVarName0, nextIndex), typename, value, null, null, _validator);
            }
        }

        /// <summary>
        /// Removing the entry raises Modified for its list, which updates VarCount and the
        /// observer's variable flag.
        /// </summary>
        private void ButtonDeleteVar_Click(object sender, RoutedEventArgs e)
        {
            var vr = (sender as FrameworkElement).DataContext as VarEntriesForUIElement.VarEntryEx;
            if (vr != null)
            {
                vr.RemoveFromList();
            }
        }

        /// <summary>
        /// Puts each integer editor straight into edit mode as soon as it loads.
        /// </summary>
        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            var ti = sender as InPlaceIntEditorControl;
            if (ti != null)
            {
                ti.IsInEditMode = true;
            }
        }

        /// <summary>
        /// Working copy of the refresh period; ButtonOk_Click requires it to be above zero when any
        /// binding exists.
        /// </summary>
        int _bindingsRefreshTime = 0;

        public int BindingsRefreshTime
        {
            get
            {
                return _bindingsRefreshTime;
            }
            set
            {
                if (value != _bindingsRefreshTime)
                {
                    _bindingsRefreshTime = value;
                    NotifyPropertyChanged("BindingsRefreshTime");
                }
            }
        }

        /// <summary>
        /// True while a list's items source waits to be assigned at Background priority after a tab
        /// change.
        /// </summary>
        bool _isLoadingData = false;

        public bool IsLoadingData
        {
            get
            {
                return _isLoadingData;
            }
            set
            {
                if (value != _isLoadingData)
                {
                    _isLoadingData = value;
                    NotifyPropertyChanged("IsLoadingData");
                }
            }
        }

        /// <summary>
        /// State of the batch validation started by the constructor. It is set only by the
        /// constructor and by OnItemsValidationAccomplished; later revalidations by the observer do
        /// not touch it.
        /// </summary>
        public enum DataValidity
        {
            Validating,
            Invalid,
            Valid,
        }

        /// <summary>
        /// Registered as a dependency property with Validating as its default, so it supports data
        /// binding and must be set on the window's thread.
        /// </summary>
        public static readonly DependencyProperty DataValidProperty =
            DependencyProperty.Register("DataValid", typeof(DataValidity), typeof(BindingsWindow),
            new PropertyMetadata(DataValidity.Validating));

        /// <summary>Gets or sets the validation state of the edited data.</summary>
        public DataValidity DataValid
        {
            get { return (DataValidity) this.GetValue(BindingsWindow.DataValidProperty); }
            set
            {
                SetValue(DataValidProperty, value);
            }
        }

        /// <summary>
        /// Tab indexes; TAB_BINDINGS is the tab a window opens on when no earlier window stored
        /// another.
        /// </summary>
        public const int TAB_BINDINGS = 0;
        public const int TAB_EVENTS = 1;
        public const int TAB_STYLES = 2;

        /// <summary>
        /// The setter assigns the value both to the tab control's index and to the static last-tab
        /// field in one chained assignment.
        /// </summary>
        public int ActiveTab { get { return _lastTabActive; } set { _lastTabActive = __tabbedView.SelectedIndex = value; }}

        /// <summary>
        /// _inOnClosed is set first so OnTabSelectionChanged ignores selection changes raised
        /// during teardown. The observer is disposed before the collections are cleared, so the
        /// Reset events from Clear reach no item subscriptions. The selected tab is saved for the
        /// next window, and the flag is reset in finally even if teardown throws.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                _inOnClosed = true;
                base.OnClosed(e);
                if (_validityObserver != null)
                {
                    _validityObserver.Dispose();
                }
                _contentLoadedFlag.Clear();
                _eventActions.Clear();
                _propertyBindings.Clear();
                GC.Collect();
                _lastTabActive = __tabbedView.SelectedIndex;
            }
            finally
            {
                _inOnClosed = false;
            }
        }

        private bool _inOnClosed = false;

        /// <summary>
        /// Asks before discarding only when four conditions hold: the dialog was not accepted, no
        /// earlier handler cancelled, the observer saw a change, and the editor still exists. A
        /// TaskDialogResult.Close answer from the message box cancels the closing and keeps the
        /// window open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (DialogResult != true &&
                !e.Cancel &&
                _validityObserver.DataModified && !_editor.IsDisposed)
            {
                if (SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, this,
                             Properties.Localizable.StrDiscardChanges,
                             Properties.Localizable.StrDiscardChangesMsg,
                             new string[] { Properties.Localizable.StrDiscardChanges, SharedLibrary.Properties.Localizable.StrCancel},
                             TaskDialogResult.Close, true) == TaskDialogResult.Close)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        private ValidityStatusObserver _validityObserver;	

        private PageEditor _editor;

        private StyleManagerControl.StyleManager _stylesRoot;

        private SharedLibrary.ErrorTooltip _tooltipFieldError;

        /// <summary>
        /// Holds the MyValidator wrapper created in the constructor, not the validator passed in.
        /// </summary>
        private IValidatorInEditorContext _validator;

        /// <summary>
        /// With the DirectEdit setting on, text typed into a binding control is converted into a
        /// binding when the control loses focus; nothing happens once the editor is disposed.
        /// </summary>
        private void PropertyBindingControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_editor.IsDisposed)
            {
                var pbc = sender as PropertyBindingControl;
                if (pbc != null && Properties.Settings.Default.DirectEdit)
                {
                    pbc.ConvertTextToBinding(true);
                }
            }
        }

        /// <summary>
        /// Same for action controls: with DirectEdit on, their text is converted into actions on
        /// loss of focus.
        /// </summary>
        private void EventActionControl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_editor.IsDisposed)
            {
                var pbc = sender as EventActionControl;
                if (pbc != null && Properties.Settings.Default.DirectEdit)
                {
                    pbc.ConvertTextToActions(true, null);
                }
            }
        }

        /// <summary>
        /// Saves the settings as soon as DirectEdit changes, so the choice persists without waiting
        /// for the window to close.
        /// </summary>
        private void DirectEdit_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }
    }
}
