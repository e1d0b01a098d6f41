/*
 * Provides a WPF text editor, built on the shared TextEditorBase over AvalonEdit, for HMI
 * expressions and event actions, with context-sensitive completion and a parameter template
 * window. Typed characters and Ctrl+Space go to one of three openers: a UI-reference list (pages,
 * controls, properties and tags after % or {), a command template window for items with
 * parameters, or a general list. The general list merges cached system variables, token-table
 * commands, library functions, action keywords and snippets. Completion item subclasses decide in
 * Complete what text and brackets are inserted, and some open a follow-up window. At most one
 * completion window and one template window are tracked in fields, and an enclosing EditorPopup is
 * locked and reordered in z while a list is open.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.PlugIns.HMIDesigner.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Find/replace and folding members of the base are stubbed or return null further down, so
    /// this editor offers editing, completion, snippets, indentation and highlighting only.
    /// </summary>
    public class DirectTextEditor : TextEditorBase
    {
        /// <summary>
        /// Holds the completion window currently on screen, or null. Only OpenCompletionWindow
        /// assigns it. The window's Closed handler, popup close and switching off DirectEdit clear
        /// it. TextEntered checks it for null before opening anything, so typing never stacks a
        /// second list on top of an open one.
        /// </summary>
        private CompletionWindowEx _completionWindow;
        /// <summary>
        /// Holds the command template window, or null once it closes. While it is non-null, a new
        /// request reuses it after PushState instead of creating another window.
        /// </summary>
        private CommandTemplateWindow_BAS _commandTemplateWindow;
        /// <summary>
        /// Base name of the controller-attached slot that caches the MC source list. The
        /// controller's unique ID is appended to it, so each controller keeps its own list.
        /// </summary>
        private const string MCSourceCompletionDataName = "HMI_MCSourceCompletionData";
        /// <summary>
        /// Caches the MC source list on this instance. It stays null until the MCSources getter
        /// finds or builds a list.
        /// </summary>
        private List<SimpleCompletionData> _mcSources;

        /// <summary>
        /// Holds the snippet definitions, loaded once per type in the static constructor and then
        /// only read.
        /// </summary>
        private static readonly Snippets _snippets;

        /// <summary>
        /// Icon resource keys are resolved once in the static constructor and shared by every
        /// completion item of every editor instance.
        /// </summary>
        private static readonly ResourceKey _pageIconKey;
        private static readonly ResourceKey _propIconKey;
        private static readonly ResourceKey _varIconKey;
        private static readonly ResourceKey _tagIconKey;
        private static readonly ResourceKey _axisVarIconKey;
        private static readonly ResourceKey _slotVarIconKey;
        private static readonly ResourceKey _procVarIconKey;
        private static readonly ResourceKey _portVarIconKey;
        private static readonly ResourceKey _globalVarIconKey;
        private static readonly ResourceKey _TABLEIconKey;
        private static readonly ResourceKey _VRIconKey;
        private static readonly ResourceKey _IOIconKey;
        private static readonly ResourceKey _gotoPageIconKey;
        private static readonly ResourceKey _panelIconKey;
        private static readonly ResourceKey _keyboardIconKey;
        private static readonly ResourceKey _statementIconKey;
        private static readonly ResourceKey _functionIconKey;

        #region Priorities

        /// <summary>
        /// The list box sorts on Priority, so these values decide display order, highest first.
        /// Event actions use 0.9x, functions and commands 0.8x, system parameters 0.6x, constants
        /// 0.5x, and UI names and tags 0.4x. For example GotoPage at 0.94 is listed above
        /// ShowMsgBox at 0.93. Items with equal priority fall back to alphabetical Text order.
        /// </summary>
        private const double _priActionsGotoPage = 0.94;
        private const double _priActionsPanel = 0.93;
        private const double _priActionsKeyboard = 0.92;
        private const double _priActionsStatement = 0.91;

        /// <summary>
        /// Library functions (0.84) sit just above VR/TABLE (0.83), IO keywords (0.82) and
        /// token-table commands, local functions and snippets (0.81).
        /// </summary>
        private const double _priFunctions = 0.84;
        private const double _priVRTABLE = 0.83;
        private const double _priIO = 0.82;
        private const double _priNormalCmds = 0.81;

        /// <summary>
        /// The system-parameter bands are ordered AXIS, SLOT, PORT, PROC and then global, which
        /// follows the constant values and not the order AddSystemVariables is called in.
        /// </summary>
        private const double _priAxisParams = 0.65;
        private const double _priSlotParams = 0.64;
        private const double _priPortParams = 0.63;
        private const double _priProcParams = 0.62;
        private const double _priGlobalParams = 0.61;

        private const double _priSpecialTokens = 0.66;

        private const double _priConstTRUE = 0.54;
        private const double _priConstFALSE = 0.53;
        private const double _priConstON = 0.52;
        private const double _priConstOFF = 0.51;

        /// <summary>
        /// Page names rank highest among UI-reference items, and tags (0.4) rank lowest of all
        /// bands.
        /// </summary>
        private const double _priPageNames = 0.45;
        private const double _priCtrlNames = 0.44;
        private const double _priPropNames = 0.43;
        private const double _priVarNames = 0.42;
        private const double _priGlobalPropNames = 0.41;

        private const double _priTags = 0.4;

        #endregion

        /// <summary>
        /// The EditorPopup that hosts this editor, or null. It is discovered on Loaded through the
        /// Popup setter, which also wires its events.
        /// </summary>
        private EditorPopup _popup;

        /// <summary>
        /// Action keywords are shared by all instances and only added to the general list when
        /// EditingEventActions is true.
        /// </summary>
        private static List<SimpleCompletionData> ActionKeywords;
        /// <summary>
        /// Holds one completion item per snippet. The general list uses these items, and so does
        /// Tab expansion in OnKeyTextArea_PreviewKeyDown.
        /// </summary>
        private static CompletionDataForSnippet[] ActionSnippets;

        private static Type MyType;

        #region Translate Text Bindable To Text Property

        /// <summary>
        /// Becomes false only while the TextChanged handler copies Text into TextBindable.
        /// OnTextBindableChanged then skips writing the same value back into Text, which would
        /// otherwise feed back into TextChanged.
        /// </summary>
        private bool _notChangingTextBindable = true;

        #endregion

        #region Pre-Defined Tokens

        /// <summary>
        /// Lists names that already have a dedicated completion item or are statement keywords.
        /// AddCommandsFromTokenTable skips them so the list holds no duplicate plain command for
        /// them.
        /// </summary>
        private static List<string> s_preDefinedTokens = new List<string>();

        #endregion

        #region Static Constructor and Properties

        /// <summary>
        /// Runs once per type. It registers the dependency properties, resolves icons, fills the
        /// predefined token list, loads snippets and builds the action keywords. _snippets must
        /// exist before ActionSnippets is projected from it. The token list is ready before any
        /// instance can build MCSources.
        /// </summary>
        static DirectTextEditor()
        {
            MyType = typeof(DirectTextEditor);
            ContextControlNameProperty = DependencyProperty.Register("ContextControlName", typeof(string), MyType);
            // The TextBindable binding is two-way by default, so editor changes reach a bound
            // source without Mode=TwoWay, and source changes come back through
            // OnTextBindableChanged.
            TextBindableProperty = DependencyProperty.Register("TextBindable", typeof(string), MyType,
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTextBindableChanged));

            _pageIconKey = IconSet.itemPage;
            _varIconKey = IconSet.Variable16;
            _propIconKey = SharedLibrary.Themes.IconSet.PropertiesIcon;
            _tagIconKey = SharedLibrary.Themes.IconSet.Variables;
            _axisVarIconKey = SharedLibrary.Themes.IconSet.ServoMotor16;
            _slotVarIconKey = SharedLibrary.Themes.IconSet.Slot_16;
            _procVarIconKey = SharedLibrary.Themes.IconSet.Process_16;
            _portVarIconKey = SharedLibrary.Themes.IconSet.Port_16;
            _globalVarIconKey = PlugIns.HMIDesigner.Themes.IconSet.SystemParameter_16;
            _functionIconKey = SharedLibrary.Themes.IconSet.Function16;
            _TABLEIconKey = SharedLibrary.Themes.IconSet.TableViewer_16;
            _VRIconKey = SharedLibrary.Themes.IconSet.VR16;
            _IOIconKey = SharedLibrary.Themes.IconSet.DigitalIO_16;
            _gotoPageIconKey = IconSet.EventActionGotoPage;
            _panelIconKey = IconSet.EventActionDisplayPanel;
            _keyboardIconKey = IconSet.EventActionOpenKeyPad;
            _statementIconKey = IconSet.EventActionStatement;

            // Fills s_preDefinedTokens here so that every later AddCommandsFromTokenTable call can
            // filter against it.
            InitPreDefinedTokens();
            // The snippet set is read from an XML resource embedded in this assembly and is given
            // the controller, resource dictionary and localized strings to resolve its contents.
            _snippets = new Snippets("Jalvador.PlugIns.HMIDesigner.DirectTextEditorSnippetsDefinitions.xml",
                typeof(DirectTextEditor).Assembly, MPSingletons.Controller, HMIResourceDictionary.Instance, Localizable.ResourceManager);
            // Each snippet becomes a completion item at normal-command priority. The null image
            // only matters as a fallback when the snippet defines no toolbar image of its own.
            ActionSnippets = _snippets.CodeSnippets
                .Select(s => GetCompletionDataForSnippet(s, null, _priNormalCmds))
                .ToArray();

            // The bracketed action keywords are FirstWordOnly, so GetItemsList offers them only
            // when the word being typed is the first non-blank text on its line.
            ActionKeywords = new List<SimpleCompletionData>
            {
                new CompletionDataWithBrackets("OpenKeyPad")
                    {ImageKey = _keyboardIconKey, Priority = _priActionsKeyboard, FirstWordOnly = true},
                new CompletionDataWithBrackets("GotoPage")
                    {ImageKey = _gotoPageIconKey, Priority = _priActionsGotoPage, FirstWordOnly = true},
                new CompletionDataWithBrackets("ShowMsgBox")
                    {ImageKey = _panelIconKey, Priority = _priActionsPanel, FirstWordOnly = true},
                new CompletionDataWithBrackets("ShowTopPanel")
                    {ImageKey = _panelIconKey, Priority = _priActionsPanel, FirstWordOnly = true},
                new CompletionDataWithBrackets("CloseMsgBox")
                    {ImageKey = _panelIconKey, Priority = _priActionsPanel, FirstWordOnly = true},
                new CompletionDataWithBrackets("ShowMenu")
                    {ImageKey = _panelIconKey, Priority = _priActionsPanel, FirstWordOnly = true},
            }
            ;

            // Adds every StatementType strictly between First and Last, with both bounds excluded,
            // as a first-word keyword followed by a space. InitPreDefinedTokens walks the same
            // range so these names are not offered again as commands.
            for (var t = StatementType.First + 1; t < StatementType.Last; t++)
                ActionKeywords.Add(new SimpleCompletionData(t.ToString(), " ")
                    {ImageKey = _statementIconKey, Priority = _priActionsStatement, FirstWordOnly = true});
        }

        /// <summary>
        /// Builds a bitmap from an absolute URI. UriSource must be set between BeginInit and
        /// EndInit for WPF to load it.
        /// </summary>
        private static BitmapImage LoadImageFromResources(string uriName)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(uriName, UriKind.Absolute);
            image.EndInit();

            return image;
        }

        #endregion

        #region MCSources Initialization & Completion Data

        /// <summary>
        /// Returns the MC source list lazily. It first checks for a list already attached to the
        /// controller, so all editors of one controller share one list. Otherwise it builds one and
        /// attaches it. With no validator yet it builds nothing, returns null and retries on the
        /// next access, so callers must accept null, as GetItemsList does with ??.
        /// </summary>
        private List<SimpleCompletionData> MCSources
        {
            get
            {
                if (_mcSources == null)
                {
                    var controller = MPSingletons.Controller;
                    // The key is the fixed base name followed by the controller's unique ID,
                    // keeping lists of different controllers apart.
                    var mcSourceCompDataDepProp =
                        MCSourceCompletionDataName + controller.GetUniqueID();
                    var attachedObj = controller.GetAttachedObject(mcSourceCompDataDepProp) as List<SimpleCompletionData>;
                    if (attachedObj == null)
                    {
                        // The validator is resolved once, because the Validator property performs
                        // a fresh lookup on every access.
                        var validator = Validator;
                        if (validator != null)
                        {
                            var newMCSources = new List<SimpleCompletionData>();
                            // Parameter groups are added by modifier, each with its own icon and
                            // priority band. The "Global" group yields plain items, and the other
                            // groups yield items that append their modifier.
                            AddSystemVariables(validator, newMCSources, "AXIS", _axisVarIconKey, _priAxisParams);
                            AddSystemVariables(validator, newMCSources, "SLOT", _slotVarIconKey, _priSlotParams);
                            AddSystemVariables(validator, newMCSources, "PROC", _procVarIconKey, _priProcParams);
                            AddSystemVariables(validator, newMCSources, "PORT", _portVarIconKey, _priPortParams);
                            AddSystemVariables(validator, newMCSources, "Global", _globalVarIconKey, _priGlobalParams);
                            newMCSources.Add(new CompletionDataForFunction("VR")
                                {ImageKey = _VRIconKey, Priority = _priVRTABLE});
                            newMCSources.Add(new CompletionDataForFunction("TABLE")
                                {ImageKey = _TABLEIconKey, Priority = _priVRTABLE});
                            // Token-table commands are added after VR and TABLE. Those two names
                            // sit in the predefined token list, so the token table cannot add them
                            // a second time.
                            AddCommandsFromTokenTable(newMCSources);
                            // Local functions come from the page this editor edits. Because the
                            // finished list is shared through the controller, other editors reuse
                            // the local functions found by whichever editor built the list first.
                            AddLocalFunctions(newMCSources);
                            newMCSources.Add(new CompletionDataWithBrackets("IN")
                                {ImageKey = _IOIconKey, Priority = _priIO});
                            newMCSources.Add(new CompletionDataWithBrackets("OUT")
                                {ImageKey = _IOIconKey, Priority = _priIO});
                            newMCSources.Add(new CompletionDataWithBrackets("READ_OP")
                                {ImageKey = _IOIconKey, Priority = _priIO});
                            // The constants have a null suffix, so completing one inserts only the
                            // bare word.
                            newMCSources.Add(new SimpleCompletionData("TRUE", null) {Priority = _priConstFALSE});
                            newMCSources.Add(new SimpleCompletionData("FALSE", null) {Priority = _priConstTRUE});
                            newMCSources.Add(new SimpleCompletionData("ON", null) {Priority = _priConstON});
                            newMCSources.Add(new SimpleCompletionData("OFF", null) {Priority = _priConstOFF});

                            // The instance field and the controller slot point at the same list
                            // object.
                            _mcSources = newMCSources;
                            controller.SetAttachedObject(mcSourceCompDataDepProp, newMCSources);
                        }
                    }
                    else
                        _mcSources = attachedObj;
                }
                return _mcSources;
            }
        }

        /// <summary>
        /// Adds one item per system variable of a modifier group. For "Global" or an empty modifier
        /// the item inserts only the name. For any other modifier a CompletionDataWithModifier is
        /// used, whose suffix is the modifier. Completing X in the AXIS group on a bare line
        /// therefore yields "X AXIS()" with the caret inside the brackets.
        /// </summary>
        private static void AddSystemVariables(IValidatorContext validator, List<SimpleCompletionData> mcSources,
            string modifier,
            ResourceKey imageKey, double priority)
        {
            var isGlobal = String.IsNullOrEmpty(modifier) || modifier == "Global";
            foreach (var str in validator.MC.GetSystemVariables(modifier))
            {
                mcSources.Add(isGlobal ? new SimpleCompletionData(str, null)
                {
                    ImageKey = imageKey,
                    Priority = priority 
                } : 

                new CompletionDataWithModifier(str, modifier)
                {
                    ImageKey = imageKey,
                    Priority = priority 
                }
                );

            }
        }

        #endregion

        #region Init pre-defined tokens

        /// <summary>
        /// Collects the names that must not reappear as plain token-table commands: the five
        /// built-in names, the special tokens of MCSourceToSystemVariableBase and each statement
        /// keyword.
        /// </summary>
        private static void InitPreDefinedTokens()
        {
            s_preDefinedTokens.AddRange(new[] { "VR", "TABLE", "IN", "OUT", "READ_OP" });
            s_preDefinedTokens.AddRange(MCSourceToSystemVariableBase.SpecialTokens);

            for (var t = StatementType.First + 1; t < StatementType.Last; t++)
                s_preDefinedTokens.Add(t.ToString());
        }

        #endregion

        #region Adding Available Commands

        /// <summary>
        /// Turns each normal token of the controller's token table into a completion item, skipping
        /// predefined names. A token without brackets becomes a command item that inserts the name
        /// plus a space. A token with brackets becomes a function item that inserts "()". Both then
        /// open the template window, and both use normal-command priority.
        /// </summary>
        private static void AddCommandsFromTokenTable(List<SimpleCompletionData> mcSources)
        {
            var controller = MPSingletons.Controller;
            var tknTable = controller?.TokenTable;
            // The token table is read through a null-conditional access, but the loop then
            // enumerates its result directly, so a controller and token table are expected to
            // exist when this runs.
            foreach (var token in tknTable.FilterTokens<TokenNormal_t>())
            {
                var tknName = token._name;
                if (!s_preDefinedTokens.Contains(tknName))
                {
                    SimpleCompletionData tknToAdd;
                    if (!token._hasBrackets)
                    {
                        tknToAdd = new CompletionDataForCommand(tknName);
                        tknToAdd.Priority = _priNormalCmds;
                    }
                    else
                    {
                        tknToAdd = new CompletionDataForFunction(tknName);
                        tknToAdd.Priority = _priNormalCmds;
                    }

                    mcSources.Add(tknToAdd);
                }
            }
        }

        #endregion

        #region Add Available Snippets

        /// <summary>
        /// Wraps a snippet as a completion item. The given image is used only when the snippet set
        /// no toolbar image of its own, and firstWordOnly defaults to false.
        /// </summary>
        private static CompletionDataForSnippet GetCompletionDataForSnippet(SnippetSource snippetSource,
            ResourceKey imageKey,
            double priority, bool firstWordOnly = false)
        {
            var result = new CompletionDataForSnippet(snippetSource) { Priority = priority, FirstWordOnly = firstWordOnly };
            if (result.ImageKey == null)
                result.ImageKey = imageKey;
            return result;
        }

        #endregion

        #region Add Local Functions

        /// <summary>
        /// Adds the parent template's local functions as function items, but only when the edited
        /// page is owned by a RootItem and the design chain down to LocalFunctions is non-null.
        /// Otherwise it adds nothing.
        /// </summary>
        private void AddLocalFunctions(List<SimpleCompletionData> mcSources)
        {
            if (Validator.PageEditor.Page.Owner is RootItem rootItem)
            {
                var design = this.Validator.Design;
                if (design != null
                    && design.PrivateTGT.ParentTGT != null
                    && design.PrivateTGT.ParentTGT.LocalFunctions != null)
                    foreach (var lf in design.PrivateTGT.ParentTGT.LocalFunctions)
                        mcSources.Add(new CompletionDataForFunction(lf.Name) {Priority = _priNormalCmds});
            }
        }

        #endregion

        #region Popup Handling

        /// <summary>
        ///     This property implements a hook to the EditorPopup, which is handled in order to keep the popup
        ///     'ontop', while auto completion window is open, so all available suggestions are seen
        /// </summary>
        public EditorPopup Popup
        {
            get { return _popup; }
            // Swapping popups detaches both handlers from the old one. The handlers are removed
            // before being added on the new one, so assigning the same popup object again after a
            // null never subscribes twice.
            set
            {
                if (_popup != value)
                {
                    if (_popup != null)
                    {
                        _popup.PropertyChanged -= OnPopup_PropertyChanged;
                        _popup.Closed -= OnPopup_Closed;
                    }
                    _popup = value;
                    if (_popup != null)
                    {
                        _popup.PropertyChanged -= OnPopup_PropertyChanged;
                        _popup.PropertyChanged += OnPopup_PropertyChanged;
                        _popup.Closed -= OnPopup_Closed;
                        _popup.Closed += OnPopup_Closed;
                    }
                }
            }
        }

        /// <summary>
        ///     If the popup 'IsModified', then we need to ensure that it stays in the topmost layer
        ///     whenever auto completion window is open
        /// </summary>
        private void OnPopup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to the IsModified property turning true while a completion window is
            // open. It queues, at Input priority, a SetWindowPos call that moves the completion
            // window to the non-topmost band. The flags keep its size, position and activation
            // unchanged, and the call does not wait for the window manager.
            if (e.PropertyName == "IsModified"
                && _completionWindow != null && _popup.IsModified)
                _completionWindow.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action) delegate
                {
                    // The completion window must already be shown to have an HwndSource, which
                    // holds because _completionWindow is only assigned just before Show.
                    var isrc = PresentationSource.FromVisual(_completionWindow) as HwndSource;
                    Windows.Native.User32.SetWindowPos(isrc.Handle, Windows.Native.NativeConstants.HWND_NOTOPMOST,
                        0, 0, 0, 0,
                        Windows.Native.SetWindowPosFlags.SWP_NOSIZE | Windows.Native.SetWindowPosFlags.SWP_NOMOVE |
                        Windows.Native.SetWindowPosFlags.SWP_NOACTIVATE |
                        Windows.Native.SetWindowPosFlags.SWP_ASYNCWINDOWPOS);
                });
        }

        /// <summary>
        ///     Cleanup the pending intellisense window, if any
        /// </summary>
        private void OnPopup_Closed(object sender, EventArgs e)
        {
            // Closing the hosting popup also closes the list it spawned, and clearing the field
            // lets the next keystroke open a new one.
            if (_completionWindow != null)
            {
                _completionWindow.Close();
                _completionWindow = null;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// When true, the general list also holds the action keywords, and the first-word rule of
        /// GetItemsList filters them.
        /// </summary>
        public bool EditingEventActions { get; set; }

        /// <summary>
        ///     React on text entered:
        ///     1) show intellisense if user starts typing something
        ///     2) open ui selection helper on entering % or }
        /// </summary>
        private void OnTextArea_TextEntered(object sender, string e)
        {
            // Handles only single-character input, and only when code completion is enabled and no
            // list is open. A caret inside a ' comment ends it. A first opener that succeeds stops
            // the rest: the UI-reference list for %, {, :, . or an identifier character, then the
            // template window after '(' or whitespace, then the general list for identifier
            // characters.
            var openedOne = false;
            if (Settings.Default.DirectTextEditor_CodeCompletion && _completionWindow == null
                                                                 && e.Length == 1)
            {
                var c = e[0];
                var typingText = char.IsLetter(c) || c == '_';
                // The returned caretPos is the caret's index within the line text, and
                // lineStartPos is the document offset of the line start.
                var lineText = GetLineAtCaret(out var lineStartPos, out var caretPos, out var dl);

                var iStartComment =
                    HMIComponents.Parser.FindCommentSuffix(lineText, 0, false, '\'');
                // abort if in comment
                if (iStartComment >= 0 && iStartComment <= caretPos) return;

                if (c == '%' || c == '{' || c == ':' || c == '.' || typingText)
                    openedOne = OpenUIRefCompletionWindow(lineText, lineStartPos, caretPos, false);

                // Because e has exactly one character here, e[e.Length - 1] is that character.
                // Typing "F(" therefore asks the template window about F.
                if (!openedOne && Settings.Default.DirectTextEditor_CommandTemplate &&
                    (e[e.Length - 1] == '(' || char.IsWhiteSpace(e[e.Length - 1])))
                    openedOne = OpenCommandTemplateWindow(lineText, dl, e);

                if (!openedOne && typingText)
                    openedOne = OpenMCSourceOrEventActionCompletionWindow(lineText, lineStartPos, caretPos, false);
            }
        }

        /// <summary>
        ///     respond to ctrl+space
        /// </summary>
        private void OnTextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Alt+Space needs both modifiers, since HasFlag checks every bit of the combined
            // flag, and it opens the template for the function around the caret. Ctrl+Space
            // without Alt forces the completion lists with autoCompleteSingleChoice set, so a
            // single match is inserted at once.
            if (e.Key == Key.Space)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt | ModifierKeys.Control) &&
                    Settings.Default.DirectTextEditor_CommandTemplate)
                {
                    // open command settings editor
                    var caret = TextArea.Caret;
                    // Caret.Line and Caret.Column are 1-based, so Line - 1 indexes the document's
                    // line collection and Column - 2 is the index of the character just left of
                    // the caret.
                    var dl = Document.Lines[caret.Line - 1];
                    var lineText = Document.GetText(dl);

                    var iStartComment = HMIComponents.Parser.FindCommentSuffix(lineText, 0, false, '\'');
                    // abort if in comment
                    if (iStartComment >= 0 && iStartComment <= caret.Column - 1) return;

                    var item = FunctionSearchResult.FindFunctionFromPos(lineText, caret.Column - 2);
                    if (item == null || !item.Function.HasParameters)
                        return;

                    // The template range starts at the parameter start of the found call,
                    // converted from a line index to a document offset.
                    var startLine = caret.Line;
                    var startPos = item.ParamStartPos + dl.Offset;

                    // Returns early when the window already shows this function from the same line
                    // and start offset, so repeated Ctrl+Alt+Space presses do not reset its state.
                    if (_commandTemplateWindow != null && _commandTemplateWindow.CommandList.CommandData == item.Function
                                                       && _commandTemplateWindow.StartLine == startLine &&
                                                       _commandTemplateWindow.StartOffset == startPos
                    )
                        return;

                    // The initializer counts the call's parameters up to the caret and has the
                    // template list select the parameter the caret is in, instead of always the
                    // first.
                    OpenCommandTemplateWindow(item.Function, startLine, startPos, item.ParamEndPos + dl.Offset,
                        d =>
                        {
                            var posInLine = CaretOffset - dl.Offset;
                            var pedm = new List<Span>();
                            var lastIndex = -1;
                            int count;
                            Parser_BAS.CountParameters(lineText, item.Function.ParamDelimiter, item.ParamStartPos,
                                item.ParamEndPos - item.ParamStartPos, posInLine,
                                out count, out lastIndex, pedm);
                            d.CommandList.SelectItemFiltering(pedm, lineText, lastIndex);
                        });
                }
                else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) &&
                         Settings.Default.DirectTextEditor_CodeCompletion)
                {
                    // Marking the key handled stops the space from being typed into the document.
                    e.Handled = true;

                    var lineText = GetLineAtCaret(out var lineStartPos, out var caretPos);
                    var iStartComment =
                        HMIComponents.Parser.FindCommentSuffix(lineText, 0, false, '\'');
                    // abort if in comment
                    if (iStartComment >= 0 && iStartComment <= caretPos) return;

                    // A UI reference takes precedence, and the general list is tried only when the
                    // caret is not inside a %/{ reference.
                    if (!OpenUIRefCompletionWindow(lineText, lineStartPos, caretPos, true))
                        OpenMCSourceOrEventActionCompletionWindow(lineText, lineStartPos, caretPos, true);
                }
            }
        }

        private void OnTextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Forwards the event to a virtual method so subclasses can change or extend Tab
            // handling.
            OnKeyTextArea_PreviewKeyDown(sender, e);
        }

        /// <summary>
        /// Tab expands a snippet when snippets are enabled, the caret is outside comments and
        /// strings, and a word ends exactly at the caret. The word must equal a snippet shortcut
        /// under case-sensitive string.Compare. For the line "ab" with the caret at 2, GetWordAtPos
        /// gives index 0 and length 2, and 0 + 2 equals the caret.
        /// </summary>
        protected virtual void OnKeyTextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Snippet
            if (e.Key == Key.Tab && Settings.Default.DirectTextEditor_EnableSnippets)
            {
                var lineText = GetLineAtCaret(out var lineStartPos, out var caretPos);
                if (Parser_BAS.IsInCommentOrQuotedString(lineText, caretPos) == Parser_BAS.InQuoteOrComment.No)
                    if (Parser_BAS.GetWordAtPos(lineText, caretPos, out var index, out var length) &&
                        index + length == caretPos)
                    {
                        var word = lineText.Substring(index, length);
                        var actionSnippet =
                            ActionSnippets.FirstOrDefault(item => string.Compare(item.Text, word) == 0);
                        if (actionSnippet != null)
                        {
                            // The word range becomes an anchor segment in document offsets, and a
                            // synthetic Tab key event is passed as the insertion request the
                            // snippet receives.
                            var insertOffset = lineStartPos + index;
                            actionSnippet.Complete(TextArea, new AnchorSegment(TextArea.Document, insertOffset, length),
                                new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromDependencyObject(this), Environment.TickCount, Key.Tab));
                            // Handling the event keeps the Tab character out of the document after
                            // the snippet has been applied.
                            e.Handled = true;
                        }
                    }
            }
        }

        /// <summary>
        ///     This handles the case in which the intellisense window is open while the user types something
        ///     that is not a valid part of an intellisense item - this way the intellisense window stays open and in context.
        /// </summary>
        private void OnTextArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // While a list is open, a typed character that is not a letter, digit or underscore
            // commits the selected item. This needs the caret past the line start and no
            // punctuation just before it. If the committed text then ends with the typed text
            // right before the caret, that copy is removed, because the unhandled input still
            // inserts the character afterwards.
            if (_completionWindow != null)
            {
                var requestInsertionEventHandled = false;
                var length = e.Text.Length;
                var caret = TextArea.Caret;
                if (length > 0 && !char.IsLetterOrDigit(e.Text[0]) &&
                    e.Text[0] != '_')
                {
                    DocumentLine dl = Document.Lines[caret.Line - 1];
                    int lineStartOffset = dl.Offset;
                    // This is the caret's zero-based index within its line. At 0 there is no
                    // previous character to test, so nothing is committed.
                    int posOnLine = caret.Offset - lineStartOffset; // current cursor position on line
                    if (posOnLine > 0 &&
                        !char.IsPunctuation(Document.GetCharAt(caret.Offset - 1))
                    )
                    {
                        _completionWindow.CompletionList.RequestInsertion(e);
                        requestInsertionEventHandled = true;
                    }
                }

                // The bounds check keeps GetText from reading before offset 0 when the caret sits
                // near the start of the document.
                if (requestInsertionEventHandled && caret.Offset - length >= 0 &&
                    Document.GetText(caret.Offset - length, length) == e.Text)
                    Document.Remove(caret.Offset - length, length);
            }
        }

        #endregion

        #region Open Auto-Complete Window

        /// <summary>
        /// Opens the general list for the identifier around the caret and returns false inside
        /// quotes or when IsAtIdentifier fails. When the caret is at index 0 no word range exists,
        /// so the list opens at the line start with no word to filter by.
        /// </summary>
        private bool OpenMCSourceOrEventActionCompletionWindow(string lineText, int lineStartPos, int caretPos,
            bool autoCompleteSingleChoice)
        {
            // no intellisense window if user is not at identifier / keyword
            if (HMIComponents.Parser.IsInQuotes(lineText, caretPos))
                return false;
            int wordStart, wordEnd;
            bool firstWord;
            if (!IsAtIdentifier(lineText, caretPos, out firstWord, out wordStart, out wordEnd))
                return false;

            // The first-word flag from IsAtIdentifier decides whether FirstWordOnly action
            // keywords are included.
            var items = GetItemsList(firstWord);

            if (wordStart >= 0)
                return OpenCompletionWindow(lineText.Substring(wordStart, wordEnd - wordStart),
                    lineStartPos + wordStart, items, autoCompleteSingleChoice);
            else
                return OpenCompletionWindow(null, lineStartPos,
                    items, autoCompleteSingleChoice);
        }

        /// <summary>
        /// Assembles the general list from MC sources, library functions (if a library manager is
        /// attached to the project), action keywords when editing event actions, and snippets. Each
        /// existing item whose Text equals a snippet shortcut is replaced in place by a plain copy
        /// that carries a "snippet available" description. Snippets that matched no item are
        /// appended.
        /// </summary>
        private List<SimpleCompletionData> GetItemsList(bool firstWord)
        {
            var project = MPSingletons.MainWindow.Project;
            var iItemMgr = project?.GetAttachedObject("MinoLinLibraryManager_Name") as IItemManager;
            // The library is copied once here only to size the list. Another copy is taken below
            // to create the items.
            var functionsCount = iItemMgr != null ? iItemMgr.CopyItems().Count() : 0;
            var mcSources = MCSources ?? new List<SimpleCompletionData>();
            var newCapacity = mcSources.Count + functionsCount;
            var includeEventActions = EditingEventActions;
            if (includeEventActions)
                newCapacity += ActionKeywords.Count;
            var allCompletionData = new List<SimpleCompletionData>(newCapacity);
            allCompletionData.AddRange(mcSources);
            if (functionsCount > 0)
                allCompletionData.AddRange(iItemMgr.CopyItems()
                    .Select(f => new CompletionDataForFunction(f.Name)
                        {ImageKey = _functionIconKey, Priority = _priFunctions}));
            if (includeEventActions)
                allCompletionData.AddRange(ActionKeywords.Where(a => firstWord || !a.FirstWordOnly));

            // add usable code snippets
            if (Settings.Default.DirectTextEditor_EnableSnippets)
            {
                // The join is a deferred query, so each later foreach, Count or group join runs it
                // again against the list as it stands at that moment.
                var snippetCompletionData = ActionSnippets.Join(allCompletionData,
                    s => s.Text,
                    cd => cd.Text,
                    (s, cd) => new {CodeSnippet = s, CompletionData = cd});

                foreach (var i in snippetCompletionData)
                {
                    // An item with no description of its own gets the snippet's description text.
                    // An item with a string description keeps its own text. An item with any other
                    // description object is left untouched.
                    if (i.CompletionData.Description == null)
                    {
                        // The copy is inserted at the original's index and the original is then
                        // removed, so the merged item keeps its position in the list.
                        allCompletionData.Insert(allCompletionData.IndexOf(i.CompletionData),
                            GetCompletionDataForAvailableSnippet(i.CompletionData, i.CodeSnippet.Description as string,
                                i.CodeSnippet.ImageKey));
                        allCompletionData.Remove(i.CompletionData);
                    }
                    else if (i.CompletionData.Description is string actualDescriptoin)
                    {
                        allCompletionData.Insert(allCompletionData.IndexOf(i.CompletionData),
                            GetCompletionDataForAvailableSnippet(i.CompletionData, actualDescriptoin,
                                i.CodeSnippet.ImageKey));
                        allCompletionData.Remove(i.CompletionData);
                    }
                }

                // insert all snippets that have not been matched with an existing item
                if (snippetCompletionData.Count() !=
                    ActionSnippets.Count())
                    allCompletionData.AddRange(from actionSnippet in ActionSnippets
                        join usedSnippet in snippetCompletionData on actionSnippet equals usedSnippet.CodeSnippet into us
                        from sn in us.DefaultIfEmpty()
                        where sn == null
                        select actionSnippet);
            }

            return allCompletionData;
        }

        /// <summary>
        /// Builds a plain copy of the item with an empty suffix, because an empty string is not
        /// null and so Copy replaces the old suffix. Accepting the copy inserts only the word,
        /// which Tab can then expand. Its description becomes a styled text block built from the
        /// localized template, the item's text and the snippet description.
        /// </summary>
        private static SimpleCompletionData GetCompletionDataForAvailableSnippet(SimpleCompletionData data,
            string description,
            ResourceKey image)
        {
            // change actual Description (that is for editor documentation) with something that explains prefix removal and snippet description
            var st = data.Copy(string.Empty);
            st.Description = new TextBlockWithInlineStyling()
            {
                FormattedText = string.Format(
                    SharedLibrary.Properties.Localizable
                        .StrCodeSnippetIsAvailable,
                    data.Text, description)
            };

            // The snippet image is used only when the copied item had no icon.
            if (st.ImageKey == null)
                st.ImageKey = image;

            return st;
        }

        /// <summary>
        /// Finds the identifier around the caret and returns false for a null line, a caret outside
        /// 0..Length, or a word beginning with a digit. In "x = abc" with the caret at 6, it scans
        /// left over b and a, so the word spans [4, 7). The '=' found left of the word sets
        /// firstWord to false.
        /// </summary>
        private bool IsAtIdentifier(string lineText, int caretPos, out bool firstWord, out int wordStartPos,
            out int wordEndPos)
        {
            wordStartPos = wordEndPos = -1;
            firstWord = true;
            if (lineText == null)
                return false;
            if (caretPos < 0 || caretPos > lineText.Length)
                return false;
            var wordStart = caretPos - 1;
            // This flag ends up true exactly when the loop body runs at least once, that is when
            // caretPos is at least 1.
            var anyValidCharForWord = false;
            while (wordStart >= 0)
            {
                var c = lineText[wordStart];
                if (!(c == '_' || char.IsLetterOrDigit(c)))
                {
                    anyValidCharForWord = true;
                    break;
                }

                anyValidCharForWord = true;
                wordStart--;
            }

            if (anyValidCharForWord)
            {
                // Rejects numbers: for "12" with the caret at 2, wordStart ends at -1 and
                // lineText[0] is a digit, so no list opens.
                if (wordStart < lineText.Length - 1 && char.IsDigit(lineText[wordStart + 1]))
                    return false;
                wordStartPos = wordStart + 1;
                wordEndPos = caretPos;
                // The word also extends right of the caret over identifier characters, so
                // completion can replace a whole word the caret sits inside.
                while (wordEndPos < lineText.Length)
                {
                    var c = lineText[wordEndPos];
                    if (!(c == '_' || char.IsLetterOrDigit(c)))
                        break;
                    wordEndPos++;
                }
            }

            // Scans left from the character before the word. Any non-whitespace character there
            // means the word is not the first on its line.
            while (wordStart >= 0)
                if (!char.IsWhiteSpace(lineText[wordStart]))
                {
                    firstWord = false;
                    break;
                }
                else
                    wordStart--;

            return true;
        }

        /// <summary>
        /// Runs after a control name has been completed. It lists that control's properties and
        /// variables, each inserted at the caret as ".name" followed by the closing delimiter. For
        /// "%Btn1" with the caret at 5, the substring from index 1 with length 3 + 1 gives "Btn1",
        /// and choosing property P yields "%Btn1.P%".
        /// </summary>
        private bool OpenUIRefCompletionWindowForProps(string lineText, int lineStartPos, int caretPos)
        {
            var validator = Validator;
            if (validator == null) return false;
            if (!Utilities.IsInUIPropScope(lineText, caretPos,
                out var uialStart, out var uiidstart,
                out var uiidend, out var uiaelend))
                return false;

            // It returns true without opening a window when no properties or variables were found.
            var items = new List<ICompletionData>();

            // items: properties of the current control
            var prefix = ".";
            // In this code uialStart indexes the opening delimiter. A '%' reference is closed with
            // "%", and any other reference with "}".
            var displayedText = lineText[uialStart] == '%' ? "%" : "}";
            var insertionPos = lineStartPos + caretPos;
            var controlNameToSearch =
                lineText.Substring(uialStart + 1, caretPos - 1 - uialStart);
            if (!string.IsNullOrEmpty(controlNameToSearch))
            {
                var iPropsOfControl =
                    validator.EnumPropertiesOfControl(controlNameToSearch, false);
                if (iPropsOfControl != null)
                    foreach (var propname in iPropsOfControl)
                        items.Add(new PropertyCompletionData(propname.Item1, displayedText, prefix, false));

                var iVarsOfControl = validator.EnumVariablesOfControl(controlNameToSearch);
                if (iVarsOfControl != null)
                    foreach (var varname in iVarsOfControl)
                        items.Add(new VarCompletionData(varname.Item1, displayedText, prefix));
            }

            return items.Count == 0 || OpenCompletionWindow(null, insertionPos, items, false);
        }

        /// <summary>
        /// Builds the UI-reference list from the positions IsInUIPropScope returns, used here as
        /// the opening delimiter, the ':' page separator, the '.' property separator and the
        /// reference end. With no separator it offers pages, tags and global variables. Without
        /// '.', it offers controls of the current or a named page. It always adds properties and
        /// variables of the named or implied control, or of the page.
        /// </summary>
        private bool OpenUIRefCompletionWindow(string lineText, int lineStartPos, int caretPos,
            bool autoCompleteSingleChoice)
        {
            var validator = Validator;
            if (validator == null) return false;
            if (!Utilities.IsInUIPropScope(lineText, caretPos,
                out var uialStart, out var uiidstart,
                out var uiidend, out var uiaelend))
                return false;

            var displayedText = lineText[uialStart] == '%' ? "%" : "}";
            var items = new List<ICompletionData>();

            string word = null;
            int startPos;
            // Pages, tags and globals are offered only before any ':' or '.' has been typed,
            // because those separators narrow the reference to a page or control.
            if (uiidstart < 0 && uiidend < 0)
            {
                //Page Name items
                foreach (var pageName in validator.PageNames)
                    items.Add(new PageCompletionData(pageName));
                //tags
                foreach (var tagname in validator.MC.HmiTags)
                    items.Add(new TagCompletionData(tagname, displayedText, null));

                // Global variables get the lower global-property priority, and
                // PropertyCompletionData receives isGlobal set to true.
                if (validator.PrivateTGT.ParentTGT != null)
                    foreach (var globalVar in validator.PrivateTGT.ParentTGT.GlobalVariables)
                        items.Add(new PropertyCompletionData(globalVar.Name, displayedText, null, true));
            }

            startPos = lineStartPos;
            // items: all control names (and optionally page if separated with :)                       
            if (uiidend < 0)
            {
                // With a ':' the word being replaced is the text after the separator, and control
                // names come from the named page. An empty page name, as in "%:", or this page's
                // own name uses the local control list.
                if (uiidstart >= 0)
                {
                    // page qualifier specified
                    word = lineText.Substring(uiidstart + 1, uiaelend - uiidstart - 1);
                    startPos += uiidstart + 1;
                    var pageName = lineText.Substring(uialStart + 1, uiidstart - uialStart - 1);
                    if (pageName == string.Empty || pageName == validator.PageEditor.Page.Name)
                        foreach (var controlName in validator.ControlNames)
                            items.Add(new ControlCompletionData(controlName));
                    else
                    {
                        // we have a page name from another file
                        var ienum = (validator.PageEditor.Page.Owner as RootItem)?.EnumPageControlsNames(pageName);
                        if (ienum != null)
                            foreach (var tuple in ienum)
                            {
                                items.Add(new ControlCompletionData(tuple.Item2.Name));
                            }
                    }
                }
                else
                {
                    word = lineText.Substring(uialStart + 1, uiaelend - uialStart - 1);
                    startPos += uialStart + 1;
                    // just show all control names:
                    foreach (var controlName in validator.ControlNames)
                        items.Add(new ControlCompletionData(controlName));
                }
            }

            // items: properties of the specified (or implied) control
            if (uiidend >= 0 || uialStart >= 0 || uiidstart >= 0)
            {
                string trailString;
                // After '.', only the property name is replaced, with no prefix. Without '.', a
                // chosen property gets "." after a page qualifier, or ":." when no page was typed.
                // "%ab" thus becomes "%:.P%", meaning property P of the current page.
                if (uiidend >= 0)
                { 
                    // properties on a different local control where property name is being entered
                    word = lineText.Substring(uiidend + 1, uiaelend - uiidend - 1);
                    startPos += uiidend + 1;
                    trailString = null; // insert only name
                }
                else
                    trailString = uiidstart >= 0 ? "." : ":.";
                string controlNameToSearch;
                // When the '.' directly follows the delimiter, as in "%.", the control is
                // ContextControlName. Otherwise the control is the text between the delimiter and
                // '.'. With no '.', the search key is the page name followed by ":".
                if (uiidend > uialStart)
                    controlNameToSearch = uiidend == uialStart + 1
                        ? ContextControlName
                        : lineText.Substring(uialStart + 1, uiidend - uialStart - 1);
                else
                {
                    // use this page
                    var pageName = uiidstart >= 0
                        ? lineText.Substring(uialStart + 1, uiidstart - uialStart - 1)
                        : validator.PageEditor.Page.Name;
                    controlNameToSearch = pageName + ":";
                }

                if (!string.IsNullOrEmpty(controlNameToSearch))
                {
                    var iPropsOfControl =
                        validator.EnumPropertiesOfControl(controlNameToSearch, false);
                    if (iPropsOfControl != null)
                        foreach (var propname in iPropsOfControl)
                            items.Add(new PropertyCompletionData(propname.Item1, displayedText, trailString, false));

                    var iVarsOfControl = validator.EnumVariablesOfControl(controlNameToSearch);
                    if (iVarsOfControl != null)
                        foreach (var varname in iVarsOfControl)
                            items.Add(new VarCompletionData(varname.Item1, displayedText, trailString));
                }
            }

            // An empty item list counts as success without showing anything, so callers try no
            // other opener.
            return items.Count == 0 || OpenCompletionWindow(word, startPos, items, autoCompleteSingleChoice);
        }

        /// <summary>
        ///     This method opens an instance of intellisense window, filling it with the supplied list of
        ///     items
        /// </summary>
        private bool OpenCompletionWindow(string word, int startPos, IEnumerable<ICompletionData> items,
            bool autoCompleteSingleChoice)
        {
            if (_completionWindow != null)
            {
                _completionWindow.Close();
                _completionWindow = null;
            }

            var textArea = TextArea;
            var completionWindow = new CompletionWindowEx(textArea) {Background = Background};
            // The popup is locked only while this window is loaded and unlocked when it closes,
            // and only if the popup was not already locked by someone else.
            if (_popup != null && !_popup.Locked)
            {
                completionWindow.Loaded += (o, e) => { _popup.Locked = true; };
                completionWindow.Closed += (o, e) => { _popup.Locked = false; };
            }

            // The later OrderBy becomes the sort key, so items are added in Text order. The sort
            // descriptions added after opening make Priority the primary order on screen.
            if (items != null)
                foreach (var d in items.OrderByDescending(item => item.Priority).OrderBy(sorted => sorted.Text))
                    completionWindow.CompletionList.CompletionData.Add(d);
            completionWindow.CompletionList.IsFiltering = true;
            completionWindow.CloseWhenCaretAtBeginning = true;
            // set explicitly since we may have inserted control names
            completionWindow.StartOffset = startPos;
            if (word != null)
            {
                var partialWord = word;
                var actCurPos = textArea.Caret.Offset;
                // For the word "abc" at startPos 10 with the caret at 12, the filter uses "ab"
                // while EndOffset stays at 13. Accepting an item replaces the whole word,
                // including the "c" right of the caret.
                if (actCurPos >= startPos && actCurPos < startPos + word.Length)
                {
                    partialWord = word.Substring(0, actCurPos - startPos);
                }

                completionWindow.EndOffset = startPos + word.Length;
                completionWindow.CompletionList.SelectItem(partialWord);
                // With the caret at the word start the filter is empty, so the full word is
                // selected with filtering briefly off, which highlights it without hiding any
                // entries.
                if (partialWord.Length == 0)
                {
                    var oldfiltering = completionWindow.CompletionList.IsFiltering;
                    completionWindow.CompletionList.IsFiltering = false;
                    completionWindow.CompletionList.SelectItem(word);
                    completionWindow.CompletionList.IsFiltering = oldfiltering;
                }

                if (completionWindow.CompletionList.ListBox.Items.Count == 0)
                {
                    completionWindow.Close();
                    completionWindow = null;
                }
                else if (completionWindow.CompletionList.ListBox.Items.Count == 1)
                {
                    var singleData = completionWindow.CompletionList.SelectedItem;
                    if (autoCompleteSingleChoice ||
                        String.Equals(singleData.Text, partialWord, StringComparison.OrdinalIgnoreCase))
                    {
                        // insert if not already complelely inserted due selection via CompletionList.SelectItem
                        if (partialWord.Length < singleData.Text.Length)
                            completionWindow.CompletionList.RequestInsertion(EventArgs.Empty);
                        completionWindow.Close();
                        completionWindow = null;
                    }
                }
            }

            if (completionWindow != null)
            {
                _completionWindow = completionWindow;
                // The Closed handler clears the field and gives Enter, Escape and Cancel back to
                // the popup, which are suspended while the list is open.
                _completionWindow.Closed += (a, b) =>
                {
                    _completionWindow = null;
                    if (_popup != null)
                        _popup.SuspendEnterEscapeOrCancel = false;
                };
                var propSort = new System.ComponentModel.SortDescription("Priority",
                    System.ComponentModel.ListSortDirection.Descending);
                _completionWindow.CompletionList.ListBox.Items.SortDescriptions.Add(propSort);
                var propSortText = new System.ComponentModel.SortDescription("Text",
                    System.ComponentModel.ListSortDirection.Ascending);
                _completionWindow.CompletionList.ListBox.Items.SortDescriptions.Add(propSortText);

                // Clearing the selection keeps Enter or a delimiter from committing an item the
                // user never picked.
                _completionWindow.CompletionList.SelectedItem = null;
                _completionWindow.Show();
                if (_popup != null)
                {
                    _popup.SuspendEnterEscapeOrCancel = true;

                    // Set intellisense window TopMost only when hosted popup not Locked (TopMost currently)
                    if (!_popup.Locked)
                    {
                        var isrc = PresentationSource.FromVisual(_completionWindow) as HwndSource;
                        Windows.Native.User32.SetWindowPos(isrc.Handle, Windows.Native.NativeConstants.HWND_TOPMOST, 0,
                            0, 0, 0,
                            Windows.Native.SetWindowPosFlags.SWP_NOSIZE | Windows.Native.SetWindowPosFlags.SWP_NOMOVE |
                            Windows.Native.SetWindowPosFlags.SWP_NOACTIVATE |
                            Windows.Native.SetWindowPosFlags.SWP_ASYNCWINDOWPOS);
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///     Opens CommandTemplateWindow at corrent position.
        /// </summary>
        private static void OpenCommandTemplateWindowAtPosition(TextArea textArea)
        {
            if (!Settings.Default.DirectTextEditor_CommandTemplate)
                return;
            if (textArea.FindVisualParent<DirectTextEditor>() is DirectTextEditor ddselc)
            {
                var lineText = ddselc.GetLineAtCaret(out var lineStartPos, out var caretPos, out var dl);
                ddselc.OpenCommandTemplateWindow(lineText, dl, null);
            }
        }

        /// <summary>
        /// Opens the template window for the word just before the typed character. It returns false
        /// in comments or strings, when no word is found, or when the intellisense item is unknown
        /// or takes no parameters. For "F(" with the caret at column 3, the scan starts at index 0,
        /// which is F. The range starts at the '(' and runs to the end of the line, or to the
        /// matching bracket when '(' was typed.
        /// </summary>
        private bool OpenCommandTemplateWindow(string lineText, DocumentLine dl, string enteredText)
        {
            var caret = TextArea.Caret;
            if (SharedLibrary.Parser_BAS.IsInCommentOrQuotedString(lineText, caret.Column - 1) !=
                SharedLibrary.Parser_BAS.InQuoteOrComment.No)
                return false;

            // Column is 1-based, so Column - 3 skips the character that was just entered and
            // starts at the character before it. Whitespace such as in "F (" is skipped.
            var idxLastTestedChar = caret.Column - 3;
            while (idxLastTestedChar >= 0 && char.IsWhiteSpace(lineText[idxLastTestedChar]))
                idxLastTestedChar--;

            int wordStart, wordLen;
            if (idxLastTestedChar < 0 ||
                !SharedLibrary.Parser_BAS.GetWordAtPos(lineText, idxLastTestedChar, out wordStart,
                    out wordLen))
                return false;

            var word = lineText.Substring(wordStart, wordLen);
            var item = Intellisense_BAS.GetInstance().GetItem(word);
            if (item == null || !item.HasParameters)
                return false;

            var startOffset = TextArea.Caret.Offset - 1;
            var endOffset = dl.EndOffset;
            if (!string.IsNullOrEmpty(enteredText) && enteredText[enteredText.Length - 1] == '(')
            {
                // check if enclosing brackets exists
                endOffset = SharedLibrary.Parser_BAS.MatchOpeningBracket(lineText, idxLastTestedChar + 1, lineText.Length);
                // MatchOpeningBracket is treated as returning an index within the line, which
                // becomes a document offset by adding the line start. A negative result means no
                // matching bracket, and the range then falls back to the line end.
                if (endOffset < 0)
                {
                    endOffset = dl.EndOffset;
                }
                else
                    endOffset += dl.Offset;
            }

            OpenCommandTemplateWindow(item, TextArea.Caret.Line, startOffset, endOffset, (d) =>
            {
                // The initializer selects the first parameter whenever the command has any.
                if (d.CommandList.CommandData.MaxParams > 0)
                    d.CommandList.SelectedParameterIndex = 0;
            });
            return true;
        }


        /// <summary>
        /// Points the template window at a command and a range of the document. An open window is
        /// reused after PushState and a new one is created otherwise, and its Closed handler clears
        /// the field. The initializer runs last, so it can override the default first-parameter
        /// selection before Show.
        /// </summary>
        private void OpenCommandTemplateWindow(SharedLibrary.IntellisenseItem item, int startLine, int startOffset,
            int endOffset, Action<SharedLibrary.CommandTemplateWindow_BAS> extraInitializer)
        {
            CommandTemplateWindow_BAS data = null;

            if (_commandTemplateWindow == null)
            {
                data = new CommandTemplateWindow_BAS(TextArea) {Background = Background};
                data.Closed += (a, b) => { _commandTemplateWindow = null; };
            }
            else
            {
                _commandTemplateWindow.PushState();
                data = _commandTemplateWindow;
            }

            if (item.MaxParams > 0)
                data.CommandList.SelectedParameterIndex = 0;
            data.CommandList.CommandData = item;

            data.CloseWhenCaretAtBeginning = true;
            data.StartOffset = startOffset;
            data.EndOffset = endOffset;
            data.StartLine = startLine;
            if (extraInitializer != null)
                extraInitializer(data);

            _commandTemplateWindow = data;
            _commandTemplateWindow.Show();
        }

        #endregion

        #region Implementation of abstract base

        /// <summary>
        /// The find/replace and navigation members of the base class are not supported here and
        /// throw if called.
        /// </summary>
        public override IFindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart,
            int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            throw new NotSupportedException();
        }

        public override Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition(
            IEditorNavigationItemsPresenter presenter)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(
            IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            throw new NotSupportedException();
        }

        public override int ToTextEditorDocumentLine(IFindReplaceResult result)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Support for 'ContextControlName' dependency property

        /// <summary>
        ///     Set this dependency property if the editor is being used in context of a specific control.
        ///     It is used when intellisense is invoked within the editor's context
        /// </summary>
        // Using a DependencyProperty as the backing store for ContextControlName.
        public static readonly DependencyProperty ContextControlNameProperty;

        /// <summary>
        /// Names the control meant by a reference whose '.' directly follows the delimiter, such as
        /// "%.P%".
        /// </summary>
        public string ContextControlName
        {
            get => (string) GetValue(ContextControlNameProperty);
            set => SetValue(ContextControlNameProperty, value);
        }

        #endregion

        #region Support for 'TextBindable' dependency property

        // Using a DependencyProperty as the backing store for TextBindable.
        public static readonly DependencyProperty TextBindableProperty;

        public string TextBindable
        {
            get => (string) GetValue(TextBindableProperty);
            set => SetValue(TextBindableProperty, value);
        }

        /// <summary>
        /// This static property callback forwards to the instance only when the sender is a
        /// DirectTextEditor.
        /// </summary>
        private static void OnTextBindableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var dte = sender as DirectTextEditor;
            dte?.OnTextBindableChanged();
        }

        /// <summary>
        /// Copies TextBindable into Text only when the change did not come from this editor's own
        /// TextChanged handler and the values differ.
        /// </summary>
        private void OnTextBindableChanged()
        {
            if (_notChangingTextBindable && Text != TextBindable)
                Text = TextBindable;
        }

        #endregion

        /// <summary>
        /// The base completion item. Complete selects the completion segment and replaces it with
        /// prefix + text + suffix, where a null prefix or suffix adds nothing. Subclasses override
        /// Complete to manage brackets, modifiers or snippets, or to open a follow-up window.
        /// </summary>
        private class SimpleCompletionData : ICompletionData
        {
            protected string _prefix;
            protected string _suffix;
            protected string _text;

            public SimpleCompletionData(string text, string suffix, string prefix = null)
            {
                _text = text;
                _prefix = prefix;
                _suffix = suffix;
            }

            public bool FirstWordOnly { get; set; }
            public ResourceKey ImageKey { get; set; }

            /// <summary>
            ///     Text inserted into the document or displayed in the combobox.
            /// </summary>
            public string Text => _text;

            /// <summary>
            ///     Content used for the document text.
            ///     No data template is looked up for the content.
            /// </summary>
            public object Content => _text;

            /// <summary>
            ///     Additional content for the editor documentation.
            /// </summary>
            public object Description { get; set; }

            /// <summary>
            ///     Priority used for initial sorting of entries in the completion window.
            /// </summary>
            public double Priority { get; set; }

            /// <summary>
            /// Going through a selection means ReplaceSelectionWithText performs the insertion, and
            /// the caret ends after the inserted text.
            /// </summary>
            public virtual void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                var selection = Selection.Create(textArea, completionSegment);
                textArea.Selection = selection;
                selection.ReplaceSelectionWithText(_prefix + _text + _suffix);
            }

            public override string ToString()
            {
                return _text;
            }

            public SimpleCompletionData Clone()
            {
                return this.Copy(_suffix, _prefix);
            }

            /// <summary>
            /// A null argument keeps the current suffix or prefix, so only a non-null value such as
            /// string.Empty replaces it. The copy is always a plain SimpleCompletionData, without
            /// the overridden Complete of a subclass.
            /// </summary>
            internal SimpleCompletionData Copy(string newSuffix = null, string newPreffix = null)
            {
                return new SimpleCompletionData(_text, newSuffix ?? this._suffix, newPreffix ?? this._prefix)
                    {FirstWordOnly = this.FirstWordOnly, ImageKey = ImageKey, Description = Description, Priority = Priority};
            }
        }

        /// <summary>
        /// Completes a variable that needs a modifier, with the suffix field holding the modifier.
        /// If whitespace, the modifier (case-insensitive) and '(' already follow, the caret moves
        /// inside that bracket. If only whitespace and the modifier follow, "()" is added.
        /// Otherwise " MOD()" is inserted and the caret placed between the brackets.
        /// </summary>
        private class CompletionDataWithModifier : SimpleCompletionData
        {
            public CompletionDataWithModifier(string text, string modifier) : base(text, modifier)
            {
            }

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                var document = textArea.Document;
                // RunUpdate groups the replace and insert into one document update, so they undo
                // together.
                using (document.RunUpdate())
                {
                    document.Replace(completionSegment, _text);
                    var wasInitiallyAccompanidedWithWS = false;
                    var wasInitiallyAccompanidedWithWSAndDot = false;
                    var lenToCompare = _suffix.Length;
                    // EndOffset is read after Replace and must mark the end of the newly inserted
                    // name.
                    var startOfBracket = completionSegment.EndOffset;
                    var endOfLine = document.GetLineByOffset(startOfBracket).EndOffset;
                    // skip white chars
                    if (startOfBracket < endOfLine && char.IsWhiteSpace(document.GetCharAt(startOfBracket)))
                    {
                        while (startOfBracket < endOfLine && char.IsWhiteSpace(document.GetCharAt(startOfBracket)))
                            // skip whitechars
                            startOfBracket += 1;

                        if (endOfLine - startOfBracket >= lenToCompare
                            && string.Equals(_suffix, document.GetText(startOfBracket, lenToCompare),
                                StringComparison.OrdinalIgnoreCase))
                        {
                            wasInitiallyAccompanidedWithWS = true;
                            startOfBracket += lenToCompare;
                            while (startOfBracket < endOfLine && char.IsWhiteSpace(document.GetCharAt(startOfBracket)))
                                // skip whitechars
                                startOfBracket += 1;
                            if (startOfBracket < endOfLine && document.GetCharAt(startOfBracket) == '(')
                                wasInitiallyAccompanidedWithWSAndDot = true;
                        }
                    }

                    if (wasInitiallyAccompanidedWithWSAndDot)
                        textArea.Caret.Offset = startOfBracket + 1; // put caret between ( and )
                    else if (wasInitiallyAccompanidedWithWS)
                    {
                        document.Insert(startOfBracket, "()");
                        textArea.Caret.Offset = startOfBracket + 1; // put caret between ( and )
                    }
                    else
                    {
                        // At offset 10 with modifier AXIS (length 4), " AXIS()" fills 10..16, and
                        // the caret goes to 10 + 4 + 2 = 16, between '(' and ')'.
                        document.Insert(startOfBracket, " " + _suffix + "()");
                        textArea.Caret.Offset = startOfBracket + lenToCompare + 2; // put caret between ( and )
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the name followed by brackets, with the caret left inside them. An existing '('
        /// after optional blanks is reused, and the caret moves past it.
        /// </summary>
        private class CompletionDataWithBrackets : SimpleCompletionData
        {
            public CompletionDataWithBrackets(string text) : base(text, "()")
            {
            }

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                var document = textArea.Document;
                using (document.RunUpdate())
                {
                    document.Replace(completionSegment, _text);
                    // check if just after the point of replacement there is already '('
                    var openingBracketPos = completionSegment.EndOffset;
                    var endOfLine = document.GetLineByOffset(openingBracketPos).EndOffset;
                    while (openingBracketPos < endOfLine && char.IsWhiteSpace(document.GetCharAt(openingBracketPos)))
                        openingBracketPos += 1; // skip white spaces
                    if (openingBracketPos < endOfLine && document.GetCharAt(openingBracketPos) == '(')
                    {
                        textArea.Caret.Offset = openingBracketPos + 1;
                    }
                    else if (insertionRequestEventArgs is TextCompositionEventArgs textComposition &&
                             textComposition.Text == "(")
                    {
                        if (!(openingBracketPos < endOfLine && document.GetCharAt(openingBracketPos) == ')'))
                        {
                            document.Insert(completionSegment.EndOffset, ")");
                            textArea.Caret.Offset = completionSegment.EndOffset;
                        }
                    }
                    else
                    {
                        var wordEnd = completionSegment.EndOffset;
                        document.Insert(completionSegment.EndOffset, "()");
                        textArea.Caret.Offset = wordEnd + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Completes with brackets and then opens the template window for the function before the
        /// caret.
        /// </summary>
        private class CompletionDataForFunction : CompletionDataWithBrackets
        {
            public CompletionDataForFunction(string text) : base(text)
            {
            }

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                base.Complete(textArea, completionSegment, insertionRequestEventArgs);
                OpenCommandTemplateWindowAtPosition(textArea);
            }
        }

        /// <summary>
        /// Offers a snippet under its shortcut. Completing it hands the segment to the shared
        /// snippet engine instead of inserting text directly.
        /// </summary>
        private class CompletionDataForSnippet : SimpleCompletionData
        {
            private SnippetSource _snippetSource;

            public CompletionDataForSnippet(SnippetSource snippetSource) : base(snippetSource.Shortcut, " ")
            {
                _snippetSource = snippetSource;
                _text = _snippetSource.Shortcut;
                Description = _snippetSource.Description;
                if (_snippetSource.ToolbarImageKey != null)
                    ImageKey = _snippetSource.ToolbarImageKey;
            }

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                SnippetCompletionData.ApplySnippet(textArea, completionSegment, _snippetSource);
            }
        }

        /// <summary>
        /// Inserts the command name and a space, then opens the template window.
        /// OpenCommandTemplateWindow skips the space when it looks for the command word.
        /// </summary>
        private class CompletionDataForCommand : SimpleCompletionData
        {
            public CompletionDataForCommand(string text) : base(text, " ")
            {
            }

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                base.Complete(textArea, completionSegment, insertionRequestEventArgs);
                OpenCommandTemplateWindowAtPosition(textArea);
            }
        }

        /// <summary>
        /// Inserts a UI-reference part and then reopens a list for the next part at the caret. With
        /// forceProperties set, it opens the properties of the control just completed. Otherwise it
        /// opens the full UI-reference list, for example controls after "Page:".
        /// </summary>
        private class CompletionDataForUIRefWithReOpen : SimpleCompletionData
        {
            private bool _forceProperties;

            public override void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                base.Complete(textArea, completionSegment, insertionRequestEventArgs);
                if (textArea.FindVisualParent<DirectTextEditor>() is DirectTextEditor ddselc)
                {
                    var lineText = ddselc.GetLineAtCaret(out var lineStartPos, out var caretPos);
                    if (_forceProperties)
                        ddselc.OpenUIRefCompletionWindowForProps(lineText, lineStartPos, caretPos);
                    else
                        ddselc.OpenUIRefCompletionWindow(lineText, lineStartPos, caretPos, false);
                }
            }

            public CompletionDataForUIRefWithReOpen(string text, string suffix, bool forceProperties, string prefix = null) : base(text,
                suffix, prefix)
            {
                _forceProperties = forceProperties;
            }
        }

        /// <summary>
        /// Marks properties with the property icon. Global properties rank below control
        /// properties.
        /// </summary>
        private class PropertyCompletionData : SimpleCompletionData
        {
            public PropertyCompletionData(string text, string suffix, string prefix, bool isGlobal) : base(text, suffix,
                prefix)
            {
                ImageKey = _propIconKey;
                Priority = isGlobal ? _priGlobalPropNames : _priPropNames;
            }
        }

        private class TagCompletionData : SimpleCompletionData
        {
            public TagCompletionData(string text, string suffix, string prefix) : base(text, suffix, prefix)
            {
                ImageKey = _tagIconKey;
                Priority = _priTags;
            }
        }

        private class VarCompletionData : SimpleCompletionData
        {
            public VarCompletionData(string text, string suffix, string prefix) : base(text, suffix, prefix)
            {
                ImageKey = _varIconKey;
                Priority = _priVarNames;
            }
        }

        /// <summary>
        /// Inserts a bare control name with no suffix and then opens that control's properties and
        /// variables.
        /// </summary>
        private class ControlCompletionData : CompletionDataForUIRefWithReOpen
        {
            public ControlCompletionData(string text) : base(text, null, true)
            {
                Priority = _priCtrlNames;
            }
        }

        /// <summary>
        /// Inserts the page name followed by ':' and then reopens the UI list, which then shows
        /// that page's controls.
        /// </summary>
        private class PageCompletionData : CompletionDataForUIRefWithReOpen
        {
            public PageCompletionData(string text) : base(text, ":", false)
            {
                ImageKey = _pageIconKey;
                Priority = _priPageNames;
            }
        }

        #region Format Text Section

        /// <summary>
        /// Makes the editor behave as a one-line field. ApplyTemplate runs first so that the scroll
        /// viewer template part exists. The vertical scrollbar is hidden, and the Return input
        /// binding is removed so Enter no longer adds a line.
        /// </summary>
        public void MakeSingleLine()
        {
            ApplyTemplate();
            var sv = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            if (sv != null)
            {
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            var enter =
                TextArea.DefaultInputHandler.Editing.InputBindings.FirstOrDefault(x =>
                    (x.Gesture as KeyGesture)?.Key == Key.Return);
            if (enter != null)
                TextArea.DefaultInputHandler.Editing.InputBindings.Remove(enter);
        }

        public void IndentText()
        {
            if (TextArea.IndentationStrategy is IndentationStrategy_BAS_base indentator)
                indentator.FormatProgram(0, Document.LineCount, indentator.CreateFormatOptions());
        }

        #endregion

        #region Implementation of TextEditorBase and ITextEditor

        protected override void OnLineFeatureClick(int line)
        {
        }

        /// <summary>
        /// No folding provider is offered, so the editor shows no folding markers.
        /// </summary>
        public override FoldingProvider FoldingProvider => null;

        /// <summary>
        /// Converts the document offset to a column on its line and asks the parser whether that
        /// column lies in a comment.
        /// </summary>
        protected override bool IsInComment(int pos)
        {
            DocumentLine dl = Document.GetLineByOffset(pos);
            return dl != null && Parser_BAS.IsInComment(Document.GetText(dl), 0, pos - dl.Offset);
        }

        /// <summary>
        /// Returns the word at a location, where an empty location means the caret, and sets
        /// location to the end of that word. If no word is at the offset, it searches left on the
        /// line and then right. In comments or strings it returns null with an empty location
        /// unless allowTextInComment is set.
        /// </summary>
        public string GetWordAtLocation(bool allowTextInComment, ref TextLocation location)
        {
            var dc = this.Document;

            int wordStart, wordLen;
            var oldOffset = location.IsEmpty ? this.CaretOffset : dc.GetOffset(location);
            DocumentLine dl = Document.GetLineByOffset(oldOffset);
            if (!allowTextInComment &&
                Parser_BAS.IsInCommentOrQuotedString(Document.GetText(dl), oldOffset - dl.Offset) !=
                Parser_BAS.InQuoteOrComment.No)
            {
                location = TextLocation.Empty;
                return null;
            }

            var found = Parser_BAS.GetWordAtPos(dc, oldOffset, out wordStart, out wordLen);
            if (!found)
            {
                // now look back if there is any char that is not matching char and return these characters
                var textHalf = Document.GetText(dl.Offset, oldOffset - dl.Offset);
                var posWordChar = textHalf.Length - 1;
                while (posWordChar > 0 && !Parser_BAS.IsWordChar(textHalf[posWordChar])) posWordChar -= 1;
                if (posWordChar > 0)
                    found = Parser_BAS.GetWordAtPos(dc, oldOffset - (textHalf.Length - posWordChar), out wordStart,
                        out wordLen);
                else
                {
                    // now try to search upfront the oldOffset
                    textHalf = Document.GetText(oldOffset, dl.EndOffset - oldOffset);
                    posWordChar = 0;
                    while (posWordChar < textHalf.Length && !Parser_BAS.IsWordChar(textHalf[posWordChar]))
                        posWordChar += 1;
                    if (posWordChar < textHalf.Length)
                        found = Parser_BAS.GetWordAtPos(dc, oldOffset + posWordChar, out wordStart, out wordLen);
                }
            }

            if (!found)
            {
                location = TextLocation.Empty;
                return null;
            }

            location = Document.GetLocation(wordStart + wordLen);
            return dc.GetText(wordStart, wordLen);
        }

        /// <summary>
        /// Allows words inside comments and strings, and uses the caret because the location starts
        /// empty.
        /// </summary>
        public string GetCursorWord()
        {
            var location = TextLocation.Empty; // indicates caret location
            return GetWordAtLocation(true, ref location);
        }
        
        #endregion

        #region Direct Edit Highlighting

        /// <summary>
        /// Base name of the controller-attached slot for the shared highlighting definition,
        /// combined with the controller's unique ID.
        /// </summary>
        private const string _keyDirectEditHighlighting = "hmiDirectEditHighlighting";

        /// <summary>
        /// Applies each settings change to this editor. When DirectEdit is switched off, it also
        /// closes any open completion or template window and returns focus to the popup.
        /// </summary>
        private void OnSettingsDefault_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Settings settingsDefault = sender as Settings;

            settingsDefault.ApplyDirectEditorSettingChange(e.PropertyName, this);
            if (e.PropertyName == nameof(Settings.DirectEdit))
            {
                if (!settingsDefault.DirectEdit)
                {
                    if (_completionWindow != null)
                    {
                        _completionWindow.Close();
                        _completionWindow = null;

                        if (_popup != null)
                            _popup.Focus();
                    }

                    if (_commandTemplateWindow != null)
                    {
                        _commandTemplateWindow.Close();
                        _commandTemplateWindow = null;

                        if (_popup != null)
                            _popup.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Shares one highlighting definition per controller through an attached slot and creates
        /// it on first use. Without a controller the highlighting is set to null.
        /// </summary>
        private void SetDirectEditHighlighting()
        {
            ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition highlighting = null;
            var controller = MPSingletons.Controller;
            if (controller != null)
            {
                string keyHighlighting = _keyDirectEditHighlighting + controller.GetUniqueID();
                highlighting =
                    controller.GetAttachedObject(keyHighlighting) as ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition;
                if (highlighting == null)
                {
                    highlighting = new HighlightingDefinition_DirectEdit(controller);
                    controller.SetAttachedObject(keyHighlighting, highlighting);
                }
            }

            SyntaxHighlighting = highlighting;
        }

        #endregion

        #region Properties and Constructor

        /// <summary>
        /// The validator is looked up again on every access, so callers that need it several times
        /// keep it in a local variable.
        /// </summary>
        public IValidatorInEditorContext Validator => ValidatorHelper.GetValidator(this);

        /// <summary>
        /// Reports whether the completion window field is currently set.
        /// </summary>
        public bool IsCompletionWindowOpen => _completionWindow != null;

        /// <summary>
        ///     Default Constructor expecting no parameters
        /// </summary>
        public DirectTextEditor()
        {
            // Track Custom Input Binding
            {
                // Wires the TextArea input events that drive completion, templates and snippets,
                // and keeps TextBindable in step with Text. It applies the editor settings and
                // tracks their changes, finds the hosting popup on Loaded, and sets direct-edit
                // highlighting and indentation.
                TextArea.Options.ConvertTabsToSpaces = true;
                TextArea.Options.AllowToggleOverstrikeMode = true;

                TextArea.TextEntered += OnTextArea_TextEntered;
                TextArea.KeyDown += OnTextArea_KeyDown;
                TextArea.PreviewKeyDown += OnTextArea_PreviewKeyDown;
                TextArea.PreviewTextInput += OnTextArea_PreviewTextInput;

                // The try/finally restores the guard flag even if writing TextBindable throws, so
                // later binding updates still reach Text.
                TextChanged += (o, e) =>
                {
                    try
                    {
                        _notChangingTextBindable = false;
                        TextBindable = Text;
                    }
                    finally
                    {
                        _notChangingTextBindable = true;
                    }
                };

                var settingsDefault = Settings.Default;
                settingsDefault.ApplyDirectEditorSettings(this);
                settingsDefault.PropertyChanged += OnSettingsDefault_PropertyChanged;
                // On Loaded the popup is found as the parent of the presentation root. The
                // settings handler is removed and added again, so a reload after Unloaded
                // subscribes exactly once.
                Loaded += (o, e) =>
                {
                    var isrc = PresentationSource.FromVisual(this);
                    var hostControl = isrc?.RootVisual as FrameworkElement;
                    Popup = hostControl?.Parent as EditorPopup;
                    settingsDefault.PropertyChanged -= OnSettingsDefault_PropertyChanged;
                    settingsDefault.PropertyChanged += OnSettingsDefault_PropertyChanged;
                };
                // Unsubscribing on Unloaded keeps the static settings object from reaching an
                // editor that is no longer shown.
                Unloaded += (o, e) => { settingsDefault.PropertyChanged -= OnSettingsDefault_PropertyChanged; };
            }


            // Direct Text Edit Specifics
            {
                SetDirectEditHighlighting();

                // The indentation strategy is this editor's own, and it is what IndentText formats
                // with when it derives from the BAS base.
                TextArea.IndentationStrategy = new DirectTextEditor_Indentation(this, new DirectTextEditor_IndentationSettings()
                );
            }
        }

        #endregion
    }
}
