/*
 * Connects an AvalonEdit text area to the IEC project model for Structured Text editing. It builds
 * prioritized completion lists and opens, filters or auto-completes the completion window. It
 * schedules a delayed background parse whose parser exceptions become error and warning markers,
 * and it marks other occurrences of a selected word. Initialize must run first: it stores the view
 * and subscribes to the container's change events and the text area's input events. Those
 * container handlers start a one-shot 3-second timer whose tick runs BkgroundParse. Subclasses
 * supply the real parsing, highlighting and key handling through the virtual hooks, and Dispose
 * removes the subscriptions again.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
using GlobalDefinesSection = Jalvador.PlugIns.IEC61131_3.Models.IECObjectGlobalDefines;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.Themes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Themes;

using IconSet = Jalvador.SharedLibrary.Themes.IconSet;
namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Provides Syntax highlighting, error tracking as well as content assistance
    /// for programs and command items.
    /// </summary>
    public class STEditorContext : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Set by Initialize and cleared by Dispose. Model is read through it, so Model is null
        /// before Initialize and after Dispose.
        /// </summary>
        protected JalvadorViewST __View;
        /// <summary>
        /// Only the SFC child constructor sets these. Initialize adds the view to the parent's
        /// ChildViews and Dispose removes it.
        /// </summary>
        protected K5EditSFC _sfcParent = null;
        protected bool _isSFCChildEditor = false;
        /// <summary>
        /// Holds the window opened by OpenCompletionWindow. The window's Closed handler sets it
        /// back to null, which is what IsCompletionWindowOpen reports.
        /// </summary>
        protected CompletionWindowWithFixedItems _completionWindow;
        /// <summary>
        /// L2I_INVALID and -1 are the values kept by editors that are not SFC children.
        /// PopulateCodeElement and Match(CodeElement) still copy or compare them.
        /// </summary>
        protected Models.IECObjectPOU_SFC.Level2Item _sfcChildType = Models.IECObjectPOU_SFC.Level2Item.L2I_INVALID;
        protected int _sfcChildID = -1;

        #region Add completion item priority values

        // Control positions in list. 
        public const double Priority_Intellisense_Values = 100;                 // Control values of structure elements etc
        /// <summary>
        /// GetCompletionList gives the n-th IN or IN_OUT input (counting from 0) the value 75 - n.
        /// Inputs therefore keep their declared order above variables at 50, because the window
        /// sorts by Priority descending and then by Text.
        /// </summary>
        public const double Priority_Intellisense_Inputs_First = 75;            // Control inputs for command
        public const double Priority_Intellisense_Variables = 50;               // Variables etc
        public const double Priority_Intellisense_Functions = 25;               // Function names
        public const double Priority_Intellisense_Keywords = 10;                // Keywords
        /// <summary>
        /// KeywordCompletionData gives this value instead of Priority_Intellisense_Keywords to
        /// keywords starting with '#', which places them just below plain keywords.
        /// </summary>
        public const double Priority_Intellisense_PreprocessorKeywords = 9; 	// Preprocessor keywords
        public const double Priority_Intellisense_Preprocessor = 5;             // Preprocessor keywords
        public const double Priority_Intellisense_Default = 1;                  // Default
        #endregion

        #region SFC Child Service Methods
        /// <summary>
        /// Returns the container of the edited model, or null when the editor has no model. The
        /// result is attached to every syntax error, warning and quick match made here, and it is
        /// virtual so a subclass can supply another item.
        /// </summary>
        public virtual IProjectItem ProvideProjectItemContext()
        {
            return Model?.Container;
        }
        #endregion

        #region Completion Window Support (Autocompletion)
        /// <summary>
        /// True from Show until the window closes or CloseCompletionWindow runs.
        /// </summary>
        public bool IsCompletionWindowOpen => _completionWindow != null;

        /// <summary>
        /// The EnableSnippets value the keyword cache was built under. When the setting differs,
        /// GetCompletionList empties the cache so that keywords hidden by snippets are worked out
        /// again.
        /// </summary>
        private bool _keywordsCompletionDataSnippetsEnable = false;

        /// <summary>
        /// Created in Initialize only when a model exists, and disposed in Dispose.
        /// GetCompletionList's Functions section, and its Keywords section while snippets are
        /// enabled, need it to be set.
        /// </summary>
        private STEditorSnippetsMenager _snippets = null;

        /// <summary>
        /// Does nothing when no window is open; otherwise it closes the window and forgets it.
        /// </summary>
        protected void CloseCompletionWindow()
        {
            if (_completionWindow != null)
            {
                _completionWindow.Close();
                _completionWindow = null;
            }
        }

        /// <summary>
        /// The variables text editor's call: the list at the word's start; rebuildData tells a
        /// list asked for with Ctrl+Space, built anew, where a single match completes at once
        /// (as autoComplete does).
        /// </summary>
        protected bool OpenCompletionWindow(string referenceStr, int pos, IEnumerable<ICompletionData> data, bool? rebuildData = null)
        {
            return OpenCompletionWindow(referenceStr, pos, data, rebuildData == true);
        }

        /// <summary>
        /// Builds a fresh window for the word starting at startPos and filters it by the part of
        /// the word left of the caret. If nothing matches, no window opens. A single non-fixed
        /// match may be inserted at once or dropped, and anything else is shown. Returns true only
        /// when a window is left open.
        /// </summary>
        protected bool OpenCompletionWindow(string word, int startPos, IEnumerable<ICompletionData> items, bool autoComplete)
        {
            // Only one window exists at a time, so the old one is closed before the new one is
            // built.
            CloseCompletionWindow();
            TextArea area = __View.__Editor.TextArea;
            CompletionWindowWithFixedItems wnd = new CompletionWindowWithFixedItems(area, "CompletionListWithFixedItems_Style");
            
            if (items != null)
            {
                // Items are added once, and the ListBox sort descriptions added below decide the
                // order the user sees.
                foreach (var it in items.OrderByDescending(item => item.Priority).OrderBy(sorted => sorted.Text))
                {
                    wnd.CompletionList.CompletionData.Add(it);
                }
            }
            
            // Filtering hides items that do not match the typed prefix, so the Items counts tested
            // below are counts of the filtered list.
            wnd.CompletionList.IsFiltering = true;
            wnd.CloseWhenCaretAtBeginning = true;
            wnd.StartOffset = startPos;
            // With a null word nothing is filtered or decided automatically, and the window is
            // shown even if it is empty.
            if (word != null)
            {
                string _val = word;
                // Only the text left of the caret is the filter. Example: word "TIME" at startPos
                // 40 with the caret at 42; 42 lies in [40, 44), so _val is "TI". A caret at 44 or
                // beyond keeps the whole word.
                int curPos = area.Caret.Offset;
                if (curPos >= startPos && curPos < (startPos + word.Length))
                {
                    _val = word.Substring(0, curPos - startPos);
                }
                // EndOffset spans the whole word, so a chosen item replaces the entire word even
                // when the caret sits inside it.
                wnd.EndOffset = startPos + word.Length;
                wnd.CompletionList.SelectItem(_val);
                // With the caret at the word start the filter is empty. The word is then selected
                // with filtering off, so the full list shows with the word highlighted, and
                // filtering is restored afterwards.
                if(_val.Length == 0)
                {
                    bool pv = wnd.CompletionList.IsFiltering;
                    wnd.CompletionList.IsFiltering = false;
                    wnd.CompletionList.SelectItem(word);
                    wnd.CompletionList.IsFiltering = pv;
                }
                
                // Nothing matches the prefix, so no window is shown and the method returns false.
                if (wnd.CompletionList.ListBox.Items.Count == 0)
                {
                    wnd.Close();
                    wnd = null;
                }
                else if (wnd.CompletionList.ListBox.Items.Count == 1)
                {
                    // One visible item. A fixed item, such as new program or new variable, is
                    // always shown. A normal item that starts with the word is inserted at once
                    // when the word is shorter and autoComplete is set, and dropped when the word
                    // already equals it. Example: word "END_I" with sole item "END_IF" and
                    // autoComplete inserts "END_IF;"; without autoComplete the window stays open.
                    ICompletionData itm = wnd.CompletionList.SelectedItem;
                    if ((itm is IFixedCompletionData) == false)
                    {
                        if (itm.Text.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                        {
                            // Zamykamy a w kolejce w przypadku wymuszenia
                            if (word.Length < itm.Text.Length)
                            {
                                if (autoComplete)
                                {
                                    // RequestInsertion runs the selected item's Complete on the
                                    // StartOffset..EndOffset segment before the window is closed.
                                    wnd.CompletionList.RequestInsertion(EventArgs.Empty);
                                    wnd.Close();
                                    wnd = null;
                                }
                            }
                            else
                            {
                                // The word is already typed in full, e.g. "VAR" against item
                                // "VAR", so there is nothing left to complete and no window opens.
                                wnd.Close();
                                wnd = null;
                            }
                        }
                    }
                }
            }
            if (wnd != null)
            {
                // A shown window takes the editor background and registers a Closed handler, so
                // the field clears itself however the window ends.
                wnd.Background = __View.__Editor.Background;
                _completionWindow = wnd;
                _completionWindow.Closed += (e, a) => _completionWindow = null;
                // Sorts by Priority descending, then by Text ascending. A variable at 50 lists
                // above a function at 25 whatever their names, and two keywords at 10 list
                // alphabetically.
                var g = new System.ComponentModel.SortDescription("Priority", ListSortDirection.Descending);
                _completionWindow.CompletionList.ListBox.Items.SortDescriptions.Add(g);
                var h = new System.ComponentModel.SortDescription("Text", ListSortDirection.Ascending);
                _completionWindow.CompletionList.ListBox.Items.SortDescriptions.Add(h);
                _completionWindow.Show();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the shared name generator for a program or type name based on eventName, checked
        /// against the model's container. The new-program completion items use it.
        /// </summary>
        public static string MakeNewProgramName(string eventName, IECObject model)
        {
            return ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName(eventName, model.Container);
        }

        /// <summary>
        /// Passes "Inst_" + type as the base name and the group named after the model as the scope.
        /// For example, type "TON" gives the generator "Inst_TON". FunctionCompletionData uses it
        /// to name new instances.
        /// </summary>
        public static string MakeNewVarName(string type, IECObject model)
        {
            return ServiceManager.GetService<IECNameGenerator>().GenerateNewVariableName($"Inst_{type}",
                 model.Container.FindGroup(model.DisplayName));
        }

        /// <summary>
        /// Forwards to the view. NewVariableCompletionData calls it with an empty type and name and
        /// with generateCall set.
        /// </summary>
        public virtual void DefineInsertSymbol(string type, string name, bool generateCall)
        {
            __View.DefineInsertSymbol(type, name, generateCall);
        }

        /// <summary>
        /// Appends items for each flag set in show. Sections run independently in the order below,
        /// so combined flags concatenate their items, and an item offered by two sections appears
        /// twice. Depending on the section, objectName is a program, variable path, block or type
        /// name, or the event name for new programs; null or empty means there is none.
        /// </summary>
        protected virtual IEnumerable<ICompletionData> GetCompletionList(CompletionItems show, string objectName)
        {
            List<ICompletionData> list = new List<ICompletionData>();

            if ((show & CompletionItems.Actions) == CompletionItems.Actions)
            {
                IECObjectPOU pou = null;
                // Without objectName the actions come from the edited POU; with it they come from
                // the named program. When that POU has a ParentPOU, the parent's actions are
                // appended too.
                if (string.IsNullOrEmpty(objectName))
                {
                    pou = Model as IECObjectPOU;
                }
                else
                {
                    // next is an object procedure
                    pou = Model.Container.FindProgram(objectName);
                }
                if (pou != null && pou.Actions.Any())
                {
                    list.AddRange(pou.Actions.Select(a => new SimpleCompletionData(a.DisplayName, string.Empty)).ToList());
                }

                if (pou != null && pou.ParentPOU != null && pou.ParentPOU.Actions.Any())
                {
                    list.AddRange(pou.ParentPOU.Actions.Select(a => new SimpleCompletionData(a.DisplayName, string.Empty)).ToList());
                }
            }

            if ((show & CompletionItems.NewVariable) == CompletionItems.NewVariable)
            {
                list.Add(new NewVariableCompletionData(Localizable.CmdDefineNewVar, this));
            }

            if ((show & CompletionItems.Variables) == CompletionItems.Variables)
            {
                // next is an object variable or POU
                VariableTreeNode variable = null;
                // Set when objectName names a program. Only that program's group variables are
                // then offered, and the general variable list below is skipped.
                bool filterOutByPrograms = false;
                if (string.IsNullOrEmpty(objectName) == false)
                {
                    // objectName is first resolved as a variable path. The scope is the POU's
                    // group name, or the model's display name for other models. A hit yields the
                    // node's SkipToNext node, whose sub-items are offered.
                    IECObjectVariable obj = Model.Container.FindVariableByPath(objectName, 
                        (Model is IECObjectPOU) ? (Model as IECObjectPOU).Group.DisplayName : this.Model.DisplayName, 
                        false);
                    if (obj != null)
                    {
                        variable = obj.TreeNode.SkipToNext();
                    }
                    else
                    {
                        // Failing that, a non-instanciable function or block gets a temporary tree
                        // node for its members. An instanciable block falls through to the program
                        // lookup.
                        FunctionBlockInfo fbi = Model.Container.GetFunctionOrBlock(Model as IECObjectPOU, objectName);
                        if (fbi != null && fbi.IsInstanciable == false)
                        {
                            variable = new VariableTreeNode(fbi, Model.Container, true);
                        }
                        else
                        {
                            var program = Model.Container.FindProgram(objectName);
                            if (program != null)
                            {
                                filterOutByPrograms = true;
                                var cd = program.Group.Variables.Select(pv => new SimpleCompletionData(pv.DisplayName, string.Empty));
                                list.AddRange(cd);
                            }
                        }
                    }
                }
                if (filterOutByPrograms == false)
                {
                    // With no qualifier, or one that matched none of the above, the list falls
                    // back to every variable visible from the current program.
                    if (variable == null)
                    {
                        var varsNodes = Model.Container.AllVisibleFrom(Model.Container.FindProgram(Model.ItemName));
                        list.AddRange(varsNodes.Select(vn => new SimpleCompletionData(vn.DisplayName, string.Empty)
                        {
                            Priority = Priority_Intellisense_Variables
                        }));
                    }
                    else
                    {
                        var subNodes = variable.SubItems;
                        if (subNodes != null)
                        {
                            // Inputs are hidden unless they are IN_OUT or public. Example: a block
                            // with IN Start, OUT Done and IN_OUT Buf shows Done and Buf; Start
                            // appears only if it is public.
                            list.AddRange(subNodes.Where(vn => vn.IsInput == false || vn.IsINOUT == true || vn.IsPublic == true).Select(vn => new SimpleCompletionData(vn.SymbolName, string.Empty)
                            {
                                Priority = Priority_Intellisense_Variables
                            }));
                        }
                    }
                }
            }

            if ((show & CompletionItems.Defines) == CompletionItems.Defines)
            {
                // Defines come from the view's model when it is an ST POU, then from the project's
                // global defines. Both are appended, so a name defined in both places appears
                // twice.
                IECObjectPOU_ST pou = __View.Model as IECObjectPOU_ST;
                if (pou != null)
                {
                    list.AddRange(pou.Defines.Select(item => new DefineCompletionData(item)));
                }

                if (__View.Model.Container.GlobalDefines != null)
                {
                    list.AddRange(__View.Model.Container.GlobalDefines.GlobalDefines.Select(item => new DefineCompletionData(item)));
                }
            }

            // Inputs need objectName. It is matched case-insensitively to a block name, or else
            // resolved as a variable whose VariableType names the block.
            if ((show & CompletionItems.Inputs) == CompletionItems.Inputs && string.IsNullOrEmpty(objectName) == false)
            {
                var blocks = __View.Model.Container.GetAllAvailableBlocks(Model as IECObjectPOU, false, true);
                var block = blocks.FirstOrDefault(b => string.Compare(b.DisplayName, objectName, true) == 0);
                if (block == null)
                {
                    var instance = __View.Model.Container.FindVariableByPath(objectName, __View.Model.DisplayName, false);
                    if (instance != null)
                    {
                        block = blocks.FirstOrDefault(b => string.Compare(b.DisplayName, instance.VariableType, true) == 0);
                    }
                }

                if (block != null)
                {
                    DetailedTypeInfo dti = __View.Model.Container.GetTypeDetailedInfo(block.DisplayName);
                    // ChildrenElementTypes is read with the same index as ChildrenNames, so both
                    // arrays must have the same length.
                    if (dti != null && dti.ChildrenNames != null)
                    {
                        int priority = 0;
                        for (int i = 0; i < dti.ChildrenNames.Length; i++)
                        {
                            // OUT and other members are skipped and do not use up a priority step.
                            if (dti.ChildrenElementTypes[i] == DetailedTypeInfoChild.IN ||
                                dti.ChildrenElementTypes[i] == DetailedTypeInfoChild.INOUT)
                            {
                                list.Add(new SimpleCompletionData(dti.ChildrenNames[i], string.Empty)
                                {
                                    Priority = Priority_Intellisense_Inputs_First - priority
                                });
                                priority++;
                            }
                        }
                    }
                }
            }

            if ((show & CompletionItems.Keywords) == CompletionItems.Keywords)
            {
                // snippetItems stays null when snippets are disabled. The keyword filter tests
                // EnableSnippets == false first, so Find is never reached on null.
                List<ICompletionData> snippetItems = null;
                if (SharedLib_SettingsProxy.Default.EnableSnippets)
                {
                    snippetItems = _snippets.GetSnippetsAsCompletionData().ToList();
                    list.AddRange(snippetItems);
                }

                if (_keywordsCompletionDataSnippetsEnable != SharedLib_SettingsProxy.Default.EnableSnippets)
                {
                    _keywordsCompletionData.Clear();
                    _keywordsCompletionDataSnippetsEnable = SharedLib_SettingsProxy.Default.EnableSnippets;
                }
                // An empty cache is filled during this call and reused afterwards. The
                // Preprocessor flag of the call that builds it decides which '#' keywords it
                // holds, and later calls add the cached items whatever their flags. Left out are
                // keywords for which IsBooleanConstant is true, directives already in the
                // preprocessor table (when Preprocessor is requested), and names also offered as
                // snippets.
                if (_keywordsCompletionData.Count == 0)
                {
                    foreach (var keyword in CompilerNode.IECKeywords)
                    {
                        if (VariableTreeNode.IsBooleanConstant(keyword))
                        {
                            continue;
                        }
                        else if ((show & CompletionItems.Preprocessor) != 0 &&
                                preprocessorCompletionEntries.FirstOrDefault(p => string.Compare(p.Keyword, keyword, true) == 0) != null)
                        {
                            continue;
                        }
                        else if (SharedLib_SettingsProxy.Default.EnableSnippets == false ||
                                snippetItems.Find(item => string.Compare(item.Text, keyword, true) == 0) == null)
                        {
                            var toAdd = new KeywordCompletionData(keyword);
                            list.Add(toAdd);
                            _keywordsCompletionData.Add(toAdd);
                        }
                    }

                    // Each member of a system enum type is added twice, qualified and bare. An
                    // enum E with member A adds "E#A" and "A", and both go into the cache.
                    foreach (var enumType in SystemDataTypes.AllTypes.Where(t => t is SystemDataTypeEnum))
                    {
                        foreach (var member in enumType.Members)
                        {
                            var toAdd = new KeywordCompletionData($"{enumType.Name}#{member.Name}");
                            list.Add(toAdd);
                            _keywordsCompletionData.Add(toAdd);
                            toAdd = new KeywordCompletionData($"{member.Name}");
                            list.Add(toAdd);
                            _keywordsCompletionData.Add(toAdd);
                        }
                    }
                }
                else
                {
                    list.AddRange(_keywordsCompletionData);
                }

                // Project enum types are not cached and are read again on every call, so edits to
                // them show at once.
                foreach (var enumType in Model.Container.Types.Where(t => t is IECObjectEnum).OfType<IECObjectEnum>())
                {
                    foreach (var member in enumType.EnumValues)
                    {
                        var toAdd = new KeywordCompletionData($"{enumType}#{member}");
                        list.Add(toAdd);
                        toAdd = new KeywordCompletionData($"{member}");
                        list.Add(toAdd);
                    }
                }
            }
            


            if ((show & CompletionItems.Functions) == CompletionItems.Functions)
            {
                // startInd marks where function items begin, so list.Count - startInd counts the
                // items added in this pass.
                int startInd = list.Count;
                foreach (var blck in Model.Container.GetAllAvailableBlocks())
                {
                    if(STParser.IsOperator(blck.DisplayName))
                    {
                        continue;
                    }
                    // Items are cached by display name. A new item for a non-instanciable block
                    // carries the description of its snippet, which the snippet manager creates on
                    // demand.
                    if (_functionsCompletionData.TryGetValue(blck.DisplayName, out var itm) == false)
                    {
                        if (blck.IsInstanciable == false)
                        {
                            var snippet = _snippets.GetOrCreate(blck);
                            itm = new FunctionCompletionData(blck, __View, snippet.Description);
                        }
                        else
                        {
                            itm = new FunctionCompletionData(blck, __View);
                        }
                        _functionsCompletionData[blck.DisplayName] = itm;
                    }
                    list.Add(itm);
                }
                // If the number added differs from the cache size, the cache is emptied and
                // rebuilt on the next call. For example, a cache of 12 after a block is removed
                // meets 11 added items. Two blocks that share a display name also cause the
                // difference.
                if (list.Count - startInd != _functionsCompletionData.Count)
                {
                    _functionsCompletionData.Clear();
                }
            }

            if ((show & CompletionItems.Preprocessor) == CompletionItems.Preprocessor)
            {
                // The brush is read from the highlighting settings on each call, so preprocessor
                // items follow the current colour for constants.
                Brush constantsBrush = new HighlightingBrushFromSettings("Constants").GetBrush(null);

                    list.AddRange(preprocessorCompletionEntries.Select(ke => new PreprocessorKeywordCompletionData(ke.Keyword, constantsBrush)));

            }

            if ((show & CompletionItems.SubPrograms) == CompletionItems.SubPrograms)
            {
                list.AddRange(Model.Container.Programs.Where(sub => sub.IsSubProgram).Select(sub => new SimpleCompletionData(sub.DisplayName, string.Empty)));
            }

            if ((show & CompletionItems.MainPrograms) == CompletionItems.MainPrograms)
            {
                // Main programs exclude sub-programs, UDFBs and actions.
                list.AddRange(Model.Container.Programs.Where(main => !main.IsSubProgram && !main.IsUDFB && !main.IsAction).
                    Select(main => new SimpleCompletionData(main.DisplayName, string.Empty)));
            }

            if ((show & CompletionItems.NewSubProgram) == CompletionItems.NewSubProgram)
            {
                // The event name passed as objectName seeds the suggested program name.
                list.Add(new NewProgramCompletionData(Localizable.StrNewSub_program_, MakeNewProgramName(objectName, Model), false, Model));
            }

            if ((show & CompletionItems.NewMainProgram) == CompletionItems.NewMainProgram)
            {
                list.Add(new NewProgramCompletionData(Localizable.StrNewProgram_, MakeNewProgramName(objectName, Model), true, Model));
            }

            if ((show & CompletionItems.Var) == CompletionItems.Var)
            {
                list.Add(new SimpleCompletionData("VAR", string.Empty));
            }

            if ((show & CompletionItems.Struct) == CompletionItems.Struct)
            {
                list.Add(new SimpleCompletionData("STRUCT", string.Empty));
            }

            if ((show & CompletionItems.Union) == CompletionItems.Union)
            {
                list.Add(new SimpleCompletionData("UNION", string.Empty));
            }

            if ((show & CompletionItems.VarGlobal) == CompletionItems.VarGlobal)
            {
                list.Add(new SimpleCompletionData("VAR_GLOBAL", string.Empty));
            }

            if ((show & CompletionItems.EndVar) == CompletionItems.EndVar)
            {
                list.Add(new SimpleCompletionData("END_VAR", string.Empty));
            }

            if ((show & CompletionItems.EndStruct) == CompletionItems.EndStruct)
            {
                list.Add(new SimpleCompletionData("END_STRUCT", string.Empty));
            }

            if ((show & CompletionItems.VarInput) == CompletionItems.VarInput)
            {
                list.Add(new SimpleCompletionData("VAR_INPUT", string.Empty));
            }

            if ((show & CompletionItems.VarOutput) == CompletionItems.VarOutput)
            {
                list.Add(new SimpleCompletionData("VAR_OUTPUT", string.Empty));
            }

            if ((show & CompletionItems.VarInOut) == CompletionItems.VarInOut)
            {
                list.Add(new SimpleCompletionData("VAR_IN_OUT", string.Empty));
            }

            if ((show & CompletionItems.Constant) == CompletionItems.Constant)
            {
                list.Add(new SimpleCompletionData("CONSTANT", string.Empty));
            }

            if ((show & CompletionItems.Retain) == CompletionItems.Retain)
            {
                list.Add(new SimpleCompletionData("RETAIN", string.Empty));
            }

            if ((show & CompletionItems.Retain) == CompletionItems.Retain)
            {
                list.Add(new SimpleCompletionData("RETAIN", string.Empty));
            }

            if ((show & CompletionItems.Array) == CompletionItems.Array)
            {
                // The arguments are text, suffix and prefix. "ARRAY" is inserted as "ARRAY [0 .. "
                // and "OF" as " OF ", so the caret ends ready for the bound or the type.
                list.Add(new SimpleCompletionData("ARRAY", " [0 .. ", ""));
            }

            if ((show & CompletionItems.Of) == CompletionItems.Of)
            {
                list.Add(new SimpleCompletionData("OF", " ", " "));
            }

            if ((show & CompletionItems.Values) == CompletionItems.Values)
            {
                list.AddRange(GetInitialValuesFor(objectName));
            }

            // Global groups get the simple types except STRING, retain groups get the simple
            // types, and other models get every supported type. Names starting with '?' are always
            // skipped. A group that is both global and retain takes the retain branch, so STRING
            // is offered there.
            if ((show & CompletionItems.Types) == CompletionItems.Types && Model != null)
            {
                bool global = ((Model is IECObjectGroup) && (Model as IECObjectGroup).IsGlobal);
                bool retain = ((Model is IECObjectGroup) && (Model as IECObjectGroup).IsRetain);

                if (!global && !retain)
                {
                    foreach (var t in Model.Container.SupportedTypes)
                    {
                        if (t.Key.StartsWith("?"))
                            continue;
                        list.Add(new SimpleCompletionData(t.Key, string.Empty));
                    }
                }
                else if (retain)
                {
                    foreach (var t in Model.Container.SupportedSimpleTypes)
                    {
                        if (t.Key.StartsWith("?"))
                            continue;
                        list.Add(new SimpleCompletionData(t.Key, string.Empty));
                    }
                }
                else
                {
                    foreach (var t in Model.Container.SupportedSimpleTypes)
                    {
                        if (string.Equals(t.Key, "STRING", StringComparison.OrdinalIgnoreCase) || t.Key.StartsWith("?"))
                            continue;
                        list.Add(new SimpleCompletionData(t.Key, string.Empty));
                    }
                }
            }

            return list;
        }

        IEnumerable<ICompletionData> GetInitialValuesFor(string type)
        {
            // Only simple and enum types give values, each at priority 100 so they head the list.
            // Any other type name yields nothing.
            if (Model.Container.IsSimpleType(type) || Model.Container.IsEnum(type))
            {
                return Model.Container.GetEnumeratedConstants(type).Select(value => new SimpleCompletionData(value, string.Empty)
                {
                    Priority = Priority_Intellisense_Values
                });
            }

            return Enumerable.Empty<ICompletionData>();
        }

        /// <summary>
        /// Read from the editor's DataContext on every access. It is null before Initialize, after
        /// Dispose, or when the DataContext is not an IECObject.
        /// </summary>
        public IECObject Model
        {
            get { return __View?.__Editor?.DataContext as IECObject; }
        }

        public bool IsSFCChildEditor
        {
            get { return _isSFCChildEditor; }
        }

        /// <summary>
        /// True only for these three step kinds. Any other Level2Item, including L2I_INVALID for
        /// non-child editors, gives false.
        /// </summary>
        public bool IsSFCStep
        {
            get
            {
                return _sfcChildType == Models.IECObjectPOU_SFC.Level2Item.L2I_STEP_N ||
                    _sfcChildType == Models.IECObjectPOU_SFC.Level2Item.L2I_STEP_P0 ||
                    _sfcChildType == Models.IECObjectPOU_SFC.Level2Item.L2I_STEP_P1;
            }
        }

        /// <summary>
        /// Plain completion item. Complete replaces the completion segment with prefix + text +
        /// suffix, and a null prefix or suffix adds nothing because string concatenation treats
        /// null as empty.
        /// </summary>
        protected class SimpleCompletionData : ICompletionData
        {
            protected string _prefix;
            protected string _suffix;
            protected string _text = null;

            public bool FirstWordOnly { get; set; } = false;
            public System.Windows.ResourceKey ImageKey { get; set; } = null;

            public string Text
            {
                get { return _text; }
            }

            // Use this property if you want to show a fancy UIElement in the list.
            public virtual object Content
            {
                get { return _text; }
            }

            public object Description { get; set; } = null;

            public double Priority { get; set; } = 0.0;

            public virtual void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                // The segment is selected first, so ReplaceSelectionWithText overwrites exactly
                // the typed word.
                textArea.Selection = Selection.Create(textArea, completionSegment);
                textArea.Selection.ReplaceSelectionWithText(_prefix + _text + _suffix);
            }

            public SimpleCompletionData(string text, string suffix, string prefix = null)
            {
                _text = text;
                _prefix = prefix;
                _suffix = suffix;
            }

            public override string ToString()
            {
                return _text;
            }
        }

        protected class KeywordCompletionData : SimpleCompletionData
        {
            /// <summary>
            /// Keywords starting with END_ (in any case) get a ";" suffix, e.g. "END_VAR" inserts
            /// "END_VAR;". Other keywords are inserted as they are.
            /// </summary>
            static private string KeywordSuffix(string keyword)
            {
                if (keyword.StartsWith("END_", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ";";
                }
                return string.Empty;
            }

            public KeywordCompletionData(string keyword) : base(keyword, KeywordSuffix(keyword))
            {
                // Keywords starting with '#' rank at 9, just under plain keywords at 10.
                if (!string.IsNullOrWhiteSpace(keyword) && keyword.StartsWith("#"))
                {
                    Priority = Priority_Intellisense_PreprocessorKeywords;
                }
                else
                {
                    Priority = Priority_Intellisense_Keywords;
                }
            }

            public KeywordCompletionData(string keyword, string descriptionText) : this(keyword)
            {
                // A blank description leaves Description null rather than showing an empty block.
                if (!string.IsNullOrWhiteSpace(descriptionText))
                {
                    Description = new TextBlockWithInlineStyling()
                    {
                        FormattedText = descriptionText
                    };
                }
            }


        }

        /// <summary>
        /// Completion item for a define. It lists as the parent name, a backslash and the define
        /// name, followed by the value, but inserts the bare name.
        /// </summary>
        protected class DefineCompletionData : ICompletionData
        {
            readonly IECObjectDefine _define;

            public DefineCompletionData(IECObjectDefine define)
            {
                _define = define;
            }

            //
            // Zusammenfassung:
            //     The image that is shown in the completion list.
            public System.Windows.ResourceKey ImageKey
            {
                get { return null; }
            }

            //
            // Zusammenfassung:
            //     The text used for 
            public string Text
            {
                get { return _define.DisplayName; }
            }

            //
            // Zusammenfassung:
            //     The content is show in the.
            public object Content
            {
                get
                {
                    // Example: define MAX with value 10 in a parent named Globals shows
                    // "Globals\MAX  10", with one space after the name and one before the value.
                    // With no value it shows "Globals\MAX ".
                    string text = _define.Parent.DisplayName + "\\" + _define.DisplayName + " ";
                    if (!string.IsNullOrWhiteSpace(_define.Value))
                    {
                        text += " " + _define.Value;
                    }
                    return text;
                }
            }

            //
            // Zusammenfassung:
            //     The text used for tooltips or documentation.
            public object Description
            {
                get { return Content; }
            }

            //
            // Zusammenfassung:
            //     The priority, used to sort items. The items are sorted descending by priority.
            public double Priority
            {
                // Fixed at the variables level of 50, so defines sort among the variables.
                get { return Priority_Intellisense_Variables; }
            }
            //
            // Zusammenfassung:
            //     Performs the completion.
            //
            // Parameter:
            //   textArea:
            //     The text area on which completion is performed.
            //
            //   completionSegment:
            //     The text segment that is being completed.
            //
            //   insertionRequestEventArgs:
            //     The EventArgs used for the insertion request. This can be the TextCompositionEventArgs
            //     for normal insertion, a KeyEventArgs for insertion via Tab/Enter, and null for
            //     insertion via mouse click.

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                textArea.Selection = Selection.Create(textArea, completionSegment);
                textArea.Selection.ReplaceSelectionWithText(_define.DisplayName);
            }
        }

        /// <summary>
        /// Preprocessor directive item. It inserts the keyword with an empty prefix and suffix at
        /// priority 5 and exposes the given brush as Foreground.
        /// </summary>
        protected class PreprocessorKeywordCompletionData : SimpleCompletionData
        {
            Brush _foreground;

            public PreprocessorKeywordCompletionData(string keyword, Brush foreground)
                : base(keyword, string.Empty, string.Empty)
            {
                _foreground = foreground;
                Priority = Priority_Intellisense_Preprocessor;
            }

            public override object Content
            {
                get { return _text; }
            }

            public Brush Foreground
            {
                get { return _foreground; }
            }
        }

        /// <summary>
        /// Fixed item that opens the new-program dialog instead of inserting text. It inserts the
        /// created program's name only after the dialog succeeds.
        /// </summary>
        private class NewProgramCompletionData : IFixedCompletionData
        {
            private string _text;
            private string _programName;
            private double _priority;
            private IECObject _context;
            private bool _mainProgram = true;
            private bool _isFixed = true;

            //
            // Zusammenfassung:
            //     The image that is shown in the completion list.
            public System.Windows.ResourceKey ImageKey
            {
                get { return null; }
            }

            //
            // Zusammenfassung:
            //     The text used for 
            public string Text
            {
                get { return _text; }
            }

            //
            // Zusammenfassung:
            //     The text used for tooltips or documentation.
            public object Description
            {
                get { return null; }
            }

            //
            // Zusammenfassung:
            //     The content is show in the.
            public object Content
            {
                get
                {
                    return new TextBlock()
                    {
                        Text = _text,
                        FontStyle = FontStyles.Italic
                    };
                }
            }

            //
            // Zusammenfassung:
            //     The priority, used to sort items. The items are sorted descending by priority.
            public double Priority
            {
                get { return _priority; }
                set { _priority = value; }
            }

            //
            // Zusammenfassung:
            //     Performs the completion.
            //
            // Parameter:
            //   textArea:
            //     The text area on which completion is performed.
            //
            //   completionSegment:
            //     The text segment that is being completed.
            //
            //   insertionRequestEventArgs:
            //     The EventArgs used for the insertion request. This can be the
            //     TextCompositionEventArgs for normal insertion, a KeyEventArgs for insertion via
            //     Tab/Enter, and null for insertion via mouse click.
            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                // The dialog type follows the item, main program or sub-program.
                // DisableProgramTypeChange keeps that type, and the language is preset to ST.
                AddNewProgramWindow dialog = new AddNewProgramWindow(_context.Container, (_mainProgram ? POUType.Program : POUType.SubProgram));
                dialog.ProgramName = _programName;
                dialog.K5Language = POULanguage.ST;
                dialog.DisableProgramTypeChange();

                try
                {
                    if (_context.Container.MainWindow.ShowChildDialog(textArea, dialog).GetValueOrDefault() == true)
                    {
                        // An empty validation message means the name is accepted. Any message
                        // leaves the text untouched.
                        if (string.IsNullOrEmpty(
                            ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(dialog.ProgramName, dialog.Project)
                            ) == true)
                        {
                            // The target folder comes from EnsureDefaultProgramFolder, with the
                            // sub-program and UDFB flags taken from the dialog's exec style.
                            IECObjectPOU pou = _context.Container.AddNewProgram(dialog.ProgramName, dialog.ProgramDesc,
                                dialog.ProgramLanguage, dialog.K5ExecStyle, null, _context.Container.EnsureDefaultProgramFolder(
                                    (dialog.K5ExecStyle == POUType.SubProgram), (dialog.K5ExecStyle == POUType.UDFB)), false,
                                    false, dialog.AddInOutVarsToUDFB, false, null);
                            if (pou != null)
                            {
                                // The typed word is replaced with the new program's display name
                                // only when a program was created.
                                textArea.Selection = Selection.Create(textArea, completionSegment);
                                textArea.Selection.ReplaceSelectionWithText(pou.DisplayName);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Errors from the dialog or from program creation are reported in the main
                    // window and go no further.
                    MPErrorReport.ReportError(_context.Container.MainWindow.Window, Localizable.TitleError, x);
                }
            }

            //
            // Zusammenfassung:
            //     Gets whether this item is "fixed" - the user should not be able to modify the
            //     existing text by typing when this item is selected. Fixed items may still be
            //     removed by typing, e.g. properties can be replaced by typing another property name.
            public bool IsFixed
            {
                get { return _isFixed; }
            }

            //
            // Zusammenfassung:
            //     For fixed items: Gets the minimum match quality needed to select this item. If
            //     the best match has a lower quality, keep the previously selected item. If the
            //     previously selected item has the same quality, it is kept selected.
            //     May be null if fixed items are not supported.
            public int? MinMatchQuality
            {
                // There is no initializer, so MinMatchQuality is null for this item.
                get;
            }

            /// <summary>
            /// Gets/Sets the foreground color of the item.
            /// </summary>
            public Brush Foreground
            {
                get;
                private set;
            }

            /// <summary>
            /// Orders two items by Text, ignoring case with the invariant culture. A null argument
            /// throws ArgumentNullException.
            /// </summary>
            public static int Compare(ICompletionData a, ICompletionData b)
            {
                if (a == null)
                    throw new ArgumentNullException("a");
                if (b == null)
                    throw new ArgumentNullException("b");

                return string.Compare(a.Text, b.Text, System.StringComparison.InvariantCultureIgnoreCase);
            }

            public override string ToString()
            {
                return _text;
            }

            public NewProgramCompletionData(string text, string programName, bool mainProgram, IECObject context)
            {
                _text = text;
                _mainProgram = mainProgram;
                _context = context;
                _programName = programName;
                // double.MinValue sorts this item below every other priority, so it stays at the
                // end of the list.
                Priority = double.MinValue;
                _isFixed = true;
            }
        }

        /// <summary>
        /// Fixed item for defining a new variable. Complete leaves the text alone and hands off to
        /// DefineInsertSymbol with an empty type and name and with generateCall set.
        /// </summary>
        private class NewVariableCompletionData : IFixedCompletionData
        {
            private readonly STEditorContext _context;

            public bool IsFixed { get; } = true;

            public double Priority { get; set; } = Priority_Intellisense_Variables;

            /// <summary>
            /// With 1, filtering selects this fixed item only when typing matches it at quality 1
            /// or better.
            /// </summary>
            public int? MinMatchQuality { get; } = 1;

            public NewVariableCompletionData(string text, STEditorContext context)
            {
                _context = context;
                Text = text;
                ImageKey = IconSet.ButtonAddGuided;
            }
            public ResourceKey ImageKey { get; }
            public string Text { get; }

            public object Content
            {
                get
                {
                    return new TextBlock
                    {
                        Text = Text,
                        FontStyle = FontStyles.Italic
                    };
                }
            }
            public object Description { get; } = null;

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                _context.DefineInsertSymbol(string.Empty, string.Empty, true);
            }
        }

        /// <summary>
        /// Completion item for a function or block. A non-instanciable one inserts its name. An
        /// instanciable one gets a generated instance name, and both names go to the view's
        /// DefineInsertSymbol.
        /// </summary>
        private class FunctionCompletionData : ICompletionData
        {
            private FunctionBlockInfo _block;
            private IItemView _view;
            private object _description;

            public System.Windows.ResourceKey ImageKey
            {
                get { return null; }
            }

            public string Text
            {
                get { return _block.DisplayName; }
            }

            public object Description
            {
                get { return _description; }
            }

            public object Content
            {
                get { return Text; }
            }

            public double Priority { get; set; }

            public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                try
                {
                    // The selection covers the typed word in both branches before any text
                    // changes.
                    textArea.Selection = Selection.Create(textArea, completionSegment);
                    if (_block.IsInstanciable)
                    {
                        string instName = MakeNewVarName(_block.DisplayName, _view.Model);
                        _view.DefineInsertSymbol(_block.DisplayName, instName, false);
                    }
                    else
                    {
                        textArea.Selection.ReplaceSelectionWithText(_block.DisplayName);
                    }
                }
                catch (Exception x)
                {
                    // Any failure while inserting is reported in the main window instead of
                    // reaching the completion list.
                    MPErrorReport.ReportError(_view.Container.MainWindow.Window, Localizable.TitleError, x);
                }
            }

            public FunctionCompletionData(FunctionBlockInfo block, IItemView view, object description = null)
            {
                _block = block;
                _view = view;
                Priority = Priority_Intellisense_Functions;
                _description = description;
            }

            public override string ToString()
            {
                return _block.DisplayName;
            }
        }

        /// <summary>
        /// A row of the directive table: the keyword text, an event name and the completion flags
        /// paired with it.
        /// </summary>
        protected class PreprocessorKeywordEntry
        {
            public readonly string Keyword;
            public readonly string EventName;
            public readonly CompletionItems CompletionItems;

            public PreprocessorKeywordEntry(string keyword, string eventName, CompletionItems completionItems)
            {
                this.Keyword = keyword;
                this.EventName = eventName;
                this.CompletionItems = completionItems;
            }
        }

        /// <summary>
        /// The four event directives carry program flags, and #define, #ifdef, #else and #endif
        /// carry None. GetCompletionList reads the Keyword column to list the directives and to
        /// keep them out of the plain keyword list.
        /// </summary>
        protected static PreprocessorKeywordEntry[] preprocessorCompletionEntries =
        {
            new PreprocessorKeywordEntry("#OnStartup", "OnStartUp", CompletionItems.MainPrograms | CompletionItems.NewMainProgram),
            new PreprocessorKeywordEntry("#OnShutdown", "OnShutDown", CompletionItems.MainPrograms | CompletionItems.NewMainProgram),
            new PreprocessorKeywordEntry("#OnDivZero", "OnZeroDivision", CompletionItems.SubPrograms | CompletionItems.NewSubProgram),
            new PreprocessorKeywordEntry("#OnBadArrayIndex", "OnBadArrayIndex", CompletionItems.SubPrograms | CompletionItems.NewSubProgram),
            new PreprocessorKeywordEntry("#define", string.Empty, CompletionItems.None),
            new PreprocessorKeywordEntry("#ifdef", string.Empty, CompletionItems.None),
            new PreprocessorKeywordEntry("#else", string.Empty, CompletionItems.None),
            new PreprocessorKeywordEntry("#endif", string.Empty, CompletionItems.None),
        };

        #endregion

        /// <summary>
        /// Caches shared across calls of GetCompletionList. Keywords are built once; functions are
        /// keyed by display name. Each cache is emptied when its rebuild condition is met.
        /// </summary>
        List<KeywordCompletionData> _keywordsCompletionData = new List<KeywordCompletionData>();
        Dictionary<string, FunctionCompletionData> _functionsCompletionData = new Dictionary<string, FunctionCompletionData>();

        /// <summary>
        /// These are bit flags that are combined with |. EndUnion needs 1u because 1 &lt;&lt; 31
        /// overflows int. GetCompletionList never reads Programs or EndUnion.
        /// </summary>
        /// <summary>
        /// Widened to 64 bits for the ST program editor's names (bits 32 and up are this build's
        /// own values); All sets every bit.
        /// </summary>
        protected enum CompletionItems : ulong
        {
            /// <summary>
            /// Each section test is (show &amp; X) == X, so a flag counts only when all its bits
            /// are set. With All, every section runs.
            /// </summary>
            All = 0xffffffffffffffff,
            None = 0,
            SubPrograms = 1 << 0,
            MainPrograms = 1 << 1,
            Programs = SubPrograms | MainPrograms,
            NewSubProgram = 1 << 2,
            NewMainProgram = 1 << 3,
            Preprocessor = 1 << 4,
            Actions = 1 << 5,
            Types = 1 << 8,
            Retain = 1 << 9,
            Constant = 1 << 10,
            Array = 1 << 11,
            Of = 1 << 12,
            Values = 1 << 13,
            Var = 1 << 16,
            VarGlobal = 1 << 17,
            Struct = 1 << 18,
            VarInput = 1 << 19,
            VarOutput = 1 << 20,
            VarInOut = 1 << 21,
            EndVar = 1 << 22,
            EndStruct = 1 << 23,
            Variables = 1 << 24,
            Functions = 1 << 25,
            Keywords = 1 << 26,
            Inputs = 1 << 27,
            NewVariable = 1 << 28,
            Defines = 1 << 29,
            Union = 1 << 30,
            EndUnion = 1u << 31,
            // The ST program editor's names (this build's own bits): members after a dot of a
            // block instance, enumerated constants, the BOOL globals and TRUE/FALSE, local,
            // IN_OUT and global variables, snippets.
            UDFBComplete = 1ul << 32,
            EnumerableConstants = 1ul << 33,
            Global_bool = 1ul << 34,
            Global_true_false = 1ul << 35,
            LocalVars = 1ul << 36,
            InOutVars = 1ul << 37,
            Globals = 1ul << 38,
            Snippets = 1ul << 39,
            // The variables text editor's and the ST program editor's names for the members
            // above (VarBlock: a plain VAR block).
            BlocksFunctions = Functions,
            VarIn = VarInput,
            VarOut = VarOutput,
            VarBlock = Var,
        }

        /// <summary>
        /// Used by SFC child editors. It records the child's kind, id and parent SFC editor, which
        /// the Match methods, find results and code elements use to identify the child.
        /// </summary>
        protected STEditorContext(Models.IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID, K5EditSFC sfcParent)
        {
            _sfcChildID = sfcChildID;
            _sfcChildType = sfcChildType;
            _isSFCChildEditor = true;
            _sfcParent = sfcParent;
        }

        /// <summary>
        /// Plain editor: the SFC fields keep their defaults, meaning not a child, L2I_INVALID and
        /// -1.
        /// </summary>
        protected STEditorContext()
        {
        }

        public virtual void Initialize(JalvadorViewST view)
        {
            // __View must be set before anything else, because Model is read through it.
            __View = view;
            if (_sfcParent != null)
            {
                _sfcParent.ChildViews.Add(view);
            }
            // The editor keeps a back reference to this context.
            __View.__Editor.Context = this;
            // Container events are subscribed only when a model exists, and the GlobalDefines
            // handler only when that section exists now. Dispose checks the same conditions when
            // it unsubscribes.
            if (Model != null)
            {
                Model.Container.PropertyChanged += OnProjectPropertyChanged;
                Model.Container.AddVariable += OnVariablesChanged;
                Model.Container.RenameVariable += OnVariablesChanged;
                Model.Container.DeleteVariable += OnVariablesChanged;
                Model.Container.ChangeVariable += OnVariablesChanged;
                if(Model.Container.GlobalDefines != null)
                {
                    Model.Container.GlobalDefines.PropertyChanged += GlobalDefines_PropertyChanged;
                }
            }
            __View.__Editor.TextArea.Caret.PositionChanged += CaretPositionChangedHandler;
            __View.__Editor.TextArea.TextEntered += TextAreaTextEntered;
            __View.__Editor.TextArea.KeyDown += TextAreaKeyDown;
            __View.__Editor.TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
            __View.__Editor.MouseHover += EditorMouseHover;
            __View.__Editor.MouseHoverStopped += EditorMouseHoverStopped;
            if (Model != null)
            {
                // Snippets need the model's controller and container, so without a model _snippets
                // stays null.
                _snippets = new STEditorSnippetsMenager(Model.Controller, Model.Container);
            }
        }

        /// <summary>
        /// Stops the timer first, so no tick reaches a view being torn down. It then unsubscribes
        /// while __View is still set, since Model depends on it.
        /// </summary>
        public virtual void Dispose()
        {
            StopBkgroundParsing();
            if (_sfcParent != null && __View != null)
            {
                _sfcParent.ChildViews.Remove(__View);
            }
            _sfcParent = null;
            if (__View != null)
            {
                if (Model != null)
                {
                    Model.Container.PropertyChanged -= OnProjectPropertyChanged;
                    Model.Container.AddVariable -= OnVariablesChanged;
                    Model.Container.RenameVariable -= OnVariablesChanged;
                    Model.Container.DeleteVariable -= OnVariablesChanged;
                    Model.Container.ChangeVariable -= OnVariablesChanged;
                    if (Model.Container.GlobalDefines != null)
                    {
                        Model.Container.GlobalDefines.PropertyChanged -= GlobalDefines_PropertyChanged;
                    }
                }
                __View.__Editor.TextArea.Caret.PositionChanged -= CaretPositionChangedHandler;
                __View.__Editor.TextArea.TextEntered -= TextAreaTextEntered;
                __View.__Editor.TextArea.KeyDown -= TextAreaKeyDown;
                __View.__Editor.TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
                __View.__Editor.MouseHover -= EditorMouseHover;
                __View.__Editor.MouseHoverStopped -= EditorMouseHoverStopped;
                __View = null;
            }
            // The field is cleared before the manager is disposed, so nothing reaches a disposed
            // manager through it.
            var sms = _snippets;
            _snippets = null;
            sms?.Dispose();
        }

        /// <summary>
        /// No folding by default; a subclass may return a provider.
        /// </summary>
        public virtual FoldingProvider FoldingProvider => null;

        protected virtual void OnProjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {            
            // Reacts only to changes of SupportedTypes or AvailableTypes, on the UI thread and
            // outside a build. The project's "ST_SYNTAX_HIGHLIGHTING" attached object acts as a
            // shared flag. The first context to see the change sets it and queues re-highlighting
            // and a background parse at ApplicationIdle. Contexts on the same project return while
            // the flag is set, and the queued work clears it when it finishes.
            if (e.PropertyName == nameof(IECContainer.SupportedTypes) ||
            e.PropertyName == nameof(IECContainer.AvailableTypes))
            {
                if (__View.Dispatcher.CheckAccess() && !__View.Model.Container.IsBuilding)
                {
                    var container = sender as IECContainer;
                    if (container != null && container.Project.GetAttachedObject("ST_SYNTAX_HIGHLIGHTING") != null)
                    {
                        return;
                    }
                    if (container != null)
                    {
                        container.Project.SetAttachedObject("ST_SYNTAX_HIGHLIGHTING", BoxedBool.True);
                    }
                    __View.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            SetSyntaxHighlighting(sender as IECContainer, true);
                            StartBkgroundParsing();
                            if (container != null)
                            {
                                container.Project.SetAttachedObject("ST_SYNTAX_HIGHLIGHTING", null);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in the queued work are logged and not rethrown to the
                            // dispatcher.
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }), DispatcherPriority.ApplicationIdle);
                }
            }
        }
        /// <summary>
        /// Any add, rename, delete or change of a variable in the container schedules a reparse;
        /// the event arguments are not inspected.
        /// </summary>
        protected virtual void OnVariablesChanged(object sender, ProjectItemEventArgs e)
        {
            
            StartBkgroundParsing();
        }

        private void GlobalDefines_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the Text of the global defines schedule a reparse.
            if (e.PropertyName == nameof(GlobalDefinesSection.Text))
            {
                StartBkgroundParsing();
            }
        }

        /// <summary>
        /// One-shot delay timer: created on first use, fires after 3 s, stopped after its tick.
        /// </summary>
        DispatcherTimer _sdBkgroundParseTimer = null;

        /// <summary>
        /// Does nothing during a build. A call while the timer is running does not restart the
        /// countdown. For calls at t = 0, 1 and 2.5 s, the parse runs at t = 3 s, counted from the
        /// first call.
        /// </summary>
        public void StartBkgroundParsing()
        {
            if (Model != null && Model.Container != null && Model.Container.IsBuilding)
                return;
            if (_sdBkgroundParseTimer == null)
            {
                _sdBkgroundParseTimer = new DispatcherTimer();
                _sdBkgroundParseTimer.Interval = TimeSpan.FromMilliseconds(3000);
                _sdBkgroundParseTimer.Tick += DoBkgroundParsing;
            }
            if (!_sdBkgroundParseTimer.IsEnabled)
            {
                _sdBkgroundParseTimer.IsEnabled = true;
            }
        }

        public void StopBkgroundParsing()
        {
            if (_sdBkgroundParseTimer != null && _sdBkgroundParseTimer.IsEnabled)
            {
                _sdBkgroundParseTimer.IsEnabled = false;
            }
        }

        private void DoBkgroundParsing(object sender, EventArgs e)
        {
            // Skips a tick that arrives after StopBkgroundParsing. The parse runs with redraw
            // allowed and without defining variables, then the timer stops, so each start leads to
            // at most one parse.
            if (_sdBkgroundParseTimer == null || !_sdBkgroundParseTimer.IsEnabled)
            {
                return;
            }
            BkgroundParse(true, false);
            StopBkgroundParsing();
        }

        /// <summary>
        /// Hook for subclasses: append soft issues to warnings and errors to exceptions, or throw a
        /// ParserException for one error that BkgroundParse marks itself. The base adds nothing.
        /// </summary>
        protected virtual void BkgroundParseCore(string text, List<ParserException> warnings, List<ParserException> exceptions)
        {
        }

        /// <summary>
        /// Line count seen by the last parse. The non-ASCII warnings are recomputed only when it
        /// differs, so an edit inside one line keeps the count and skips that check.
        /// </summary>
        protected int _lastLineCount = 0;

        /// <summary>
        /// Skips editors that are read-only, hidden or without a model. It clears old markers and
        /// runs the core parse on the full text, then turns its results into markers. It redraws
        /// only when allowRedraw is set and some marker changed.
        /// </summary>
        public virtual void BkgroundParse(bool allowRedraw, bool defineVars = false)
        {
            if (__View == null || __View.__Editor == null || Model == null || __View.__Editor.IsReadOnly || __View.IsVisible == false)
                return;

            // Focus is captured before the redraw, so it can be given back to the text area
            // afterwards.
            bool hadFocus = (__View.__Editor.IsKeyboardFocusWithin || __View.__Editor.IsFocused);

            bool redraw = __View.__Editor.ClearSyntaxErrorsAndWarnings();
            // Both line-count tests run before _lastLineCount is updated, so both compare against
            // the old count.
            if (__View.__Editor.LineCount != _lastLineCount)
            {
                redraw |= __View.__Editor.ClearNotAsciiSymbolsWarnings();
            }


            List<ParserException> warnings = new List<ParserException>();
            List<ParserException> exceptions = new List<ParserException>();

            try
            {

                if (__View.__Editor.LineCount != _lastLineCount)
                {
                    redraw |= __View.CheckLineForNotAsciiWarning(__View.__Editor.Document.Text);
                }
                _lastLineCount = __View.__Editor.LineCount;

                // During a build the core parse is skipped, and the markers stay cleared.
                if (Model != null && !Model.Container.IsBuilding)
                {
                    BkgroundParseCore(__View.__Editor.Text, warnings, exceptions);
                }
            }
            catch (ParserException x)
            {
                // A thrown ParserException becomes one syntax error, but only if its segment has a
                // start of 0 or more and a positive length. AvalonEdit reports columns from 1, and
                // the -1 makes them start at 0.
                if (x.Segment.SegmentPos >= 0 && x.Segment.SegmentLength > 0)
                {
                    var lc = __View.__Editor.Document.GetLocation(x.Segment.SegmentPos);
                    __View.__Editor.AddSyntaxError(x.Segment.Text.Substring(x.Segment.SegmentPos, x.Segment.SegmentLength),
                         lc.Line, lc.Column - 1, x.Segment.SegmentLength, x.Message, ProvideProjectItemContext());
                    redraw = true;
                }
            }
            catch (Exception)
            {
            }

            // Any other exception ends the core parse without a marker, but whatever it had
            // already added to warnings and exceptions is still shown below. With defineVars, each
            // VariableNotFoundException from either list goes to the view's DefineSymbols as a
            // segment, together with the last caret line.
            if (defineVars == true)
            {
                var vars = warnings.OfType<VariableNotFoundException>().ToList();
                vars.AddRange(exceptions.OfType<VariableNotFoundException>());
                if(vars.Count > 0)
                {
                    __View.DefineSymbols(vars.Select(item => item.Segment), _lastCaretY);
                }
            }

            // Warnings become warning markers and exceptions become error-style markers, both
            // through FillWarnings.
            redraw |= FillWarnings(warnings, (text, line, pos, len, message, proj, customData) => __View.__Editor.AddWarning(text, line, pos, len, message, proj, customData));
            redraw |= FillWarnings(exceptions, (text, line, pos, len, message, proj, customData) => __View.__Editor.AddWarningAsErrorMarker(text, line, pos, len, message, proj, customData));

            // The redraw happens only when requested and when some marker changed. Focus is
            // returned only if the editor had it before.
            if (allowRedraw & redraw)
            {
                __View.__Editor.TextArea.TextView.Redraw();
                if (hadFocus)
                {
                    __View.__Editor.TextArea.Focus();
                    Keyboard.Focus(__View.__Editor.TextArea);
                }
            }

        }

        protected bool FillWarnings(List<ParserException> warnings, Action<string, int, int, int, string, IProjectItem, object> addAction)
        {
            bool res = false;
            foreach (var warning in warnings)
            {
                var lc = __View.__Editor.Document.GetLocation(warning.Segment.SegmentPos);
                object customData = null;

                // An exception with solutions gets a StackPanel of clickable entries as its custom
                // data. Clicking an entry invokes its Solution with this warning's segment.
                if (warning.Solutions != null && warning.Solutions.Any() == true)
                {
                    StackPanel sp = new StackPanel();
                    foreach (var itm in warning.Solutions)
                    {
                        var tb = new TextBlock()
                        {
                            Text = itm.Text,
                            Tag = itm,
                            Cursor = Cursors.Hand
                        };

                        // The foreach variable is new in each iteration, so each handler passes
                        // back its own warning's segment.
                        tb.MouseDown += (s, e) =>
                          {
                              var fe = s as FrameworkElement;
                              if (fe != null && fe.Tag != null)
                              {
                                  var eParam = fe.Tag as ParseExceptionSolution;
                                  if (eParam != null && eParam.Solution != null)
                                  {
                                      eParam.Solution.Invoke(warning.Segment);
                                  }
                              }
                          };

                        sp.Children.Add(tb);
                    }

                    customData = sp;
                }

                addAction.Invoke(warning.Segment.Text.Substring(warning.Segment.SegmentPos,
                    warning.Segment.SegmentLength), lc.Line, lc.Column - 1,
                    warning.Segment.SegmentLength, warning.Message, ProvideProjectItemContext(), customData);
                res = true;
            }
            return res;
        }

        /// <summary>
        /// -1 means no recorded caret position. BkgroundParse passes _lastCaretY to DefineSymbols.
        /// </summary>
        protected int _lastCaretX = -1;
        protected int _lastCaretY = -1;
        /// <summary>
        /// The word whose matches are currently marked. Selecting the same word again skips the
        /// search.
        /// </summary>
        private string _lastQuickMatchWord = string.Empty;

        public void ResetLastCaretPosition()
        {
            _lastCaretX = -1;
            _lastCaretY = -1;
        }

        /// <summary>
        /// Private forwarders to virtual hooks. Initialize and Dispose add and remove these same
        /// delegates, so subclasses change behaviour by overriding the hooks and leave the
        /// subscriptions alone.
        /// </summary>
        private void CaretPositionChangedHandler(object sender, EventArgs e)
        {
            OnCaretPositionChanged();
        }
        protected virtual void OnTextEntered(string e)
        {
        }
        private void TextAreaTextEntered(object sender, string e)
        {
             OnTextEntered(e);
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            OnPreviewKeyDown(sender, e);
        }

        /// <summary>
        /// Tab expands a snippet when EditorSettings enables snippets, the caret is outside
        /// comments and quotes, and a non-empty word ends exactly at the caret. Example: in the
        /// line "  tof" with the caret at column 5, the word "tof" starts at pos 2, and 2 + 3 = 5,
        /// so a snippet named tof expands. Without a snippet Handled stays false and Tab is typed
        /// normally.
        /// </summary>
        protected virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && EditorSettings.Default.EnableSnippets)
            {
                string lineAtCaret;
                int lineStart, column;
                lineAtCaret = __View.__Editor.GetLineAtCaret(out lineStart, out column);
                var caretPosition = lineStart + column;
                if (!STParser.IsInComment(caretPosition, __View.__Editor.Document.Text) &&
                        !STParser.IsInQuotes(caretPosition, __View.__Editor.Document.Text))
                {
                    string word;
                    int pos;
                    word = STParser.GetWordAt(column, lineAtCaret, out pos, STParser.IsNonVarToken);
                    if (_snippets != null && !string.IsNullOrWhiteSpace(word) && (pos + word.Length) == column)
                    {
                        ICompletionData data = _snippets.GetCompletionData(word);
                        if (data != null)
                        {
                            // pos is relative to the line, so the line start is added to get the
                            // document offset. The snippet's Complete receives an AnchorSegment
                            // and a synthesized Tab KeyEventArgs.
                            int realPos = lineStart + pos;
                            data.Complete(__View.__Editor.TextArea, new AnchorSegment(__View.__Editor.TextArea.Document, realPos, word.Length), new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromDependencyObject(__View.__Editor), Environment.TickCount, Key.Tab));
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        protected virtual void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
        }

        private void TextAreaKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        protected virtual void OnEditorMouseHoverStopped(object sender, MouseEventArgs e)
        {
        }

        private void EditorMouseHoverStopped(object sender, MouseEventArgs e)
        {
            OnEditorMouseHoverStopped(sender, e);
        }

        protected virtual void OnEditorMouseHover(object sender, MouseEventArgs e)
        {
        }

        private void EditorMouseHover(object sender, MouseEventArgs e)
        {
            OnEditorMouseHover(sender, e);
        }
        /// <summary>
        /// The base raises the view's caret-changed notification, so an override that does not call
        /// base drops it.
        /// </summary>
        protected virtual void OnCaretPositionChanged()
        {
            __View.RaiseCaretChanged();
        }

        /// <summary>
        /// Responsible for coloring text in document (should be called whenever
        /// new text loaded into editor or when general recolor required).
        /// </summary>
        /// <param name="project">Reference to the NestedProject the document belongs to. May be null if none is provided.</param>
        public virtual void SetSyntaxHighlighting(IECContainer project, bool forceNew)
        {
        }


        public virtual FindReplaceResult CreateFindReplaceResult(string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            // Delegates to the model and returns null when there is none. For SFC child editors
            // the result is tagged with the child's id and kind, so it can be traced back to this
            // editor.
            var res = Model?.CreateFindReplaceResult(lineText, lineNumber, posLineStart, posMatch, matchLength, search);
            if(res != null && IsSFCChildEditor)
            {
                res.IsSFCChild = true;
                res.SFCChildID = _sfcChildID;
                res.SFCChildType = _sfcChildType;
            }
            return res;
        }


		/// <summary>
		/// Overloadable function that gets called by find/replace to ensure any unsaved results are displayed before
		/// work is done on each document, to get around the issue of state of modified documents being discarded.
		/// </summary>
		internal virtual IEnumerable<IFindReplaceResult> GetResultsForCurrentItem(IEnumerable<IFindReplaceResult> findReplaceResults)
		{
            // Copied to a local, so the null test and the call use the same model.
            var model = Model;
            return model != null ? model.GetResultsForCurrentItem(findReplaceResults) : Enumerable.Empty<IFindReplaceResult>();
        }

        /// <summary>
        /// Marks the other case-sensitive, whole-word occurrences of the selected word. It applies
        /// only when the selection starts outside comments and quotes and its length equals the
        /// length of the word found at its start; otherwise the marks are cleared. Example: in
        /// "Counter := Counter + 1", selecting the first "Counter" marks the second; selecting only
        /// "Count" compares word length 7 with 5 and clears.
        /// </summary>
        public virtual void OnTextAreaSelectionChanged()
        {
            if(__View == null || __View.__Editor == null)
            {
                return;
            }
            bool needClear = true;
            // check if it is a word - matches should be marked (if not, skip it - 
            // return global matches for all variable "tree" - for existing enumerations values etc.
            if (__View.__Editor.SelectionLength > 0)
            {
                var seg = __View.__Editor.TextArea.Selection.SurroundingSegment;
                try
                {
                    if (!STParser.IsInComment(seg.Offset, __View.__Editor.Document.Text) &&
                       !STParser.IsInQuotes(seg.Offset, __View.__Editor.Document.Text))
                    {
                        int pos;
                        string word = STParser.GetWordAt(seg.Offset, __View.__Editor.Document.Text, out pos, STParser.IsNonVarToken);
                        if (!string.IsNullOrEmpty(word))
                        {
                            int matchLen;
                            if (__View.__Editor.TextArea.Selection.Length == (matchLen = word.Length))
                            {
                                needClear = false;

                                // When the same word is selected again, the existing marks are
                                // kept and no search runs.
                                if (string.Compare(_lastQuickMatchWord, word) != 0)
                                {
                                    __View.__Editor.TextMatches.Clear();
                                    _lastQuickMatchWord = word;

                                    FindReplaceTextParamsBase find = new FindReplaceTextParamsBase();
                                    find.MatchCase = true;
                                    find.MatchWholeWord = true;
                                    find.SearchString = __View.__Editor.TextArea.Selection.GetText();

                                    string tmp = __View.__Editor.Text;
                                    Regex reg = new Regex(find.ToRegexSearchString(), find.ToRegexOptions(true));
                                    // The iterator walks the lines in step with the matches, which
                                    // come in increasing offset order, so each line is visited
                                    // once.
                                    ILineIterator li = __View.__Editor.CreateLineIterator();
                                    li.MoveNext();

                                    Match match = reg.Match(tmp, 0);

                                    while (match.Success)
                                    {
                                        // Advances until the match lies on the current line; a
                                        // match beyond the end of this line's text belongs to a
                                        // later line.
                                        while (match.Index > li.Offset + li.Text.Length)
                                        {
                                            li.MoveNext();
                                        }
                                        // The selected occurrence itself is not marked. Line
                                        // counts from 1, and Column is the offset within the line
                                        // counted from 0.
                                        if (seg.Offset != match.Index)
                                        {
                                            __View.__Editor.TextMatches.Add(
                                                new QuickTextMatch(ProvideProjectItemContext())
                                                {
                                                    Line = (li.LineIndex + 1),
                                                    Column = (match.Index - li.Offset),
                                                    Length = matchLen
                                                }
                                                );
                                        }
                                        match = match.NextMatch();
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Errors in the search are only logged, at Info level.
                    Logger.LogMessage(LogMessageType.Info, x.Message, x);
                }

            }
            if (needClear)
            {
                __View.__Editor.TextMatches.Clear();
                _lastQuickMatchWord = string.Empty;
            }

        }

        public virtual void OnTextViewPreviewDrop(object sender, DragEventArgs e)
        {
        }

        public virtual void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Toggle breakpoint on the given line.
        /// </summary>
        /// <param name="line">Line (zero index).</param>
        public virtual void ToggleBreakpoint(int line)
        {
        }

        /// <summary>
        /// Called if user clicked on feature area on given line.
        /// </summary>
        /// <param name="line">Line (zero index).</param>
        public virtual void OnLineFeatureClick(int line)
        {
        }
        /// <summary>
        /// The base treats no position as a comment.
        /// </summary>
        public virtual bool IsInCommment(int pos)
        {
            return false;
        }

        /// <summary>
        /// Fills element with project name, program name and SFC child identity, plus the caret
        /// line at column 0. Match(CodeElement) compares the same program name and SFC fields.
        /// </summary>
        public virtual void PopulateCodeElement(CodeElement element)
        {
            element.ProjectName = ProvideProjectItemContext().DisplayName;
            element.ProgramName = Model != null ? Model.ItemName : string.Empty;
            element.SetLine(__View.__Editor.CaretPosition.Line, 1);
            element.Col = 0;
            element.IsSFCChild = _isSFCChildEditor;

            element.SFCChildID = _sfcChildID;
            element.SFCChildType = _sfcChildType;
            element.ElementTarget = CodeElement.Target.Program;
        }

        public bool Match(CodeElement element)
        {
            // An element matches when the program name and the SFC child flag, id and kind all
            // agree. Model must be set.
            return
            element.IsSFCChild == _isSFCChildEditor &&
            element.ProgramName == Model.ItemName &&
            element.SFCChildID == _sfcChildID &&
            element.SFCChildType == _sfcChildType;
        }

        public bool Match(SFCChildContext context)
        {
            // Non-child editors never match. Child editors match on the parent SFC editor, the
            // item id and the level.
            if (!IsSFCChildEditor)
            {
                return false;
            }
            return context.Parent == _sfcParent &&
                context.ItemID == _sfcChildID &&
                context.Level == _sfcChildType;
        }

		internal bool EditValue(Key key)
		{
			// During debugging, Space without modifiers on a selection in a read-only view edits
			// the runtime value of the selected expression. The caret's baseline point is shifted
			// by the scroll offsets and converted to screen coordinates to place the edit. Returns
			// false when any condition fails, so the key is handled normally.
			if (key == Key.Space && Keyboard.Modifiers == ModifierKeys.None && Model != null && Model.Container.DebugManager != null &&
				Model.Container.DebugManager.IsDebugging && __View.HasSelection && __View.IsReadOnly)
			{
				var location = __View.__Editor.Document.GetLocation(__View.__Editor.CaretOffset);
				System.Windows.Point pos = __View.__Editor.TextArea.TextView.GetVisualPosition(new TextViewPosition(location), VisualYPosition.Baseline);
				pos.Y -= __View.__Editor.TextArea.TextView.VerticalOffset;
				pos.X -= __View.__Editor.TextArea.TextView.HorizontalOffset;
				pos = __View.__Editor.TextArea.TextView.PointToScreen(pos);

				string expr = __View.SelectedText;
				return EditorExtensions.EditRuntimeValue(__View, expr, pos);
			}

			return false;
		}

		public void ClearSelection()
        {
            if(__View == null || __View.__Editor == null)
            {
                return;
            }
            __View.__Editor.TextArea.ClearSelection();
        }

        /// <summary>
        /// Line and column here count from 0, the same as the values GoToBottom computes.
        /// </summary>
        public void GoToTop()
        {
            __View.__Editor.GotoPosition(new CaretPos() { Column = 0, Line = 0 });
        }

        public void GoToBottom()
        {
            int iLine = 0;
            int iPos = 0;
            iLine = __View.__Editor.GetLineCount();
            iLine = iLine > 0 ? iLine - 1 : 0;
            iPos = __View.__Editor.GetTextLine(iLine).Length;
            iPos = iPos > 0 ? iPos - 1 : 0;
            __View.__Editor.GotoPosition(new CaretPos() { Column = iPos, Line = iLine });
        }
    }
}
