/*
 * Provides a dockable tool window that lists controller variables in a data grid, reads their
 * values in batches through the controller's parameter blocks and writes edited values back. Each
 * grid row is a WatchVariableEntry tied to an IWatchVariableContext. Entries with the same context
 * name share one context, which is created through the factories held in FactoryRegisty and kept
 * in _contexts under a lock, because the UI thread, background AsyncHelper actions and the
 * periodic update all reach it. Adding or editing a row parses the typed text through those
 * factories, picks or builds the context and queues its Initialise, which packs every entry of
 * that context into blocks. SyncUpdate then pulls values, and the block callbacks push them into
 * the entries. WatchVariablesViewCollection flattens roots and their children into the grid's item
 * source, and MyTool saves and restores the list as XML, wakes and hibernates the contexts and
 * drives the periodic refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib;
using Jalvador.MathLib.Expressions;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.SharedLibrary.Themes;
using LStrings = Jalvador.MotionPerfect.LocalResources.StringTable;
using MPLayout = Jalvador.SharedLibrary.AxisParametersLayout;
using MPSingletons = Jalvador.SharedLibrary.MPSingletons;


namespace Jalvador.MotionPerfect
{
    public partial class WatchVariablesControl : UserControl, IToolControl, IHelp
    {
        /// <summary>
        /// XML element and attribute names written by MyTool.ToXml and read by MyTool.FromXML. If a
        /// name changes on only one side, layouts saved earlier load without the affected data.
        /// </summary>
        const string _keyContext = "Context";
        const string _keyVariables = "Variables";
        const string _keyVariable = "Variable";
        const string _keyDisplayName = "DisplayName";
        const string _keyIsReadOnly = "IsReadOnly";
		const string _keyParamName = "ParamName";	

		#region - Native Factory objects
		/// <summary>
		/// One factory per kind of context. Each pairs a constructor that builds a context from a
		/// context name with a recogniser that splits typed text into a base name and a context
		/// name. None of them takes part until InstallNativeFactories registers it.
		/// </summary>
		private static readonly NativeFactory _factorySystem = new NativeFactory(
				VariableContextSimple<ContextSystem>.ConstructMe, VariableContextSimple<ContextSystem>.RecogniseCompositeName);
		private static readonly NativeFactory _factoryTABLE = new NativeFactory(
			VariableContextSimple<ContextTABLE>.ConstructMe, VariableContextSimple<ContextTABLE>.RecogniseCompositeName);
		private static readonly NativeFactory _factoryVR = new NativeFactory(
			VariableContextSimple<ContextVR>.ConstructMe, VariableContextSimple<ContextVR>.RecogniseCompositeName);
		private static readonly NativeFactory _factoryDV = new NativeFactory(
			VariableContextSimple<ContextDV>.ConstructMe, VariableContextSimple<ContextDV>.RecogniseCompositeName);
		private static readonly NativeFactory _factoryAXIS = new NativeFactory(
			VariableContextAxis.ConstructMe, VariableContextAxis.RecogniseCompositeName);
		private static readonly NativeFactory _factoryProgram = new NativeFactory(
			VariableContextProgram.ConstructMe, VariableContextProgram.RecogniseCompositeName);
		/// <summary>
		/// Encrypted programs reuse the ordinary program recogniser, so their names parse exactly
		/// like program variables and only the constructed context differs.
		/// </summary>
		private static readonly NativeFactory _factoryEncryptedProgram = new NativeFactory(
			VariableContextEncryptedProgram.ConstructMe, VariableContextProgram.RecogniseCompositeName);
		private static readonly NativeFactory _factoryBasicLibrary = new NativeFactory(
			VariableContextLibrary.ConstructMe, VariableContextLibrary.RecogniseCompositeName);
		#endregion - Native Factory objects

		/// <summary>
		/// Registers each native factory, which installs itself as an App.WatchToolFactories
		/// component in NativeFactory.OnRegister. This must run before any watch text can be
		/// recognised or any context built.
		/// </summary>
		public static void InstallNativeFactories()
        {
            _factorySystem.Register();
            _factoryTABLE.Register();
            _factoryVR.Register();
            _factoryDV.Register();
            _factoryAXIS.Register();
            _factoryProgram.Register();
            _factoryEncryptedProgram.Register();
            _factoryBasicLibrary.Register();
        }

		/// <summary>
		/// Shared resource dictionary holding the menu item and toolbar button templates that are
		/// looked up by MenuItemResourceKey and ToolbarButtonResourceKey.
		/// </summary>
		private static ResourceDictionary MyResources
        {
            get
            {
                return (WatchVariablesResourceDictionary.Instance);
            }
        }

		#region Dynamic UI elements (HELP, FACTORY)

		/// <summary>
		/// Help topic key reported through IHelp for this tool.
		/// </summary>
		public String HelpKeyword { get { return @"MotionPerfect/Watch_Variables"; } }

        /// <summary>
        /// One factory shared by every watch window. MyTool's constructor uses it to build the
        /// reference name from the watch index, and InstallUIComponents registers the menu and
        /// toolbar creators on it.
        /// </summary>
        public static WatchToolFactory Factory
        {
            get;
        } = new WatchToolFactory();

        #endregion Dynamic UI elements (HELP, FACTORY)

        #region IToolControl interface

        public ITool Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// The grid is the element that receives focus when the tool is activated.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return this.__dgVariables; }
        }

        #endregion IToolControl interface

        #region Commands

        /// <summary>
        /// Routed command that removes the selected rows. Cmd_DeleteWatch_Executed handles it and
        /// Cmd_DeleteWatch_CanExecute enables it.
        /// </summary>
        public static readonly RoutedUICommand Cmd_DeleteWatch =
            new RoutedUICommand(LStrings.CmdDeleteWatch, "Cmd_DeleteWatch", typeof(WatchVariablesControl));

        /// <summary>
        /// Copy is enabled only when at least one selected row has a non-empty name, so blank new
        /// rows alone cannot be copied.
        /// </summary>
        private void Cmd_EditCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                this.__dgVariables != null && this.__dgVariables.SelectedItems.Count > 0
                && this.__dgVariables.SelectedItems.OfType<WatchVariableEntry>()
                        .FirstOrDefault(f => !string.IsNullOrEmpty(f.Name)) != null;
        }

        /// <summary>
        /// Follows Parent links up to the topmost entry. An entry without a parent returns itself,
        /// and null returns null. For example, an element two levels inside a watched array returns
        /// the watched array row.
        /// </summary>
        private WatchVariableEntry GetRootOf(WatchVariableEntry entry)
        {
            WatchVariableEntry rc = entry;
            while (entry != null)
            {
                rc = entry;
                entry = entry.Parent;
            }
            return (rc);
        }
        /// <summary>
        /// Copies each selected row's root once as a "name;value;context" line ending in CRLF.
        /// Selecting several elements of the same array therefore yields a single line for that
        /// array. The set named deletedEntries only collects the distinct roots; nothing is
        /// removed.
        /// </summary>
        private void Cmd_EditCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.__dgVariables == null)
            {
                return;
            }

            this.Tool.MainWindow.RunTryCatchBlock(() =>
            {
                StringBuilder sb = new StringBuilder();
                var deletedEntries = new HashSet<WatchVariableEntry>();
                foreach ( WatchVariableEntry vare in this.__dgVariables.SelectedItems.OfType<WatchVariableEntry>())
                {
                    deletedEntries.Add(GetRootOf(vare)); ;

                }
                foreach (WatchVariableEntry vare in deletedEntries)
                {
                    // The fields are separated by ';', which is one of the separators
                    // Cmd_EditPaste_Execute splits on, so a copied list pasted back recovers the
                    // name from the first field.
                    sb.AppendFormat("{0};{1};{2}\r\n", vare.Name, vare.Value, vare.Context.Description);

                }

                string copyString = sb.ToString();
                if (!string.IsNullOrEmpty(copyString))
                {
                    ClipboardHelper.SafeSetText(copyString);
                }
            });
        }


        /// <summary>
        /// Paste is offered whenever the clipboard holds text; the text is only validated line by
        /// line when the command runs.
        /// </summary>
        private void Cmd_EditPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Clipboard.ContainsText();
        }

        /// <summary>
        /// Each clipboard line is split on ';', space or ',', and only its first field is added as
        /// a new watch with an empty context name, so the factories infer the context. For example,
        /// the line "abc AXIS(1);0;AXIS(1)" keeps only "abc", which the axis recogniser may place
        /// in AXIS(0).
        /// </summary>
        private void Cmd_EditPaste_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.Tool.MainWindow.RunTryCatchBlock(() =>
            {
                string copyString = Clipboard.GetText();
                if (!string.IsNullOrEmpty(copyString))
                {
                    // Splitting CRLF text on both characters leaves an empty string between '\r'
                    // and '\n'; the IsNullOrEmpty test below skips those and any blank lines.
                    foreach (var s in copyString.Split(new char[] { '\r', '\n' }))
                    {
                        var columns = s.Split(new char[] { ';', ' ', ',' });
                        string name = columns.FirstOrDefault();
                        if (!string.IsNullOrEmpty(name))
                        {
                            AddVariable(name, string.Empty, string.Empty);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Removes every selected row and clears its Context. It then reselects the row at the old
        /// index, or the new last row when the old index is now past the end, and restores the
        /// current column so keyboard work continues in the same place. Example: with five rows,
        /// deleting index 2 selects the row that moved into index 2, and deleting index 4 selects
        /// index 3.
        /// </summary>
        private void Cmd_DeleteWatch_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int savedSelectedIndex = this.__dgVariables.SelectedIndex;
            DataGridColumn savedCurrentCell = null;
            savedCurrentCell = this.__dgVariables.CurrentCell.Column;
            // ToArray takes a snapshot, because each removal from _variables changes SelectedItems
            // while it would be enumerated.
            foreach (var vare in this.__dgVariables.SelectedItems.OfType<WatchVariableEntry>().ToArray())
            {
                // Removing raises CollectionChanging, which flags the entry's context as needing
                // an update, and CollectionChanged, which queues re-initialisation of flagged
                // contexts so their blocks are rebuilt without this entry.
                this._variables.Remove(vare);
                vare.Context = null;
            }
            this.__dgVariables.SelectedItem = null;
            // Clamps to the new last index. If the list is now empty the result is -1 and the
            // selection is cleared instead.
            int newSelectedIndex = Math.Min(savedSelectedIndex, this.__dgVariables.Items.Count - 1);
            if (newSelectedIndex >= 0 && newSelectedIndex < this.__dgVariables.Items.Count)
            {
                this.__dgVariables.SelectedIndex = newSelectedIndex;
            }
            else
            {
                this.__dgVariables.SelectedItem = null;
            }

			this.__dgVariables.Focus();
			Keyboard.Focus(this.__dgVariables);

			/**** restore focus ***/
			if (this.__dgVariables.SelectedIndex >= 0 && savedCurrentCell != null)
			{
				// The cell is rebuilt from the newly selected item and the saved column, because
				// the saved cell's item may have been removed.
				this.__dgVariables.CurrentCell = new DataGridCellInfo(
					this.__dgVariables.SelectedItem, savedCurrentCell);

			}
			e.Handled = true;
        }

        /// <summary>
        /// Delete is allowed only when at least one selected row has a generated DataGridRow that
        /// is not in edit mode. The Delete key inside a cell editor therefore edits text instead of
        /// removing the row. Rows scrolled out of view have no container and do not count.
        /// </summary>
        private void Cmd_DeleteWatch_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = false;

            var selectedItems = this.__dgVariables.SelectedItems;
            if (selectedItems == null)
            {
                return;
            }

            var itemsGenerator = this.__dgVariables.ItemContainerGenerator;
            if( itemsGenerator == null)
            {
                return;
            }

            var dataGridRows = selectedItems.OfType<WatchVariableEntry>()
                .Select(ve => new { ve = ve, dgr = itemsGenerator.ContainerFromItem(ve) as DataGridRow })
                .Where(a => a.dgr != null && !a.dgr.IsEditing)
                .Select(a => a.dgr);

            e.CanExecute = dataGridRows.Any();
        }

        #endregion Commands

        /// <summary>
        /// Root watch entries in display order. This is the list wrapped by _collectionView and the
        /// list saved by ToXml. Its CollectionChanging event fires before a change, which
        /// OnVariablesCollectionChanging uses to flag the affected contexts.
        /// </summary>
        private readonly ObservableCollectionEx<WatchVariableEntry> _variables =
            new ObservableCollectionEx<WatchVariableEntry>();

        /// <summary>
        /// Flattened view of the roots and their child entries, bound to the grid. Lookups of all
        /// entries in one context go through its LinearView so array and structure members are
        /// included.
        /// </summary>
        private readonly WatchVariablesViewCollection _collectionView;

        /// <summary>
        /// Live contexts shared by entries that use the same context name. The list itself is the
        /// lock object, because the UI thread, background actions and MyTool all read and change
        /// it.
        /// </summary>
        private readonly List<IWatchVariableContext> _contexts = new List<IWatchVariableContext>();

        /// <summary>
        /// Text typed while no row was editing. ForceInputText or InitTextBox replays it into the
        /// editor once the editor loads, then it is cleared.
        /// </summary>
        private string _inputText = string.Empty;

        /// <summary>
        /// Set by a right mouse press so that the next CellEditEnding is cancelled once, which
        /// keeps the editor open while a context menu is used.
        /// </summary>
        private bool _rightClicked;

        /// <summary>
        /// True when the controller supports "Prmblk_SetFixed". MyTool's constructor sets it, and
        /// SetValueCore uses it to choose between parameter-block writes and the command-based
        /// writes.
        /// </summary>
        private bool _PRMBLK10fixed = false;

        /// <summary>
        /// Restyles axis status values in the grid; see OnTargetUpdated.
        /// </summary>
        private AxisParametersStatusVariableHelper _axisStatusHelper;

        private MyTool _tool;

        /// <summary>
        /// Last suggestion token and editor seen by UpdateAutoCompleteListSync; they decide whether
        /// the suggestion list is rebuilt.
        /// </summary>
        private string _lastSuggestionsToken;
        private AutoCompleteTextBox _lastEditingElement;
        private AutoCompleteTextBox _currentEditingElement;

        /// <summary>
        /// Suggestion source for the cell being edited. InitiazeAutoCompleteListCore sets it and
        /// CellEditEnding clears it. The system-variable fallback source is created on first need
        /// and then reused.
        /// </summary>
        private IWatchVariableAutoComplete _autoCompleteService;
        private IWatchVariableAutoComplete _defaultAutoCompleteService;

        /// <summary>
        /// Supplies context names to the Context column editor.
        /// </summary>
        private ContextAutoCompleteService _contextAutoCompleteService;

        /// <summary>
        /// Ensures the value-presenter menu items are inserted into the context menu only once,
        /// however often its Loaded event fires.
        /// </summary>
        private bool _menuEntriesInserted;

        /// <summary>
        /// Remote program state whose VariablesListUpdated event is currently subscribed through a
        /// weak event manager; at most one is subscribed at a time.
        /// </summary>
        private RunnableProgramRemoteState _monitoredRemoteState;

        /// <summary>
        /// Set when the monitored program's variable list changed, so the next UpdateSuggestions
        /// call is told to refresh. It is reset right after that use.
        /// </summary>
        private bool _variablesListChanged;

        /// <summary>
        /// Creates the view collection with the current dispatcher, so the control must be
        /// constructed on the UI thread that owns the grid. MyTool is created before
        /// InitializeComponent, and afterwards the value, background and foreground converters
        /// found in resources get the tool as their ConverterProvider. Each value presenter's
        /// shortcut becomes an input binding with this control as its parameter.
        /// </summary>
        public WatchVariablesControl(int watchIndex)
        {
            // _variables is passed both as the list and as the change source, so the view follows
            // every add, remove and reset of the roots.
            this._collectionView = new WatchVariablesViewCollection(this._variables, this._variables, Dispatcher.CurrentDispatcher);
            this._tool = new MyTool(this, watchIndex);
            this.InitializeComponent();

			//Finish setting up WatchToolValueConverter
			if (this.TryFindResource("WatchValueConverter") is WatchToolValueConverter watchValueCvtr)
			{
				watchValueCvtr.ConverterProvider = this._tool;
			}

			//Finish setting up WatchBackgroundConverter
			if (this.TryFindResource("WatchBackgroundConverter") is WatchToolBackgroundForegroundConverter watchBkgdCvtr)
			{
				watchBkgdCvtr.ConverterProvider = this._tool;
			}

			//Finish setting up WatchForegroundConverter
			if (this.TryFindResource("WatchForegroundConverter") is WatchToolBackgroundForegroundConverter watchFrgdCvtr)
			{
				watchFrgdCvtr.ConverterProvider = this._tool;
			}

			// Removes a MaxWidth set locally on the grid so it can size to the tool window.
			this.__dgVariables.ClearValue(FrameworkElement.MaxWidthProperty);

            this.__dgVariables.ItemsSource = this._collectionView.LinearView;
            this._variables.CollectionChanging += OnVariablesCollectionChanging;
            this._variables.CollectionChanged += OnVariablesCollectionChanged;

            this._contextAutoCompleteService = new ContextAutoCompleteService(MPSingletons.MainWindow);

            this._axisStatusHelper = new AxisParametersStatusVariableHelper();

            foreach (IToolValueConverter presenter in this._tool.ValuePresenters)
            {
                this.InputBindings.Add(new InputBinding(presenter.ConverterCommand, presenter.Shortcut) { CommandParameter = this });
            }
        }
        /// <summary>
        /// Runs before entries leave or are replaced in _variables. It flags the context of each
        /// entry in the reported range, so OnVariablesCollectionChanged rebuilds that context's
        /// blocks. Example: StartIndex 2 and Count 3 visit indices 2, 3 and 4.
        /// </summary>
        private void OnVariablesCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
        {
            int index = args.StartIndex;
            int last = index + args.Count;
            while (index < last)
            {
                var context = this._variables[index].Context;
                if (context != null)
                {
                    context.NeedsUpdate = true;
                }
                index++;
            }
        }
        /// <summary>
        /// Queues a background action that re-initialises every context flagged as needing an
        /// update, using the action's communications context, and then runs one full SyncUpdate if
        /// any context was re-initialised. Running on the AsyncHelper keeps controller traffic off
        /// the UI thread.
        /// </summary>
        private void OnVariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this._tool.AsyncHelper.AddAction(context =>
            {
                List<IWatchVariableContext> contextCopy = new List<IWatchVariableContext>();
                lock (this._contexts)
                {
                    // Take a copy of the list as the process of initialising a context may modify it (causing a 
                    // collection modified exception to be thrown if we try to enumerate _contexts directly)
                    contextCopy.AddRange(this._contexts);
                }

                bool needAnUpdate = false;
                foreach (IWatchVariableContext c in contextCopy)
                {
                    if (c.NeedsUpdate)
                    {
                        c.Initialise(context);
                        needAnUpdate = true;
                    }
                }
                if (needAnUpdate)
                {
                    this.SyncUpdate(true, context);
                }
            });
        }

        /// <summary>
        /// A manual refresh is a full update: every value is cleared to Fetching and then read
        /// again; see SyncUpdate.
        /// </summary>
        private void btnManualUpdate_Click(object sender, RoutedEventArgs e)
        {
            this._tool.AsyncUpdate(true);
        }

        /// <summary>
        /// Checking the toggle starts the tool's periodic update and unchecking stops it. The
        /// period comes from the WatchVariablesRefresh setting.
        /// </summary>
        private void btnPeriodicUpdate_Checked(object sender, RoutedEventArgs e)
        {
            this._tool.ActivatePeriodicUpdate();
        }

        private void btnPeriodicUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            this._tool.DeactivatePeriodicUpdate();
        }

        /// <summary>
        /// Queues Initialise for one context, then a full SyncUpdate. Initialise returns false when
        /// no entries use the context any more, and then the context is disposed after the update.
        /// Null is ignored, so callers can pass an old and a new context after a change without
        /// checking either.
        /// </summary>
        private void AsyncInitialiseContext(IWatchVariableContext context)
        {
            if (context != null)
            {
                this._tool.AsyncHelper.AddAction(oc =>
                {
                    bool disposeContext = !context.Initialise(oc);
                    this.SyncUpdate(true, oc);
                    if (disposeContext)
                    {
                        this.DisposeContext(new IWatchVariableContext[] { context });
                    }
                });
            }
        }

        /// <summary>
        /// Unhooks the NeedsUpdate handler at once on the calling thread, then queues the removal
        /// from _contexts (under its lock) and a Reset of each context, which releases its blocks.
        /// The same sequence is handed to the action as its argument, so it must stay enumerable
        /// until the action runs.
        /// </summary>
        private void DisposeContext(IEnumerable<IWatchVariableContext> contexts)
        {
            foreach (IWatchVariableContext c in contexts)
            {
                c.PropertyChanged -= OnContext_PropertyChanged;
            }
            this._tool.AsyncHelper.AddAction((oc, contextsToReset) =>
            {
                lock (this._contexts)
                {
                    foreach (IWatchVariableContext removed in contexts)
                    {
                        this._contexts.Remove(removed);
                    }
                }
                foreach (IWatchVariableContext reset in contextsToReset)
                {
                    reset.Reset(oc);
                }
            }, contexts);
        }

        /// <summary>
        /// Shows the given message on every entry of the context, including child entries, and
        /// clears its type. Entries already showing that text are skipped, so repeated updates
        /// raise no further change.
        /// </summary>
        private void InvalidateVariablesInContext(IWatchVariableContext context, string invalidValue)
        {
            foreach (var variable in this._collectionView.LinearView.Where(v => (object)v.Context == (object)context))
            {
                if (variable.Value != invalidValue)
                {
                    variable.SetInvalidValue(invalidValue);
                    variable.VariableType.SetValueType(null);
                }
            }
        }

        /// <summary>
        /// Lets each context refresh its cached state on the calling thread; program contexts
        /// recompute here whether their process is running. If another thread holds _contexts,
        /// TryEnter fails and the refresh is skipped rather than blocking; the next update tries
        /// again.
        /// </summary>
        private void SyncUpdateContexts()
        {
            if (!Monitor.TryEnter(this._contexts))
            {
                return;
            }
            try
            {
                foreach (IWatchVariableContext c in this._contexts)
                {
                    c.SyncUpdate();
                }
            }
            finally
            {
                Monitor.Exit(this._contexts);
            }
        }

        /// <summary>
        /// Re-raises ValueChanged on every root so bound cells are converted again with the newly
        /// chosen presenter. It runs through ExecuteInUIContext, and any exception is swallowed.
        /// </summary>
        private void SyncNotifyValues()
        {
            try
            {
                CancelableOperation.ExecuteInUIContext((ICommunicationsContext oc) =>
                {
                    foreach (WatchVariableEntry variable in this._variables)
                    {
                        variable.RaiseValueChanged();
                    }
                }, 200);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Core refresh, run from a background action. A full update first sets every entry to
        /// Fetching. Then, per context: if it cannot update, its entries show the reason (or the
        /// generic invalid message) and it is flagged; if it is flagged, it is re-initialised and
        /// all its values are read; otherwise GetValues gets fullUpdate. One context's exception is
        /// logged without stopping the others, and contexts whose Initialise returned false are
        /// disposed at the end.
        /// </summary>
        private void SyncUpdate(bool fullUpdate, ICommunicationsContext oc)
        {
            List<IWatchVariableContext> contextCopy = new List<IWatchVariableContext>();
            List<IWatchVariableContext> contextsToDispose = new List<IWatchVariableContext>();
            // The snapshot is taken under the lock, but the lock is not held during the controller
            // calls below.
            lock (this._contexts)
            {
                contextCopy.AddRange(this._contexts);
            }
            if (fullUpdate)
            {
                this.SetVarsToFetching(null);
            }
            foreach (IWatchVariableContext c in contextCopy)
            {
                try
                {
                    string reason = string.Empty;
                    if (c.CanBeUpdated(out reason))
                    {
                        if (c.NeedsUpdate)
                        {
                            // On a partial update only this context's entries go to Fetching,
                            // because the full path already did it for everyone.
                            if (!fullUpdate)
                            {
                                this.SetVarsToFetching(c);
                            }
                            // A false return means no entries use the context any more. The
                            // context is still read once here and is disposed after the loop.
                            if (!c.Initialise(oc))
                            {
                                contextsToDispose.Add(c);
                            }
                            c.GetValues(true, oc);
                        }
                        else
                        {
                            c.GetValues(fullUpdate, oc);
                        }
                    }
                    else
                    {
                        this.InvalidateVariablesInContext(c, string.IsNullOrEmpty(reason) ? LStrings.MsgInvalidValue : reason);
                        // Left flagged so the context is re-initialised as soon as CanBeUpdated
                        // turns true again.
                        c.NeedsUpdate = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
            if (contextsToDispose.Count != 0)
            {
                this.DisposeContext(contextsToDispose);
            }
        }

        /// <summary>
        /// Clears the value and sets Fetching on the root entries of one context, or of every root
        /// when context is null. ElementAtOrDefault with the null check ends the loop quietly if
        /// the list gets shorter than the current index during the loop.
        /// </summary>
        private void SetVarsToFetching(IWatchVariableContext context)
        {
            for (int i = 0; i < this._variables.Count; i++)
            {
                WatchVariableEntry variable = this._variables.ElementAtOrDefault(i);
                if (variable == null)
                {
                    break;
                }
                if (context == null || variable.Context == context)
                {
                    variable.ClearValue();
                    variable.State = ToolValueState.Fetching;
                }
            }
        }

        /// <summary>
        /// Only records the click; CellEditEnding consumes and resets the flag.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._rightClicked = true;
        }

        /// <summary>
        /// Decides which cells may enter edit mode. Value needs a writable leaf whose state is
        /// Normal. Name needs a root row once a context is set. Context needs a root row whose
        /// context is not read-only. Name and Context editors are also given a suggestion source.
        /// </summary>
        private void BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            WatchVariableEntry variable = e.Row.Item as WatchVariableEntry;
            if (variable == null)
            {
                return;
            }
            // This check comes before the context checks, so a read-only entry's value cannot be
            // edited even when it has no context.
            if (e.Column == this.__Value && variable.IsReadOnly)
            {
                e.Cancel = true;
                return;
            }
            if (variable.Context != null)
            {
                if (e.Column == this.__Name && !variable.IsRoot)
                {
                    e.Cancel = true;
                    return;
                }
                if (e.Column == this.__Value)
                {
                    if (variable.State != ToolValueState.Normal || !variable.IsLeaf)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Marks the entry as mid-edit; the finally block in CellEditEnding sets it
                    // back.
                    variable.IsNotBeingEdited = false;
                }
            }
            if (e.Column == this.__Name)
            {
                // The entry's own context supplies suggestions when it implements
                // IWatchVariableAutoComplete; otherwise InitiazeAutoCompleteListCore falls back to
                // the active document or the system-variable list.
                this.InitiazeAutoCompleteListCore(e.Row, e.Column, variable.Context as IWatchVariableAutoComplete);
            }
            if (e.Column == this.__Context)
            {
                if (variable.Context != null)
                {
                    if (variable.Context.IsReadOnly || !variable.IsRoot)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                this.InitiazeAutoCompleteListCore(e.Row, e.Column, this._contextAutoCompleteService);
            }
        }

        /// <summary>
        /// Returns the element itself when it is a TextBox, otherwise the TextBox found among its
        /// visual children by FindVisualChildByType.
        /// </summary>
        private TextBox FindEditingTextBox(FrameworkElement element)
        {
            if (!(element is TextBox))
            {
                return element.FindVisualChildByType<TextBox>(true);
            }
            return element as TextBox;
        }

        /// <summary>
        /// Generic form of FindEditingTextBox: the element itself when it is a T, otherwise a T
        /// found among its visual children.
        /// </summary>
        private T FindEditingElement<T>(FrameworkElement element) where T : FrameworkElement
        {
            if (!(element is T))
            {
                return element.FindVisualChildByType<T>(true);
            }
            return element as T;
        }

        /// <summary>
        /// Applies the edited cell text. A pending right-click keeps the editor open, and a cancel
        /// only clears the auto-complete state. Name text is parsed through the factories and moves
        /// the entry to the matching context. Value text is written to the controller in the
        /// background. Context text moves the entry to another context or detaches it. The finally
        /// block always ends the value-edit mark.
        /// </summary>
        private void CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            WatchVariableEntry variableEntry = e.Row.Item as WatchVariableEntry;
            if (variableEntry == null)
            {
                return;
            }
            if (this._rightClicked)
            {
                this._rightClicked = false;
                e.Cancel = true;
                return;
            }
            // The auto-complete state belongs to the editor being closed, so it is dropped even
            // when the edit is cancelled.
            this._autoCompleteService = null;
            this._currentEditingElement = null;
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }
            try
            {
                IWatchVariableContext variableContext = variableEntry.Context;
                TextBox textBox = this.FindEditingTextBox(e.EditingElement);
                bool isEmpty = string.IsNullOrEmpty(textBox.Text);
                // Context text is normalised: trimmed, upper-cased and stripped of spaces. For
                // example, " axis ( 2 ) " becomes "AXIS(2)". Only the Context column uses this
                // form.
                string contextText = isEmpty ? textBox.Text : textBox.Text.Trim().ToUpper().Replace(" ", "");
                // A blank Name, or a blank Context on a row that never got a name, removes the row
                // instead of leaving an empty entry. The removal itself is deferred, so the checks
                // below still run.
                if ((e.Column == this.__Name && isEmpty)
                    || (e.Column == this.__Context && isEmpty && string.IsNullOrEmpty(variableEntry.Name)))
                {
                    this.CancelEditAndRemoveVariable(variableEntry);
                }
                if (e.Column == this.__Name && !isEmpty)
                {
                    // The text is not parsed again when it differs from the current expression
                    // only in letter case.
                    if (!AreEqualCaseInsensitive(variableEntry.Expression, textBox.Text))
                    {
                        string baseName, contextError;
                        // An entry in an UnknownVariableContext offers no context name, so the
                        // factories may infer a new context. Any other entry offers its current
                        // description as the context.
                        string contextName = variableEntry.Context is UnknownVariableContext ? string.Empty : variableEntry.Description;
                        bool contextErrorCanBeCleared = true;
                        string compositeName = textBox.Text;
                        // The recogniser may rewrite both compositeName (a library context can
                        // prepend a qualifier) and contextName, which is why both are passed by
                        // reference.
                        if (this.ParseComposedName(ref compositeName, out baseName, ref contextName, string.Empty, out contextError, out contextErrorCanBeCleared))
                        {
                            // The context is looked up or created only when the parsed name does
                            // not match the current context.
                            if (variableContext == null || !variableContext.IsMatch(contextName))
                            {
                                variableEntry.Context = this.GetOrCreateContext(contextName);
                                this.AsyncInitialiseContext(variableEntry.Context);
                            }
                            variableEntry.BaseName = baseName;
                            variableEntry.Name = compositeName;
                            // Expression follows Name only if the Name setter left a value equal
                            // to the parsed text, ignoring case.
                            if (AreEqualCaseInsensitive(variableEntry.Name, compositeName))
                            {
                                variableEntry.Expression = variableEntry.Name;
                            }
                            if (!string.IsNullOrEmpty(contextError))
                            {
                                variableEntry.PushError(new WatchVariableEntryError(contextError, contextErrorCanBeCleared));
                            }
                            // The previous context is re-initialised too, so its blocks drop or
                            // pick up this entry; a null previous context is ignored.
                            this.AsyncInitialiseContext(variableContext);
                        }
                        else
                        {
                            // Text that no factory recognises is kept as both base name and name,
                            // and the context stays unchanged.
                            variableEntry.BaseName = textBox.Text;
                            variableEntry.Name = textBox.Text;
                            this.AsyncInitialiseContext(variableContext);
                        }
                    }
                    // The row commit is posted to the dispatcher so it runs after this handler has
                    // returned.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.__dgVariables.CommitEdit(DataGridEditingUnit.Row, true);
                        this.__dgVariables.CommitEdit(DataGridEditingUnit.Row, true);
                    }));
                }
                if (e.Column == this.__Value)
                {
                    if (e.EditAction == DataGridEditAction.Cancel)
                    {
                        return;
                    }
                    // The grid edit is always cancelled, so the typed text never lands in the
                    // entry. The shown value comes only from the controller after the write and
                    // the update that follows it.
                    e.Cancel = true;
                    TextBox valueTextBox = e.EditingElement.FindVisualChildByType<TextBox>(true);
                    if (valueTextBox == null)
                    {
                        return;
                    }
                    string newValue = valueTextBox.Text;
                    this.__dgVariables.CancelEdit(DataGridEditingUnit.Row);
                    // The current presenter converts the displayed text back toward the variable's
                    // type. If it returns UnsetValue, the raw text is sent unchanged.
                    object convertedValue = this._tool.CurrentValuePresenter.ConvertBack(newValue, typeof(string),
                        variableEntry?.VariableType?.Type, Thread.CurrentThread.CurrentUICulture);
                    if (convertedValue != DependencyProperty.UnsetValue)
                    {
                        newValue = convertedValue.ToString();
                    }
                    if (variableContext != null && !string.IsNullOrEmpty(newValue))
                    {
                        this._tool.AsyncHelper.AddAction(context =>
                        {
                            // A failed write is logged together with the context's error or cancel
                            // reason, and the entry shows the failure message. The full update
                            // below runs either way.
                            if (!variableContext.SetValue(variableEntry, newValue, context))
                            {
                                Logger.LogMessage(LogMessageType.Error, LStrings.ErrFiledToSetNewValue + ": " + context.ErrorStringOrCancelReason());
                                variableEntry.SetInvalidMessage(LStrings.ErrFiledToSetNewValue, true);
                            }
                            this.SyncUpdate(true, context);
                        }, 2);
                    }
                    else
                    {
                        // With no context or empty text nothing is written. A row without a name
                        // has its whole row edit cancelled, any other row only its cell edit.
                        this.__dgVariables.CancelEdit(string.IsNullOrEmpty(variableEntry.Name) ? DataGridEditingUnit.Row : DataGridEditingUnit.Cell);
                        e.Cancel = true;
                        return;
                    }
                }
                if (e.Column == this.__Context)
                {
                    // Clearing the Context of a named entry detaches it and clears its value, and
                    // the old context is re-initialised so it drops the entry. An empty context on
                    // an unnamed row was already handled above.
                    if (isEmpty)
                    {
                        if (!string.IsNullOrEmpty(variableEntry.Name))
                        {
                            variableEntry.Context = null;
                            variableEntry.Value = null;
                            this.AsyncInitialiseContext(variableContext);
                            return;
                        }
                    }
                    else if (variableContext == null || !variableContext.IsMatch(contextText))
                    {
                        IWatchVariableContext newContext = this.GetOrCreateContext(contextText);
                        // A name that no factory can build leaves an entry in an
                        // UnknownVariableContext as it was. Any other entry takes the result, even
                        // when that result is null.
                        if (newContext != null || !(variableEntry.Context is UnknownVariableContext))
                        {
                            variableEntry.Context = newContext;
                        }
                        this.AsyncInitialiseContext(variableContext);
                        this.AsyncInitialiseContext(variableEntry.Context);
                    }
                }
            }
            finally
            {
                if (e.Column == this.__Value)
                {
                    variableEntry.IsNotBeingEdited = true;
                }
            }
        }

        /// <summary>
        /// Posted so it runs after the current edit-ending event. It cancels the row edit, removes
        /// the entry (which flags its context through CollectionChanging) and clears its Context.
        /// </summary>
        private void CancelEditAndRemoveVariable(WatchVariableEntry entry)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.__dgVariables.CancelEdit(DataGridEditingUnit.Row);
                this._variables.Remove(entry);
                entry.Context = null;
            }));
        }

        /// <summary>
        /// Finds the cell container at the column's display index in the row's cells presenter. It
        /// returns null when the row has no presenter yet, and InitiazeAutoCompleteListCore then
        /// skips suggestions.
        /// </summary>
        private DataGridCell FindEditedCell(DataGridRow row, DataGridColumn column)
        {
            DataGridCellsPresenter presenter = row.FindVisualChildByType<DataGridCellsPresenter>(true);
            if (presenter != null)
            {
                return presenter.ItemContainerGenerator.ContainerFromIndex(column.DisplayIndex) as DataGridCell;
            }
            return null;
        }

        /// <summary>
        /// Name suggestions come from the active document's data context when it implements
        /// IWatchVariableAutoComplete. Otherwise a system-variable source for the tool's controller
        /// is used, created once per control.
        /// </summary>
        private IWatchVariableAutoComplete GetContextFromCurrentEditor()
        {
            IWatchVariableAutoComplete autoComplete = null;
            if (this.Tool.MainWindow != null && this.Tool.MainWindow.ActiveDocument != null)
            {
                autoComplete = this.Tool.MainWindow.ActiveDocument.DataContext as IWatchVariableAutoComplete;
            }
            if (autoComplete == null)
            {
                if (this._defaultAutoCompleteService == null)
                {
                    this._defaultAutoCompleteService = new SystemVariablesAutoComplete(this.Tool.Controller);
                }
                autoComplete = this._defaultAutoCompleteService;
            }
            return autoComplete;
        }

        /// <summary>
        /// Returns the active document's data context as a runnable item, or null when there is no
        /// active document or its context is not one.
        /// </summary>
        private IRunnableItem GetRunnableItemFromCurrentEditor()
        {
            if (this.Tool.MainWindow != null && this.Tool.MainWindow.ActiveDocument != null)
            {
                return this.Tool.MainWindow.ActiveDocument.DataContext as IRunnableItem;
            }
            return null;
        }

        /// <summary>
        /// Records which suggestion source the editor of this cell will use; nothing is set when
        /// the cell is not generated. The list is filled now only if an editor has already loaded,
        /// otherwise OnEditingComboBoxLoaded fills it when the editor appears.
        /// </summary>
        private void InitiazeAutoCompleteListCore(DataGridRow row, DataGridColumn column, IWatchVariableAutoComplete service)
        {
            this._autoCompleteService = null;
            if (this.FindEditedCell(row, column) == null)
            {
                return;
            }
            this._autoCompleteService = service;
            if (this._autoCompleteService == null)
            {
                this._autoCompleteService = this.GetContextFromCurrentEditor();
            }
            if (this._autoCompleteService != null)
            {
                this.UpdateAutoCompleteList();
            }
        }

        /// <summary>
        /// Starts fetching suggestions for the current editor. A null or synchronously completed
        /// result fills the list immediately and returns true. Otherwise a fetching placeholder is
        /// shown, a pool thread waits for completion, and false is returned.
        /// OnEditingComboBoxLoaded uses the result to choose the priority for initialising the text
        /// box.
        /// </summary>
        private bool UpdateAutoCompleteList()
        {
            if (this._autoCompleteService != null && this._currentEditingElement != null)
            {
                IAsyncResult asyncResult = this._autoCompleteService.BeginGetSuggestions();
                if (asyncResult == null || asyncResult.CompletedSynchronously)
                {
                    this.DisposeAsyncResult(asyncResult);
                    this.UpdateAutoCompleteListSync(this._autoCompleteService);
                    return true;
                }
                this.UpdateAutoCompleteListASync(asyncResult);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the editor's suggestion list on the UI thread. A warning row comes first when
        /// the watched program is not compiled; the program is the suggestion source itself or the
        /// remote state of the entry's program context. The suggestions follow. MonitorVariables
        /// subscribes to that program's variable-list updates. Exceptions are swallowed, and
        /// filtering is switched back on in finally, undoing UpdateAutoCompleteListASync.
        /// </summary>
        private void UpdateAutoCompleteListSync(IWatchVariableAutoComplete autoCompleteService)
        {
            try
            {
                if (this._currentEditingElement == null)
                {
                    return;
                }
                this._currentEditingElement.ItemsStyle = null;
                string token = null;
                if (this._currentEditingElement != null)
                {
                    if (this._lastSuggestionsToken == null || string.IsNullOrEmpty(token)
                        || this._lastSuggestionsToken != token || this._lastEditingElement != this._currentEditingElement)
                    {
                        this._lastSuggestionsToken = token;
                        this._lastEditingElement = this._currentEditingElement;
                        this._currentEditingElement.AutoSuggestionList.Clear();
                        bool notCompiled = false;
                        IRunnableItem runnableItem = this._autoCompleteService as IRunnableItem;
                        if (runnableItem != null)
                        {
                            notCompiled = !runnableItem.IsCompiled;
                            this.MonitorVariables(runnableItem);
                        }
                        // The entry's own program context is checked only when the suggestion
                        // source is not a runnable item or reported its program as compiled.
                        if (!notCompiled)
                        {
                            WatchVariableEntry entry = this._currentEditingElement.DataContext as WatchVariableEntry;
                            if (entry != null)
                            {
                                VariableContextProgram programContext = entry.Context as VariableContextProgram;
                                if (programContext != null)
                                {
                                    IRunnableItem remoteRunnableItem = programContext.GetRemoteState() as IRunnableItem;
                                    if (remoteRunnableItem != null)
                                    {
                                        notCompiled = !remoteRunnableItem.IsCompiled;
                                        this.MonitorVariables(remoteRunnableItem);
                                    }
                                }
                            }
                        }
                        if (notCompiled)
                        {
                            this._currentEditingElement.AutoSuggestionList.Add(new AutoCompleteTextBox.AutoCompleteDataItem(
                                LStrings.StrProgramNotCompiled, false, IconSet.Warning_16, LStrings.StrCompileProgramToSeeVariables, true));
                        }
                        // The source returns its token with the suggestions. A null suggestion
                        // list adds nothing, leaving only the warning row if there is one.
                        IEnumerable<string> suggestions = this._autoCompleteService.GetSuggestions(out token);
                        if (suggestions != null)
                        {
                            foreach (string suggestion in suggestions)
                            {
                                this._currentEditingElement.AutoSuggestionList.Add(suggestion);
                            }
                        }
                    }
                    // Passing _variablesListChanged lets the box refresh after a
                    // VariablesListUpdated event; the flag is consumed here.
                    this._currentEditingElement.UpdateSuggestions(true, this._variablesListChanged);
                    this._variablesListChanged = false;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (this._currentEditingElement != null)
                {
                    this._currentEditingElement.EnableFiltering = true;
                }
            }
        }

        /// <summary>
        /// Shows a single placeholder item in the fetching style with filtering off, so typed text
        /// cannot hide it, then waits on a pool thread for the real result.
        /// </summary>
        private void UpdateAutoCompleteListASync(IAsyncResult asyncResult)
        {
            this._currentEditingElement.EnableFiltering = false;
            this._currentEditingElement.ItemsStyle = this.TryFindResource("StyleFetchingItems") as Style;
            this._currentEditingElement.AutoSuggestionList.Clear();
            this._currentEditingElement.AutoSuggestionList.Add(LStrings.StrFetchingVariablesPleaseWait___);
            this._currentEditingElement.UpdateSuggestions(true, false);
            ThreadPool.QueueUserWorkItem(WaitForSuggestionsList, asyncResult);
        }

        /// <summary>
        /// Polls IsCompleted every 10 ms on a pool thread, then posts the refill to the UI thread
        /// and disposes the result. AsyncState must be the IWatchVariableAutoComplete that started
        /// the call; otherwise nothing is posted and the placeholder stays.
        /// </summary>
        private void WaitForSuggestionsList(object context)
        {
            try
            {
                IAsyncResult asyncResult = context as IAsyncResult;
                IWatchVariableAutoComplete autoComplete = asyncResult.AsyncState as IWatchVariableAutoComplete;
                if (asyncResult != null && autoComplete != null)
                {
                    while (!asyncResult.IsCompleted)
                    {
                        Thread.Sleep(10);
                    }
                    this.Dispatcher.BeginInvoke(new Action(() => this.UpdateAutoCompleteListSync(autoComplete)));
                    this.DisposeAsyncResult(asyncResult);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disposes the result only when it implements IDisposable. SyncCompletionAsyncResult does
        /// not, so it is simply dropped.
        /// </summary>
        private void DisposeAsyncResult(object asyncResult)
        {
            IDisposable disposable = asyncResult as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Returns the existing context whose IsMatch accepts the name. Otherwise it asks the
        /// factories for one, stores it and subscribes to its NeedsUpdate changes. Doing both under
        /// the lock prevents two callers from creating two contexts for the same name. It returns
        /// null when no factory builds a context, and it does not initialise the new context.
        /// </summary>
        private IWatchVariableContext GetOrCreateContext(string contextName)
        {
            lock (this._contexts)
            {
                IWatchVariableContext context = this._contexts.FirstOrDefault(c => c.IsMatch(contextName));
                if (context == null)
                {
                    context = FactoryRegisty.ConstructContext(this.Tool.Controller, this, contextName);
                    if (context != null)
                    {
                        this._contexts.Add(context);
                        context.PropertyChanged += OnContext_PropertyChanged;
                    }
                }
                return context;
            }
        }

        /// <summary>
        /// When a context reports NeedsUpdate and the flag is now true, a partial update is queued,
        /// and that update re-initialises the context in SyncUpdate.
        /// </summary>
        private void OnContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IWatchVariableContext context = sender as IWatchVariableContext;
            if (context != null && e.PropertyName == "NeedsUpdate" && context.NeedsUpdate)
            {
                this._tool.AsyncUpdate(false);
            }
        }

        /// <summary>
        /// Invariant-culture comparison that ignores case. Two nulls compare equal; null and a
        /// non-null string do not.
        /// </summary>
        private static bool AreEqualCaseInsensitive(string a, string b)
        {
            return string.Compare(a, b, true, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// Adds a new root entry when the factories recognise the name; text they do not recognise
        /// is silently ignored. The entry gets its context from GetOrCreateContext, may carry the
        /// recogniser's context error, becomes selected, and focus goes back to the grid on a later
        /// dispatcher pass.
        /// </summary>
        private void AddVariable(string compositeName, string contextName, string locationInfo)
        {
            string baseName, contextError;
            bool contextErrorCanBeCleared = true;
            if (this.ParseComposedName(ref compositeName, out baseName, ref contextName, locationInfo, out contextError, out contextErrorCanBeCleared))
            {
                WatchVariableEntry entry = new WatchVariableEntry();
                entry.Expression = compositeName;
                entry.BaseName = baseName;
                entry.Context = this.GetOrCreateContext(contextName);
                if (!string.IsNullOrEmpty(contextError))
                {
                    entry.PushError(new WatchVariableEntryError(contextError, contextErrorCanBeCleared));
                }
                this._variables.Add(entry);
                this.__dgVariables.SelectedItem = entry;
                this.Dispatcher.BeginInvoke(new Action(() => this.__dgVariables.Focus()));
            }
        }

        /// <summary>
        /// Delegates to the registered factories. The first one that recognises the text sets
        /// baseName, may fill or change contextName and may rewrite compositeName. contextError is
        /// a message attached to the entry that does not stop it being added.
        /// </summary>
        internal bool ParseComposedName(ref string compositeName, out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
        {
            baseName = contextError = null;
            return FactoryRegisty.RecogniseCompositeName(this.Tool, ref compositeName, out baseName, ref contextName, locationInfo, out contextError, out contextErrorCanBeCleared);
        }

        /// <summary>
        /// Dropped text becomes one watch with no context name. The drag source's LocationInfo, if
        /// present, is passed on; a library recogniser reads it as a document offset.
        /// </summary>
        private void Table_Drop(object sender, DragEventArgs e)
        {
            IDataObject data = e.Data;
            if (data != null && data.GetDataPresent(DataFormats.StringFormat, true))
            {
                this.AddVariable(data.GetData(DataFormats.StringFormat, true) as string, null,
                    data.GetData(DragDropDataFormats.LocationInfo) as string);
            }
        }

        /// <summary>
        /// Clears the list first, so the view and the grid empty, then empties _contexts under the
        /// lock and disposes every context, which queues the release of their blocks.
        /// </summary>
        private void RemoveAllVariables()
        {
            this._variables.Clear();
            List<IWatchVariableContext> contextCopy = new List<IWatchVariableContext>();
            lock (this._contexts)
            {
                contextCopy.AddRange(this._contexts);
                this._contexts.Clear();
            }
            this.DisposeContext(contextCopy);
        }

        /// <summary>
        /// The presenter items need the tool and this control's resources, so they are inserted on
        /// the first load rather than in the constructor.
        /// </summary>
        private void OnContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            if (!this._menuEntriesInserted)
            {
                ToolValueConverterResourceDictionary.InsertPresenterMenuItems(sender as ContextMenu, this._tool, this.Resources);
                this._menuEntriesInserted = true;
            }
        }

        /// <summary>
        /// Puts the buffered keystroke into the editor. On the next dispatcher pass it moves the
        /// caret after the keystroke and clears the buffer. Example: typing "m" on a selected row
        /// starts editing with "m" and the caret at 1.
        /// </summary>
        private void ForceInputText(FrameworkElement element)
        {
            TextBox target = this.FindEditingTextBox(element);
            if (target != null)
            {
                target.Text = this._inputText;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    target.SelectionStart = this._inputText.Length;
                    target.SelectionLength = 0;
                    target.CaretIndex = this._inputText.Length;
                    target.Focus();
                    this._inputText = string.Empty;
                }));
            }
        }

        /// <summary>
        /// Waits until the box is visible. With no buffered text it selects the existing text so
        /// typing replaces it; otherwise it replays the buffered text.
        /// </summary>
        private void OnEditingTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (tb != null && tb.IsVisible)
                    {
                        if (string.IsNullOrEmpty(this._inputText))
                        {
                            int length = tb.Text.Length;
                            tb.CaretIndex = length;
                            tb.SelectAll();
                            tb.Focus();
                            return;
                        }
                        this.ForceInputText(tb);
                    }
                }));
            }
        }

        /// <summary>
        /// For auto-complete editors: only focuses when nothing was typed, otherwise replays the
        /// buffer through the editor's own ForceInputText. It relies on _currentEditingElement,
        /// which OnEditingComboBoxLoaded set to this same editor.
        /// </summary>
        private void InitTextBox(AutoCompleteTextBox cb)
        {
            if (cb != null && cb.IsVisible)
            {
                if (string.IsNullOrEmpty(this._inputText))
                {
                    cb.Focus();
                    return;
                }
                this._currentEditingElement.ForceInputText(this._inputText);
                this._inputText = string.Empty;
            }
        }

        /// <summary>
        /// Records the editor as current before filling suggestions, since UpdateAutoCompleteList
        /// needs it. Text-box setup runs at normal priority after a synchronous fill and at Render
        /// priority while suggestions are still being fetched.
        /// </summary>
        private void OnEditingComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox cb = sender as AutoCompleteTextBox;
            this._currentEditingElement = cb;
            if (this.UpdateAutoCompleteList())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.InitTextBox(cb)));
                return;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => this.InitTextBox(cb)));
        }

        /// <summary>
        /// Typing a printable character while no row is editing starts editing the current cell and
        /// buffers the character so the editor can show it. Only generated rows are scanned.
        /// Control characters such as Enter or Backspace do not start an edit.
        /// </summary>
        private void OnDataGridPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isEditing = false;
            foreach (object item in this.__dgVariables.Items)
            {
                DataGridRow row = this.__dgVariables.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null && row.IsEditing)
                {
                    isEditing = true;
                    break;
                }
            }
            if (!isEditing)
            {
                if (string.IsNullOrEmpty(e.Text) || !char.IsControl(e.Text[0]))
                {
                    this._inputText = e.Text;
                    this.__dgVariables.BeginEdit();
                }
            }
        }

        /// <summary>
        /// Posted to the dispatcher: selects the last item and makes its Name cell current. With no
        /// items the index is -1, and the exception that follows is swallowed.
        /// </summary>
        internal void SetAddNewFocus()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.__dgVariables.Focus();
                    Keyboard.Focus(this.__dgVariables);
                    this.__dgVariables.SelectedItem = this.__dgVariables.Items[this.__dgVariables.Items.Count - 1];
                    this.__dgVariables.CurrentCell = new DataGridCellInfo(this.__dgVariables.SelectedItem, this.__Name);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Moves the weak VariablesListUpdated subscription to the given program's remote state.
        /// The same state again does nothing, and a state that is not a RunnableProgramRemoteState
        /// only removes the old subscription. The weak subscription does not keep this control
        /// alive through the remote state.
        /// </summary>
        private void MonitorVariables(IRunnableItem runnableItem)
        {
            if (this._monitoredRemoteState == runnableItem?.RemoteState)
            {
                return;
            }
            this.RemoveWeakReferenceHandler();
            RunnableProgramRemoteState remoteState = runnableItem.RemoteState as RunnableProgramRemoteState;
            if (remoteState != null)
            {
                WeakEventManager<RunnableProgramRemoteState, EventArgs>.AddHandler(remoteState, "VariablesListUpdated", VariablesListUpdated_EventHandler);
                this._monitoredRemoteState = remoteState;
            }
        }

        /// <summary>
        /// Drops the current subscription; MyTool.OnHibernate calls this.
        /// </summary>
        internal void RemoveWeakReferenceHandler()
        {
            if (this._monitoredRemoteState != null)
            {
                WeakEventManager<RunnableProgramRemoteState, EventArgs>.RemoveHandler(this._monitoredRemoteState, "VariablesListUpdated", VariablesListUpdated_EventHandler);
                this._monitoredRemoteState = null;
            }
        }

        /// <summary>
        /// The remote state may raise this off the UI thread, so the flag is set and the list
        /// refreshed through the dispatcher.
        /// </summary>
        public void VariablesListUpdated_EventHandler(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this._variablesListChanged = true;
                this.UpdateAutoCompleteList();
            }));
        }

        /// <summary>
        /// Each time a value text block's binding updates, the axis status helper receives the
        /// entry's base name, state and value and restyles the text.
        /// </summary>
        private void OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            TextBlock textBlock = e.OriginalSource as TextBlock;
            WatchVariableEntry entry = textBlock?.DataContext as WatchVariableEntry;
            if (entry != null)
            {
                this._axisStatusHelper.OnTargetUpdated(textBlock, e, entry.BaseName, entry.State, entry.Value);
            }
        }

        #region System Variables Context Menu
        /// <summary>
        /// Suggestion source listing system variable names, plus the known device-variable names
        /// when the controller supports DeviceVars. Every native context derives from it, so they
        /// all offer these names unless they override the methods.
        /// </summary>
        private class SystemVariablesAutoComplete : NotifyPropertyChangedBase, IWatchVariableAutoComplete
        {
            private List<string> _systemVariablesCacheAutoComplete;
            private IController _controller;
            private string _lastVariablesTokenAutoComplete = string.Empty;

            public SystemVariablesAutoComplete(IController controller)
            {
                this._controller = controller;
            }

            /// <summary>
            /// Builds a sorted name list once and caches it under a new GUID token. Later calls
            /// return the same list and token without contacting the controller again.
            /// </summary>
            public virtual IEnumerable<string> GetSuggestions(out string token)
            {
                token = string.Empty;
                if (string.IsNullOrEmpty(this._lastVariablesTokenAutoComplete))
                {
                    token = this._lastVariablesTokenAutoComplete = Guid.NewGuid().ToString();
                    this._systemVariablesCacheAutoComplete = new List<string>();
                    foreach (var item in RunnableProgramRemoteState.ListSystemVariablesSuggestions(this._controller))
                    {
                        this._systemVariablesCacheAutoComplete.Add(item.name);
                    }
                    if (this._controller.SupportsFeature("DeviceVars"))
                    {
                        foreach (var item in SharedLibrary.Known.DeviceVars)
                        {
                            this._systemVariablesCacheAutoComplete.Add(item.Name);
                        }
                    }
                    this._systemVariablesCacheAutoComplete.Sort();
                }
                else
                {
                    token = this._lastVariablesTokenAutoComplete;
                }
                return this._systemVariablesCacheAutoComplete;
            }

            /// <summary>
            /// Completes synchronously, so UpdateAutoCompleteList fills the list at once without
            /// showing the placeholder.
            /// </summary>
            public virtual IAsyncResult BeginGetSuggestions()
            {
                return new SyncCompletionAsyncResult(this);
            }
        }
        #endregion System Variables Context Menu

        /// <summary>
        /// Placeholder context for a saved entry whose context name no factory can build;
        /// MyTool.FromXML creates it. It never matches a name, never updates and never writes. The
        /// entry stays visible with the missing context in its description until a project-item
        /// change reloads the list.
        /// </summary>
        internal class UnknownVariableContext : IWatchVariableContext
        {
            public UnknownVariableContext(string name)
            {
                this.Identifier = name;
            }

            #region IWatchVariableContext Members

            /// <summary>
            /// False keeps the Context column editable, so the user can type a context that exists.
            /// </summary>
            public bool IsReadOnly => false;


            /// <summary>
            /// Shows the formatted missing-context message, or an empty string for a blank
            /// identifier.
            /// </summary>
            public string Description => string.IsNullOrWhiteSpace(Identifier ) ?string.Empty : string.Format(LStrings.StrWT_MissingContext, Identifier);

            public string Identifier
            {
                get;
            }

            /// <summary>
            /// Always false and ignores writes, so this context never queues an update.
            /// </summary>
            public bool NeedsUpdate
            {
                get => false;
                set
                {
                    // No-op
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void Allocate(WatchVariableEntry variableEntry)
            {
                // Intentionally left blank.
            }

            /// <summary>
            /// Always false with an empty reason, so SyncUpdate shows the generic invalid message
            /// on its entries.
            /// </summary>
            public bool CanBeUpdated(out string reason)
            {
                reason = string.Empty;
                return false;
            }

            public string GenerateComposedVariableName(string baseName)
            {
                return baseName;
            }

            public void GetValues(bool allValues, ICommunicationsContext context)
            {
                // Intentionally left blank.
            }

            public string GetVariableFromExpression(string expression, out string baseName)
            {
                baseName = expression;
                return expression;
            }

            public bool Initialise(ICommunicationsContext context)
            {
                return true;
            }

            /// <summary>
            /// Never matches, so GetOrCreateContext never hands this context out, and each unknown
            /// entry keeps its own instance.
            /// </summary>
            public bool IsMatch(string contextString)
            {
                return false;
            }

            public void ParseChildren(string baseName, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children)
            {
                // Intentionally left blank.
            }

            public void Release(WatchVariableEntry variableEntry)
            {
                // Intentionally left blank.
            }

            public void Reset(ICommunicationsContext context)
            {
                // Intentionally left blank.
            }

            public bool SetValue(WatchVariableEntry variableEntry, string newValue, ICommunicationsContext context)
            {
                return false;
            }

            public void SyncUpdate()
            {
                // Intentionally left blank.
            }

            public void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                // Intentionally left blank.
            }

            public void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                // Intentionally left blank.
            }

            public string UpdateVariableValue(WatchVariableEntry variable)
            {
                return string.Empty;
            }
            #endregion
        }
        #region VariableContextBase

        /// <summary>
        /// Common base of the native contexts. It holds the NeedsUpdate flag with change
        /// notification, subscribes to controller program-state events in Initialise and
        /// unsubscribes in Reset, and takes the command queue from the controller. The
        /// system-variable suggestions are inherited.
        /// </summary>
        private abstract class VariableContextBase : SystemVariablesAutoComplete, IWatchVariableContext
        {
            protected WatchVariablesControl _control;
            protected CommandQueue _commandQueue;

            private bool _needsUpdate;
            /// <summary>
            /// The controller is taken from the control's tool at construction, for the
            /// system-variable suggestions.
            /// </summary>
            public VariableContextBase(WatchVariablesControl control) : 
                base(control.Tool.Controller) // inherit auto complete from System variables
            {
                this._control = control;
            }

            public abstract bool IsMatch(string contextString);

            public abstract bool IsReadOnly { get; }

            public virtual void ParseChildren(string baseName, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children)
            {
                // Override the ParseChildren method here if you want to add children to an array or structure.
            }

            /// <summary>
            /// By default the identifier saved to XML and the description shown in the grid are the
            /// same text.
            /// </summary>
            public virtual string Identifier
            {
                get
                {
                    return this.Description;
                }
            }

            public abstract string Description { get; }

            public abstract void GetValues(bool allValues, ICommunicationsContext context);

            /// <summary>
            /// Default: always updatable. Program contexts override this with their cached
            /// running-process check.
            /// </summary>
            public virtual bool CanBeUpdated(out string reason)
            {
                reason = string.Empty;
                return true;
            }
            
            /// <summary>
            /// PropertyChanged is raised only on a real change. A change to true makes the control
            /// queue a partial update through OnContext_PropertyChanged.
            /// </summary>
            public bool NeedsUpdate
            {
                get
                {
                    return this._needsUpdate;
                }
                set
                {
                    if (this._needsUpdate != value)
                    {
                        this._needsUpdate = value;
                        NotifyPropertyChanged("NeedsUpdate");
                    }
                }
            }

            /// <summary>
            /// Resets first, which clears NeedsUpdate and the old subscription, then subscribes to
            /// ProgramStateChanged. Removing the handler before adding it prevents a second
            /// subscription. It then takes the command queue. Failures raised as
            /// ApplicationException are logged and the context is reset again. The base always
            /// returns true.
            /// </summary>
            public virtual bool Initialise(ICommunicationsContext context)
            {
                this.Reset(context);

                IController controller = this._control.Tool.Controller;
                try
                {
                    this._control.Tool.Controller.ProgramStateChanged -= OnControllerProgramStateChanged;
                    this._control.Tool.Controller.ProgramStateChanged += OnControllerProgramStateChanged;
                    if (controller == null)
                    {
                        throw new ApplicationException(LStrings.ErrToolHasNoController);
                    }
                    this._commandQueue = controller.CommandQueue;
                    if (this._commandQueue == null)
                    {
                        throw new ApplicationException(LStrings.ErrControllerNotInitialised);
                    }
                }
                catch (ApplicationException e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                    this.Reset(context);
                }
                return (true);
            }

            /// <summary>
            /// Leaves NeedsUpdate false; SyncUpdate sets it again whenever an update cannot run.
            /// </summary>
            public virtual void Reset(ICommunicationsContext context)
            {
                this.NeedsUpdate = false;
                this._commandQueue = null;
                this._control.Tool.Controller.ProgramStateChanged -= OnControllerProgramStateChanged;
            }

            protected virtual void OnControllerProgramStateChanged(ProgramStateEvent e)
            {
            }

            /// <summary>
            /// Gives the entry a simple type holder; the axis and program contexts supply their own
            /// holders.
            /// </summary>
            public virtual void Allocate(WatchVariableEntry variableEntry)
            {
                SimpleWatchVariableEntry entry = new SimpleWatchVariableEntry(variableEntry);
                variableEntry.VariableType = entry;
            }

            public virtual void Release(WatchVariableEntry variableEntry)
            {
                Debug.Assert(variableEntry.Parent == null);
            }
            public abstract bool SetValue(WatchVariableEntry variableEntry, string newValue, ICommunicationsContext context);

            public virtual void SyncUpdate()
            {
                    // NO-OP
            }

            /// <summary>
            /// Default: no known type.
            /// </summary>
            public virtual void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                variable.VariableType.SetValueType(null);
            }

            public virtual void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                // NO-OP
            }

            /// <summary>
            /// Default display text is the raw value; overrides extract bits or map numeric codes
            /// to text.
            /// </summary>
            public virtual string UpdateVariableValue(WatchVariableEntry variable)
            {
                return variable.Value;
            }

            public abstract string GenerateComposedVariableName(string baseName);

            public virtual string GetVariableFromExpression(string expression, out string baseName)
            {
                baseName = expression;
                return expression;
            }
        }
        #endregion VariableContextBase

        #region VariableContextPRMBLKBase

        /// <summary>
        /// Base for contexts read through the controller's parameter-block handler. Initialise
        /// groups this context's entries by upper-cased base name, splits the groups into blocks of
        /// at most MaxParams names, allocates each block and records which block and alias every
        /// entry reads from. Values arrive through OnParamUpdated, and writes go through the
        /// recorded references. _blockOperationsLock serialises Initialise, Reset and GetValues.
        /// </summary>
        private abstract class VariableContextPRMBLKBase : VariableContextBase
        {
            protected IParamBlockHandler _handler;
            protected IParamBlock[] _blocks;
            protected object _blockOperationsLock = new object();
            private bool _forceUpdateAll;

            /// <summary>
            /// Links one watch entry to the block and alias that carry its value. Entries with the
            /// same base name share one alias.
            /// </summary>
            internal class ParamReference
            {
                public readonly WatchVariableEntry _variable;
                public readonly IParamBlock _paramBlock;
                public readonly string _paramAlias;

                public ParamReference(WatchVariableEntry variable, IParamBlock paramBlock, string paramAlias)
                {
                    this._variable = variable;
                    this._paramBlock = paramBlock;
                    this._paramAlias = paramAlias;
                }
            }

            /// <summary>
            /// Filled by Initialise and cleared by Reset; OnParamUpdated and SetValue search it.
            /// </summary>
            private List<ParamReference> _references = new List<ParamReference>();
            private List<WatchVariableEntry> _entries = new List<WatchVariableEntry>();
            /// <summary>
            /// Axis number passed to block reads and writes. The value -1 is used for contexts that
            /// are not per axis and selects the read without an axis.
            /// </summary>
            protected readonly int _axisIndex;


            protected VariableContextPRMBLKBase(WatchVariablesControl control, int axisIndex = -1)
                : base(control)
            {
                this._axisIndex = axisIndex;
            }

            #region Helpers
            protected abstract PRMBLK.ItemsList_t InitItemsList(params string[] variableNames);

            /// <summary>
            /// Returns the remote state of the named program, matched ignoring case. It returns
            /// null when there is no controller or the connection is below ConnDirect.
            /// </summary>
            protected IProjectItemRemoteState GetRemoteState(string programName)
            {
                if (this._control.Tool.Controller == null 
					|| this._control.Tool.Controller.ConnectionState < ConnectionState.ConnDirect)
                {
                    return (null);
                }

                return (this._control.Tool.Controller.RemoteStates.FirstOrDefault(rs => string.Compare(rs.ItemName, programName, true) == 0));
            }

            protected abstract bool SetValueCore(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context);
            /// <summary>
            /// 
            /// </summary>
            /// <param name="varGroups">variables grouped by name</param>
            /// <param name="anyVariablesInContext">set to true if any variables found in the context</param>
            private void ValidateVariables(IEnumerable<IGrouping<string, WatchVariableEntry>> varGroups, ref bool anyVariablesInContext, ICommunicationsContext context)
            {
                // Clears each entry's errors and value and sets anyVariablesInContext. Entries in
                // a program context are also checked against the program's variable list: an
                // uncompiled program adds a not-compiled error, and a name matching no listed
                // variable adds a does-not-exist error. Other entries are only cleared.
                Dictionary<string, IEnumerable<EDPROG.VariableEntry>> cache = new Dictionary<string, IEnumerable<EDPROG.VariableEntry>>();
                foreach (var variableGroup in varGroups)
                {
                    foreach (var variable in variableGroup)
                    {
                        variable.ClearErrors();

                        variable.Value = null;
                        anyVariablesInContext = true;
                        VariableContextProgram programContext = variable.Context as VariableContextProgram;
                        if (programContext != null && programContext != null)
                        {
                            IEnumerable<EDPROG.VariableEntry> entries;
                            if (!cache.TryGetValue(programContext.ProgramName, out entries))
                            {
                                var remoteState = this.GetRemoteState(programContext.ProgramName);
                                IRunnableItem ri = remoteState as IRunnableItem;
                                if (ri != null && !ri.IsCompiled)
                                {
                                    variable.PushError(new WatchVariableEntryError(LStrings.StrContextNotCompiled, true));
                                }

                                IProgramVariablesList pvl = remoteState as IProgramVariablesList;
                                if (pvl != null)
                                {
                                    // The list is searched without indices; for example,
                                    // "arr(2,3)" is looked up as "arr".
                                    entries = pvl.GetVariable(GetVariableNameWithoutIndices(variable.BaseName), context);
                                }
                            }

                            bool found = false;
                            if (entries != null)
                            {
                                foreach (var entry in entries)
                                {
                                    string regex;
                                    if (entry.type == COLSET.Type_t.MODULE ||
                                        entry.type == COLSET.Type_t.MODULE_WITH_INIT)
                                    {
                                        // Modules are always arrays, so force matching requiring indeces
                                        regex = @"^\s*((?'base'" + entry.name + @")\s*(?'indeces'\((?'indeces_value'\s*[\s\d,\-._\w]*\s*)\)))\s*$";
                                    }
                                    else
                                    {
                                        // For a listed variable "pos", the plain pattern accepts
                                        // "pos", "pos.x" and "pos(3)" and rejects "posx". The
                                        // module pattern above accepts only the indexed form, such
                                        // as "pos(1)".
                                        regex = @"^\s*((?'base'" + entry.name + @")\s*(?'point'\.(?'pointValue'[\s\d,\-._\w]*))?\s*(?'indeces'\((?'indeces_value'\s*[\s\d,\-._\w]*\s*)\))?)\s*$";

                                    }
                                    if (Regex.IsMatch(variable.BaseName, regex)) // to handle points and indexes as they are not
                                                                                 // part of the variable name
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (!found)
                            {
                                // The error is pushed only on this entry, and it makes the whole
                                // group fail the read filter in Initialise.
                                variable.PushError(new WatchVariableEntryError(LStrings.StrVariableDoesNotExist, true));
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Cuts at the first '(' when it is not the first character. For example, "arr(1,2)"
            /// gives "arr", while a name without '(' comes back unchanged.
            /// </summary>
            private string GetVariableNameWithoutIndices(string name)
            {
                int indicesStart = name.IndexOf('(');
                if (indicesStart > 0)
                {
                    name = name.Substring(0, indicesStart);
                }
                return name;
            }
            #endregion Helpers

            /// <summary>
            /// Rebuilds all blocks from scratch. The base Initialise resets and releases the old
            /// blocks, and the handler must be ready with MaxParams above 0. Returns whether any
            /// entry uses this context, and false makes the caller dispose it. An
            /// ApplicationException for the whole context resets it and cancels the communications
            /// context when it is a cancel. A failure of one block only marks that block's entries
            /// invalid.
            /// </summary>
            public override bool Initialise(ICommunicationsContext context)
            {
                lock (this._blockOperationsLock)
                {

                    // The base call goes through this class's Reset override, so old blocks are
                    // released before new ones are allocated.
                    base.Initialise(context);

                    IController controller = this._control.Tool.Controller;
                    bool anyVariablesInContext = false;
                    try
                    {
                        this._handler = controller.ParamBlockHandler;
                        int maxParams = this._handler.MaxParams;

                        if (this._handler.NotInitialised || maxParams == 0)
                        {
                            throw new ApplicationException(LStrings.ErrControllerDoesNotSupportBlockTransfer);
                        }

                        // Find all watch entries with this context
                        var varGroups = this._control._collectionView.LinearView
                            .Where(v => (object)v.Context == (object)this && !string.IsNullOrEmpty(v.BaseName))
                            .GroupBy(v => v.BaseName.ToUpper(CultureInfo.InvariantCulture));
                        // Example: 7 distinct names with MaxParams 3 give (7 + 3 - 1) / 3 = 3
                        // block slots, holding 3, 3 and 1 names. The array is sized from all
                        // groups before the filter below, so trailing slots can stay null, and
                        // Reset and GetValues skip nulls.
                        int count = varGroups.Count();
                        if (count > 0)
                        {
                            int numBlocks = (count + maxParams - 1) / maxParams;
                            this._blocks = new IParamBlock[numBlocks];
                            this.ValidateVariables(varGroups, ref anyVariablesInContext, context);
                            // A group is read only if all its entries passed validation, are
                            // leaves, and are roots or have an expanded parent. Arrays and
                            // structures themselves are not read, only their visible elements.
                            var allValidVariables = varGroups.Where(g =>
                                g.All(v => v.State != ToolValueState.Failed && v.IsLeaf && (v.Parent == null || v.Parent.IsExpanded))).ToList();
                            int first = 0;
                            int blockIndex = 0;
                            int total = allValidVariables.Count();
                            while (first < total)
                            {
                                int n = Math.Min(total - first, maxParams);
                                var variablesInSubset = allValidVariables.Skip(first).Take(n);
                                try
                                {
                                    // The names are the upper-cased group keys, in the same order
                                    // as variablesInSubset, so the block's aliases can be paired
                                    // with the groups below.
                                    PRMBLK.ItemsList_t itemsList = this.InitItemsList(variablesInSubset.Where(g => g.All(v => v.State != ToolValueState.Failed)).Select(g => g.Key).ToArray());
                                    // The slot is first / maxParams; for example, with MaxParams
                                    // 3, first = 6 goes into slot 2.
                                    IParamBlock block = this._blocks[first / maxParams] = this._handler.AllocateBlock(itemsList, context);
                                    block.ParamUpdated += OnParamUpdated;
                                    block.BlockReset += OnParamBlockReset;

                                    // Aliases are paired with groups in order, and every entry of
                                    // a group gets that group's alias. If the block returns fewer
                                    // aliases than groups, the remaining groups get no reference
                                    // and never receive values.
                                    var itVars = variablesInSubset.GetEnumerator();
                                    var itAlias = block.Aliases.GetEnumerator();
                                    while (itVars.MoveNext() && itAlias.MoveNext())
                                    {
                                        string alias = itAlias.Current;
                                        foreach (var variableEntry in itVars.Current)
                                        {
                                            var watchVariableContext = variableEntry.Context;
                                            if (watchVariableContext != null)
                                            {
                                                watchVariableContext.UpdateVariableType(variableEntry, context);
                                                watchVariableContext.UpdateVariableIsReadOnly(variableEntry, context);
                                                this._references.Add(new ParamReference(variableEntry, block, alias));
                                            }
                                        }
                                    }
                                }
                                catch (ApplicationException e)
                                {
                                    Logger.LogMessage(LogMessageType.Error, string.Format(LStrings.ErrFailedToAddXInContextY, string.Join(", ", variablesInSubset.Select(g => g.Key)), this.Description) + ": " + e.Message, e);
                                    foreach (var variableGroup in variablesInSubset)
                                    {
                                        foreach (var variableEntry in variableGroup)
                                        {
                                            // Only this block's entries are marked; the loop goes
                                            // on with the next subset.
                                            variableEntry.SetInvalidInContext(e.Message, true);
                                        }
                                    }
                                }
                                first += maxParams;
                                blockIndex++;
                            }
                        }
                    }
                    catch (ApplicationException e)
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        this.Reset(context);
                        // A cancel is passed on to the communications context so the surrounding
                        // operation stops too.
                        if (e.IsCancel()) context.Cancel = true;
                    }
                    return (anyVariablesInContext);
                }
            }

            /// <summary>
            /// Under the lock, releases every allocated block and then clears references, blocks,
            /// handler and queue, even when a release throws. Nothing is released or cleared when
            /// no handler was set.
            /// </summary>
            public override void Reset(ICommunicationsContext context)
            {
                lock (this._blockOperationsLock)
                {

                    base.Reset(context);
                    if (this._handler != null)
                    {
                        try
                        {
                            if (this._blocks != null)
                            {
                                foreach (IParamBlock block in this._blocks)
                                {
                                    if (block != null)
                                    {
                                        block.ReleaseBlock(context);
                                    }
                                }
                            }
                        }
                        catch (ApplicationException e)
                        {
                            Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        }
                        finally
                        {
                            this._references.Clear();
                            this._blocks = null;
                            this._handler = null;
                            this._commandQueue = null;
                        }
                    }
                }
            }

            /// <summary>
            /// True once Initialise allocated the slot array, even if some slots are null.
            /// </summary>
            public bool IsInitialised
            {
                get { return this._blocks != null; }
            }

            /// <summary>
            /// Reads each live block under the lock. When a block read fails, its context's entries
            /// are shown invalid and _forceUpdateAll makes the next block read request all values;
            /// the flag is cleared after that read succeeds.
            /// </summary>
            public override void GetValues(bool allValues, ICommunicationsContext context)
            {
                lock (this._blockOperationsLock)
                {

                    if (this.IsInitialised)
                    {
                        foreach (IParamBlock block in this._blocks)
                        {
                            if (block != null)
                            {
                                try
                                {
                                    this.GetValuesForBlock(block, allValues || this._forceUpdateAll, context);
                                    this._forceUpdateAll = false;
                                }
                                catch (ApplicationException)
                                {
                                    this._forceUpdateAll = true;
                                    this.InvalidateBlockValues(block);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Per-axis contexts pass their axis number to the block read, and other contexts use
            /// the overload without one.
            /// </summary>
            protected void GetValuesForBlock(IParamBlock block, bool allValues, ICommunicationsContext context)
            {
                if (_axisIndex < 0)
                {
                    block.UpdateValues(allValues, context);
                }
                else
                {
                    block.UpdateValues(allValues, _axisIndex, context);
                }
            }


            /// <summary>
            /// Marks every entry of this context invalid, not only the ones read by the given
            /// block.
            /// </summary>
            private void InvalidateBlockValues(IParamBlock block)
            {
                foreach (var item in this._control._collectionView.LinearView.Where(v => (object)v.Context == (object)this))
                {
                    item.SetInvalidValue();
                }
            }

            #region Parameter Handling

            /// <summary>
            /// Called by a block for a parameter. If the parameter changed, its type and value are
            /// copied to every entry referenced by that block and alias, their errors are cleared,
            /// and a null value is shown as invalid. Unchanged parameters are ignored.
            /// </summary>
            private void OnParamUpdated(IParamBlock block, ParamInfo param)
            {
                if (param != null && param.Changed)
                {
                    IEnumerable<WatchVariableEntry> watchVariables = this._references.Where(v => v._paramBlock == block && param.Alias == v._paramAlias).Select(v => v._variable);
                    if (watchVariables.Count() > 0)
                    {
                        foreach (var watchVariable in watchVariables)
                        {
                            watchVariable.ValueType = param.ValueType;
                            watchVariable.Value = param.Value;
                            watchVariable.ClearErrors();
                            if (watchVariable.Value == null)
                            {
                                watchVariable.SetInvalidValue();
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// When a block resets itself, both handlers are unhooked and its slot is nulled so
            /// GetValues and Reset skip it. _blocks is read once into a local, so the null check
            /// and IndexOf use the same array.
            /// </summary>
            private void OnParamBlockReset(IParamBlock block)
            {
                IParamBlock[] blocks = this._blocks;
                block.BlockReset -= OnParamBlockReset;
                block.ParamUpdated -= OnParamUpdated;
                if (blocks != null)
                {
                    int index = Array.IndexOf(blocks, block);
                    if (index >= 0)
                    {
                        blocks[index] = null;
                    }
                }
            }
            #endregion Parameter Handling

            /// <summary>
            /// Writes through the reference of this exact entry object. Entries without a block
            /// reference (failed, not a leaf, or added since the last Initialise) and null values
            /// return false without sending anything.
            /// </summary>
            public override bool SetValue(WatchVariableEntry variable, string newValue, ICommunicationsContext context)
            {
				var variableEntry = variable;
				ParamReference reference = this._references.FirstOrDefault(r => r._variable == variableEntry);
                if (reference == null)
                {
                    return (false);
                }
                if (newValue == null)
                {
                    return (false);
                }
                return this.SetValueCore(reference, newValue, this._axisIndex, context);
            }

            /// <summary>
            /// Writes by alias, passing the entry's current ValueType and this context's axis
            /// number.
            /// </summary>
            protected bool SetValuePRMBLK(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context)
            {
                return (reference._paramBlock.SetParamValue(reference._paramAlias, valueToSet,
                    reference._variable.ValueType, this._axisIndex, context));
            }
        }
        #endregion VariableContextPRMBLKBase

        #region SimpleContextBase
        /// <summary>
        /// Describes a fixed-name context: its upper-cased name, the block type its values are read
        /// with, and the pattern that recognises its variable names. VariableContextSimple&lt;T&gt;
        /// holds one static instance per subclass and forwards to it.
        /// </summary>
        private abstract class SimpleContextBase
        {
            public readonly string _contextName;
            public readonly PRMBLK.BlockType_t _blockType;

            protected readonly Regex _variableMatch;

            protected SimpleContextBase(string contextName, PRMBLK.BlockType_t blockType, Regex variableMatch)
            {
                this._contextName = contextName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                this._blockType = blockType;
                this._variableMatch = variableMatch;

            }

            /// <summary>
            /// Default recognition needs the pattern to capture both a "context" and a "base"
            /// group; the context name is upper-cased. Example with the TABLE pattern: "table( 12
            /// )" gives base "12" and context "TABLE".
            /// </summary>
            public virtual bool RecogniseComposedVariableName(ITool tool, string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                baseName = null;
                contextError = string.Empty;
                contextErrorCanBeCleared = true;
                Match match = this._variableMatch.Match(compositeName);
                if (!match.Success)
                {
                    return (false);
                }
                if (match.Groups["context"].Success && match.Groups["base"].Success)
                {
                    baseName = match.Groups["base"].Value;
                    contextName = match.Groups["context"].Value.ToUpper();
                    return true;
                }
                return (false);
            }

            public abstract string GenerateComposedVariableName(string baseNameToUpper);

            public abstract bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex, CommandQueue commandQueue, ICommunicationsContext context);

            /// <summary>
            /// Default: every value is writable.
            /// </summary>
            public virtual bool IsValueReadOnly(CommandQueue commandQueue, string paramAlias, ICommunicationsContext context)
            {
                return (false);
            }

            /// <summary>
            /// For a bit operation, recognises and returns only its variable part; otherwise it
            /// works on the whole expression. baseName stays null when the pattern does not match.
            /// </summary>
            public virtual string GetVariableFromExpresion(ITool tool, string expression, out string baseName)
            {
                String contextName = string.Empty;
                if (Parser_BAS.IsBitNumberOperation(expression, out string subexpressionName,  out int bitNumber))
                {
                    RecogniseComposedVariableName(tool, subexpressionName, out baseName, ref contextName, string.Empty, out string _, out bool _);
                    return subexpressionName;
                }
                else
                {
                    RecogniseComposedVariableName(tool, expression, out baseName, ref contextName, string.Empty, out string _, out bool _);
                    return expression;
                }
            }

            /// <summary>
            /// Only when the expression is a bit operation different from the name is the read
            /// value parsed as a long. The bit operator then evaluates it with the bit number, and
            /// its result is formatted in invariant culture. A value that is not a long is shown
            /// unchanged.
            /// </summary>
            public virtual string UpdateVariableValue(WatchVariableEntry variable)
            {
                // If the value string includes an expression for a bit of the variable,
                // then extract the value of the relevant bit
                if (variable.Expression != variable.Name && Parser_BAS.IsBitNumberOperation(variable.Expression, out string subexpressionName, out int bitNumber) )
                {
                    LongValue longValue = new LongValue();
                    if( longValue.TryParse(variable.Value, out var variableValue))
                    {
                        var bitNumberOperator = new MathLib.Expressions.Operator_BitValue();
                        var rightValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>( new LongValue(bitNumber));
                        var outValue = bitNumberOperator.CreateValueHolder();
                        var leftValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>( longValue  );

                        // update the returned string to use the output value 
                        bitNumberOperator.Evaluate(leftValue, rightValue, outValue);
                        return ( outValue.Value.ToInvariantString());
                    }
                    // variable.Value is not a long. So return it as before.
                }
                return (variable.Value);
            }
        }
        #endregion SimpleContextBase

        #region VariableContextSimple
        /// <summary>
        /// One context per fixed-name kind: SYSTEM, TABLE, VR or DV. IsMatch compares against a
        /// single name, so GetOrCreateContext keeps one instance of each T per control. The
        /// recogniser first reduces a bit operation to its variable and then applies T's pattern.
        /// </summary>
        private class VariableContextSimple<T> : VariableContextPRMBLKBase
            where T : SimpleContextBase, new()
        {
            private VariableContextSimple(WatchVariablesControl control)
                : base(control)
            {
            }

            /// <summary>
            /// Static per closed generic type, so each T gets its own instance, shared by all
            /// controls.
            /// </summary>
            private static T _simpleContext = new T();

            public override string Description
            {
                get { return _simpleContext._contextName; }
            }

            /// <summary>
            /// Builds a context only for the exact context name, ignoring case. For example,
            /// "table" gives a TABLE context and "TABLE(3)" gives null.
            /// </summary>
            public static IWatchVariableContext ConstructMe(IController controller, WatchVariablesControl control, string contextString)
            {
                if (!AreEqualCaseInsensitive(contextString, _simpleContext._contextName))
                {
                    return null;
                }
                return (new VariableContextSimple<T>(control));
            }

            public static bool RecogniseCompositeName(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                string variableName = _simpleContext.GetVariableFromExpresion( tool, compositeName, out string _);
                return _simpleContext.RecogniseComposedVariableName(tool, variableName,
                    out baseName, ref contextName, locationInfo, out contextError, out contextErrorCanBeCleared);
            }

            public override bool IsMatch(string contextString)
            {
                return (AreEqualCaseInsensitive(contextString, _simpleContext._contextName));
            }

            /// <summary>
            /// True blocks editing the Context column of these entries (see BeginningEdit). It does
            /// not make their values read-only.
            /// </summary>
            public override bool IsReadOnly
            {
                get { return true; }
            }

            protected override PRMBLK.ItemsList_t InitItemsList(params string[] variableNames)
            {
                return new PRMBLK.ItemsList_t(_simpleContext._blockType, variableNames);
            }

            /// <summary>
            /// The base name is upper-cased before T formats it; null or empty becomes the empty
            /// string.
            /// </summary>
            public override string GenerateComposedVariableName(string baseName)
            {
                return _simpleContext.GenerateComposedVariableName(string.IsNullOrEmpty(baseName) ? string.Empty : baseName.ToUpper());
            }

            /// <summary>
            /// When fixed block writes are supported, the write goes through the block; otherwise
            /// through T's command-based setter, using the command queue taken in Initialise.
            /// </summary>
            protected override bool SetValueCore(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context)
            {
                if (this._control._PRMBLK10fixed)
                    return this.SetValuePRMBLK(reference, valueToSet, axisIndex, context);
                else
                    return _simpleContext.SetValueLegacy(reference._paramAlias, valueToSet, axisIndex, this._commandQueue, context);
            }

            /// <summary>
            /// An entry is read-only when T reports its base name as read-only, or when its
            /// expression differs from its name, ignoring case.
            /// </summary>
            public override void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                variable.IsReadOnly = _simpleContext.IsValueReadOnly(this._commandQueue, variable.BaseName, oc) ||
                    !AreEqualCaseInsensitive(variable.Name, variable.Expression);
            }

            public override string GetVariableFromExpression(string expression, out string baseName)
            {
                return _simpleContext.GetVariableFromExpresion(this._control.Tool, expression, out baseName);
            }
            public override string UpdateVariableValue(WatchVariableEntry variable)
            {
                 return _simpleContext.UpdateVariableValue(variable);
            }
        }
        #endregion VariableContextSimple

        #region Sub-contexts for the VariableContextSimple

        #region ContextSystem
        /// <summary>
        /// Recognises names that the controller's token table lists as system variables, but not
        /// those carrying the AXIS modifier. The pattern allows one optional modifier with a
        /// numeric argument. For example, "abc mod( 2 )" yields base "ABC MOD(2)" if "abc" is a
        /// system variable.
        /// </summary>
        private class ContextSystem : SimpleContextBase
        {
            private const string _SYSTEM = "SYSTEM";
            private static readonly Regex _systemMatch = new Regex(
                @"^\s*(?'base'[A-Z][A-Z_\d]*)\s*(?'modifier'(?'modifier_name'[A-Z]+)\s*\(\s*[\-\d]+\s*\)\s*)?$"
                , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            public ContextSystem()
                : base(_SYSTEM, PRMBLK.BlockType_t.SYSTEM, _systemMatch)
            {
            }

            public override string GenerateComposedVariableName(string baseNameToUpper)
            {
                return baseNameToUpper;
            }

            public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex,
                CommandQueue commandQueue, ICommunicationsContext context)
            {
                // The alias is the base name, so a modifier form such as "ABC MOD(2)" is sent as
                // the alias text.
                return (SystemVariable.ExecuteSet(commandQueue, new SystemVariable.Info_t(paramAlias) { value = valueToSet }, context) );
            }

            public override bool RecogniseComposedVariableName(ITool tool, string compositeName, out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                IController controller = tool.Controller;

                baseName = null;
                contextError = string.Empty;
                contextErrorCanBeCleared = true;
                Match match = _variableMatch.Match(compositeName);
                if (!match.Success)
                {
                    return false;
                }
                if (match.Groups["base"].Success)
                {
                    string variableName = match.Groups["base"].Value;

                    // We need to recognise system variables, but not axis modifier, as these are handled by the factory for the AXIS context
                    bool hasMod, isLocal;

                    // Names the token table knows with the AXIS modifier are rejected here,
                    // leaving them to the AXIS factory.
                    if( controller.TokenTable.IsSystemVariable(variableName, "AXIS", out hasMod, out isLocal))
                    {
                        return false;
                    }

                    if ( controller.TokenTable.IsSystemVariable(variableName, out hasMod, out isLocal))
                    {
                        if (match.Groups["modifier"].Success)
                        {
                            baseName = string.Format("{0} {1}", variableName.ToUpper(),
                                match.Groups["modifier"].Value.ToUpper().Trim().Replace(" ", ""));
                        }
                        else
                        {
                            baseName = variableName.ToUpper();
                        }
                        contextName = _SYSTEM;
                        return true;
                    }
                }
                return (false);
            }
        }
        #endregion ContextSystem

        #region ContextDV
        /// <summary>
        /// Recognises a known device-variable name followed by a channel number, but only when the
        /// controller supports DeviceVars. Its values are read with the SYSTEM block type.
        /// </summary>
        private class ContextDV : SimpleContextBase
        {
            private const string _DV_Context = "DV";
            /// <summary>
            /// The pattern is built once from the known device-variable names joined as
            /// alternatives, each followed by a parenthesised channel number.
            /// </summary>
            private static readonly Regex _DV_Match = new Regex(
                $@"^\s*((?'varname'{string.Join("|", SharedLibrary.Known.DeviceVars.Select(dv => dv.Name))})\s*\(\s*(?'channel'\d+)\s*\))\s*$"
                , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            public ContextDV()
                : base(_DV_Context, PRMBLK.BlockType_t.SYSTEM, _DV_Match)
            {
            }
            public override string GenerateComposedVariableName(string baseNameToUpper)
            {
                return baseNameToUpper;
            }

            public override bool RecogniseComposedVariableName(ITool tool, string compositeName, out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                baseName = null;
                contextError = string.Empty;
                contextErrorCanBeCleared = true;

                var controller = tool.Controller;

                if( controller == null || !controller.SupportsFeature("DeviceVars"))
                {
                    return false;
                }

                Match match = _DV_Match.Match(compositeName);
                if (!match.Success)
                {
                    return false;
                }
                // Example: a known name N typed as "n ( 3 )" gives base "N(3)" in the DV context.
                if (match.Groups["varname"].Success && match.Groups["channel"].Success)
                {
                    string stuff = match.Groups["varname"].Value;

                    // check that the name given is one of these with the match operations
                    var name = stuff.ToUpper();
                    var channel = match.Groups["channel"].Value;
                    if (SharedLibrary.Known.DeviceVars.Any(dv => string.Equals(dv.Name, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        baseName = name + "(" + channel + ")";
                        contextName = _DV_Context;
                        return true;
                    }
                }
                return (false);
            }

            /// <summary>
            /// Writes only text that parses as an invariant-culture number, sending it as a
            /// system-variable set by alias; other text returns false.
            /// </summary>
            public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex,
                CommandQueue commandQueue, ICommunicationsContext context)
            {
                double memberType;

                if( double.TryParse(valueToSet, NumberStyles.Float, CultureInfo.InvariantCulture, out memberType))
                {
                    return SystemVariable.ExecuteSet(commandQueue,
                        new SystemVariable.Info_t(paramAlias) { value = valueToSet }, context);
                }
                return false;
            }

            /// <summary>
            /// Read-only unless the first known device variable whose name starts the alias is
            /// writable. An alias that matches none is read-only.
            /// </summary>
            public override bool IsValueReadOnly(CommandQueue commandQueue, string paramAlias, ICommunicationsContext context)
            {
                var VAR = SharedLibrary.Known.DeviceVars.FirstOrDefault(dv => paramAlias.StartsWith(dv.Name));
                return (VAR?.IsWritable != true);
            }

         }
        #endregion ContextDV

        #region ContextTABLE
        /// <summary>
        /// Table cells written as "TABLE(n)" with a decimal index. The base name is the index
        /// itself, for example "TABLE( 100 )" gives "100", and GenerateComposedVariableName turns
        /// it back into "TABLE(100)".
        /// </summary>
        private class ContextTABLE : SimpleContextBase
        {
            private const string _TABLE = "TABLE";
            private static readonly Regex _tableMatch = new Regex(
                @"^\s*((?'context'TABLE)\s*\(\s*(?'base'\d+)\s*\))\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            public ContextTABLE()
                : base(_TABLE, PRMBLK.BlockType_t.TABLE, _tableMatch)
            {
            }

            public override string GenerateComposedVariableName(string baseNameToUpper)
            {
                return string.Format("{0}({1})", _TABLE, baseNameToUpper);
            }

            /// <summary>
            /// Needs an integer alias and an invariant-culture number; otherwise it returns false
            /// without sending. It sends a one-value range set at that index.
            /// </summary>
            public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex,
                CommandQueue commandQueue, ICommunicationsContext context)
            {
                int tableIndex;
                double tableValue;
                return (int.TryParse(paramAlias, out tableIndex)
                    && double.TryParse(valueToSet, NumberStyles.Float, CultureInfo.InvariantCulture, out tableValue)
                    && TABLE.ExecuteSet(commandQueue, new TABLE.RangeSet_t(tableIndex, new double[] { tableValue }), context));

            }

            /// <summary>
            /// A cell is read-only when TableRangeHeap.CheckIfAvailable(index, 1, false) returns
            /// false; an alias that is not an integer counts as writable.
            /// </summary>
            public override bool IsValueReadOnly(CommandQueue commandQueue, string paramAlias, ICommunicationsContext context)
            {
                int startIndex;
                return int.TryParse(paramAlias, out startIndex) &&
                    !Jalvador.BaseLib.Singleton<TableRangeHeap>.Instance.CheckIfAvailable(startIndex, 1, false);
            }
        }
        #endregion ContextTABLE

        #region ContextVR
        /// <summary>
        /// Entries written as "VR(n)" with a decimal index. The base name is the index, and writes
        /// go out as the parameterised system variable "VR" with the alias as its parameter.
        /// </summary>
        private class ContextVR : SimpleContextBase
        {
            private const string _VR = "VR";
            private static readonly Regex _vrMatch = new Regex(
                @"^\s*((?'context'VR)\s*\(\s*(?'base'\d+)\s*\))\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            public ContextVR()
                : base(_VR, PRMBLK.BlockType_t.VR, _vrMatch)
            {
            }

            /// <summary>
            /// Example: base "7" gives "VR(7)".
            /// </summary>
            public override string GenerateComposedVariableName(string baseNameToUpper)
            {
                return string.Format("{0}({1})", _VR, baseNameToUpper);
            }

            public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex,
                CommandQueue commandQueue, ICommunicationsContext context)
            {
                return (SystemVariable.ExecuteSet(commandQueue,
                    new SystemVariable.InfoWithParam_t(_VR, paramAlias) { value = valueToSet },
                    context));
            }
        }
        #endregion ContextVR
        #endregion Sub-contexts for the VariableContextSimple

        #region VariableContextAxis
        /// <summary>
        /// One context per axis number, matched by the number inside "AXIS(n)". Names are either
        /// "name AXIS(n)" or a bare name the token table knows with the AXIS modifier. Values are
        /// read per axis through AXIS blocks, and type and read-only state come from the axis
        /// parameter layout and the token table.
        /// </summary>
        private class VariableContextAxis : VariableContextPRMBLKBase
        {
            Jalvador.SharedLibrary.IController _controller;
            #region Parsing Regex

            /// <summary>
            /// Finds "AXIS(n)" anywhere in the text and captures n; ExtractAxis uses it.
            /// </summary>
            private static readonly Regex _regex = new Regex(
                @"AXIS\s*\(\s*(?'id'\d+)\s*\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            /// <summary>
            /// Whole-text match of a name made of letters and underscores, optionally followed by
            /// whitespace and "AXIS(n)". For example, "abc axis( 3 )" gives base "abc" and context
            /// "axis( 3 )"; ExtractAxis later reads 3 from it ignoring case.
            /// </summary>
            private static readonly Regex _axisMatch = new Regex(
                @"^\s*((?'base'[A-Z][A-Z_]*)(\s+(?'context'AXIS\s*\(\s*\d+\s*\)))?)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            #endregion Parsing Regex
            public override string Description
            {
                get
                {
                    // Example: axis 3 gives "AXIS(3)". This text is also the identifier saved to
                    // XML.
                    return string.Format("AXIS({0})", this._axisIndex);
                }
            }

            private VariableContextAxis(WatchVariablesControl control, IController controller, int axisIndex)
                : base(control, axisIndex)
            {
                this._controller = controller;
            }

            /// <summary>
            /// Builds a context for any text containing "AXIS(n)". "AXIS(2)" gives axis 2, and text
            /// without it returns null.
            /// </summary>
            public static IWatchVariableContext ConstructMe(IController controller, WatchVariablesControl control, string contextString)
            {
                int axisIndex;
                if (!ExtractAxis(contextString, out axisIndex))
                {
                    return null;
                }
                return (new VariableContextAxis(control, controller, axisIndex));
            }

            /// <summary>
            /// Reduces a bit operation to its variable first, so the underlying axis variable is
            /// recognised. expression is passed by reference but left unchanged.
            /// </summary>
            public static bool RecogniseCompositeName(ITool tool, ref string expression,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                // If the variable name is a bit of a variable, then extract the name of the variable
                string compositeName = expression;
                if (Parser_BAS.IsBitNumberOperation(expression, out string subexpressionName, out int bitNumber))
                {
                    compositeName = subexpressionName;
                }
                return (RecogniseCompositeNameImpl(tool, compositeName, out baseName, ref contextName, locationInfo,  out contextError, out contextErrorCanBeCleared));
            }

            private static bool RecogniseCompositeNameImpl(ITool tool, string compositeName, out string baseName, ref string contextName, string positionInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                IController controller = tool.Controller;

                baseName = contextError = null;
                contextErrorCanBeCleared = true;
                Match match = _axisMatch.Match(compositeName);
                if (!match.Success)
                {
                    return false;
                }
                if (match.Groups["base"].Success && match.Groups["context"].Success)
                {
                    baseName = match.Groups["base"].Value.ToUpper();
                    contextName = match.Groups["context"].Value;
                    return true;
                }

                // Ok, try and see if we have something that is ONLY an axis modifier.
                if (match.Groups["base"].Success)
                {
                    // Axis modifier specified, but no context name, check to see if we have an axis modifier first
                    string variableName = match.Groups["base"].Value;

                    bool hasMod, isLocal;
                    // A bare axis parameter name. The context falls back to "AXIS(0)" when none
                    // was given or the given one has no axis number. For example, with "AXIS(4)"
                    // it stays "AXIS(4)", and with "TABLE" it becomes "AXIS(0)".
                    if (controller.TokenTable.IsSystemVariable(variableName, "AXIS", out hasMod, out isLocal))
                    {
                        baseName = variableName.ToUpper();
                        int index = 0;
                        if (string.IsNullOrEmpty(contextName))
                        {
                            contextName = @"AXIS(0)";
                        }
                        else if (!ExtractAxis(contextName, out index))
                        {
                            contextName = @"AXIS(0)";
                        }
                        return true;
                    }
                }
                return (false);
            }

            /// <summary>
            /// Returns the number inside the first "AXIS(n)"; axisIndex stays -1 on failure. For
            /// example, "abc AXIS( 12 )" gives 12, and a number too large for an int fails.
            /// </summary>
            public static bool ExtractAxis(string contextString, out int axisIndex)
            {
                axisIndex = -1;
                if (string.IsNullOrEmpty(contextString))
                {
                    return false;
                }
                Match m = _regex.Match(contextString);
                if (!m.Success || !m.Groups["id"].Success)
                {
                    return false;
                }
                return int.TryParse(m.Groups["id"].Value, out axisIndex);
            }

            /// <summary>
            /// Any text naming the same axis matches, so "axis(2)" and "AXIS( 2 )" share one
            /// context.
            /// </summary>
            public override bool IsMatch(string contextString)
            {
                int axisIndex;
                if (!ExtractAxis(contextString, out axisIndex))
                {
                    return false;
                }
                return (this._axisIndex == axisIndex);
            }

            public override bool IsReadOnly
            {
                // True blocks editing the Context column of these entries; values are governed by
                // UpdateVariableIsReadOnly.
                get { return true; }
            }

            protected override PRMBLK.ItemsList_t InitItemsList(params string[] variableNames)
            {
                return new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.AXIS, variableNames);
            }

            /// <summary>
            /// Example: base "abc" on axis 3 gives "ABC AXIS(3)".
            /// </summary>
            public override string GenerateComposedVariableName(string baseName)
            {
                return string.Format(@"{0} {1}",
                    string.IsNullOrEmpty(baseName) ? baseName : baseName.ToUpper(),
                    this.Description);
            }

            protected override bool SetValueCore(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context)
            {
                // When fixed block writes are supported, the write goes through the block;
                // otherwise it is a system-variable set by alias with the AXIS modifier for this
                // context's axis.
                if (this._control._PRMBLK10fixed)
                    return this.SetValuePRMBLK(reference, valueToSet, axisIndex, context);
                else
                    return SystemVariable.ExecuteSet(this._commandQueue,
                        new SystemVariable.Info_t(reference._paramAlias) { value = valueToSet },
                        new SystemVariable.Modifier_t("AXIS", this._axisIndex),
                        context);
            }

            public override void Allocate(WatchVariableEntry variableEntry)
            {
                AxisWatchVariableEntry entry = new AxisWatchVariableEntry(variableEntry);
                variableEntry.VariableType = entry;
            }
            /// <summary>
            /// A parameter in the axis layout whose name equals the base name, ignoring case, takes
            /// the layout's DisplayAs type. Anything not in the layout is treated as FLOAT.
            /// </summary>
            public override void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                var param = MPLayout.Instance.Groups.SelectMany(gr => gr.Params).FirstOrDefault(p => string.Compare(p.Name, variable.BaseName, true) == 0);
                if (param != null)
                {
                    // parameters that have been idenified as being strings, e.g. Parameters with selections like DestinationEncoder.
                    variable.VariableType.SetValueType( param.DisplayAs);
                }
                else
                {
                    variable.VariableType.SetValueType("FLOAT");
                }
            }


            /// <summary>
            /// Read-only comes from the layout when the parameter is listed; entries not listed
            /// keep their current flag. If the entry is still writable and a controller exists, a
            /// non-writable token-table entry of the same name with the AXIS modifier turns it
            /// read-only. This second step can only set the flag, never clear it.
            /// </summary>
            public override void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                var param = MPLayout.Instance.Groups.SelectMany(gr => gr.Params).FirstOrDefault(p => string.Compare(p.Name, variable.BaseName, true) == 0);
                if (param != null)
                {
                    variable.IsReadOnly = param.IsReadOnly;
                }
                if (this._controller == null || variable.IsReadOnly)
                {
                    // No need to check for changes, already readonly, or we don't know yet.
                    return;
                }

                // Query the controller for the token information - this is also reading from the cache.
                uint axisModifierMask = this._controller.TokenTable.GetModifierMask("AXIS");

                // Mask example: with an AXIS mask of 0b0100, a token whose modifier set is 0b0110
                // passes and 0b0010 does not, because all mask bits must be present.
                var tokenAxisVariable = this._controller.TokenTable
                        .FilterTokens((TOKENTABLE.TokenSystemVariable_t t) => (t._modifierSet & axisModifierMask) == axisModifierMask)
                        .FirstOrDefault(ap => string.Equals(ap._name, variable.BaseName, StringComparison.InvariantCultureIgnoreCase));
                if (tokenAxisVariable != null)
                {
                    variable.IsReadOnly |= !tokenAxisVariable._isWritable;
                }
            }

            /// <summary>
            /// A string-typed parameter that has a value map shows the mapped text for its numeric
            /// value. For example, a value 2 shows the map's entry for 2, while a number missing
            /// from the map is shown as is. Other values go through the same bit evaluation as
            /// SimpleContextBase.
            /// </summary>
            public override string UpdateVariableValue(WatchVariableEntry variable)
            {
                if (variable.VariableType.Type == typeof(string) &&
                    double.TryParse(variable.Value, out double lookupValue) 
                    && AxisParametersValuesMaps.AxisParamValueMaps.Keys.Contains(variable.BaseName))
                {
                    if (!AxisParametersValuesMaps.AxisParamValueMaps[variable.BaseName].TryGetValue(
                            lookupValue, out string mappedValue))
                    {
                        return variable.Value;
                    }
                    return mappedValue;
                }

                // If the value string includes an expression for a bit of the variable,
                // then extract the value of the relevant bit
                if (variable.Expression != variable.Name && Parser_BAS.IsBitNumberOperation(variable.Expression, out string subexpressionName, out int bitNumber))
                {
                    LongValue longValue = new LongValue();
                    if (longValue.TryParse(variable.Value, out var variableValue))
                    {
                        var bitNumberOperator = new MathLib.Expressions.Operator_BitValue();
                        var rightValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>(new LongValue(bitNumber));
                        var outValue = bitNumberOperator.CreateValueHolder();
                        var leftValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>(longValue);

                        // update the returned string to use the output value 
                        bitNumberOperator.Evaluate(leftValue, rightValue, outValue);
                        return (outValue.Value.ToInvariantString());
                    }
                    // variable.Value is not a long. So return it as before.
                }
                return (variable.Value);

            }
            /// <summary>
            /// Returns the variable part of a bit operation, or the whole expression, and sets
            /// baseName through the axis recogniser. baseName is null when the recogniser rejects
            /// the text.
            /// </summary>
            public override string GetVariableFromExpression(string expression, out string baseName)
            {
                String contextName = string.Empty;
                if (Parser_BAS.IsBitNumberOperation(expression, out string subexpressionName, out int bitNumber))
                {
                    RecogniseCompositeName(this._control.Tool, ref subexpressionName, out baseName, ref contextName, string.Empty, out string _, out bool _);
                    return subexpressionName;
                }
                else
                {
                    RecogniseCompositeName(this._control.Tool, ref expression, out baseName, ref contextName, string.Empty, out string _, out bool _);
                    return expression;
                }

            }
        }
        #endregion VariableContextAxis

        #region VariableContextProgram
        /// <summary>
        /// Context for a BASIC program's variables, optionally for one process, named "program" or
        /// "program,process". It is built only for items that the project or controller lists as
        /// BASIC and that are neither libraries nor encrypted. It updates only while a matching
        /// process runs, validates names against the program's variable list, offers the program's
        /// own suggestions and writes through parameter blocks.
        /// </summary>
        private class VariableContextProgram : VariableContextPRMBLKBase, IWatchVariableAutoComplete
        {
            #region Parsing

            /// <summary>
            /// _regex splits a context name into a program word and an optional process number:
            /// "main,2" gives "main" and 2, "main,-1" gives -1. The variable pattern below takes a
            /// name of word characters, dots and digits with optional parenthesised indices; for
            /// example, "arr( 1, 2 )" gives base "arr" and indices " 1, 2 ".
            /// </summary>
            private static readonly Regex _regex = new Regex(@"(\w+)(,(-?\d+))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Added support for the '.' as used in the PRMBLK to point at internal variables of a PVT block
            private static readonly Regex _variableMatch = new Regex(
                @"^\s*((?'base'[\w][\w._\d]*)\s*(?'indeces'\((?'indeces_value'\s*[\s\d,\-._A-Z]*\s*)\))?)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            #endregion Parsing

            /// <summary>
            /// _process is the requested process, or -1 for none. _realProcess starts equal to it
            /// and is what Description shows. The context is read-only when the two differ.
            /// SyncUpdate caches _canBeUpdated and its reason for CanBeUpdated.
            /// </summary>
            protected string _program;
            protected int _process = -1;
            private int _realProcess = -1;
            private bool _canBeUpdated;
            private string _canNotBeUpdatedReason = string.Empty;

            /// <summary>
            /// Example: "main" with no process, "main,3" for process 3. This is also the identifier
            /// saved with each entry.
            /// </summary>
            public override string Description
            {
                get
                {
                    if (this._realProcess < 0)
                    {
                        return this._program;
                    }
                    return string.Format("{0},{1}", this._program, this._realProcess);
                }
            }

            public string ProgramName
            {
                get { return this._program; }
            }

            /// <summary>
            /// If the program's remote state exists now, the context subscribes to its IsCompiled
            /// changes so a recompile re-initialises it. No remote state is found without a direct
            /// connection, and then no subscription is made.
            /// </summary>
            protected VariableContextProgram(WatchVariablesControl control, string programName, int processNumber)
                : base(control)
            {
                this._program = programName;
                this._realProcess = this._process = processNumber;
                IRunnableItem targetRunnableItem = this.GetRemoteState(this._program) as IRunnableItem;

                if (targetRunnableItem != null && targetRunnableItem is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += this.RunnableItem_PropertyChanged;
                }
            }

            /// <summary>
            /// Only a change to compiled acts: Initialise runs on a separate thread with a new
            /// TimeoutCommunicationsContext. A change to uncompiled does nothing.
            /// </summary>
            private void RunnableItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsCompiled")
                {
                    if (!(sender is IRunnableItem runnableItem))
                        return;
                    if (runnableItem.IsCompiled)
                    {
                        CancelableOperation.ExecuteInThread<TimeoutCommunicationsContext>
                       (context => this.Initialise(context), new TimeoutCommunicationsContext(10000), 1000);
                    }
                }
            }

            /// <summary>
            /// Rejects anything that is not a plain BASIC program, leaving libraries to
            /// VariableContextLibrary and encrypted programs to VariableContextEncryptedProgram.
            /// </summary>
            public static IWatchVariableContext ConstructMe(IController controller, WatchVariablesControl control, string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return null;
                }

                if (!IsBasicProgram(control, program))
                {
                    return null;
                }

                if( IsBasicLibrary(control, program))
                {
                    return null;
                }

                if( IsEncryptedProgram(control, program))
                {
                    return null;
                }

                return (new VariableContextProgram(control, program, process));
            }

            /// <summary>
            /// Virtual so the library context can use its own pattern when ParseChildren splits a
            /// name.
            /// </summary>
            protected virtual Match MatchCompositeName(string compositeName)
            {
                return _variableMatch.Match(compositeName);
            }

            /// <summary>
            /// Accepts any name that is not a system variable. The base name is lower-cased and
            /// indices are appended; for example, "Arr" with "1,2" gives "arr(1,2)". An error the
            /// user cannot clear is attached when the controller lacks array support, or lacks
            /// multi-dimension support for two or more indices. With no context given, the active
            /// BASIC editor's program is used, with its running process number when one runs.
            /// </summary>
            protected static bool RecogniseCompositeNameCore(ITool tool, string name, string indeces,
                out string baseName, ref string contextName, out string contextError, out bool contextErrorCanBeCleared)
            {
                IController controller = tool.Controller;

                baseName = contextError = null;
                contextErrorCanBeCleared = true;
                // We need to recognise system variables, but not axis modifier, as these are handled by the factory for the AXIS context
                bool hasMod, isLocal;
                if (!controller.TokenTable.IsSystemVariable(name, out hasMod, out isLocal))
                {
                    // convert baseName to lower case as the token table is case-insensitive and _variableMatch.Match()
                    // method will make sure that the name contains only A-Z, numbers, dot and underline. This is to handle
                    // local names like aBC and ABC being separate and allow matching of global variables case-insensitively.
                    baseName = name.ToLower();
                    if (!string.IsNullOrEmpty(indeces))
                    {
                        // Only the number of comma-separated parts is used; for example, "1,2"
                        // counts as two dimensions.
                        string[] indices = indeces.Split(',');

                        baseName = string.Format("{0}({1})", baseName, indeces);
                        if( !controller.SupportsFeature("ParamBlockArraySupport"))
                        {
                            contextError = LStrings.ErrControllerDoesNotSupportArrayElements;
                            contextErrorCanBeCleared = false; // error cannot be fixed by user.
                        }
                        else if (indices.Length >= 2 &&
                            !controller.SupportsFeature("ParamBlockMultiDimArraySupport"))
                        {
                            contextError = LStrings.ErrControllerDoesNotSupportMultiDim;
                            contextErrorCanBeCleared = false; // error cannot be fixed by user.
                        }
                    }

                    if (string.IsNullOrEmpty(contextName))
                    {
                        // If no context specified, pick the active program in edit
                        var doc = MPSingletons.MainWindow.ActiveDocument;
                        if (doc?.Content is ProgramEditorControl editor)
                        {
                            var mpEd = editor.__Editor;
                            if (mpEd.RunningProcess != null)
                            {
                                // Example: program "main" running as process 3 gives the context
                                // "main,3"; when it is not running, the context is just "main".
                                contextName = string.Format("{0},{1}", mpEd.Program.DisplayName, mpEd.RunningProcess.ProcessID);
                            }
                            else
                            {
                                contextName = mpEd.Program.DisplayName;
                            }
                        }
                    }

                    return (true);
                }
                return false;
            }

            /// <summary>
            /// A given context that names something other than a plain BASIC program returns false,
            /// so other factories can claim the name; a context that does not parse as a program
            /// name passes. After recognition, a context picked from the active editor is checked
            /// the same way. For example, context "TABLE" parses as a program word that is not a
            /// BASIC item and is rejected.
            /// </summary>
            public static bool RecogniseCompositeName(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                baseName = contextError = null;
                contextErrorCanBeCleared = true;

                bool initialContextNameExists = !string.IsNullOrEmpty(contextName);

                // Maybe the context is "TABLE(999)" or "VR(999)", if so, drop out and try those factories.
                if (initialContextNameExists && !ValidateContextIsForProgrm(tool, contextName))
                {
                    return false;
                }

                var expression = compositeName;
                if (Parser_BAS.IsBitNumberOperation(compositeName, out string subexpressionName, out int bitNumber))
                {
                    expression = subexpressionName;
                }

                var _match = _variableMatch.Match(expression);
                if (!_match.Success)
                {
                    return false;
                }

                if (_match.Groups["base"].Success)
                {
                    string memberName = _match.Groups["base"].Value;
                    string indeces = string.Empty;
                    if (_match.Groups["indeces"].Success && _match.Groups["indeces_value"].Success)
                    {
                        // Indices are trimmed and lower-cased before RecogniseCompositeNameCore
                        // appends them.
                        indeces = _match.Groups["indeces_value"].Value.Trim().ToLower();
                    }

                    bool retValue = RecogniseCompositeNameCore(tool, memberName, indeces, out baseName, ref contextName, out contextError, out contextErrorCanBeCleared);

                    if ( !string.IsNullOrEmpty(contextName) 
                            && !initialContextNameExists
                            && !ValidateContextIsForProgrm(tool, contextName))
                    {
                        return (false);
                    }
                    return (retValue);
                }

                return (false);
            }

            /// <summary>
            /// True when the context names a plain BASIC program or does not parse as a program
            /// name at all. False for items that are not BASIC, are libraries or are encrypted.
            /// </summary>
            private static bool ValidateContextIsForProgrm(ITool tool, string contextName)
            {
                string programName;
                int process;

                if (ExtractProgramNameAndProcess(contextName, out programName, out process))
                {
                    if (!IsBasicProgram(tool.Control, programName))
                    {
                        return false;
                    }
                    if (IsBasicLibrary(tool.Control, programName))
                    {
                        return false;
                    }
                    if (IsEncryptedProgram(tool.Control, programName))
                    {
                        return false;
                    }
                }

                return true;
            }

            public override void Allocate(WatchVariableEntry variableEntry)
            {
                ProgramWatchVariableEntry entry = new ProgramWatchVariableEntry(variableEntry);
                variableEntry.VariableType = entry;
            }

            /// <summary>
            /// For a non-system name with indices, on a controller with array support (and
            /// multi-dimension support when there are two or more indices), child entries are
            /// created through WatchVariableEntry.CreateArrayEntries with '(' and ')' as brackets.
            /// Other names get no children.
            /// </summary>
            public override void ParseChildren(string baseName, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children)
            {
                Match _match = this.MatchCompositeName(baseName);
                if (!_match.Success)
                {
                    return;
                }
                if (_match.Groups["base"].Success)
                {
                    string memberName = _match.Groups["base"].Value;
                    IController controller = this._control.Tool.Controller;

                    bool hasMod, isLocal;
                    if (!controller.TokenTable.IsSystemVariable(memberName, out hasMod, out isLocal)
                        && _match.Groups["indeces"].Success && _match.Groups["indeces_value"].Success
                        && controller.SupportsFeature("ParamBlockArraySupport"))
                    {
                        string[] indeces = _match.Groups["indeces_value"].Value.Trim().ToLower().Split(',');
                        if (indeces.Length < 2 ||
                            controller.SupportsFeature("ParamBlockMultiDimArraySupport"))
                        {
                            WatchVariableEntry.CreateArrayEntries(indeces, memberName, parent, children, '(', ')');
                        }
                    }
                }
            }

            /// <summary>
            /// Searches the open project's items when a project is open, otherwise the controller's
            /// remote states. True for an item of a BASIC type whose name matches ignoring case.
            /// </summary>
            protected static bool IsBasicProgram(IToolControl control, string programName)
            {
                if (control.Tool.MainWindow.Project != null && control.Tool.MainWindow.Project.IsProject)
                {
                    foreach (IProjectItem item in control.Tool.MainWindow.Project.Items)
                    {
                        if (string.Compare(programName, item.ItemName, true) == 0
                            && item.Type.IsBasicType())
                        {
                            return (true);
                        }
                    }
                }
                else if (control.Tool.Controller != null && control.Tool.Controller.RemoteStates != null)
                {
                    foreach (var rsItem in control.Tool.Controller.RemoteStates)
                    {
                        if (string.Compare(programName, rsItem.ItemName, true) == 0
                            && rsItem.Type.IsBasicType())
                        {
                            return (true);
                        }
                    }
                }
                return (false);
            }
            /// <summary>
            /// Same search as IsBasicProgram, but the item must also be of a library type.
            /// </summary>
            protected static bool IsBasicLibrary(IToolControl control, string programName)
            {
                if (control.Tool.MainWindow.Project != null && control.Tool.MainWindow.Project.IsProject)
                {
                    foreach (IProjectItem item in control.Tool.MainWindow.Project.Items)
                    {
                        if (string.Compare(programName, item.ItemName, true) == 0
                            && item.Type.IsBasicType()
                            && item.Type.IsLibraryType())
                        {
                            return (true);
                        }
                    }
                }
                else if (control.Tool.Controller != null && control.Tool.Controller.RemoteStates != null)
                {
                    foreach (var rsItem in control.Tool.Controller.RemoteStates)
                    {
                        if (string.Compare(programName, rsItem.ItemName, true) == 0
                            && rsItem.Type.IsBasicType()
                            && rsItem.Type.IsLibraryType())
                        {
                            return (true);
                        }
                    }
                }
                return (false);
            }
            /// <summary>
            /// Same search; project items use IsItemEncrypted and remote states use their type's
            /// IsEncrypted.
            /// </summary>
            protected static bool IsEncryptedProgram(IToolControl control, string programName)
            {
                if (control.Tool.MainWindow.Project != null && control.Tool.MainWindow.Project.IsProject)
                {
                    foreach (IProjectItem item in control.Tool.MainWindow.Project.Items)
                    {
                        if (string.Compare(programName, item.ItemName, true) == 0
                            && item.IsItemEncrypted)
                        {
                            return true;
                        }
                    }
                }
                else if (control.Tool.Controller != null && control.Tool.Controller.RemoteStates != null)
                {
                    foreach (var rsItem in control.Tool.Controller.RemoteStates)
                    {
                        if (string.Compare(programName, rsItem.ItemName, true) == 0
                            && rsItem.Type.IsEncrypted())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Parses "name" or "name,n"; process stays -1 when no number is given. For example,
            /// "main,2" gives "main" and 2. The first word found anywhere is taken, so " main "
            /// also gives "main", and a process number too large for an int returns false.
            /// </summary>
            protected static bool ExtractProgramNameAndProcess(string contextString, out string program, out int process)
            {
                program = null;
                process = -1;
                if (string.IsNullOrEmpty(contextString))
                {
                    return false;
                }
                Match m = _regex.Match(contextString);
                if (!m.Success || m.Groups.Count < 2 || !m.Groups[1].Success)
                {
                    return false;
                }
                program = m.Groups[1].Value;
                if (m.Groups.Count == 4 && m.Groups[3].Success && !int.TryParse(m.Groups[3].Value, out process))
                {
                    return false;
                }
                return (true);
            }

            /// <summary>
            /// After the type checks, the program must be equal in exact case and the process
            /// equal; for example, "main,2" does not match a context created for "main" with no
            /// process.
            /// </summary>
            public override bool IsMatch(string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return false;
                }

                if (!IsBasicProgram(this._control, program))
                {
                    return false;
                }

                if (IsBasicLibrary(this._control, program))
                {
                    return false;
                }
                if (IsEncryptedProgram(this._control, program))
                {
                    return false;
                }

                return (this._program == program && this._process == process);
            }

            public override bool IsReadOnly
            {
                get { return (this._realProcess != this._process); }
            }

            public override string GenerateComposedVariableName(string baseName)
            {
                if( !string.IsNullOrEmpty(baseName ))
                {
                    // req BAS: all variable names are case insensitive, and my look ups (like SetValue)
                    // need to be case-insensitive on variable names.
                    return (string.Format(@"{0}", baseName.ToLower()));
                }
                return (baseName);
            }

            protected override PRMBLK.ItemsList_t InitItemsList(params string[] variableNames)
            {
                return new PRMBLK.ItemsList_t(this._program, this._process, variableNames);
            }

            protected override bool SetValueCore(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context)
            {
                return this.SetValuePRMBLK(reference, valueToSet, axisIndex, context);
            }

            /// <summary>
            /// Caches whether a matching process is running; SyncUpdateContexts calls this before
            /// each queued update.
            /// </summary>
            public override void SyncUpdate()
            {
                this._canBeUpdated = this.CheckForRunningProcess(out this._canNotBeUpdatedReason);
            }

            /// <summary>
            /// Returns the value cached by the last SyncUpdate, so it is false until SyncUpdate has
            /// run once.
            /// </summary>
            public override bool CanBeUpdated(out string reason)
            {
                reason = this._canNotBeUpdatedReason;
                return this._canBeUpdated;
            }

            /// <summary>
            /// Asks the controller for a process of this program. With no requested process, any
            /// process that is found counts; otherwise the id that FindProcessOrDefault returns
            /// through processId must equal the requested one.
            /// </summary>
            protected virtual bool CheckForRunningProcess(out string reason)
            {
                reason = string.Empty;
                if (this._control.Tool.Controller != null && this._control.Tool.Controller.RemoteStates != null)

                {
                    int processId = this._process;
                    var processItem = this._control.Tool.Controller.FindProcessOrDefault(ref processId,
                        this._control.Tool.Controller.RemoteStates.FirstOrDefault(p => string.Compare(this._program, p.ItemName, true) == 0));
                    return (processItem != null && (this._process == -1 || this._process == processId));
                }
                return (false);
            }

            #region IWatchVariableAutoComplete Members

            /// <summary>
            /// Suggestions come from the program's remote state when it offers them; otherwise
            /// null, which adds nothing to the list.
            /// </summary>
            public override IEnumerable<string> GetSuggestions(out string token)
            {
                token = string.Empty;
                var contextProgram = this.GetRemoteState(this._program) as IWatchVariableAutoComplete;
                if (contextProgram != null)
                {
                    // The remote state knows about the variables and/or support any suggestions
                    return contextProgram.GetSuggestions( out token);
                }
                return (null);
            }

            /// <summary>
            /// Returning null makes UpdateAutoCompleteList take the synchronous path.
            /// </summary>
            public override IAsyncResult BeginGetSuggestions()
            {
                var contextProgram = this.GetRemoteState(this._program) as IWatchVariableAutoComplete;
                if (contextProgram != null)
                {
                    // The remote state knows about the variables and/or support any suggestions
                    return contextProgram.BeginGetSuggestions();
                }
                return (null);
            }
            #endregion IWatchVariableAutoComplete Members

            /// <summary>
            /// Looks the base name up in the program's symbols through the controller. A name that
            /// is not found gets the FAULT type.
            /// </summary>
            public override void UpdateVariableType(WatchVariableEntry variable, ICommunicationsContext oc)
            {
                int member_offset = 0;
                LOOKUP.SymbolType_t memberType = default(LOOKUP.SymbolType_t);
                if (Jalvador.SharedLibrary.TextEditing.MinoLinProcessVariable.GetVariableInfo(this._control.Tool.Controller, this.ProgramName, string.Empty, variable.BaseName, out member_offset, out memberType, oc))
                {
                    variable.VariableType.SetValueType(memberType);
                }
                else
                {
                    variable.VariableType.SetValueType(LOOKUP.SymbolType_t.FAULT);
                }
            }

            public IProjectItemRemoteState GetRemoteState()
             => GetRemoteState(ProgramName);

            /// <summary>
            /// Read-only when a global with the same name is a constant, or when the expression
            /// differs from the name. Without an execution-environment service the flag is left as
            /// it was.
            /// </summary>
            public override void UpdateVariableIsReadOnly(WatchVariableEntry variable, ICommunicationsContext oc) 
            {
                var executionEnvironment = this._control.Tool?.Controller?.ProgrammingServices
                        .GetService<Jalvador.SharedLibrary.ControllerServices.ExecutionEnvironmentService>();
                if (executionEnvironment != null)
                {
                    variable.IsReadOnly = executionEnvironment.GetGlobals().Items.Any(v => v.Name == variable.Name && v.IsConstant)
                        || variable.Expression != variable.Name;
                }
            }

            /// <summary>
            /// For a bit operation, the variable part is returned and also used as the base name,
            /// without going through any recogniser.
            /// </summary>
            public override string GetVariableFromExpression(string expression, out string baseName)
            {
                if (Parser_BAS.IsBitNumberOperation(expression, out string subexpressionName, out int bitNumber))
                {
                    baseName = subexpressionName;
                    return subexpressionName;
                }
                else
                {
                    return base.GetVariableFromExpression(expression, out baseName);
                }
            }

            /// <summary>
            /// Bit operations are evaluated as in SimpleContextBase; any other value falls back to
            /// the raw value.
            /// </summary>
            public override string UpdateVariableValue(WatchVariableEntry variable)
            {
                // If the value string includes an expression for a bit of the variable,
                // then extract the value of the relevant bit
                if (variable.Expression != variable.Name && Parser_BAS.IsBitNumberOperation(variable.Expression, out string subexpressionName, out int bitNumber))
                {
                    LongValue longValue = new LongValue();
                    if (longValue.TryParse(variable.Value, out var variableValue))
                    {
                        var bitNumberOperator = new MathLib.Expressions.Operator_BitValue();
                        var rightValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>(new LongValue(bitNumber));
                        var outValue = bitNumberOperator.CreateValueHolder();
                        var leftValue = new Jalvador.SharedLibrary.TextEditing.OperatorRuntimeValueProviderBuilder.SimpleValueProvider<LongValue>(longValue);

                        // update the returned string to use the output value 
                        bitNumberOperator.Evaluate(leftValue, rightValue, outValue);
                        return (outValue.Value.ToInvariantString());
                    }
                    // variable.Value is not a long. So return it as before.
                }
                return (base.UpdateVariableValue(variable));
            }
        }
        #endregion VariableContextProgram

        #region VariableContextLibrary
        /// <summary>
        /// Context for a BASIC library's variables. Without a process, it updates only while some
        /// running process uses the library, which it tracks from program-state events; with a
        /// process, only while that process runs. A supplied document offset lets the editor's
        /// library context qualify the name.
        /// </summary>
        private class VariableContextLibrary : VariableContextProgram
        {
            /// <summary>
            /// Set when a started process uses this library as a module, cleared when any program
            /// is released, and recomputed on demand while it is false.
            /// </summary>
            private bool _usedByProcess;

            private VariableContextLibrary(WatchVariablesControl control, string programName, int processNumber)
                : base(control, programName, processNumber)
            {
            }

            /// <summary>
            /// Builds only for names of a BASIC library, without the encrypted check the program
            /// context applies.
            /// </summary>
            public static new IWatchVariableContext ConstructMe(IController controller, WatchVariablesControl control, string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return null;
                }

                if (!IsBasicLibrary(control, program))
                {
                    return null;
                }

                return (new VariableContextLibrary(control, program, process));
            }

            /// <summary>
            /// Same as the program match, but the item only has to be a library.
            /// </summary>
            public override bool IsMatch(string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return false;
                }

                if (!IsBasicLibrary(this._control, program))
                {
                    return false;
                }

                return (this._program == program && this._process == process);

            }
            /// <summary>
            /// Rejects a given context that names a non-library program, then recognises the name
            /// like a program variable. If the context's process is below the controller's first
            /// process index, a clearable not-specified error is attached; with no process the
            /// value is -1, which is below any first index of 0 or more.
            /// </summary>
            public static new bool RecogniseCompositeName(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                var controller = tool.Controller;
                baseName = contextError = null;
                contextErrorCanBeCleared = true;

                if ( !string.IsNullOrEmpty(contextName))
                {
                    string programName;
                    int processValue;

                    // the case where we may be overwriting a perfectly good context
                    if (ExtractProgramNameAndProcess(contextName, out programName, out processValue)
                        && !IsBasicLibrary(tool.Control, programName) )
                    {
                        return false;
                    }
                }

                Match _match = _variableMatchLib.Match(compositeName);
                if (!_match.Success)
                {
                    return false;
                }

                if (_match.Groups["base"].Success)
                {
                    string memberName = _match.Groups["base"].Value;
                    string indeces = string.Empty;
                    if (_match.Groups["indeces"].Success && _match.Groups["indeces_value"].Success)
                    {
                        indeces = _match.Groups["indeces_value"].Value.Trim().ToLower();
                    }

                    bool result = RecogniseCompositeNameCore(tool, memberName, indeces, out baseName, 
                        ref contextName, out contextError, out contextErrorCanBeCleared);

                    if (result)
                    {
                        int index;
                        if (!string.IsNullOrEmpty(contextName) && string.IsNullOrEmpty(contextError)
                            && ExtractProgramNameAndProcess(contextName, out string _, out int process)
                            && process < ((Jalvador.SharedLibrary.XSD.baseController_t)controller.StaticData).Programs.FirstProcessIndex)
                        {
                            // `contextName` might not specificy the process number
                            // so `RecogniseCompositeNameCore()` will set the process to 
                            // the start of the process variables.
                            contextError = LStrings.StrProcessNotSpecified;
                            contextErrorCanBeCleared = true;
                        }


                        // locationInfo is read as an offset in the active document. When the
                        // editor shows a library, the base name is passed to PrependContext for
                        // the line at that offset, and a changed result replaces it in both the
                        // base name and the composite name.
                        if (!string.IsNullOrWhiteSpace(locationInfo) && int.TryParse(locationInfo, out index))
                        {
                            var doc = MPSingletons.MainWindow.ActiveDocument;
                            if (doc?.Content is ProgramEditorControl editor)
                            {
                                if (editor.__Editor.Context is MotionPerfect.Editor.BASIC.ProgramEditorContext_BAS_Library libraryContext)
                                {
                                    var avalonDoc = editor.__Editor.Document;

                                    try
                                    {
                                        // VerifyAccess throws InvalidOperationException when this
                                        // thread does not own the document, and the catch below
                                        // then skips the qualification.
                                        avalonDoc.VerifyAccess();

                                        var line = avalonDoc.GetLineByOffset(index);
                                        int offset = baseName.Length;

                                        var newBase = libraryContext.PrependContext(baseName, line.LineNumber,
                                                    true, !string.IsNullOrWhiteSpace(indeces), ref offset);

                                        if (newBase != baseName)
                                        {
                                            compositeName = compositeName.Replace(baseName, newBase);
                                            baseName = newBase;
                                        }
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // No access to the document, so we can ignore this update.
                                    }
                                }
                            }
                        }
                    }

                    return (result);
                }

                return false;
            }

            public override void Allocate(WatchVariableEntry variableEntry)
            {
                ProgramWatchVariableEntry entry = new ProgramWatchVariableEntry(variableEntry);
                variableEntry.VariableType = entry;
            }

            protected override Match MatchCompositeName(string compositeName)
            {
                return _variableMatchLib.Match(compositeName);
            }

            /// <summary>
            /// With a process number, that exact process must be running. Without one, the library
            /// must be used by some running process, otherwise the not-specified reason is
            /// reported.
            /// </summary>
            protected override bool CheckForRunningProcess(out string reason)
            {
                reason = string.Empty;

                if (this._control.Tool.Controller != null && this._control.Tool.Controller.RemoteStates != null)

                {
                    int processId = this._process;

                    if (processId != -1)
                    {
                        var targetRunningProcess = this._control.Tool.Controller.FindProcessOrDefault(ref processId, null);
                        // _remoteState == null since this is a Library;
                        return (targetRunningProcess != null && this._process == processId);
                    }
                    else
                    {
                        bool isUsedByProcess = this.IsBeingUsedByProcess();
                        if (!isUsedByProcess)
                        {
                            reason = LStrings.StrProcessNotSpecified;
                        }
                        return isUsedByProcess;
                    }
                }

                return (false);
            }

            /// <summary>
            /// In a project the item is found through the controller by name; otherwise it is the
            /// remote state with exactly this name, compared case-sensitively.
            /// </summary>
            private IProjectItemRemoteState FindRemoteState()
            {
                var controller = this._control.Tool.Controller;
                var project = this._control.Tool.MainWindow.Project;

                IProjectItemRemoteState remoteState = null;
                if (project.IsProject)
                {
                    var item = controller.FindItemByName<IProjectItem>(this._program);
                    if (item != null)
                    {
                        remoteState = item.RemoteState;
                    }
                }
                else
                {
                    remoteState = controller.RemoteStates.FirstOrDefault(rs => rs.ItemName == this._program);
                }
                return (remoteState);
            }

            /// <summary>
            /// Returns the cached flag while it is true; otherwise it asks the controller whether
            /// any running process uses the library's remote state and caches the answer.
            /// </summary>
            private bool IsBeingUsedByProcess()
            {
                if (this._usedByProcess)
                {
                    return true;
                }
                var controller = this._control.Tool.Controller;

                var remoteState = this.FindRemoteState();
                if (remoteState != null)
                {
                    this._usedByProcess = controller.HasRunningProcessFor(remoteState);
                }
                return (this._usedByProcess);
            }

            /// <summary>
            /// True when the process with the given id has this library's remote state as a module;
            /// false when either one cannot be found.
            /// </summary>
            private bool ProcessIsUsingModule(int processID)
            {
                IProjectItemRemoteState remoteState = this.FindRemoteState();
                if (remoteState != null)
                {
                    var controller = this._control.Tool.Controller;
                    var process = controller.FindProcessOrDefault(ref processID, null) as RunningProcess;
                    if (process != null)
                    {
                        bool isUsing = process.HasModule(remoteState);
                        return (isUsing);
                    }
                }
                return (false);
            }

            /// <summary>
            /// Running only ever sets the flag, when the started process uses this library.
            /// Released clears it, so the next check recomputes it through HasRunningProcessFor.
            /// </summary>
            protected override void OnControllerProgramStateChanged(ProgramStateEvent programEvent)
            {
                if (programEvent._programState == ProgramStateEvent.State.Running)
                {
                    this._usedByProcess = this._usedByProcess || this.ProcessIsUsingModule(programEvent._processID);
                }
                else if (programEvent._programState == ProgramStateEvent.State.Released)
                {
                    this._usedByProcess = false;
                }
            }

            /// <summary>
            /// Same shape as the program variable pattern; the library recogniser and ParseChildren
            /// both use it.
            /// </summary>
            private static readonly Regex _variableMatchLib = new Regex(
                @"^\s*((?'base'[\w][\w_.\d]*)\s*(?'indeces'\((?'indeces_value'\s*[\s\d,\-._A-Z]*\s*)\))?)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }
        #endregion VariableContextLibrary

        #region VariableContextEncryptedProgram
        /// <summary>
        /// Context for encrypted BASIC programs. No blocks are allocated. Initialise shows the
        /// encrypted-context message on every entry and returns true only when at least one entry
        /// uses the context. InitItemsList throws MsgInvalidInContext.
        /// </summary>
        private class VariableContextEncryptedProgram : VariableContextProgram
        {
            private VariableContextEncryptedProgram(WatchVariablesControl control, string programName, int processNumber)
                : base(control, programName, processNumber)
            {
            }

            public static new IWatchVariableContext ConstructMe(IController controller, WatchVariablesControl control, string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return null;
                }

                if (!IsBasicProgram(control, program))
                {
                    return null;
                }

                if (!IsEncryptedProgram(control, program))
                {
                    return null;
                }


                return (new VariableContextEncryptedProgram(control, program, process));
            }

            public override bool IsMatch(string contextString)
            {
                string program;
                int process;
                if (!ExtractProgramNameAndProcess(contextString, out program, out process))
                {
                    return false;
                }

                if (!IsBasicProgram(this._control, program))
                {
                    return false;
                }

                if (!IsEncryptedProgram(this._control, program))
                {
                    return false;
                }

                return (this._program == program && this._process == process);
            }

            protected override PRMBLK.ItemsList_t InitItemsList(params string[] variableNames)
            {
                throw new ApplicationException(LStrings.MsgInvalidInContext);
            }

            /// <summary>
            /// Also drops _blocks when no handler was set, a case in which the base Reset leaves it
            /// untouched.
            /// </summary>
            public override void Reset(ICommunicationsContext context)
            {
                base.Reset(context);
                this._blocks = null;
            }

            /// <summary>
            /// Replaces the base block allocation. It only checks that the block handler is usable
            /// and then flags each entry of this context with the encrypted message. A handler
            /// without block support is logged and the context reset, returning false when no entry
            /// was reached.
            /// </summary>
            public override bool Initialise(ICommunicationsContext context)
            {
                lock (this._blockOperationsLock)
                {

                    this.Reset(context);

                    IController controller = this._control.Tool.Controller;
                    bool res = false;
                    try
                    {
                        this._handler = controller.ParamBlockHandler;
                        int maxParams = this._handler.MaxParams;

                        if (this._handler.NotInitialised || maxParams == 0)
                        {
                            throw new ApplicationException(LStrings.ErrControllerDoesNotSupportBlockTransfer);
                        }

                        // Find all watch entries with this context
                        var entries = this._control._collectionView.LinearView
                            .Where(v => (object)v.Context == (object)this && !string.IsNullOrEmpty(v.BaseName))
                            .GroupBy(v => v.BaseName.ToUpper(CultureInfo.InvariantCulture));
                        foreach (var variableGroup in entries)
                        {
                            foreach (WatchVariableEntry variableEntry in variableGroup)
                            {
                                variableEntry.SetInvalidMessage(LStrings.MsgEncryptedContext, false);
                                res = true;
                            }
                        }
                    }
                    catch (ApplicationException e)
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        this.Reset(context);
                    }

                    return (res);
                }
            }
        }
        #endregion VariableContextEncryptedProgram

        #region NativeFactory
        /// <summary>
        /// Adapter that turns a static constructor and recogniser pair into an
        /// IWatchVariableFactory. Registering it installs it as an App.WatchToolFactories
        /// component, and unregistering removes it.
        /// </summary>
        private class NativeFactory : FactoryBase, IWatchVariableFactory
        {
            public delegate IWatchVariableContext ConstructContextHandler(
                IController controller, WatchVariablesControl control, string contextName);

            public delegate bool RecogniseCompositeNameHandler(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared);

            #region Private Members

            private ConstructContextHandler _constructor;
            private RecogniseCompositeNameHandler _recogniseName;
            #endregion Private Members

            #region Constructor
            public NativeFactory(ConstructContextHandler constructor, RecogniseCompositeNameHandler recogniseName)
            {
                this._constructor = constructor;
                this._recogniseName = recogniseName;
            }
            #endregion Constructor

            #region IWatchVariableFactory Members

            public bool RecogniseCompositeName(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                return this._recogniseName(tool, ref compositeName,
                    out baseName, ref contextName, locationInfo, out contextError, out contextErrorCanBeCleared);
            }

            /// <summary>
            /// The control is cast to WatchVariablesControl, so any other IToolControl reaches the
            /// constructor as null.
            /// </summary>
            public IWatchVariableContext ConstructContext(IController controller, IToolControl toolControl, string contextName)
            {

                return (this._constructor(controller, toolControl as WatchVariablesControl, contextName));
            }
            #endregion IWatchVariableFactory Members

            #region IRegistrable Members

            protected override void OnRegister()
            {
                MPSingletons.App.InstallComponent("App.WatchToolFactories", this, this);
            }

            protected override void OnUnregister()
            {
                MPSingletons.App.UninstallComponent("App.WatchToolFactories", this);
            }
            #endregion IRegistrable Members
        }
        #endregion NativeFactory

        #region ContextAutoCompleteService
        /// <summary>
        /// Suggests context names for the Context column: four fixed names plus the display name of
        /// each project item (or each remote state in channel mode) that offers variable
        /// suggestions, sorted. Without a project and outside channel mode, only the fixed names
        /// are listed.
        /// </summary>
        internal class ContextAutoCompleteService : IWatchVariableAutoComplete
        {
            private IMainWindow _mainWindow;

            public ContextAutoCompleteService(IMainWindow mainWindow)
            {
                this._mainWindow = mainWindow;
            }

            public IEnumerable<string> GetSuggestions(out string token)
            {
                token = null;
                List<string> suggestions = new List<string>();
                // First add the native context
                suggestions.Add("AXIS");
                suggestions.Add("VR");
                suggestions.Add("TABLE");
                suggestions.Add("SYSTEM");

                if (this._mainWindow.Project != null && this._mainWindow.Project.IsProject)
                {
                    foreach (IProjectItem item in this._mainWindow.Project.Items)
                    {
                        if (item is IWatchVariableAutoComplete)
                        {
                            suggestions.Add(item.DisplayName);
                        }
                    }
                }
                else if (this._mainWindow.Controller.IsInChannelMode)
                {
                    foreach (IProjectItemRemoteState item in this._mainWindow.Controller.RemoteStates)
                    {
                        if (item is IWatchVariableAutoComplete)
                        {
                            suggestions.Add(item.DisplayName);
                        }
                    }
                }
                return Sort(suggestions);
            }

            /// <summary>
            /// Completes synchronously, so the Context editor is filled at once.
            /// </summary>
            public virtual IAsyncResult BeginGetSuggestions()
            {
                return new SyncCompletionAsyncResult(this);
            }

            private IEnumerable<string> Sort(List<string> suggestions)
            {
                suggestions.Sort();
                return (suggestions);
            }
        }
        #endregion ContextAutoCompleteService


        #region WatchVariablesViewCollection

		/// <summary>
		/// This class solely exists for the purpose of efficiently refreshing the list of entries, even in the presence of arrays.
		/// In particular a design decision was taken not to modify the set of items shown in the table when the user expands or shrinks ROOT variables,
		/// since that makes it harder to use the watch control, particularly for the purpose of comparing values between different package states,
		/// as all the values for all the elements in a structure can be seen, rather than in a case where an entire structure disappears, requiring
		/// you to expand and shrink to compare.
		/// 
		/// the LinearView type exists to allow you to enumerate the variables and the array and structure members under those variables efficiently,
		/// so that all those variables can easily be synchronized and refreshed.
		/// </summary>
        public class WatchVariablesViewCollection
		{
            /// <summary>
            /// _source holds the roots and _collection is the flat list given to the grid.
            /// _sourceCollectionChanging is true while a source change is being mirrored, so
            /// OnCollectionChanged does not echo that change back.
            /// </summary>
            private IList _source;
            private INotifyCollectionChanged _sourceEvents;
            private ObservableCollection<WatchVariableEntry> _collection = new ObservableCollection<WatchVariableEntry>();
            private Dispatcher _dispatcher;
            private bool _sourceCollectionChanging;

            public WatchVariablesViewCollection(IList source, INotifyCollectionChanged sourceEvents, Dispatcher dispatcher)
            {
                this._source = source;
                this._sourceEvents = sourceEvents;
                this._dispatcher = dispatcher;
                this._sourceEvents.CollectionChanged += OnSourceCollectionChanged;
                this._collection.CollectionChanged += OnCollectionChanged;
            }

            /// <summary>
            /// A change made to the flat list from outside a mirrored source change is posted back
            /// to the source. Only the first added or removed item is propagated.
            /// </summary>
            void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (!this._sourceCollectionChanging)
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        // If we're adding an item from another ObservableCollectionEx, then it's because of an expansion
                        // that happened elsewhere. We need to propagate this expansion back to the ObservableCollection that owns
                        // the items, otherwise we'll get mismatched index errors when it's time to remove an item.
                        this._dispatcher.BeginInvoke(new Action(() => this._source.Add(e.NewItems[0])));
                    }
                    if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        this._dispatcher.BeginInvoke(new Action(() => this._source.Remove(e.OldItems[0])));
                    }
                }
            }

            /// <summary>
            /// Handles changes of the root list and of every subscribed Children collection; the
            /// sender tells which one changed. Only the first new or old item is mirrored. Actions
            /// other than add, remove or reset trigger the debug assertion.
            /// </summary>
            void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                try
                {
                    this._sourceCollectionChanging = true;
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            AddEntry(sender, e.NewItems[0] as WatchVariableEntry);
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            RemoveEntry(sender, e.OldItems[0] as WatchVariableEntry);
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            Reset(sender);
                            break;
                        default:
                            Debug.Assert(false);
                            break;
                    }
                }
                finally
                {
                    this._sourceCollectionChanging = false;
                }
            }

            /// <summary>
            /// Counts the flat rows that come before entry under owner: each earlier child plus all
            /// of its descendants. With entry null it counts the whole subtree. Example: children A
            /// (which has 2 children) and B; for B the count is 1 + 2 = 3, so B is inserted 4 rows
            /// after the owner.
            /// </summary>
            private int CountChildrenUpTo(WatchVariableEntry owner, WatchVariableEntry entry)
            {
                int res = 0;
                foreach (WatchVariableEntry e in owner.Children)
                {
                    if ((object)e == (object)entry)
                    {
                        break;
                    }
                    res++;
                    res += CountChildrenUpTo(e, null);
                }
                return (res);
            }

            /// <summary>
            /// A root is appended at the end if it is not already present. A child is inserted
            /// after the owner's row plus the rows of its earlier siblings' subtrees. The entry's
            /// Children collection is then subscribed and its children added recursively, so a
            /// pre-filled subtree appears in order. A child whose owner row is not in the flat list
            /// is not inserted but is still subscribed.
            /// </summary>
            private void AddEntry(object owner, WatchVariableEntry entry)
            {
                if (owner == (object)this._source)
                {
                    if (!this._collection.Contains(entry))
                    {
                        this._collection.Add(entry);
                    }
                }
                else
                {
                    // The item we want to insert after is:
                    // 1) In the collection, and 
                    // 2) Its Children collection is the same as the owner.

                    // Start by finding the owner entry in our _collection (it will be `i_ownerIndex`)
                    int i_ownerIndex = -1;
                    WatchVariableEntry ownerEntry = null;
                    foreach (WatchVariableEntry e in this._collection)
                    {
                        if ((object)e.Children == owner)
                        {
                            i_ownerIndex = this._collection.IndexOf(e);
                            ownerEntry = e;
                            break;
                        }
                    }
                    if (ownerEntry != null)
                    {
                        int insertPoint = CountChildrenUpTo(ownerEntry, entry);
                        this._collection.Insert(i_ownerIndex + insertPoint + 1, entry);
                    }
                }
                INotifyCollectionChanged observableCollection = entry.Children as INotifyCollectionChanged;
                if (observableCollection != null)
                {
                    observableCollection.CollectionChanged += OnSourceCollectionChanged;
                }
                foreach (WatchVariableEntry child in entry.Children)
                {
                    AddEntry(entry.Children, child);
                }
            }

            /// <summary>
            /// Removes the children first, depth first, then unsubscribes the entry's Children
            /// collection and removes the entry itself.
            /// </summary>
            private void RemoveEntry(object owner, WatchVariableEntry entry)
            {
                foreach (WatchVariableEntry child in entry.Children)
                {
                    RemoveEntry(entry.Children, child);
                }
                INotifyCollectionChanged observableCollection = entry.Children as INotifyCollectionChanged;
                if (observableCollection != null)
                {
                    observableCollection.CollectionChanged -= OnSourceCollectionChanged;
                }
                if (this._collection.Contains(entry))
                {
                    this._collection.Remove(entry);
                }
            }

            /// <summary>
            /// A reset of a Children collection removes the flat rows whose parent owns it,
            /// together with their descendants, working on a copy of the list. A reset of the root
            /// list unsubscribes every entry's children and empties the flat list.
            /// </summary>
            private void Reset(object sender)
            {
                if (sender != (object)this._source)
                {
                    foreach (WatchVariableEntry entry in this._collection.ToList())
                    {
                        if (entry.Parent != null && (object)entry.Parent.Children == (object)sender)
                        {
                            RemoveEntry(entry.Parent.Children, entry);
                        }
                    }
                }
                else
                {
                    foreach (WatchVariableEntry entry in this._collection)
                    {
                        INotifyCollectionChanged observableCollection = entry.Children as INotifyCollectionChanged;
                        if (observableCollection != null)
                        {
                            observableCollection.CollectionChanged -= OnSourceCollectionChanged;
                        }
                    }
                    this._collection.Clear();
                }
            }

            public IEnumerable<WatchVariableEntry> LinearView
            {
                get
                {
                    return (this._collection);
                }
            }
        }
        #endregion WatchVariablesViewCollection

		/// <summary>
		/// Registry of the factories that construct and recognise watch variable contexts.
		/// </summary>
        public static class FactoryRegisty
        {
            /// <summary>
            /// Factories are kept in registration order, and both lookups return the first factory
            /// that answers.
            /// </summary>
            public static void RegisterFactory(IWatchVariableFactory factory)
            {
                _factories.Add(factory);
            }

            public static void UnregisterFactory(IWatchVariableFactory factory)
            {
                _factories.Remove(factory);
            }

            public static bool RecogniseCompositeName(ITool tool, ref string compositeName,
                out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared)
            {
                baseName = contextError = string.Empty;
                contextErrorCanBeCleared = true;

                foreach (IWatchVariableFactory f in _factories)
                {
                    var compName = compositeName;
                    // Each factory works on a fresh copy of the composite name, and the caller's
                    // name is replaced only when a factory succeeds.
                    if (f.RecogniseCompositeName(tool, ref compName,
                        out baseName, ref contextName, locationInfo, out contextError, out contextErrorCanBeCleared))
                    {
                        compositeName = compName;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// This function is used to construct the variable Context for a watch variable, given the context name
            /// </summary>
            public static IWatchVariableContext ConstructContext(IController controller, IToolControl toolControl, string contextName)
            {
                // Returns the first non-null context; null when no factory builds one for this
                // name.
                foreach (IWatchVariableFactory f in _factories)
                {
                    IWatchVariableContext context = f.ConstructContext(controller, toolControl, contextName);
                    if (context != null)
                    {
                        return context;
                    }
                }
                return null;
            }

            /// <summary>
            /// Static, so every watch window shares the same factories.
            /// </summary>
            private static List<IWatchVariableFactory> _factories = new List<IWatchVariableFactory>();
        }

        #region MyTool
        /// <summary>
        /// Tool object of one watch window, identified by its index, with periodic updates. It
        /// wakes up by initialising contexts one by one in the background, hibernates by resetting
        /// them, saves and loads the list and the chosen presenter, and reloads the list when
        /// project items change.
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<WatchVariablesControl>, IWatchTool, IToolWithSelectablePresenter
        {
            private INotifyCollectionChanging _projectItems;

            /// <summary>
            /// The first presenter is the default. The block-write feature flag is read from the
            /// controller once, when the tool is built.
            /// </summary>
            internal MyTool(WatchVariablesControl control, int watchIndex)
                : base(control, WatchVariablesControl.Factory, WatchVariablesControl.Factory.CreateRefName(watchIndex))
            {
                this._currentValuePresenter = this._valuePresenters.First();
                this.Title = string.Format(LStrings.TitleWatchVariables_0_, watchIndex);
                this._control._PRMBLK10fixed = Controller.SupportsFeature("Prmblk_SetFixed");
            }

            /// <summary>
            /// Runs two actions on a helper of its own. The first initialises each context in turn
            /// on a separate thread, pausing 50 ms between them; after a cancel it clears
            /// NeedsUpdate on the rest and stops. The second hooks the settings events, starts the
            /// base wake-up and then stops the helper. The helper is started later at Background
            /// priority, and project-item changes are watched.
            /// </summary>
            protected override void OnWakeUp()
            {
                List<IWatchVariableContext> contextsToInitialize = new List<IWatchVariableContext>();
                lock (this._control._contexts)
                {
                    // Take a copy of the list as the process of initialising a context may modify it (causing a 
                    // collection modified exception to be thrown if we try to enumerate _contexts directly)
                    contextsToInitialize.AddRange(this._control._contexts);
                }

                var initActionHelper = new AsyncActionHelper();

                initActionHelper.AddAction((context) =>
                    {
                        CancelableOperation.Progress.LogMessage(LStrings.StrWatchVariablesToolStartsInitialisation);
                        for (int i = 0;i<contextsToInitialize.Count;i++)
                        {
                            var c = contextsToInitialize[i];
                            bool isCancel = false;
                            CancelableOperation.ExecuteInThread<ICommunicationsContext>(
                                eitOC => 
                                {
                                    try
                                    {
                                        c.Initialise(eitOC);
                                    }
                                    catch( Exception ex)
                                    {
                                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                                    }
                                    finally
                                    {
                                        isCancel = eitOC.Cancel;
                                    }
                                },
                                context,
                                500);

                            // If a cancel is detected, we will continue to complete
                            // this block and mark all future contexts as inactive via NeedsUpdate = false
                            if( isCancel)
                            {
                                // i++ first skips the context whose initialisation was just
                                // cancelled.
                                for(i++; i < contextsToInitialize.Count; i++)
                                {
                                    // we'll retry our intialization later. 
                                    contextsToInitialize[i].NeedsUpdate = false;
                                }
                                break;
                            }
                            // Give the controller some breathing space...
                            System.Threading.Thread.Sleep(50);
                        }
                        CancelableOperation.Progress.LogMessage(LStrings.StrWatchVariablesToolInitialisationCompleted);

                    }, 100);

                initActionHelper.AddAction((context) =>
                    {
                        // Removing each handler before adding it prevents a second subscription
                        // when the tool wakes up again.
                        Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                        Settings.Default.PropertyChanged += Settings_PropertyChanged;

                        Jalvador.SharedLibrary.SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettings_PropertyChanged;
                        Jalvador.SharedLibrary.SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged += SharedLibSettings_PropertyChanged;

                        base.OnWakeUp();
                        this._control.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                initActionHelper.Stop();
                            }
                            catch (Exception e)
                            {
                                Logger.LogMessage(LogMessageType.Error, e.Message, e);
                            }
                        }));
                    }
                );

                this._control.SetAddNewFocus();

                this._control.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            initActionHelper.Start();
                        }
                        catch (Exception e)
                        {
                            Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        }
                    }), DispatcherPriority.Background);

                // Only a project items collection that raises CollectionChanging is watched;
                // without one, renamed items are not picked up.
                this._projectItems = this.MainWindow?.Project?.Items as INotifyCollectionChanging;
                if (this._projectItems != null)
                {
                    this._projectItems.CollectionChanging += this.ProjectItemsChange_EventHandler;
                }
            }

            /// <summary>
            /// Unhooks the settings, project-item and variable-list handlers, then resets every
            /// context on a separate thread, which releases their blocks. A cancellation is
            /// swallowed; any other exception is rethrown before base.OnHibernate runs.
            /// </summary>
            protected override void OnHibernate()
            {
                Settings.Default.PropertyChanged -= Settings_PropertyChanged;
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettings_PropertyChanged;
                if (this._projectItems != null)
                {
                    this._projectItems.CollectionChanging -= this.ProjectItemsChange_EventHandler;
                    this._projectItems = null;
                }
                this.Control.RemoveWeakReferenceHandler();
                try
                {
                    CancelableOperation.ExecuteInThread<TimeoutCommunicationsContext>
                       (oc =>
                       {
                           if (!oc.Cancel)
                           {
                               List<IWatchVariableContext> contextsToDispose = new List<IWatchVariableContext>();
                               lock (_control._contexts)
                               {
                                   contextsToDispose.AddRange(_control._contexts);
                               }
                               foreach (IWatchVariableContext c in contextsToDispose)
                               {
                                   c.Reset(oc);
                               }
                           }
                        }, new TimeoutCommunicationsContext(10000), 1000);
                }
                catch (Exception ex)
                {
                    if (!ex.IsCancel()) throw;
                }
                base.OnHibernate();
            }

            /// <summary>
            /// Project content (userSettings false) stores one element per root with expression,
            /// base name, context identifier and read-only flag, for example &lt;Variable
            /// DisplayName="TABLE(10)" ParamName="10" Context="TABLE" IsReadOnly="false"/&gt;. User
            /// content stores the presenter's index. Returns true when something was added.
            /// </summary>
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                bool changed = base.ToXml(xeContent, userSettings);
                if (!userSettings)
                {
                    if (this._control._variables.Count > 0)
                    {
                        xeContent.Add(new XElement(_keyVariables,
                            this._control._variables.Select(
                                variable => new XElement(_keyVariable,
                                    new XAttribute(_keyDisplayName, variable.Expression ?? string.Empty),
                                    new XAttribute(_keyParamName, variable.BaseName ?? string.Empty),
                                    new XAttribute(_keyContext, variable.Context?.Identifier ?? string.Empty),
                                    new XAttribute(_keyIsReadOnly, variable.IsReadOnly)))));
                        changed = true;
                    }
                }
                else
                {
                    xeContent.Add(new XAttribute("DisplayAs", this._valuePresenters.IndexOf(this.CurrentValuePresenter)));
                    changed = true;
                }
                return (changed);
            }
            /// <summary>
            /// Project content replaces the whole list: the refresh rate comes from settings, all
            /// variables are removed, and each saved element is parsed again. User content restores
            /// the presenter index clamped to the list; for example, a saved 7 with 4 presenters
            /// selects index 3.
            /// </summary>
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);

                if (!userSettings)
                {
                    this.PeriodicUpdateRateMS = Settings.Default.WatchVariablesRefresh;
                    try
                    {
                        this._control.RemoveAllVariables();

                        XElement xeVars = xeToolContent.Element(_keyVariables);
                        if (xeVars != null)
                        {
                            foreach (XElement var in xeVars.Elements(_keyVariable))
                            {
                                string varBaseName = var.GetAttributeValueOrDefault(_keyParamName, string.Empty);
                                string context = var.GetAttributeValueOrDefault(_keyContext, string.Empty);
                                string displayName = var.GetAttributeValueOrDefault(_keyDisplayName, string.Empty);

                                // An element with no base name, display name or context is
                                // skipped.
                                if (!string.IsNullOrEmpty(varBaseName) || !string.IsNullOrEmpty(displayName) || !string.IsNullOrEmpty(context))
                                {
                                    bool readOnly = var.GetAttributeValueOrDefault(_keyIsReadOnly, false);

                                    WatchVariableEntry entry = null;
                                    string baseName;
                                    string contextError = null;
                                    bool contextErrorCanBeCleared = true;
                                    // No location is passed here, so library names are not
                                    // qualified again when loading.
                                    if (this._control.ParseComposedName(ref displayName, out baseName, ref context, null, out contextError, out contextErrorCanBeCleared))
                                    {
                                        // An entry is added only when a context name is known
                                        // after parsing; otherwise it is skipped.
                                        if (string.IsNullOrWhiteSpace(context))
                                        {
                                            continue;
                                        }
                                        entry = new WatchVariableEntry();
                                        entry.Context = this._control.GetOrCreateContext(context);
                                        entry.Expression = displayName;
                                        // The saved base name is stored, not the one just parsed.
                                        entry.BaseName = varBaseName;
                                        entry.IsReadOnly = readOnly;

                                        if (!string.IsNullOrEmpty(contextError))
                                        {
                                            entry.PushError(new WatchVariableEntryError(contextError, contextErrorCanBeCleared));
                                        }

                                        this._control._variables.Add(entry);
                                    }
                                    else
                                    {
                                        if (string.IsNullOrWhiteSpace(context))
                                        {
                                            continue;
                                        }
                                        entry = new WatchVariableEntry();
                                        entry.Context = this._control.GetOrCreateContext(context);
                                        entry.Expression = displayName;
                                        entry.BaseName = varBaseName;
                                        entry.IsReadOnly = readOnly;
                                        this._control._variables.Add(entry);
                                    }
                                    // A context name that no factory can build becomes an
                                    // UnknownVariableContext, so the entry stays listed.
                                    if (!string.IsNullOrWhiteSpace(context) && entry.Context == null)
                                    {
                                        // The context cannot be created
                                        entry.Context = new UnknownVariableContext(context);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    int displayAs = Math.Min(Math.Max(xeToolContent.GetAttributeValueOrDefault("DisplayAs", 0), 0), this._valuePresenters.Count - 1);
                    this.CurrentValuePresenter = this._valuePresenters[displayAs];
                }
            }

            /// <summary>
            /// Any change other than an add, or an add while some entry has an unknown context,
            /// schedules a reload: the list is saved into a temporary element and loaded back on
            /// the dispatcher, so entries are bound to the contexts of renamed or new items.
            /// </summary>
            public void ProjectItemsChange_EventHandler(object sender, NotifyCollectionChangingEventArgs e)
            {
                if (e.Action != NotifyCollectionChangingAction.Add ||
                    (this._control?._variables.Any(item => item.Context is UnknownVariableContext) == true))
                {
                    // Schedule an update of all variables for someone to see the changes in project item names.
                    this._control.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            XElement xeReload = new XElement("ReloadVariables");
                            this.ToXml(xeReload, false);
                            this.FromXML(xeReload, false);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                        }
                    }));
                }
            }

            /// <summary>
            /// Refreshes the cached context state synchronously on the caller's thread, then queues
            /// SyncUpdate on the async helper.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                this._control.SyncUpdateContexts();
                this.AsyncHelper.AddAction(context => this._control.SyncUpdate(fullUpdate, context), fullUpdate ? 0 : -1);
            }

            /// <summary>
            /// Applies a new refresh period as soon as the setting changes.
            /// </summary>
            private void Settings_PropertyChanged( object sender, PropertyChangedEventArgs e)
            {
                if ( e.PropertyName == "WatchVariablesRefresh")
                {
                    this.PeriodicUpdateRateMS = Settings.Default.WatchVariablesRefresh;
                }
            }
            /// <summary>
            /// Changes to number formatting settings force a full update, so every value is shown
            /// again in the new format.
            /// </summary>
            private void SharedLibSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if ( e.PropertyName == "FloatsInNeutralLocale"
                        || e.PropertyName == "WithoutTrailingZeros"
                        || e.PropertyName == "NumDigits")
                {
                    this.AsyncUpdate(true);
                }
            }
            /// <summary>
            /// Public entry point for other tools; the name goes through the same recognition as a
            /// typed one, with no location.
            /// </summary>
            public void AddVariable(string compositeName, string contextName)
            {
                this._control.AddVariable(compositeName, contextName, null);
            }

            #region IToolWithSelectablePresenter Members

            /// <summary>
            /// The order here decides the index saved as DisplayAs, and the first presenter is the
            /// default.
            /// </summary>
            private List<IToolValueConverter> _valuePresenters = new List<IToolValueConverter>(
                ToolValueConverterResourceDictionary.EnumValuePresenters(
                    ValuePresenterMask.Undefined  // undef
                    | ValuePresenterMask.Dec  // Dec
                    | ValuePresenterMask.Real // Real
                    | ValuePresenterMask.Hex  // Hex
                    ));

            public IEnumerable<IToolValueConverter> ValuePresenters
            {
                get { return this._valuePresenters; }
            }

            private IToolValueConverter _currentValuePresenter;

            /// <summary>
            /// A new presenter raises the change notification and re-raises every value change, so
            /// the cells are converted again.
            /// </summary>
            public IToolValueConverter CurrentValuePresenter
            {
                get
                {
                    return (this._currentValuePresenter);
                }
                set
                {
                    if (this._currentValuePresenter != value)
                    {
                        this._currentValuePresenter = value;
                        this.NotifyPropertyChanged("CurrentValuePresenter");
                        this._control.SyncNotifyValues();
                    }
                }
            }
            #endregion IToolWithSelectablePresenter Members
        }
        #endregion MyTool

        #region WatchToolFactory
        /// <summary>
        /// Creates watch windows keyed by an integer index and describes the functionality with
        /// four settings, a Tools submenu and a toolbar button.
        /// </summary>
        public class WatchToolFactory : ToolFactoryWithParam<WatchVariablesControl, int>
        {
            public WatchToolFactory()
                : base(_defaultPosition, (int watchIndex) => new WatchVariablesControl(watchIndex), KnownFunctionalities.None)
            {
                this.RegisterFunctionality(_toolNameBase, LStrings.mhWatchVariables, LStrings.mhWatchVariables,
                    IconSet.WatchVariables_16, FunctionalityPath.Tools);
            }

            /// <summary>
            /// Returns null on success or an error text; null or empty input throws. The base name
            /// alone, or the base name with nothing usable after it, means watch 1. Otherwise the
            /// text after the first character following the base name is XML-decoded and parsed as
            /// the index, and text that is not an integer sets -1 and returns the suffix error.
            /// </summary>
            protected override string ParseToolName(string toolName, out int param)
            {
                if (string.IsNullOrEmpty(toolName))
                {
                    throw new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrNullOrEmptyToolName, "toolName");
                }

                if (!toolName.StartsWith(_toolNameBase))
                {
                    param = -1;
                    return (Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectToolNamePrefix);
                }

                string id = toolName.Substring(_toolNameBase.Length);
                if (string.IsNullOrWhiteSpace(id))
                {
                    param = 1;
                    return null;
                }
                string paramStr = System.Xml.XmlConvert.DecodeName(id.Substring(1));

                if (string.IsNullOrWhiteSpace(paramStr))
                {
                    param = 1;
                    return (null);
                }

                if (!int.TryParse(paramStr, out param))
                {
                    param = -1;
                    return (Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectToolNameSuffix);
                }
                return null;
            }

            /// <summary>
            /// Watch 1 uses the bare base name, which ParseToolName maps back to 1.
            /// </summary>
            public override string CreateRefName(int param)
            {
                if (param == 1)
                {
                    return _toolNameBase;
                }
                return base.CreateRefName(param);
            }

            /// <summary>
            /// Rebuilds the menu and toolbar creators from the settings stored for this
            /// functionality key; no settings means no change.
            /// </summary>
            protected override void OnApplyConfiguration(string key)
            {
                var settings = this.GetFunctionalitySettings(key);
                if (settings != null)
                {
                    WatchVariablesControl.InstallUIComponents(settings.Item1, settings.Item2);
                }
            }

            /// <summary>
            /// Declares the four watch settings, then the Tools menu component that those settings
            /// control and a toolbar button that takes its text from the menu.
            /// </summary>
            protected override FunctionalityItem CreateDescription(string functionalityKey)
            {
                FunctionalityItem item = new FunctionalityItem();
                item.AddSetting(new FunctionalitySettingItem(SettingWatchVariables1Key,
                    Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_1, Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_1));

                item.AddSetting(new FunctionalitySettingItem(SettingWatchVariables2Key,
                    Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_2, Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_2));

                item.AddSetting(new FunctionalitySettingItem(SettingWatchVariables3Key,
                    Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_3, Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_3));

                item.AddSetting(new FunctionalitySettingItem(SettingWatchVariables4Key,
                    Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_4, Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_4));


                var menu = item.AddUIComponent(MenuToolsWatchVariablesKey, null,
                            MyResources[MenuItemResourceKey] as MenuItem, @"MainWindow.Menu.Tools",
                            new string[] { SettingWatchVariables1Key, SettingWatchVariables2Key,
                                SettingWatchVariables3Key, SettingWatchVariables4Key },
                            true);

                item.AddUIComponent(ToolbarWatchVariablesKey, menu.Text,
                            MyResources[ToolbarButtonResourceKey] as Button, "MainWindow.ToolBar");

                return item;
            }
            /// <summary>
            /// Default floating size of a new watch window: 220 by 200.
            /// </summary>
            private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
            {
                fwidth = 220d,
                fheight = 200d
            };
        }
        #endregion WatchToolFactory

        /// <summary>
        /// Result that is already complete and has no wait handle. AsyncState carries the
        /// suggestion source, which WaitForSuggestionsList needs when a result does not complete
        /// synchronously.
        /// </summary>
        private class SyncCompletionAsyncResult : IAsyncResult
        {
            public SyncCompletionAsyncResult(object context)
            {
                this.AsyncState = context;
            }
            #region IAsyncResult Members

            public object AsyncState
            {
                get;
                private set;
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
            #endregion IAsyncResult Members
        }

        /// <summary>
        /// Builds a Tools submenu with one item for each accessible watch setting, 1 to 4, each
        /// passing its number as the command parameter. The menu creator is registered only when
        /// the functionality is enabled, the menu element is accessible and at least one item is
        /// allowed; otherwise it is removed. The toolbar button depends on access to watch 1 alone.
        /// </summary>
        private static void InstallUIComponents(IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            if (fConfiguration.Enabled && ( settings != null ) && settings.IsUIElementAccessible(MenuToolsWatchVariablesKey))
            {
                List<stMenuItemData> menuSubItems = new List<stMenuItemData>();
                if (settings.IsFunctionalityAccessible(SettingWatchVariables1Key ))
                {
                    menuSubItems.Add(new stMenuItemData()
                    {
                        Header = Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_1,
                        CommandParameter = "1",
                        ToolTip = LStrings.ttOpenWatch1,
                        ImageSourceKey = IconSet.WatchVariables_16,
                        Command = MainWindow.Cmd_WatchVariable
                    });
                }

                if (settings.IsFunctionalityAccessible(SettingWatchVariables2Key ))
                {
                    menuSubItems.Add(new stMenuItemData()
                    {
                        Header = Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_2,
                        CommandParameter = "2",
                        ToolTip = LStrings.ttOpenWatch2,
                        ImageSourceKey = IconSet.WatchVariables_16,
                        Command = MainWindow.Cmd_WatchVariable
                    });
                }

                if (settings.IsFunctionalityAccessible(SettingWatchVariables3Key ))
                {
                    menuSubItems.Add(new stMenuItemData()
                    {
                        Header = Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_3,
                        CommandParameter = "3",
                        ToolTip = LStrings.ttOpenWatch3,
                        ImageSourceKey = IconSet.WatchVariables_16,
                        Command = MainWindow.Cmd_WatchVariable
                    });
                }

                if (settings.IsFunctionalityAccessible(SettingWatchVariables4Key ))
                {
                    menuSubItems.Add(new stMenuItemData()
                    {
                        Header = Jalvador.SharedLibrary.Properties.Localizable.CmdWatchVariable_4,
                        CommandParameter = "4",
                        ToolTip = LStrings.ttOpenWatch4,
                        ImageSourceKey = IconSet.WatchVariables_16,
                        Command = MainWindow.Cmd_WatchVariable
                    });
                }

                if (menuSubItems.Count > 0)
                {
                    Factory.AddUICreator(@"MainWindow.Menu.Tools", MenuToolsWatchVariablesKey,
                        () =>
                        {
                            // The template is taken from the shared dictionary each time the
                            // creator runs, and the item list built above becomes its ItemsSource.
                            MenuItem menuItem = MyResources[MenuItemResourceKey] as MenuItem;
                            menuItem.ItemsSource = menuSubItems;
                            return menuItem;
                        });
                }
                else
                {
                    Factory.RemoveUICreator(@"MainWindow.Menu.Tools", MenuToolsWatchVariablesKey);
                }
            }
            else
            {
                Factory.RemoveUICreator(@"MainWindow.Menu.Tools", MenuToolsWatchVariablesKey);
            }

            if( settings?.IsFunctionalityAccessible(SettingWatchVariables1Key) == true)
            {
                Factory.AddUICreator("MainWindow.ToolBar", ToolbarWatchVariablesKey, () => MyResources[ToolbarButtonResourceKey],
                    fConfiguration, settings);
            }
            else
            {
                Factory.RemoveUICreator("MainWindow.ToolBar", ToolbarWatchVariablesKey);
            }
        }


        #region UI Keys

        /// <summary>
        /// Keys used both by CreateDescription and by InstallUIComponents; both must use the same
        /// values for the access checks to find the components.
        /// </summary>
        private const string MenuToolsWatchVariablesKey = "MainWindow.Menu.Tools.WatchVariables";
        private const string ToolbarWatchVariablesKey = "MainWindow.ToolBar.WatchVariables";

        private const string MenuItemResourceKey = "miWatchVariables";
        private const string ToolbarButtonResourceKey = "btnWatchVariables";

        private const string SettingWatchVariables1Key = "WatchVariables1";
        private const string SettingWatchVariables2Key = "WatchVariables2";
        private const string SettingWatchVariables3Key = "WatchVariables3";
        private const string SettingWatchVariables4Key = "WatchVariables4";
        #endregion
    }
}
