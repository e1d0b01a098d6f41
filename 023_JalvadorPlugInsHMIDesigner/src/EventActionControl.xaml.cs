/*
 * Edits a list of event actions in one of two views: a guided item list (__viewGuided) bound to
 * ActionList.Actions, or a text editor (__viewDirect) that shows one action per line. The
 * DirectEdit setting picks the view, and SelectEditorView switches between them: entering text
 * mode renders the actions as text, and leaving it parses the text back through
 * ConvertTextToActions. Context-menu and text-box handlers write values into an action and then
 * revalidate it against the validator found in the visual tree, always passing ContextControlName.
 * IsModified tracks edits, and its change event is muted while a view is rebuilt. Invalid lines
 * are painted by a lazily created OffsetColorizer using ErrorLineBackground.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaktionslogik für EventActionControl.xaml
    /// </summary>
    public partial class EventActionControl : UserControl, IHelp
    {
        #region IHelp

        /// <summary>
        /// Gives the help key for the word under the text editor's caret. This applies only in
        /// direct-edit mode and only when a validator exists. Local functions of the parent are
        /// checked first, using the lowercased word, so a word that is both a local function and a
        /// token leads to "HMI/Local_Functions". A token match yields "MinoLin/" plus the
        /// uppercased word, so a caret on "foo" that is a token gives "MinoLin/FOO". Anything else
        /// falls back to the conditional statements page.
        /// </summary>
        public string HelpKeyword
        {
            get
            {
                if (Properties.Settings.Default.DirectEdit)
                {
                    var key = __viewDirect.GetCursorWord();

                    var validator = this.GetValidator();
                    if (validator != null && !string.IsNullOrEmpty(key))
                    {
                        if (validator.PageEditor.EditorControl.TGTFilter.ParentTGT.LocalFunctionsDictionary.TryGetValue(key.ToLower(), out LocalFunction localFunction))
                            return "HMI/Local_Functions";
                        if (MPSingletons.Controller.TokenTable.HasToken(key))
                            return "MinoLin/" + key.ToUpper();
                    }
                }
                return "HMI/Conditional_statements_and_loops";
            }
        }

        #endregion IHelp

        /// <summary>
        /// Backing flag for IsModified. It can change silently while
        /// _enableModifiedEventNotification is false.
        /// </summary>
        bool _isModified;

        public bool IsModified
        {
            [DebuggerStepThrough]
            get { return _isModified; }
            // IsModifiedChanged is raised only when the value really changes and only while
            // notifications are enabled. SelectEditorView relies on this so that rebuilding a view
            // is not reported as an edit.
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    if (_enableModifiedEventNotification)
                        IsModifiedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsModifiedChanged;

        #region DependencyPropertys

        /// <summary>
        /// Owner type shared by every dependency property registered below.
        /// </summary>
        static Type MyType = typeof(EventActionControl);

        /// <summary>
        /// Replacing the list goes through OnActionListChanged, which re-subscribes to list changes
        /// and rebuilds the current view.
        /// </summary>
        public static readonly DependencyProperty ActionListProperty =
                DependencyProperty.Register("ActionList", typeof(EventActionList), MyType,
                    new PropertyMetadata(new PropertyChangedCallback(OnActionListChanged)));

        /// <summary>
        /// While true, the SizeChanged handler raises MinWidth and MinHeight to the largest size
        /// seen, so the control never shrinks while loaded. The Unloaded handler resets both
        /// minimums to zero.
        /// </summary>
        public static readonly DependencyProperty GrowOnlyProperty =
                DependencyProperty.Register("GrowOnly", typeof(bool), MyType);

        /// <summary>
        /// Name passed as the context to every ValidateAgainst call in this control.
        /// </summary>
        public static readonly DependencyProperty ContextControlNameProperty =
                DependencyProperty.Register("ContextControlName", typeof(string), MyType);

        /// <summary>
        /// Brush for lines that failed validation. A change is forwarded to an existing colorizer.
        /// A colorizer created later takes the value current at that moment.
        /// </summary>
        public static readonly DependencyProperty ErrorLineBackgroundProperty =
                DependencyProperty.Register("ErrorLineBackground", typeof(Brush), MyType,
                    new PropertyMetadata(null, new PropertyChangedCallback(ErrorLineBackground_Changed)));

        /// <summary>
        /// Cleared by SelectEditorView while it rebuilds a view, so programmatic text and list
        /// changes do not raise IsModifiedChanged.
        /// </summary>
        private bool _enableModifiedEventNotification = true;

        /// <summary>
        /// The old listener is disposed first, so edits to the previous list no longer mark this
        /// control modified. The new listener is attached only after SelectEditorView, so the
        /// rebuild itself is not reported through OnEventListModified.
        /// </summary>
        private static void OnActionListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EventActionControl eac)
            {
                if (eac._eventListListener != null)
                {
                    eac._eventListListener.Dispose();
                    eac._eventListListener = null;
                }
                // Without this reset, a rebuild in guided mode would call ConvertTextToActions on
                // the text of the previous list and overwrite the new list's actions with it.
                eac._isDirectModeInitialized = false;
                eac.SelectEditorView();
                if (e.NewValue is EventActionList eventActionList)
                {
                    eac._eventListListener = new EventActionListListener(eventActionList, new EventHandler(eac.OnEventListModified));
                }
            }
        }

        public EventActionList ActionList
        {
            [DebuggerStepThrough]
            get { return (EventActionList)GetValue(ActionListProperty); }
            [DebuggerStepThrough]
            set { SetValue(ActionListProperty, value); }
        }

        public bool GrowOnly
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(GrowOnlyProperty); }
            [DebuggerStepThrough]
            set { SetValue(GrowOnlyProperty, value); }
        }

        public string ContextControlName
        {
            [DebuggerStepThrough]
            get { return (string)GetValue(ContextControlNameProperty); }
            [DebuggerStepThrough]
            set { SetValue(ContextControlNameProperty, value); }
        }

        public Brush ErrorLineBackground
        {
            [DebuggerStepThrough]
            get { return (Brush)GetValue(ErrorLineBackgroundProperty); }
            [DebuggerStepThrough]
            set { SetValue(ErrorLineBackgroundProperty, value); }
        }

        /// <summary>
        /// Only updates a colorizer that already exists. A null or non-Brush value leaves the
        /// colorizer's current brush in place.
        /// </summary>
        private static void ErrorLineBackground_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var eac = (EventActionControl)d;

            if (eac._offsetColorizer != null)
            {
                if (e.NewValue is Brush)
                {
                    eac._offsetColorizer.BkgBrush = (Brush)e.NewValue;
                }
            }
        }
        #endregion DependencyPropertys

        /// <summary>
        /// The event handlers are wired before InitializeComponent. Everything after it needs the
        /// XAML-created parts: __viewDirect, the Resources and the template names.
        /// </summary>
        public EventActionControl()
        {
            SizeChanged += (s, a) =>
            {
                if (GrowOnly)
                {
                    if (a.NewSize.Height > MinHeight)
                        MinHeight = a.NewSize.Height;
                    if (a.NewSize.Width > MinWidth)
                        MinWidth = a.NewSize.Width;
                }
            };
            Unloaded += (s, a) =>
            {
                MinWidth = MinHeight = 0;
                // Settings.Default is a static object, so an attached handler would keep this
                // control reachable after it is unloaded.
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
            };
            Loaded += (s, a) =>
            {
                // Removing the handler before adding it keeps a second Loaded, which happens when
                // the control is reattached, from subscribing twice.
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
                Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
            };

            InitializeComponent();

            __viewDirect.EditingEventActions = true;

            // Built from the EmptyContextMenu resource. The context-menu Loaded handlers below
            // hand their item lists to this helper.
            _cmEmptySourceHelper = new ContextMenuEmptySourceHelper(Resources["EmptyContextMenu"] as IEnumerable);

            // The handler reads __viewDirect in its constructor, so it has to be created after
            // InitializeComponent.
            _directEditHandler = new DirectEditHandler(this);

            // At this point no colorizer exists, so ErrorLineBackground_Changed does nothing. The
            // brush is picked up when ErrorColorizer first creates one.
            var cr = EditorColorScheme.Instance.GetColor("Common", "CompileErrorLine");
            if (cr != null)
                ErrorLineBackground = cr.Background.GetBrush(null);
        }

        /// <summary>
        /// Toggling the DirectEdit setting rebuilds the view at once, converting between text and
        /// actions.
        /// </summary>
        private void OnSettingsPropertyChanged(object obj, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Properties.Settings.Default.DirectEdit))
            {
                SelectEditorView();
            }
        }

        /// <summary>
        /// The menu item's DataContext names the type to create. The element in CommandParameter
        /// carries the action the menu was opened for. Its index becomes the slot to replace. When
        /// it is not in the list, IndexOf gives -1 and the new action is appended. The menu for the
        /// new action's first field is then opened.
        /// </summary>
        private void OnEventActionType_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem mi))
                return;
            if (!(mi.DataContext is TypeUIInfo t))
                return;
            if (t.Type == null || !t.Type.IsSubclassOf(typeof(EventActionBase)))
                return;
            EventActionBase pos = null;
            if (mi.CommandParameter is FrameworkElement fe)
                pos = fe.DataContext as EventActionBase;
            var iAction = ActionList.Actions.IndexOf(pos);
            iAction = AddActionFromType(t, iAction);
            TryOpenNewActionContextMenu(iAction);
        }

        /// <summary>
        /// Only the guided view has item containers. The work is queued at Background priority so
        /// that the ItemsControl has generated the container for an action that was just added.
        /// Every helper is called, but each one checks the presenter's DataContext type, so only
        /// the helper matching the action at iAction opens a menu.
        /// </summary>
        public void TryOpenNewActionContextMenu(int iAction)
        {
            if (__viewGuided.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (__viewGuided.ItemContainerGenerator.ContainerFromIndex(iAction) is FrameworkElement container)
                    {
                        container.BringIntoView();
                        if (container is ContentPresenter cpEventAction &&
                            cpEventAction.ContentTemplate.FindName("cpAction", cpEventAction) is ContentPresenter cpAction)
                        {
                            OpenDropDownBtnContextMenu<EventActionGotoPage>(cpAction, "ddbPageName");
                            OpenDropDownBtnContextMenu<EventActionOpenKeyPad>(cpAction, "ddbKeyPadType");
                            OpenDropDownBtnContextMenu<EventActionDisplayPanel>(cpAction, "ddtPanelType");
                            OpenBindingContextMenu<EventActionSetVariable>(cpAction, "target");
                            OpenBindingContextMenu<EventActionCopyValue>(cpAction, "target");
                            OpenBindingContextMenu<EventActionIncDec>(cpAction, "target");
                            OpenBindingContextMenu<EventActionToggleValue>(cpAction, "target");
                            OpenDropDownBtnContextMenu<EventActionStatement>(cpAction, "ddbType");
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Looks up the DataTemplate that this control's Resources keep for the action type. Inside
        /// the action presenter it finds the named DropDownButton and opens that button's context
        /// menu below it. A type mismatch, a missing template or a missing name makes this do
        /// nothing.
        /// </summary>
        private void OpenDropDownBtnContextMenu<EventActionType>(ContentPresenter cpAction, string ddbName) where EventActionType : EventActionBase
        {
            if (cpAction.DataContext is EventActionType)
            {
                var dataTemplateKey = new DataTemplateKey(typeof(EventActionType));
                if (Resources[dataTemplateKey] is DataTemplate dt)
                {
                    if (dt.FindName(ddbName, cpAction) is DropDownButton ddb)
                    {
                        ddb.ContextMenu.PlacementTarget = ddb;
                        ddb.ContextMenu.Placement = PlacementMode.Bottom;
                        ddb.ContextMenu.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Like OpenDropDownBtnContextMenu, but the button sits one level deeper. It is the
        /// "ddbMCSource" DropDownButton inside the template of the first ContentPresenter below the
        /// named BindingMCSourceControl, not counting the control itself.
        /// </summary>
        private void OpenBindingContextMenu<EventActionType>(ContentPresenter cpAction, string bindingCtrlName) where EventActionType : EventActionBase
        {
            if (cpAction.DataContext is EventActionType)
            {
                var dataTemplateKey = new DataTemplateKey(typeof(EventActionType));
                if (Resources[dataTemplateKey] is DataTemplate dt)
                {
                    if (dt.FindName(bindingCtrlName, cpAction) is BindingMCSourceControl b)
                    {
                        if (b.FindVisualChildByType<ContentPresenter>(includeMe: false) is ContentPresenter contentPresenter)
                        {
                            if (b.ContentTemplate != null)
                            {
                                if (b.ContentTemplate.FindName("ddbMCSource", contentPresenter) is DropDownButton ddb)
                                {
                                    ddb.ContextMenu.PlacementTarget = ddb;
                                    ddb.ContextMenu.Placement = PlacementMode.Bottom;
                                    ddb.ContextMenu.IsOpen = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In guided mode with an empty list, an action-type shortcut key creates the first action.
        /// Because the list is empty, IndexOf returns -1 and the action is appended. Other keys,
        /// and every key in direct mode, go on to the base handler.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!Properties.Settings.Default.DirectEdit)
            {
                if (ActionList != null && !ActionList.Actions.Any())
                {
                    var fe = e.Source as FrameworkElement;
                    if (AddActionFromKeyGesture(e.Key, ActionList.Actions.IndexOf(fe?.DataContext as EventActionBase)))
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Inside the action-type menu, a shortcut replaces the action the menu belongs to, or
        /// appends when that action is not in the list, and then closes the menu. Unlike a click,
        /// it does not open the follow-up menu.
        /// </summary>
        private void OnActionTypes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is ContextMenu cm))
                return;
            var ea = cm.DataContext as EventActionBase;
            if (AddActionFromKeyGesture(e.Key, ActionList.Actions.IndexOf(ea)))
            {
                cm.IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The first entry in ActionTypes whose KeyBinding key equals the pressed key is used.
        /// Returns false when no entry matches, so the caller leaves the key unhandled.
        /// </summary>
        private bool AddActionFromKeyGesture(Key key, int pos)
        {
            foreach (var a in EventActionToTypeUIInfoConverter.ActionTypes)
            {
                if (a.KeyBinding.Key == key)
                {
                    AddActionFromType(a, pos);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With pos &gt;= 0 the action at pos is replaced, not inserted before. Otherwise the
        /// action is appended, and its new index is returned. _applyStatementSnippets records
        /// whether the new action is a statement, so that OnStatementType_SelectedItemChanged adds
        /// the matching closing statements when a type is first chosen. The type needs a public
        /// parameterless constructor for Activator.CreateInstance.
        /// </summary>
        private int AddActionFromType(TypeUIInfo t, int pos)
        {
            _applyStatementSnippets = t.Type == typeof(EventActionStatement);
            var action = Activator.CreateInstance(t.Type) as EventActionBase;
            var actions = ActionList.Actions;
            if (pos >= 0)
            {
                actions[pos] = action;
                return pos;
            }
            else
            {
                actions.Add(action);
                return actions.Count - 1;
            }
        }

        /// <summary>
        /// The clicked item's DataContext is a page name string. It becomes the GotoPage target,
        /// and the action is revalidated at once.
        /// </summary>
        private void OnPageName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (mi.DataContext is string s)
                {
                    ExecuteForEventAction<EventActionGotoPage>(mi.CommandParameter as ContextMenu, (v, ea) =>
                    {
                        ea.PageName = s;
                        ea.ValidateAgainst(v, ContextControlName);
                    });
                }
            }
        }

        /// <summary>
        /// Puts item lists into the field menus through the EmptyContextMenu resource given to its
        /// constructor.
        /// </summary>
        private readonly ContextMenuEmptySourceHelper _cmEmptySourceHelper;

        /// <summary>
        /// Runs action for the event action of type T that a context menu was opened on, with the
        /// menu's validator; nothing happens without either.
        /// </summary>
        private static void ExecuteForEventAction<T>(ContextMenu cm, Action<IValidatorInEditorContext, T> action) where T : EventActionBase
        {
            BindingMCSourceControl.ExecuteWithValidator(cm, action);
        }

        /// <summary>
        /// The page list is read from the validator each time the menu loads, so it reflects the
        /// current pages.
        /// </summary>
        private void PageNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            ExecuteForEventAction<EventActionGotoPage>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource(cm, v.PageNames);
            });
        }

        /// <summary>
        /// A control on a page other than the one being edited, or a control that is itself a page,
        /// is stored with NameWithPage. A control on the current page keeps its plain name. Handled
        /// stops the click from routing further.
        /// </summary>
        private void OnControlName_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (mi.GetDataContext<DesignItem.ControlInfo>() is DesignItem.ControlInfo ci)
                {
                    ExecuteForEventAction<EventActionOpenKeyPad>(mi.CommandParameter as ContextMenu, (v, ea) =>
                    {
                        if (v.PageEditor.Page.Name != ci.PageName || ci.ComponentDescriptor.IsPage)
                            ea.ControlName = ci.NameWithPage;
                        else
                            ea.ControlName = ci.Name;
                        ea.ValidateAgainst(v, ContextControlName);
                    });
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Controls are listed only when the edited page's owner is a RootItem. getAll is true
        /// here, and the list is filtered to control types for which MC.CanInputText is true. With
        /// any other owner the menu's items are left unchanged.
        /// </summary>
        private void ControlNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) =>
            {
                if (v.PageEditor.Page.Owner is RootItem)
                {
                    var items = v.Design.GetControlList(v.PageEditor.Page, getAll: true,
                        includeControl: (p, c) => v.MC.CanInputText(c.ControlType));
                    _cmEmptySourceHelper.SetItemsSource(cm, items);
                }
            });
        }

        /// <summary>
        /// The clicked item's DataContext string becomes the keypad input type, and the action is
        /// then revalidated.
        /// </summary>
        private void OnKeyPadInputType_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mi)
            {
                if (mi.DataContext is string s)
                {
                    ExecuteForEventAction<EventActionOpenKeyPad>(mi.CommandParameter as ContextMenu, (v, ea) =>
                    {
                        ea.InputType = s;
                        ea.ValidateAgainst(v, ContextControlName);
                    });
                }
            }
        }

        private void KeyPadInputTypeContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            ExecuteForEventAction<EventActionOpenKeyPad>(cm, (v, ea) =>
            {
                _cmEmptySourceHelper.SetItemsSource(cm, v.MC.GetKeyPadInputTypes(true));
            });
        }

        /// <summary>
        /// When a keypad action's template loads, the content host for the control named by the
        /// element's name context is looked up in the page editor. If found, its content is passed
        /// to PatchAction. Validation runs whenever a page editor exists, even if no host was
        /// found.
        /// </summary>
        private void EventActionOpenKeyPad_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement fe))
                return;
            if (!(fe.DataContext is EventActionOpenKeyPad eaok))
                return;
            var validator = this.GetValidator();
            if (validator != null && validator.PageEditor != null)
            {
                if (fe.GetControlNameContext() is INamed nhost)
                {
                    if (((ContentHost)validator.PageEditor.PageHost).Editor.FindHostByContentName(nhost.Name) is ContentHost ch)
                    {
                        EventActionOpenKeyPad.PatchAction(ch.Content, eaok);
                    }
                }
                eaok.ValidateAgainst(validator, ContextControlName);
            }
        }

        /// <summary>
        /// The action to remove is the DataContext of the element that raised the click.
        /// </summary>
        private void DeleteAction_Click(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement cm))
                return;
            var eaBase = cm.DataContext as EventActionBase;
            if (ActionList != null)
                ActionList.Actions.Remove(eaBase);
        }

        /// <summary>
        /// Return, Escape and Tab move focus out of the focused TextBox. Losing focus then commits
        /// its text through TextBox_LostKeyboardFocus.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Tab)
            {
                if (Keyboard.FocusedElement is TextBox tb)
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Exceptions from pushing the text into the action are ignored, so a rejected value does
        /// not stop the focus change.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(e.OriginalSource is TextBox tb))
                return;
            //force update of binding, so that ErrorTemplate is triggered
            var be = tb.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
            {
                try
                {
                    be.UpdateSource();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// SourceUpdated is raised only for bindings with NotifyOnSourceUpdated set. It fires after
        /// the typed value has reached the action, so validation sees the new value.
        /// </summary>
        private void TextBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (!(e.OriginalSource is TextBox tb))
                return;
            if (!(tb.DataContext is EventActionBase eaBase))
                return;
            var validator = this.GetValidator();
            if (validator == null)
                return;
            eaBase.ValidateAgainst(validator, ContextControlName);
        }

        /// <summary>
        /// The operation is the first character of the Tag's string form, so Tag must be non-null
        /// and non-empty. For example, a Tag of "-" sets '-'.
        /// </summary>
        private void IncDecOperationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is EventActionIncDec incDec)
                {
                    incDec.Operation = fe.Tag.ToString()[0];
                }
            }
        }

        /// <summary>
        /// The first tuple whose KeyBinding key equals the pressed key wins. Its value is applied
        /// to the menu's EventActionDisplayPanel, the menu closes and the key is marked handled.
        /// When no key matches, or the menu has no panel action, the key goes on unhandled.
        /// </summary>
        private void ExecuteForEventActionDisplayPanel_Menu_PreviewKeyDown<T>(ContextMenu cm, KeyEventArgs e, IEnumerable<Tuple<T, string, KeyBinding>> values, Action<EventActionDisplayPanel, T> action)
        {
            if (cm == null)
                return;
            var pb = values.FirstOrDefault(x => x.Item3.Key == e.Key);
            if (pb != null)
            {
                var ea = cm.GetDataContext<EventActionDisplayPanel>();
                if (ea != null)
                {
                    action(ea, pb.Item1);
                    cm.IsOpen = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Maps the panel-behavior menu's shortcut keys, taken from PanelActions, onto the panel
        /// action's Action field.
        /// </summary>
        private void OnPanelBehaviorTypeMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ExecuteForEventActionDisplayPanel_Menu_PreviewKeyDown(sender as ContextMenu, 
                e, PanelActions, 
                (ea, value) =>
                {
                    ea.Action = value;
                });
        }

        /// <summary>
        /// Prefix for the localized label of each behavior. For example, a member named Foo is
        /// looked up as "StrPanelBehaviorFoo".
        /// </summary>
        public static string EnumPanelBehaviorPrefix = "StrPanelBehavior";

        /// <summary>
        /// Built once on first access of PanelActions and then reused by every instance.
        /// </summary>
        private static List<Tuple<EventActionDisplayPanel.ActionType, string, KeyBinding>> s_PanelActions = null;

        /// <summary>
        /// Holds one entry per ActionType except None: the value, its localized label and a
        /// shortcut key. The key is the first letter of the member name that no earlier entry
        /// already uses, parsed case-insensitively. For example, if S is taken, a name like
        /// "Switch" gets W. A character that is not a Key name parses to Key.None. If no letter is
        /// free, the loop ends holding the key of the last character.
        /// </summary>
        public static IEnumerable<Tuple<EventActionDisplayPanel.ActionType, string, KeyBinding>> PanelActions
        {
            get
            {
                if (s_PanelActions == null)
                {
                    var panelActions = Enum.GetValues(typeof(EventActionDisplayPanel.ActionType));
                    s_PanelActions = new List<Tuple<EventActionDisplayPanel.ActionType, string, KeyBinding>>(panelActions.Length);
                    for (int i = 0; i < panelActions.Length; i++)
                    {
                        if (!panelActions.GetValue(i).Equals(EventActionDisplayPanel.ActionType.None))
                        {
                            var key = Key.None;
                            var name = Enum.GetName(typeof(EventActionDisplayPanel.ActionType), panelActions.GetValue(i));
                            for (int j = 0; j < name.Length; j++)
                            {
                                Enum.TryParse(name.Substring(j, 1), true, out key);
                                if (s_PanelActions.FirstOrDefault(x => x.Item3.Key == key) == null)
                                    break;
                            }
                            var panelBehavior = Properties.Localizable.ResourceManager.GetString(EnumPanelBehaviorPrefix + name, Properties.Localizable.Culture);
                            var item = new Tuple<EventActionDisplayPanel.ActionType, string, KeyBinding>((EventActionDisplayPanel.ActionType)panelActions.GetValue(i), panelBehavior, new KeyBinding() { Key = key });
                            s_PanelActions.Add(item);
                        }
                    }
                }

                return s_PanelActions;
            }
        }

        /// <summary>
        /// Sets the chosen behavior. If the panel action has no ControlName yet and the guided view
        /// is visible, the panel-name dropdown opens right away so the target can be picked next.
        /// Validation then runs in ExecuteForEventActionDisplayPanel_MenuItemClick, after this
        /// lambda.
        /// </summary>
        private void OnPanelBehavior_Click(object sender, EventArgs e)
        {
            ExecuteForEventActionDisplayPanel_MenuItemClick(sender as MenuItem, 
                (ea, mi) =>
                {
                    if (mi.DataContext is Tuple<EventActionDisplayPanel.ActionType, string, KeyBinding> item)
                    {
                        ea.Action = item.Item1;
                        if (string.IsNullOrEmpty(ea.ControlName))
                        {
                            if (__viewGuided.Visibility == Visibility.Visible)
                            {
                                if (__viewGuided.ItemContainerGenerator.ContainerFromItem(ea) as FrameworkElement is ContentPresenter cpEventAction)
                                {
                                    if (cpEventAction.ContentTemplate.FindName("cpAction", cpEventAction) is ContentPresenter cpAction)
                                    {
                                        OpenDropDownBtnContextMenu<EventActionDisplayPanel>(cpAction, "ddtPanelName");
                                    }
                                }
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// The element returned by TryFindParentWithDataContext must carry an
        /// EventActionDisplayPanel as its DataContext. After the action runs, the validator is
        /// taken from that element, not from this control, and the panel action is revalidated.
        /// </summary>
        private void ExecuteForEventActionDisplayPanel_MenuItemClick(MenuItem mi, Action<EventActionDisplayPanel, MenuItem> action)
        {
            if (mi == null)
                return;
            if (!(mi.TryFindParentWithDataContext<EventActionDisplayPanel>() is FrameworkElement fe))
                return;
            if (!(fe.DataContext is EventActionDisplayPanel ea))
                return;
            action(ea, mi);
            var validator = fe.GetValidator();
            if (validator != null)
                ea.ValidateAgainst(validator, ContextControlName);
        }

        /// <summary>
        /// Only leaf entries, those with no SubItems and a non-empty name, are accepted. Panels are
        /// always stored with NameWithPage, unlike the keypad control names above.
        /// </summary>
        private void OnPanelName_Click(object sender, RoutedEventArgs e)
        {
            ExecuteForEventActionDisplayPanel_MenuItemClick(sender as MenuItem,
                (ea, mi) =>
                {
                    if (mi.DataContext is DesignItem.ControlInfo ci)
                    {
                        if (ci.SubItems == null && ci != null && !string.IsNullOrEmpty(ci.Name))
                            ea.ControlName = ci.NameWithPage;
                    }
                });
        }

        /// <summary>
        /// Panels are listed only when the page editor has a Server. The list uses getAll false and
        /// keeps only controls that are panels and not popups.
        /// </summary>
        private void PanelNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            var cm = sender as ContextMenu;
            BindingMCSourceControl.ExecuteWithValidator<EventActionDisplayPanel>(cm, (v, ea) =>
            {
                if (v.PageEditor.Server != null)
                {
                    var items = v.Design.GetControlList(v.PageEditor.Page, getAll: false,
                        includeControl: (page, cd) => !cd.IsPopup && cd.IsPanel);
                    _cmEmptySourceHelper.SetItemsSource(cm, items);
                }
            });
        }

        /// <summary>
        /// Set while the alignment popup is open and cleared when it closes, so a second click does
        /// not stack another popup.
        /// </summary>
        private MenuAlignmentEditorPopup _popupMenuAlignment;

        /// <summary>
        /// The popup needs a panel action and a validator. The field is set from Opened and cleared
        /// from Closed, so the guard at the top of this method follows the popup's real open state.
        /// </summary>
        private void OnPanelMenuAlignment_Click(object sender, RoutedEventArgs e)
        {
            if (_popupMenuAlignment == null)
            {
                if (sender.GetDataContext<EventActionDisplayPanel>() is EventActionDisplayPanel eaDp)
                {
                    if ((sender as DependencyObject).GetValidator() != null)
                    {
                        var popup = new MenuAlignmentEditorPopup(eaDp);
                        popup.PlacementTarget = sender as UIElement;
                        popup.Opened += (s, p) => _popupMenuAlignment = s as MenuAlignmentEditorPopup;
                        popup.Closed += (s, p) => _popupMenuAlignment = null;
                        popup.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// True once the direct text has been built from the current list. Until then
        /// ConvertTextToActions does nothing and returns false.
        /// </summary>
        bool _isDirectModeInitialized;
        /// <summary>
        /// Subscription to the current list's changes, calling OnEventListModified. It is replaced
        /// whenever ActionList changes.
        /// </summary>
        EventActionListListener _eventListListener;

        /// <summary>
        /// Rebuilds the view chosen by DirectEdit without counting the rebuild as an edit. The
        /// modified flag and the notification switch are saved, notifications are muted and a
        /// pending snippet insertion is dropped. Text mode renders the actions, indents them and
        /// clears the editor's own modified flag. Guided mode first parses any text back into
        /// actions, then rebinds the list.
        /// </summary>
        private void SelectEditorView()
        {
            var isModified = IsModified;
            var eventNotificationWasEnabled = _enableModifiedEventNotification;
            _applyStatementSnippets = false;
            try
            {
                _enableModifiedEventNotification = false;
                if (ActionList != null)
                {
                    if (Properties.Settings.Default.DirectEdit)
                    {
                        _isDirectModeInitialized = true;
                        if (ActionList != null)
                        {
                            __viewDirect.Text = GetMutliLineTextFromActionList();
                            __viewDirect.IndentText();
                        }
                        else
                        {
                            __viewDirect.Text = string.Empty;
                        }
                        __viewDirect.IsModified = false;
                        // Deferred through the dispatcher so that the caret is placed after the
                        // new text has been laid out.
                        __viewDirect.Dispatcher.BeginInvoke(new Action(() => FocusAndPositionCaret()));
                    }
                    else
                    {
                        // ConvertTextToActions sets ItemsSource to null whenever the text mode was
                        // initialized, so the check below then rebinds the list.
                        ConvertTextToActions(defferedValidation: true);
                        if (__viewGuided.ItemsSource != ActionList.Actions)
                            __viewGuided.ItemsSource = ActionList.Actions;
                    }
                }
            }
            finally
            {
                _enableModifiedEventNotification = eventNotificationWasEnabled;
            }
            // This runs after notifications are back on. If setting the text flipped the flag
            // silently through the TextChanged handler, restoring it raises IsModifiedChanged
            // once.
            IsModified = isModified;
        }

        /// <summary>
        /// Writes one line per action, its ExpressionString followed by its CommentSuffix, then
        /// removes trailing whitespace including the final line break. For example, actions "A" and
        /// "B 'x" give "A", a newline, then "B 'x". An empty list gives an empty string. The
        /// capacity assumes about 64 characters per action.
        /// </summary>
        private string GetMutliLineTextFromActionList()
        {
            var sb = new StringBuilder(ActionList.Actions.Count * 64);
            foreach (var action in ActionList.Actions)
            {
                sb.AppendLine(action.ExpressionString + action.CommentSuffix);
            }
            while (sb.Length > 0 && Char.IsWhiteSpace(sb[sb.Length - 1]))
                sb.Length -= 1;
            return sb.ToString();
        }

        /// <summary>
        /// Every change to the bound list marks the control modified and refreshes statement
        /// indentation in the guided view.
        /// </summary>
        private void OnEventListModified(object sender, EventArgs e)
        {
            IsModified = true;
            UpdateIndentations();
        }

        /// <summary>
        /// Revalidates an action after a DirectTextEditor in the guided template has pushed its
        /// text into it.
        /// </summary>
        private void TextEditorStatement_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (!(e.OriginalSource is DirectTextEditor tb))
                return;
            if (!(tb.DataContext is EventActionBase eaBase))
                return;
            var validator = this.GetValidator();
            if (validator == null)
                return;
            eaBase.ValidateAgainst(validator, ContextControlName);
        }

        /// <summary>
        /// SelectedItem is a zero-based action index, used as a line index. Out of range, the last
        /// line is used. The caret goes to the line start, except when SelectedItem is negative,
        /// where it goes to the end of the last line. For example, with 5 lines, 2 puts it at the
        /// start of the third line, 7 at the start of the fifth line, and -1 at the end of the
        /// fifth line.
        /// </summary>
        private void FocusAndPositionCaret()
        {
            Keyboard.Focus(__viewDirect.TextArea);
            var line = ((ActionList.SelectedItem >= 0) && (ActionList.SelectedItem < __viewDirect.Document.LineCount))
                ? __viewDirect.Document.Lines[ActionList.SelectedItem] : __viewDirect.Document.Lines.Last();
            int pos = 0;
            if (ActionList.SelectedItem < 0 && line != null)
                pos = line.Length;
            __viewDirect.TextArea.Caret.Offset = line.Offset + pos;
            __viewDirect.TextArea.Caret.BringCaretToView();
        }

        DirectEditHandler _directEditHandler;

        /// <summary>
        /// Registers itself with the direct editor document's LineTrackers when it is constructed.
        /// </summary>
        class DirectEditHandler : ILineTracker
        {
            TextEditor _editor;
            EventActionControl _owner;

            public DirectEditHandler(EventActionControl owner)
            {
                _owner = owner;
                _editor = owner.__viewDirect;
                _editor.Document.LineTrackers.Add(this);
            }

            #region ILineTracker implementation

            void ILineTracker.BeforeRemoveLine(DocumentLine line)
            {
            }

            void ILineTracker.SetLineLength(DocumentLine line, int newTotalLength)
            {
            }

            void ILineTracker.LineInserted(DocumentLine insertionPos, DocumentLine newLine)
            {
            }

            void ILineTracker.RebuildDocument()
            {
            }

            void ILineTracker.ChangeComplete(DocumentChangeEventArgs e)
            {
            }

            #endregion ILineTracker implementation
        }

        /// <summary>
        /// Created on first use with the current ErrorLineBackground and added once to the text
        /// view's line transformers. Code that only needs to clear spans checks _offsetColorizer
        /// directly so it does not create one.
        /// </summary>
        private OffsetColorizer ErrorColorizer
        {
            get
            {
                if (_offsetColorizer == null)
                {
                    _offsetColorizer = new OffsetColorizer(ErrorLineBackground);
                    if (__viewDirect != null)
                        __viewDirect.TextArea.TextView.LineTransformers.Add(_offsetColorizer);
                }
                return _offsetColorizer;
            }
        }
        OffsetColorizer _offsetColorizer;

        /// <summary>
        /// Parses the direct text into a new action list. Lines are grouped into one expression
        /// while a double-quoted string is still open. Each group becomes an action through
        /// FromExpression. Groups that cannot be parsed are reported by line number. The return
        /// value is true only when every group parsed. Validation failures are highlighted and
        /// reported but do not change the result. The bound list is replaced only when the text was
        /// edited, or when the parsed action types differ from the current ones.
        /// </summary>
        public bool ConvertTextToActions(bool defferedValidation, List<string> errorReport = null)
        {
            if (_isDirectModeInitialized)
            {
                // Reflects edits made since SelectEditorView cleared the editor's flag.
                bool isModified = __viewDirect.IsModified;
                bool errorLineBackgroundChanged = false;
                if (_offsetColorizer != null)
                    _offsetColorizer.ClearSpans();
                int errorCount = 0;
                var ihost = this.GetValidator();
                var actionsNew = new List<EventActionBase>(__viewDirect.Document.LineCount);
                var lineEnumerator = __viewDirect.Document.Lines.GetEnumerator();
                while (lineEnumerator.MoveNext())
                {
                    string text;
                    int singleQuotePos = -1;
                    string expression = string.Empty;
                    int lineCount = 0;
                    int quotCount = 0;
                    DocumentLine line = null;
                    // A blank or whitespace line ends a group, even inside an open string.
                    // quotCount counts double quotes across all lines of the group.
                    while (!string.IsNullOrWhiteSpace(text = __viewDirect.Document.GetText(line = lineEnumerator.Current)))
                    {
                        // A single quote while quotCount is even lies outside any string and
                        // starts a comment. Scanning stops there, so quotes inside the comment are
                        // not counted.
                        for (int ptr = 0; ptr < text.Length && singleQuotePos < 0; ptr++)
                        {
                            var c = text[ptr];
                            if (c == '\"') quotCount++;
                            else if (c == '\'' && ((quotCount & 1) == 0))
                            {
                                singleQuotePos = ptr;
                                break;
                            }
                        }
                        lineCount++;
                        if (!string.IsNullOrEmpty(expression))
                            expression += '\n' + text;
                        else
                            expression = text;
                        // A group continues onto the next line only while a string is still open
                        // and no comment was found. For example, X = "ab on one line and cd" on
                        // the next give quotCount 2 and one two-line expression with lineCount 2.
                        if (singleQuotePos >= 0 || ((quotCount & 1) == 0) || !lineEnumerator.MoveNext())
                            break;
                    }
                    if (!string.IsNullOrEmpty(expression))
                    {
                        var start = 0;
                        int end = -1;
                        expression.TrimSpaces(ref start, ref end);
                        // A group whose first non-space character is a single quote loses only
                        // trailing whitespace, keeping its leading indentation. Any other group is
                        // fully trimmed.
                        if (start < expression.Length && expression[start] == '\'')   //  # comment
                            expression = expression.TrimEnd();
                        else
                            expression = expression.Trim();
                        var ed = EventActionBase.FromExpression(expression);
                        if (ed != null)
                        {
                            actionsNew.Add(ed);
                            // With deferred validation the actions are validated later, together,
                            // after the loop.
                            if (ihost != null && !defferedValidation)
                            {
                                ed.ValidateAgainst(ihost, ContextControlName);
                                if (!ed.IsValid)
                                {
                                    if (errorReport != null)
                                    {
                                        errorReport.AddRange(ed.ValidationErrors());
                                    }
                                    DocumentLine endLine = line;
                                    // Walks back lineCount - 1 lines, so endLine ends up at the
                                    // group's first line. The span covers the whole group. For
                                    // example, with lineCount 2 it runs from the previous line's
                                    // start to the current line's end.
                                    for (int i = lineCount; i > 1; i--)
                                        endLine = endLine.PreviousLine;
                                    ErrorColorizer.AddSpan(new OffsetColorizer.AnchorSegment(endLine.Offset, line.EndOffset, __viewDirect.Document));
                                    errorLineBackgroundChanged = true;
                                }
                            }
                        }
                        else
                        {
                            // line is the last line of the group, so a multi-line group is
                            // reported by its final line number.
                            errorReport.SafeAdd(string.Format(Jalvador.HMIComponents.Properties.Localizable.StrUnknownActionOnLineX, line.LineNumber));
                            errorCount++;
                        }
                    }
                }

                // The guided view is unbound while the list may be rebuilt. SelectEditorView binds
                // it again.
                __viewGuided.ItemsSource = null;

                if (defferedValidation)
                {
                    AsyncValidationHelper.ScheduleValidation(actionsNew, ihost, ContextControlName);
                }

                // Without edits, the existing action objects are kept if the counts match and the
                // types match position by position. The parsed copies are then discarded. For
                // example, an unchanged GotoPage then SetVariable text leaves the list untouched.
                if (!isModified)
                {
                    if (ActionList.Actions.Count == actionsNew.Count)
                    {
                        for (int i = 0; i < actionsNew.Count; i++)
                        {
                            if (ActionList.Actions[i].GetType() != actionsNew[i].GetType())
                            {
                                isModified = true;
                                break;
                            }
                        }
                    }
                    else
                        isModified = true;
                }

                // The list is refilled in place rather than replaced, so the object bound to
                // ActionList and its listener stay the same.
                if (isModified)
                {
                    ActionList.Actions.Clear();
                    foreach (var action in actionsNew)
                    {
                        ActionList.Actions.Add(action);
                    }
                }

                // The view is redrawn only when new error spans were added.
                if (errorLineBackgroundChanged)
                {
                    __viewDirect.TextArea.TextView.Redraw();
                }

                return errorCount == 0;
            }
            return false;
        }

        internal void SetErrorLine(int selected)
        {
            if (selected >= 0 && selected < __viewDirect.Document.LineCount)
            {
                var line = __viewDirect.Document.GetLineByNumber(selected + 1);
                ErrorColorizer.AddSpan(new OffsetColorizer.AnchorSegment(line.Offset, line.EndOffset, __viewDirect.Document));
                __viewDirect.TextArea.TextView.Redraw();
            }
        }

        /// <summary>
        /// Statement editors in the guided template are restricted to a single line.
        /// </summary>
        private void OnDirectTextEditorStatement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DirectTextEditor tb)
                tb.MakeSingleLine();
        }

        /// <summary>
        /// Revalidates the statement when its editor loses focus, covering edits that did not raise
        /// SourceUpdated.
        /// </summary>
        private void OnDirectTextEditorStatement_LostFocus(object sender, RoutedEventArgs e)
        {
            var loc = (sender as FrameworkElement)?.DataContext as EventActionBase;
            var validator = this.GetValidator();
            if (loc != null && validator != null)
                loc.ValidateAgainst(validator, ContextControlName);
        }

        /// <summary>
        /// Mirrors whether the direct editor's document is empty. It is updated on every text
        /// change.
        /// </summary>
        public bool DirectTextEmpty
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(DirectTextEmptyProperty); }
            [DebuggerStepThrough]
            set { SetValue(DirectTextEmptyProperty, value); }
        }

        /// <summary>
        /// Defaults to true, matching the empty document the editor starts with.
        /// </summary>
        public static readonly DependencyProperty DirectTextEmptyProperty =
            DependencyProperty.Register("DirectTextEmpty", typeof(bool), MyType,
                new PropertyMetadata(BoxedBool.True));

        /// <summary>
        /// The property is written only on a real change. Every text change, including the one made
        /// by SelectEditorView, sets IsModified. In that case the notification is muted.
        /// </summary>
        private void OnDirectTextEditorGlobal_TextChanged(object sender, EventArgs e)
        {
            bool empty = __viewDirect.Document.TextLength == 0;
            if (empty != DirectTextEmpty)
                DirectTextEmpty = empty;
            IsModified = true;
        }

        /// <summary>
        /// The element to focus for the active view: the text area in direct mode, the guided item
        /// list otherwise.
        /// </summary>
        public FrameworkElement FocusTarget
        {
            get
            {
                if (Properties.Settings.Default.DirectEdit)
                    return __viewDirect.TextArea;
                return __viewGuided;
            }
        }

        /// <summary>
        /// Revalidates a statement when its type changes. For a statement just created through
        /// AddActionFromType, the first choice (OldValue null) inserts the matching closing
        /// statements with placeholder comments below it. Each insert goes to currentPos + 1, so
        /// the parts appear in the reverse of the order written. If no validator is found, the
        /// method returns before UpdateIndentations.
        /// </summary>
        private void OnStatementType_SelectedItemChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is EventActionStatement eaStatment)
                {
                    var validator = this.GetValidator();
                    if (validator == null)
                        return;
                    eaStatment.ValidateAgainst(validator, ContextControlName);
                    if (_applyStatementSnippets)
                    {
                        if (e.OldValue == null)
                        {
                            if (e.NewValue is DropDownButtonExItemData itemData)
                            {
                                if (itemData.Id is StatementType newType)
                                {
                                    var currentPos = ActionList.Actions.IndexOf(eaStatment);
                                    switch (newType)
                                    {
                                        // Results in IF, comment, ELSEIF, comment, ELSE, comment,
                                        // ENDIF. The placeholder comments start with a single
                                        // quote, which the text form treats as a comment.
                                        case StatementType.IF:
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.ENDIF });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'" + Properties.Localizable.StrAddAction });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.ELSE });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'" + Properties.Localizable.Str_AddAction });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.ELSEIF });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            break;
                                        // Results in FOR, comment, NEXT.
                                        case StatementType.FOR:
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.NEXT });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            break;

                                        // Results in REPEAT, comment, UNTIL.
                                        case StatementType.REPEAT:
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.UNTIL });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            break;

                                        // Results in WHILE, comment, WEND.
                                        case StatementType.WHILE:
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.WEND });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            break;
                                        // Results in SELECT_CASE, CASE, comment, CASE_ELSE,
                                        // comment, END_CASE.
                                        case StatementType.SELECT_CASE:
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.END_CASE });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.CASE_ELSE });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionComment() { CommentSuffix = "'"  + Properties.Localizable.Str_AddAction });
                                            ActionList.Actions.Insert(currentPos + 1, new EventActionStatement() { Type = StatementType.CASE });
                                            break;
                                        // Closing and middle keywords get no skeleton. The flag is
                                        // still cleared below.
                                        case StatementType.ELSEIF:
                                        case StatementType.ENDIF:
                                        case StatementType.UNTIL:
                                        case StatementType.WEND:
                                        case StatementType.CASE:
                                        case StatementType.END_CASE:
                                        case StatementType.NEXT:
                                        default:
                                            break;
                                    }
                                    // Cleared after the first StatementType choice, so changing
                                    // the type later inserts nothing.
                                    _applyStatementSnippets = false;
                                }
                            }
                        }
                    }
                }
            }
            UpdateIndentations();
        }

        /// <summary>
        /// Only runs in guided mode when at least one statement is present. For each generated
        /// container, the template is applied and the Margin binding of its "cpAction" presenter is
        /// told to read its source again. Containers not yet generated are skipped.
        /// </summary>
        private void UpdateIndentations()
        {
            var actionList = ActionList;
            if (!Properties.Settings.Default.DirectEdit)
            {
                if (actionList != null)
                {
                    if (actionList.Actions.Any(a => a is EventActionStatement))
                    {
                        foreach (var ea in actionList.Actions)
                        {
                            if (__viewGuided.ItemContainerGenerator.ContainerFromItem(ea) is ContentPresenter container)
                            {
                                if (container.ContentTemplate != null)
                                {
                                    container.ApplyTemplate();
                                    if (container.ContentTemplate.FindName("cpAction", container) is ContentPresenter cpAction)
                                    {
                                        var be = BindingOperations.GetBindingExpressionBase(cpAction, MarginProperty);
                                        if (be != null)
                                            be.UpdateTarget();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts dragging an action in the guided list from its gripper.
        /// </summary>
        private void DragGripper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragAndMoveManager<EventActionBase>.StartDragging(__viewGuided, e);
        }

        /// <summary>
        /// Hands the drop to DragAndMoveManager for the bound actions. IsModified is then set,
        /// whatever the drop changed.
        /// </summary>
        private void ItemsControl_Drop(object sender, DragEventArgs e)
        {
            DragAndMoveManager<EventActionBase>.DoDrop(e, ActionList.Actions);
            IsModified = true;
        }

        /// <summary>
        /// Set by AddActionFromType when a statement is created. Cleared by SelectEditorView, and
        /// by OnStatementType_SelectedItemChanged once the closing statements are inserted.
        /// </summary>
        bool _applyStatementSnippets = false;
    }
}
