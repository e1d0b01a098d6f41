/*
 * Shows a block of VR or TABLE entries from the controller as an editable two-dimensional grid.
 * The nested tool object holds the range (start address, rows, columns), the row models and the
 * parameter blocks that fetch values. Scrolling the data grid triggers a 500 ms debounce timer,
 * which computes the visible cell rectangle and queues a rebuild of parameter blocks for only
 * those cells. Block updates are mapped back to cells by parsing their address alias. Edits,
 * protection changes and copying are sent to the controller on the tool's async helper, and the
 * range and column names are saved as XML attributes.
 */
namespace Jalvador.PlugIns.TableViewer.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Jalvador.BaseLib;
    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.PRMBLK;
    using static Jalvador.CommunicationsLibrary.SystemVariable;
    using static Jalvador.CommunicationsLibrary.TABLE;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Properties;
    using Jalvador.SharedLibrary.StartupProgram.Generators;
    using Jalvador.SharedLibrary.XSD;
    using Command = CommunicationsLibrary.Command;
#nullable disable
    /// <summary>
    /// table/vr viewer
    /// </summary>
    public partial class TableViewer2DGridControl : UserControl, IToolControl, INotifyPropertyChanged, IHelp
    {
        #region Custom factory
        /// <summary>
        /// Both factories share this default placement: manual sizing with an initial 300 by 300
        /// window.
        /// </summary>
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual)
        {
            fwidth = 300,
            fheight = 300
        };
        /// <summary>
        /// factory for vr 2D grid views
        /// </summary>
        public static MyFactory FactoryVR { get; } = new(true, _defaultPosition);
        /// <summary>
        /// factory for table 2D grid views
        /// </summary>
        public static MyFactory FactoryTABLE { get; } = new(false, _defaultPosition);
        #endregion
        #region Custom commands

        /// <summary>
        /// Command to table protect values
        /// </summary>
        public static readonly RoutedCommand Cmd_TableProtect = new RoutedUICommand(
            Localizable.StrTableProtectValues,
            "Cmd_TableProtect",
            typeof(Jalvador.PlugIns.TableViewer.Views.TableViewer2DGridControl));
        /// <summary>
        /// Copy as basic
        /// </summary>
        public static readonly RoutedCommand Cmd_CopyAsBasic = new RoutedUICommand(
            Localizable.StrCopyAsBasic,
            "Cmd_CopyAsBasic",
            typeof(Jalvador.PlugIns.TableViewer.Views.TableViewer2DGridControl));
        #endregion
        /// <summary>
        /// One grid row covering NumEntries consecutive addresses starting at Address. Each cell is
        /// a DataEntry that knows its own address and its column index within the row.
        /// </summary>
        private class DataRow : NotifyPropertyChangedBase
        {
            public int Address { get; }
            public int NumEntries { get; }

            /// <summary>
            /// One entry per column, created once in the constructor; the row never resizes, so a
            /// change of column count builds new rows instead.
            /// </summary>
            private TableViewerControl.DataEntry<DataRow>[] _entries;
            public TableViewerControl.DataEntry<DataRow> this[int index]
            {
                get
                {
                    // An out-of-range column index yields null instead of throwing; the edit
                    // handlers and SetValueToThisAndSelected test for that null before touching
                    // the entry.
                    if (index >= 0 && index < _entries.Length)
                    {
                        return _entries[index];
                    }
                    else
                        return null;
                }
            }

            /// <summary>
            /// pass on event form entry to seperate read-only handling
            /// </summary>
            internal void RaiseIsReadOnlyChanged(int start, int end)
            {
                // Only entries whose address lies inside the inclusive start..end range are
                // notified. For example, a row covering 40..49 with a change of 45..60 notifies
                // entries 45 to 49.
                foreach (TableViewerControl.DataEntry<DataRow> e in _entries.Where(x => start <= x.Address && x.Address <= end))
                {
                    e.RaiseIsReadOnlyChanged();
                }
            }

            /// <summary>
            /// Entry i gets address startAddress + i and column index i. For example, startAddress
            /// 120 with 10 entries gives addresses 120..129 in columns 0..9.
            /// </summary>
            public DataRow(int startAddress, int numEntries)
            {
                _entries = new TableViewerControl.DataEntry<DataRow>[numEntries];
                for (int index = 0; index < numEntries; index++)
                {
                    _entries[index] = new TableViewerControl.DataEntry<DataRow>(this, startAddress + index, index);
                }
                Address = startAddress;
                NumEntries = numEntries;
            }

            /// <summary>
            /// Raising value-changed on every entry makes the bindings re-run their converter, so
            /// values are reformatted with the current presenter without fetching them again.
            /// </summary>
            public void UpdatePresentedValues()
            {
                foreach (TableViewerControl.DataEntry<DataRow> e in _entries)
                {
                    e.RaiseValueChanged();
                }
            }
        }

        /// <summary>
        /// Header object for one grid column. The notification uses the constant _keyName, whose
        /// text equals the property name, so bindings to Name refresh when it is renamed.
        /// </summary>
        private class ColumnName : NotifyPropertyChangedBase
        {
            private string _name;
            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged(_keyName);
                    }
                }
            }
        }

        /// <summary>
        /// Model and communication side of one grid window: it owns the range, the row models, the
        /// column names, the chosen value presenter and the controller parameter blocks, and it
        /// runs fetches on the inherited async helper.
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<TableViewer2DGridControl>, IToolWithSelectablePresenter
        {
            private string _description = string.Empty;
            private List<ColumnName> _columnNames = new();
            /// <summary>
            /// The list's order matters: the index of the current presenter in it is what ToXml
            /// saves as DisplayAs and FromXML restores.
            /// </summary>
            private List<IToolValueConverter> _valuePresenters = new(ToolValueConverterResourceDictionary.EnumValuePresenters(ValuePresenterMask.All));
            private TableViewer2DGridControl.DataRow[] _rows;
            /// <summary>
            /// Rectangle of visible columns (X, Width) and rows (Y, Height) relative to the grid;
            /// an empty rectangle makes Initialise allocate no blocks.
            /// </summary>
            private Int32Rect _visible2DRange;
            private IToolValueConverter _currentValuePresenter;
            /// <summary>
            /// Guards _blocks so that Initialise, Reset and GetValues, which run on worker threads,
            /// never see a half-built or half-released block array.
            /// </summary>
            private object _blocksLock = new object();
            /// <summary>
            /// Set by UpdateFetchables and OnHibernate so that a running GetValues stops between
            /// blocks; UpdateFetchables clears it again once Initialise has finished.
            /// </summary>
            private bool _cancelUpdate = false;
            /// <summary>
            /// Null means not initialised (see IsInitialised). Single slots become null when the
            /// controller resets that block, and GetValues skips them.
            /// </summary>
            private IParamBlock[] _blocks;

            /// <summary>
            /// The address limit is read from the factory once at construction; the first presenter
            /// in the list is the default until FromXML restores a saved choice.
            /// </summary>
            internal MyTool(TableViewer2DGridControl control, MyFactory factory, ref Guid id)
                   : base(control, factory, factory.CreateRefName(id))
            {
                this.MaxAddress = factory.MaxAddress;
                this.CurrentValuePresenter = this.ValuePresenters.ElementAt(0);
            }
            #region Data Accessors
            public int MaxAddress { get; }
            public int StartAddress { get; private set; }
            public int NumColumns { get; private set; }
            public int NumRows { get; private set; }
            /// <summary>
            /// Setting a different description also rebuilds the window title.
            /// </summary>
            public string Description
            {
                get
                {
                    return _description;
                }
                private set
                {
                    if (_description != value)
                    {
                        _description = value;
                        NotifyPropertyChanged(_keyDescription);
                        UpdateTitle();
                    }
                }
            }
            /// <summary>
            /// arry of DataRow. rows and columns are created according to the parameters
            /// </summary>
            public TableViewer2DGridControl.DataRow[] Rows
            {
                get
                {
                    return _rows;
                }
                // Only a new array reference raises the notification; changing elements inside the
                // existing array does not.
                set
                {
                    if(_rows!=value)
                    {
                        _rows = value;
                        NotifyPropertyChanged(nameof(Rows));
                    }
                }
            }
            /// <summary>
            /// columns (degrees) only if 2D
            /// </summary>
            public IList<ColumnName> ColumnNames
            {
                get
                {
                    return _columnNames;
                }
            }
            /// <summary>
            /// the numbers of visible columns and rows
            /// </summary>
            public Int32Rect Visible2DRange { 
                get { 
                    return _visible2DRange; 
                } 
                // No change notification is raised here; Initialise reads the value and
                // UpdateOnlyVisible compares against it to decide whether blocks must be rebuilt.
                set
                {
                    if (_visible2DRange == value)
                    {
                        return;
                    }
                    _visible2DRange = value;
                }
            }


            /// <summary>
            /// Row i starts at StartAddress + i * NumColumns, so the table is laid out row by row.
            /// For example, start 100 with 10 columns puts row 2 at 120..129. Column names are only
            /// ever extended, so names for higher columns survive when the grid is narrowed.
            /// </summary>
            private void InitRowsAndColumns()
            {
                Rows = new TableViewer2DGridControl.DataRow[this.NumRows];
                for (int index = 0; index < this.NumRows; index++)
                {
                    Rows[index] = new TableViewer2DGridControl.DataRow(this.StartAddress + index * this.NumColumns, this.NumColumns);
                }
                this.UpdateTitle();

                this.ExpandColumnNames(this.NumColumns);
            }
            private void UpdateTitle()
            {
                // Without a description the default VR or table grid caption is used. The result
                // has the form "caption @ 100 (5 x 10)", that is start address, rows, then
                // columns.
                string subtitle = string.IsNullOrWhiteSpace(this.Description) ? ((_control._myFactory.IsVR) ? Localizable.StrVRGridView : Localizable.StrTableGridView) : this.Description.Trim();
                this.Title = subtitle + string.Format(" @ {0} ({1} x {2})", this.StartAddress, this.NumRows, this.NumColumns);
            }
            private void ExpandColumnNames(int count)
            {
                // Adds empty names from the current count up to count - 1 and never removes any; a
                // smaller count does nothing.
                for (int i = _columnNames.Count; i < count; i++)
                {
                    _columnNames.Add(new ColumnName());
                }
            }
            #endregion
            #region Data Presentation
            public IEnumerable<IToolValueConverter> ValuePresenters
            {
                get
                {
                    return this._valuePresenters;
                }
            }

            public IToolValueConverter CurrentValuePresenter
            {
                get
                {
                    return _currentValuePresenter;
                }
                set
                {
                    // A reference change refreshes all existing rows so the cells show values in
                    // the new format at once.
                    if (object.ReferenceEquals(_currentValuePresenter, value) == false)
                    {
                        _currentValuePresenter = value;
                        NotifyPropertyChanged(nameof(CurrentValuePresenter));
                        // update visible rows
                        if (Rows != null)
                        {
                            foreach (var r in Rows)
                            {
                                r.UpdatePresentedValues();
                            }
                        }
                    }
                }
            }

            #endregion
            /// <summary>
            /// The handler is removed before it is added so that repeated wake-ups never register
            /// it twice; then the blocks are rebuilt with all cells marked as fetching.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettingsPropertyChanged;
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged += SharedLibSettingsPropertyChanged;
                UpdateFetchables(true);
            }
            protected override void OnHibernate()
            {
                SharedLib_SettingsProxy.SharedLibSettingsInstance.PropertyChanged -= SharedLibSettingsPropertyChanged;

                // The cancel flag is raised first so that a GetValues already inside the loop
                // stops, then the blocks are released on a worker thread with a timeout context. A
                // cancellation while releasing is swallowed so that the base hibernation still
                // runs.
                _cancelUpdate = true;
                try
                {
                    CancelableOperation.ExecuteInThread((TimeoutCommunicationsContext oc) =>
                    {
                        Reset(oc);
                    }, new TimeoutCommunicationsContext(10000), 1000);
                }
                catch (Exception e) when (e.IsCancel())
                {
                    // intentionally left empty.
                }
                base.OnHibernate();
            }
            protected override bool ToXml(XElement xeContent, bool userSettings)
            {
                // Both branches below report the content as modified, so this method returns true
                // whatever the base returned.
                bool bModified = base.ToXml(xeContent, userSettings);
                if (userSettings == false)
                {
                    // Layout settings go only into the non-user part; the presenter index is
                    // written in both parts.
                    xeContent.Add(new XAttribute(_keyStartAddress, StartAddress),
                                  new XAttribute(_keyNumRows, NumRows),
                                  new XAttribute(_keyNumColumns, NumColumns),
                                  new XAttribute("DisplayAs", _valuePresenters.IndexOf(CurrentValuePresenter)));
                    // The ColumnNames element is created lazily, so a grid without any named
                    // column writes no element. Each name carries its index, so gaps are kept:
                    // names at columns 0 and 7 come back at 0 and 7.
                    XElement xeColumns = null;
                    for (int index = 0, c = _columnNames.Count; index < c; index++)
                    {
                        string colName = _columnNames[index].Name;
                        if (!string.IsNullOrWhiteSpace(colName))
                        {
                            if (xeColumns == null)
                            {
                                xeColumns = new XElement(_keyColumnNames);
                                xeContent.Add(xeColumns);
                            }
                            xeColumns.Add(new XElement(_keyColumnName, new XAttribute(_keyIndex, index), new XAttribute(_keyName, colName)));
                        }
                    }
                    bModified = true;
                }
                else
                {
                    xeContent.Add(new XAttribute("DisplayAs", _valuePresenters.IndexOf(CurrentValuePresenter)));
                    bModified = true;
                }
                return bModified;
            }
            protected override void FromXML(XElement xeToolContent, bool userSettings)
            {
                base.FromXML(xeToolContent, userSettings);
                if (userSettings == false)
                {
                    // The refresh rate comes from the application settings, not from the saved
                    // content.
                    PeriodicUpdateRateMS = Properties.Settings.Default.TableViewerRefresh;

                    // The start address is clamped to 0..MaxAddress and rows and columns to at
                    // least 1. For example, a saved start of -5 loads as 0, and a missing NumRows
                    // loads as 1.
                    this.StartAddress = Math.Min(Math.Max(xeToolContent.GetAttributeValueOrDefault(_keyStartAddress, 0), 0), this.MaxAddress);
                    this.NumRows = Math.Max(xeToolContent.GetAttributeValueOrDefault(_keyNumRows, 1), 1);
                    this.NumColumns = Math.Max(xeToolContent.GetAttributeValueOrDefault(_keyNumColumns, 1), 1);
                    this.Description = xeToolContent.GetAttributeValueOrDefault(_keyDescription, string.Empty);
                    // The visible range is emptied, so no blocks are allocated until the next
                    // scroll calculation in UpdateOnlyVisible supplies a real range.
                    this.Visible2DRange = new Int32Rect();
                    this.InitRowsAndColumns();

                    var xeColumns = xeToolContent.Element(_keyColumnNames);
                    if (xeColumns != null)
                    {
                        var xeAll = xeColumns.Elements(_keyColumnName);
                        if (xeAll != null && xeAll.Any())
                        {
                            // The list is grown to the highest saved index + 1 first, so assigning
                            // by index cannot go out of range. For example, indices 0 and 7 give 8
                            // names. Entries with a missing or negative index are skipped.
                            this.ExpandColumnNames(xeAll.Max(xeColumn => xeColumn.GetAttributeValueOrDefault(_keyIndex, -1)) + 1);
                            var list = this._columnNames;
                            foreach (var xeColumn in xeAll)
                            {
                                int index = xeColumn.GetAttributeValueOrDefault(_keyIndex, -1);
                                if (index >= 0)
                                {
                                    string colName = xeColumn.GetAttributeValueOrDefault(_keyName, string.Empty);
                                    if (!string.IsNullOrWhiteSpace(colName))
                                    {
                                        list[index].Name = colName;
                                    }
                                }
                            }
                        }
                    }
                    // The columns are rebuilt only after the names are filled, because each column
                    // takes its header object from ColumnNames.
                    _control.CreateColumns();
                }
                else
                {
                    // The saved presenter index is clamped into the list, so a stale or corrupt
                    // value still selects a valid presenter.
                    int index = Math.Min(Math.Max(xeToolContent.GetAttributeValueOrDefault("DisplayAs", 0), 0), this._valuePresenters.Count - 1);
                    this.CurrentValuePresenter = this._valuePresenters[index];
                }
            }
            private void SharedLibSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only these three number-format settings trigger a full re-fetch, which marks all
                // cells as fetching and re-reads every block.
                if (e.PropertyName == "FloatsInNeutralLocale" ||
                    e.PropertyName == "WithoutTrailingZeros" ||
                    e.PropertyName == "NumDigits" )
                {
                    this.AsyncUpdate(true);
                }

            }

            #region Data Communications

            //--> main function regularly called by thread-pool task
            /// <summary>
            /// fetches values (and sets value-change) in the thread-pool thread-context
            /// </summary>
            /// <param name="fullUpdate"></param>
            public override void AsyncUpdate(bool fullUpdate)
            {
                // Queues the fetch on the async helper rather than running it here. A full update
                // passes 0 and a partial one -1 as the second argument.
                this.AsyncHelper.AddAction(context =>
                {
                    GetValues(fullUpdate, context);
                }, fullUpdate ? 0 : -1);
            }
            //--> main function
            public void Initialise(ICommunicationsContext context)
            {
                // The whole rebuild holds the block lock: it releases the old blocks, checks that
                // the param-block handler is ready, builds address strings for the visible
                // rectangle, splits them into blocks of at most MaxParams and allocates each one.
                lock (_blocksLock)
                {

                    IController pc = _control.Tool.Controller;
                    try
                    {
                        this.Reset(context);

                        IParamBlockHandler paramBlockHandler = pc.ParamBlockHandler;
                        int maxParams = paramBlockHandler.MaxParams;
                        // A handler that is not initialised or allows zero parameters is treated
                        // as an allocation failure; the catch below logs it and resets.
                        if (paramBlockHandler.NotInitialised || maxParams == 0)
                        {
                            throw new ApplicationException(Localizable.ErrFailedToAllocateResources);
                        }

                        Int32Rect vvr = this._visible2DRange;
                        int numCols = vvr.Width;
                        int numRows = vvr.Height;

                        // A visible range larger than the grid is ignored and leaves no blocks;
                        // the old ones were already released above.
                        if (numCols > this.NumColumns || numRows > this.NumRows)
                        {
                            return;
                        }
                        int count = numCols * numRows;
                        if (count <= 0)
                        {
                            return;
                        }

                        string[] items = new string[count];
                        // Address of the top-left visible cell. For example, start 100, 10 columns
                        // and a visible rectangle at X 2, Y 3 gives 100 + 30 + 2 = 132. With width
                        // 4 and height 2 the items are 132..135 and 142..145.
                        int startRow = StartAddress + vvr.Y * NumColumns + vvr.X;
                        for (int row = 0, pos = 0; row < vvr.Height; row++)
                        {
                            int r0 = startRow + row * this.NumColumns;
                            for (int col = 0; col < vvr.Width; col++)
                            {
                                int idx = r0 + col;
                                // The address text is also the alias by which OnParamUpdated and
                                // ChangeEntry find the cell later, so it must stay a plain
                                // integer.
                                items[pos++] = (idx.ToString());
                            }
                        }

                        // Split into ceil(count / maxParams) blocks, the last holding the
                        // remainder. For example, 8 items with maxParams 3 give 3 blocks of 3, 3
                        // and 2. When count divides evenly, rest is 0 but the size test never
                        // picks it, because the last block then has exactly maxParams items.
                        int rest = items.Length % maxParams;
                        int cntBlocks = (count + maxParams - 1) / maxParams; // round to next bigger integral number
                        this._blocks = new IParamBlock[cntBlocks];
                        var blockType = _control._myFactory.IsVR ? BlockType_t.VR : BlockType_t.TABLE;
                        // The loop stops early on cancellation, leaving the later slots null;
                        // GetValues and Reset tolerate null slots.
                        for (int i = 0; i < cntBlocks && context.Cancel == false; i++)
                        {
                            int prms = ((items.Length - i * maxParams) < maxParams) ? rest : maxParams;
                            string[] newBlkItems = new string[prms];
                            Array.Copy(items, i * maxParams, newBlkItems, 0, prms);
                            try
                            {
                                ItemsList_t blk = new(blockType, newBlkItems);

                                var block = _blocks[i] = paramBlockHandler.AllocateBlock(blk, context);
                                // Handlers are attached before the first full read, so the values
                                // from that read already reach the cells.
                                block.ParamUpdated += OnParamUpdated;
                                block.BlockReset += OnParamBlockReset;
                                block.UpdateValues(true, context);
                            }
                            catch (Exception e)
                            {
                                Logger.LogMessage(LogMessageType.Error, e.Message, e);
                                SetEntriesFailed(newBlkItems);
                            }
                        }
                    }
                    catch (ApplicationException e)
                    {
                        Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        this.Reset(context);
                    }
                }
            }
            /// <summary>
            /// Releases every block under the lock, skipping null slots and stopping when
            /// cancelled. The finally block clears the array even when a release throws, so the
            /// tool always ends up uninitialised.
            /// </summary>
            public void Reset(ICommunicationsContext context)
            {
                lock (_blocksLock)
                {
                    if (IsInitialised)
                    {
                        try
                        {
                            foreach (var b in _blocks)
                            {
                                if (context.Cancel)
                                {
                                    break;
                                }
                                b?.ReleaseBlock(context);
                            }
                        }
                        catch (ApplicationException e)
                        {
                            Logger.LogMessage(LogMessageType.Error, e.Message, e);
                        }
                        finally
                        {
                            _blocks = null;
                        }
                    }
                }
            }

            public bool IsInitialised
            {
                get
                {
                    return _blocks != null;
                }
            }
            /// <summary>
            /// Updates each block in order under the lock. With allValues every cell is first
            /// marked as fetching, and each block is asked for all its values instead of only the
            /// changed ones.
            /// </summary>
            public void GetValues(bool allValues, ICommunicationsContext context)
            {
                lock (_blocksLock)
                {
                    if (IsInitialised)
                    {
                        if (allValues)
                        {
                            // set all values to fetched state at once for gui
                            this.SetAllValuesFetching();
                        }
                        foreach (var block in _blocks)
                        {
                            // Checked before each block, so a rebuild queued through
                            // UpdateFetchables or a hibernation stops the loop between blocks.
                            if (_cancelUpdate || context.Cancel)
                            {
                                return;
                            }
                            // block can be null due to cancel or reset
                            if (block != null)
                            {
                                try
                                {
                                    block.UpdateValues(allValues, context);
                                }
                                catch (ApplicationException e)
                                {
                                    // A failing block marks only its own cells as failed, and the
                                    // other blocks are still updated.
                                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                                    SetEntriesFailed(block.Aliases);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The addresses are the alias strings built in Initialise; a null list is ignored.
            /// </summary>
            private void SetEntriesFailed(IEnumerable<string> addresses)
            {
                if (addresses != null)
                {
                    foreach (string sAddress in addresses)
                    {
                        this.ChangeEntry(sAddress, e => e.State = ToolValueState.Failed);
                    }
                }
            }

            /// <summary>
            /// Only parameters flagged as changed are pushed to the grid. The controller's value
            /// text is converted to double before it is stored in the entry.
            /// </summary>
            private void OnParamUpdated(IParamBlock block, ParamInfo param)
            {
                if (param != null && param.Changed)
                {
                    this.ChangeEntry(param.Alias, e => e.SetValueFromController(CommunicationsLibrary.Command.FromStringFromControllerToDouble(param.Value)));
                }
            }

            /// <summary>
            /// Maps an address string to row and column. For example, with start 100 and 10
            /// columns, "132" gives flat position 32, so row 3 and column 2. Addresses outside the
            /// grid are ignored. The string must parse as an integer, or the parse throws.
            /// </summary>
            private void ChangeEntry(string sAddress, Action<TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow>> action)
            {
                // determine position in grid.
                // note: 2D table is stored interleaved 
                int flatPos = int.Parse(sAddress) - this.StartAddress;
                if (flatPos >= 0 && flatPos < this.NumRows * this.NumColumns)
                {
                    int r = flatPos / NumColumns;
                    int c = flatPos % NumColumns;
                    action(Rows[r][c]);
                }
            }
            private void OnParamBlockReset(IParamBlock block)
            {
                // The array is read once into a local; the handlers are detached and the slot is
                // nulled so that later GetValues and Reset calls skip this block.
                IParamBlock[] blks = _blocks;
                block.BlockReset -= OnParamBlockReset;
                block.ParamUpdated -= OnParamUpdated;
                if (blks != null)
                {
                    int index = Array.IndexOf(blks, block);
                    if (index >= 0)
                    {
                        blks[index] = null;
                    }
                }
            }
            #endregion
            #region Gui Actions
            /// <summary>
            /// Opens the range dialog. A result that is not a 2D grid is ignored, and a new
            /// description is applied at once. A change of start, rows or columns is queued:
            /// release the blocks, apply the range, rebuild the rows, and then, on the UI thread,
            /// rebuild the columns and save the layout.
            /// </summary>
            internal void EditRange(FrameworkElement sender, TableRangeEditDlg.DefaultSelectedValue selectValue = TableRangeEditDlg.DefaultSelectedValue.None)
            {
                IMainWindow mainWin = MPSingletons.MainWindow;
                TableRangeEditDlg dlg = new(this.MaxAddress, _control._myFactory.IsVR, true, this.StartAddress, this.NumRows, this.NumColumns, this.Description, selectValue);
                bool? result = mainWin.ShowChildDialog(sender, dlg, true, Themes.WindowLocation.CenterParent);
                if (result.GetValueOrDefault())
                {
                    // update ranges
                    var newRange = dlg.MyRange;
                    if( newRange.Is2DGrid == false)
                    {
                        return;
                    }
                    if (this.Description != newRange.Description)
                    {
                        this.Description = newRange.Description;
                    }
                    if (this.StartAddress != newRange.StartAddress ||
                        this.NumRows != newRange.NumRows ||
                        this.NumColumns != newRange.NumColumns)
                    {
                        AsyncHelper.AddAction((context) =>
                        {
                            Reset(context);
                            this.StartAddress = newRange.StartAddress;
                            this.NumRows = newRange.NumRows;
                            this.NumColumns = newRange.NumColumns;
                            this.Description = newRange.Description;
                            this.Visible2DRange = new Int32Rect();
                            this.InitRowsAndColumns();

                            UIExtensions.ExecuteInUIContext(this._control, () =>
                            {
                                this._control.CreateColumns();
                                Serialize();
                            });
                        });
                    }
                }
            }
            /// <summary>
            /// Marks every cell of the grid, not only the visible ones, as fetching.
            /// </summary>
            private void SetAllValuesFetching()
            {
                for (int r = 0; r < NumRows; r++)
                {
                    for (int c = 0; c < NumColumns; c++)
                    {
                        Rows[r][c].State = ToolValueState.Fetching;
                    }
                }
            }
            /// <summary>
            /// Raising the cancel flag before queuing stops a GetValues that is already running, so
            /// the rebuild does not wait for a full pass. The queued action rebuilds the blocks for
            /// the current visible range and only then lowers the flag again.
            /// </summary>
            internal void UpdateFetchables(bool setToFetching)
            {
                this._cancelUpdate = true;
                this.AsyncHelper.AddAction((context) =>
                {
                    if (setToFetching)
                    {
                        this.SetAllValuesFetching();
                    }
                    this.Initialise(context);
                    _cancelUpdate = false;
                }, 0);
            }

            /// <summary>
            /// VR entries are dumped one by one in selection order. Table entries are sorted by
            /// address, limited to 0..MaxAddress and grouped into contiguous runs, each dumped with
            /// its slice of the values. For example, addresses 3, 4, 5 and 9 give runs (3, 3) and
            /// (9, 1), read from values offset 0 and then 3.
            /// </summary>
            public void CopyAsBasic(bool isVR, TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow>[] entries)
            {
                try
                {
                    StringBuilder sb = new();
                    if (isVR)
                    {
                        // VR
                        for (int i = 0; i < entries.Length; i++)
                        {
                            VRDump.DumpVariable(l => sb.AppendLine(l), entries[i].Address, entries[i].Value);
                        }
                    }
                    else
                    {
                        // table
                        // ordered by address
                        List<TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow>> olEntries = entries
                            .OrderBy(x => x.Address)
                            .Where((TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow> entry) => entry.Address >= 0 && entry.Address <= this.MaxAddress)
                            .ToList();
                        var ranges = TableViewerControl.GetRanges(olEntries.Select(e => e.Address).ToArray());

                        int olIndex = 0;
                        var values = olEntries.Select(x => x.Value).ToArray();
                        foreach (var range in ranges)
                        {
                            // The line length comes from the controller's program limits; olIndex
                            // moves by the run length so that every run reads its own values.
                            TABLEDump.DumpTableValues(l => sb.AppendLine(l), range.Item1, values, olIndex, range.Item2, base.Controller.StaticData.Programs.MaxCharsPerLine, 16);
                            olIndex += range.Item2;
                        }
                    }
                    ClipboardHelper.SafeSetText(sb.ToString());
                }
                catch (ApplicationException e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message, e);
                }
            }
            /// <summary>
            /// Groups the in-range addresses into contiguous runs so that each run needs a single
            /// protect command. A run (start, length) covers start..start + length - 1; for
            /// example, (3, 3) sets 3..5.
            /// </summary>
            public void SetRangeProtectedLevel(TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow>[] entries, bool isProtected)
            {
                this.AsyncHelper.AddAction((context) =>
                {
                    // get coniguous blocks to min count commands
                    foreach (var range in TableViewerControl.GetRanges(entries.Where((entry) => entry.Address >= 0 && entry.Address <= this.MaxAddress).OrderBy(x => x.Address).Select(e => e.Address).ToArray()))
                    {

                        TABLE_PROTECT.ExecuteSet(this.Controller?.CommandQueue, range.Item1, range.Item1 + range.Item2 - 1, isProtected, context);
                    }
                });
            }
            #endregion
        }

        /// <summary>
        /// converter to get item status (Selected) from multi bindins to DataGrid.SelectedItems,DataGriid.Items
        /// </summary>
        internal class SelectedItemConverter : IMultiValueConverter
        {
            /// <summary>
            /// values[0] is expected to be the selected items and values[1] the item being tested;
            /// if values[0] is not an enumerable of objects the result is false.
            /// </summary>
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var ret = false;

                if (values[0] is IEnumerable<object> selectedItems) 
                {
                    ret = selectedItems.Contains(values[1]);
                }
                return ret;
            }
            /// <summary>
            /// Returns null, so only the one-way direction is supported.
            /// </summary>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
        #region MyFactory
        /// <summary>
        /// parameterized factory for vr/variable and table 2D grid views
        /// create an instance by specifiying if the grid should show variables or table entries
        /// </summary>
        public class MyFactory : ToolFactoryWithParam<TableViewer2DGridControl, Guid>
        {
            /// <summary>
            /// specifies if the factory is used for VR or Table numbers
            /// </summary>
            public bool IsVR { get; private set; }
            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="isVR">vr (or table) two dimensional grid control table</param>
            public MyFactory(bool isVR, ToolPositionSettings defaultPosition) : base(isVR ? "VR2DGridCtrl" : "TABLE2DGridCtrl", defaultPosition, ConnectionState.ConnSync, (Guid id) => { return new TableViewer2DGridControl(isVR, id); }, SharedLibrary.Functionalities.KnownFunctionalities.None)
            {
                this.IsVR = isVR;
            }
            /// <summary>
            /// Read from the controller's static memory data on every access; the count minus one
            /// is the highest valid address, so 1024 VRs give 1023.
            /// </summary>
            public int MaxAddress
            {
                get
                {
                    var stat = MPSingletons.Controller.StaticData.Memory;
                    return (int)((this.IsVR ? stat.MaxVRs : stat.MaxTableEntries) - 1);
                }
            }

            /// <summary>
            /// get or create the name of a saved content
            /// </summary>
            /// <param name="startAddress">address of the first entry</param>
            /// <param name="numRows">number of rows</param>
            /// <param name="numColumns">number of columns</param>
            /// <param name="description">description of the range</param>
            /// <returns>name of a registry content</returns>
            public string GetOrCreateRefName(int startAddress, int numRows, int numColumns, string description)
            {
                // Looks for saved content of this factory whose Tool element matches all four
                // values exactly. Missing attributes read as -1 or empty, so they never match a
                // valid request. If none is found, a new content name is created and seeded with a
                // Tool element that FromXML reads when the window opens.
                XmlRegistry reg = MPSingletons.MainWindow.XmlRegistry;
                string name = (from cn in reg.GetContentNames()
                               where this.IsSupported(cn)
                               let xeContent = reg.GetXmlContent(cn)
                               where xeContent != null
                               let xeTool = xeContent.Element("Tool")
                               where xeTool != null
                               let startAddress_ = xeTool.GetAttributeValueOrDefault(_keyStartAddress, -1)
                               where startAddress == startAddress_
                               let numRows_ = xeTool.GetAttributeValueOrDefault(_keyNumRows, -1)
                               where numRows == numRows_
                               let numColumns_ = xeTool.GetAttributeValueOrDefault(_keyNumColumns, -1)
                               where numColumns == numColumns_
                               let description_ = xeTool.GetAttributeValueOrDefault(_keyDescription, string.Empty)
                               where description == description_
                               select cn).FirstOrDefault();
                if (name == null)
                {
                    Guid id = Guid.NewGuid();
                    name = CreateRefName(id);
                    reg.GetXmlContent(name).Add(new XElement("Tool", new XAttribute(_keyStartAddress, startAddress), new XAttribute(_keyNumRows, numRows), new XAttribute(_keyNumColumns, numColumns), new XAttribute(_keyDescription, description)));
                }
                return name;
            }
        }
        #endregion
        /// <summary>
        /// Text column that right-aligns its cells and sets each cell's Tag to the row's entry for
        /// this column through the "[index]" indexer binding.
        /// </summary>
        private class TableViewer2DTextColumn : DataGridTextColumnEx
        {
            private TableViewer2DGridControl _control;
            private int _columnIndex;
            private Binding _bindingTag;
            public TableViewer2DTextColumn(TableViewer2DGridControl control, int columnIndex)
            {
                if (control == null)
                {
                    throw new ArgumentNullException(nameof(control));
                }

                this._control = control;
                this._columnIndex = columnIndex;
                // The binding is built once per column and shared by every cell it generates.
                this._bindingTag = new Binding($"[{columnIndex}]");
            }
            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                FrameworkElement fw = (FrameworkElement)base.GenerateElement(cell, dataItem);
                if (fw is System.Windows.Controls.TextBlock tb)
                {
                    tb.HorizontalAlignment = HorizontalAlignment.Stretch;
                    tb.VerticalAlignment = VerticalAlignment.Stretch;
                    tb.TextAlignment = TextAlignment.Right;
                }
                // The Tag binding is only set for real data rows, not for other items the grid may
                // present.
                if (cell.DataContext is TableViewer2DGridControl.DataRow)
                {
                    fw.SetBinding(FrameworkElement.TagProperty, _bindingTag);
                }
                return fw;
            }
        }

        #region Backing Fields
        /// <summary>
        /// backing store of properties
        /// </summary>
        private MyTool _tool;
        /// <summary>
        /// Decides everywhere whether this grid handles VRs or table entries: factory choice, block
        /// type, write commands, protection checks and copy format.
        /// </summary>
        private readonly MyFactory _myFactory;
        /// <summary>
        /// The entry that is being edited between OnBeginningEdit and OnCellEditEnding, or null.
        /// </summary>
        TableViewerControl.DataEntry<DataRow> _edited;
        /// <summary>
        /// Keeps the presenter items from being added to the context menu a second time when it
        /// loads again.
        /// </summary>
        bool _menuItemsInserted = false;
        /// <summary>
        /// Hash of the data grid's own scroll viewer, found lazily, used to ignore ScrollChanged
        /// events that bubble up from other scroll viewers.
        /// </summary>
        int? _dataGridScrollViewerHash = null;
        /// <summary>
        /// The last accepted scroll event; UpdateOnlyVisible reads its extents and offsets after
        /// the timer fires.
        /// </summary>
        ScrollChangedEventArgs _lastScrollArgs;
        /// <summary>
        /// One-shot debounce timer: each accepted scroll restarts it and its tick runs one
        /// visible-range update.
        /// </summary>
        DispatcherTimer _timer;

        #endregion
        #region constants
        /// <summary>
        /// These keys are shared by ToXml, FromXML and GetOrCreateRefName; changing one breaks
        /// matching and loading of saved content.
        /// </summary>
        const string _keyStartAddress = "StartAddress";
        const string _keyNumRows = "NumRows";
        const string _keyNumColumns = "NumColumns";
        const string _keyDescription = "Description";
        //
        const string _keyColumnNames = "ColumnNames";
        const string _keyColumnName = "ColumnName";
        const string _keyIndex = "Index";
        const string _keyName = "Name";
        #endregion

        /// standard properties for full blown tools
        public ITool Tool
        {
            get
            {
                return this._tool;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return this._tool.IsReadOnly;
            }
            // Forwards to the tool, and writes only when the value actually changes.
            internal set
            {
                if (this._tool.IsReadOnly != value)
                {
                    this._tool.IsReadOnly = value;
                }
            }
        }
        public IInputElement DefaultFocusedElement
        {
            get
            {
                return null;
            }
        }
        public string HelpKeyword => @"MotionPerfect/Table_Viewer";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="isVR">if true the the 2d grid is a vr 2d grid </param>
        public TableViewer2DGridControl(bool isVR, Guid id)
        {
            // The tool must exist before InitializeComponent and the lookups below, because the
            // value converters take it as their converter provider. Each value presenter's
            // shortcut is bound as an input binding with this control as command parameter.
            _myFactory = isVR ? FactoryVR : FactoryTABLE;
            _tool = new MyTool(this, _myFactory, ref id);
            this.InitializeComponent();

            if (this.TryFindResource("ValueForegroundConverter") is BackgroundForegroundConverter fc)
            {
                fc.ConverterProvider = this._tool;
            }
            if (this.TryFindResource("ValueBackgroundConverter") is BackgroundForegroundConverter bc)
            {
                bc.ConverterProvider = this._tool;
            }
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += _timer_Tick;
            // The handler is removed before it is added so that it is registered only once on the
            // controller.
            Tool.Controller.TableProtectChanged -= TableProtectChanged;
            Tool.Controller.TableProtectChanged += TableProtectChanged;
            foreach (var converter in _tool.ValuePresenters)
            {
                this.InputBindings.Add(new InputBinding(converter.ConverterCommand, converter.Shortcut) { CommandParameter = this });
            }
        }
        #region events from underlying model
        /// <summary>
        /// A row overlaps when it starts at or before e.End and ends at or after e.Start. For
        /// example, row 40..49 overlaps a change of 45..60, and RaiseIsReadOnlyChanged then narrows
        /// the update to entries 45..49.
        /// </summary>
        private void TableProtectChanged(object sender, TableProtectEventArgs e)
        {
            // get rows that overlapp the changed address range
            foreach (var r in _tool.Rows.Where(r => r.Address <= e.End && r.Address + r.NumEntries -1 >= e.Start))
            {
                r.RaiseIsReadOnlyChanged(e.Start, e.End);
            }
        }

        #endregion
        /// <summary>
        /// setuop th grid columns accoring to number of columns
        /// </summary>
        private void CreateColumns()
        {
            // Scrolls to the left edge first. If the column count is unchanged the columns are
            // kept and only the visible range is recomputed; otherwise every column is rebuilt.
            var columns = this.__dgTable.Columns;
            int numColumns = this._tool.NumColumns;
            var scrollViewer = __dgTable.FindVisualChildByType<ScrollViewer>(mustBeDirectChild: true);
            scrollViewer?.ScrollToLeftEnd();
            if (columns.Count == numColumns)
            {
                this.UpdateOnlyVisible();
                return;
            }
            this.__dgTable.Columns.Clear();

            if (numColumns > 0)
            {
                Style headerStyle = __dgTable.TryFindResource("_keyColumnHeaderStyle") as Style;
                Style elementStyle = __dgTable.TryFindResource("_keyElementStyleValue") as Style;
                Style editElementStyle = __dgTable.TryFindResource("_keyEditingElementStyleValue") as Style;
                __dgTable.TryFindResource("_keyFailedBrush");

                for (int index = 0; index < numColumns; index++)
                {
                    // Each cell binds both the entry's value and its state through one converter,
                    // so a state change such as fetching or failed also updates the display.
                    MultiBinding mbinding = new MultiBinding();
                    mbinding.Converter = new ValueAndStateConverter()
                    {
                        ConverterProvider = this._tool
                    };
                    mbinding.Bindings.Add(new Binding(string.Format("[{0}].Value", index)));
                    mbinding.Bindings.Add(new Binding(string.Format("[{0}].State", index)) { Mode = BindingMode.OneWay });
                    mbinding.ConverterParameter = typeof(double);

                    TableViewer2DTextColumn gridCol = new(this, index)
                    {
                        Header = this._tool.ColumnNames[index],
                        Width = (_tool.NumColumns >= 30) ? new DataGridLength(70) : new DataGridLength(1, DataGridLengthUnitType.Star),
                        Binding = mbinding,
                        HeaderStyle = headerStyle,
                        ElementStyle = elementStyle,
                        EditingElementStyle = editElementStyle,
                    };
                    columns.Add(gridCol);
                }
            }
        }

        /// <summary>
        /// Reuses or creates the saved content for this range and opens its window through the main
        /// window.
        /// </summary>
        public static IToolControl OpenTool(MyFactory factory, int startAddress, int numRows, int numColumns, string description)
        {
            return MPSingletons.MainWindow.OpenToolWindow(factory.GetOrCreateRefName(startAddress, numRows, numColumns, description), true);
        }

        #region gui events

        /// <summary>
        /// The edit is cancelled by default and allowed only at the end, once all checks pass: a
        /// valid column, a data row, an existing entry, and for tables an entry that is not
        /// read-only.
        /// </summary>
        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {


            // filter for only readable normal columns
            e.Cancel = true;
            int colIndex = this.__dgTable.Columns.IndexOf(e.Column);
            if (colIndex < 0 || colIndex >= this._tool.NumColumns)
            {
                return;
            }
            int index = colIndex;
            if (!(e.Row.DataContext is TableViewer2DGridControl.DataRow model))
            {
                return;
            }

            TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow> entry = model[index];
            if (entry == null)
            {
                return;
            }
            if ((_myFactory.IsVR == false) && (entry.IsReadOnly == true))
            {
                return;
            }

            // For a single selected table cell, protection is checked on a worker thread with a
            // timeout context; a protected address shows a warning and the edit stays cancelled.
            if (_myFactory.IsVR == false && __dgTable.SelectedCells.Count == 1)
            {
                bool bProtected = CancelableOperation.ExecuteWithResultInThread(
                        (TimeoutCommunicationsContext context) => { return !TableRangeHeap.Instance.CheckIfAvailable(entry.Address, 1); }, new TimeoutCommunicationsContext(10000), 1000);
                if (bProtected)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), Localizable.StrReadOnly, Localizable.StrSelectedTableAddressValueIsProtected_);
                    return;
                }
            }
            // Marks the entry as being edited and remembers it, so OnCellEditEnding can clear the
            // mark on commit and on cancel.
            entry.IsEdited = true;
            _edited = entry;
            e.Cancel = false;
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            TextBox textBox = DataGridTextColumnEx.TextBoxFromEditingElement(e.EditingElement);
            if (textBox == null)
            {
                return;
            }
            int colIndex = this.__dgTable.Columns.IndexOf(e.Column);
            if (colIndex < 0 || colIndex >= this._tool.NumColumns)
            {
                return;
            }
            int index = colIndex;


            if (!(e.Row.DataContext is TableViewer2DGridControl.DataRow model))
            {
                return;
            }

            TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow> entry = model[index];
            if (entry == null)
            {
                return;
            }

            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Committing the binding group first moves the typed text into entry.Value, which
                // is then written to this cell and all selected cells.
                if (textBox.BindingGroup != null)
                {
                    textBox.BindingGroup.CommitEdit();
                }

                if (entry != null)
                {
                    this.SetValueToThisAndSelected(entry.Address, entry.Value);
                }

            }

            // Runs on commit and on cancel, so the editing mark is always cleared.
            if (entry != null)
            {
                entry.IsEdited = false;
                _edited = null;
            }
        }
        private void SetValue_Click(object sender, RoutedEventArgs e)
        {
            // enter edit mode on selected cell
            __dgTable.BeginEdit();
        }

        /// <summary>
        /// Collects the edited address plus the addresses of all selected cells; Union removes
        /// duplicates. The write is queued on the async helper with 2 as second argument and runs
        /// as a cancelable operation with progress.
        /// </summary>
        private void SetValueToThisAndSelected(int address, double dValue)
        {
            // all selected cells and this
            var addresses = Enumerable.Repeat(address, 1)
                .Union(
                    __dgTable.SelectedCells
                    .Select(ci => new { ci, index = this.__dgTable.Columns.IndexOf(ci.Column) })
                    .Select(c => new { c, row = c.ci.Item as TableViewer2DGridControl.DataRow })
                    .Select((z) => new { z, entry = z.row != null ? z.row[z.c.index] : null })
                    .Where((z) => z.entry != null)
                    .Select(z => z.entry.Address)
                    )
                .ToList();
            this._tool.AsyncHelper.AddAction((context) =>
            {
                IController pc = this.Tool.Controller;
                if (pc == null)
                {
                    return;
                }

                CancelableOperation.ExecuteInThread((ICommunicationsContext oc) =>
                    {
                        var logger = CancelableOperation.Progress;

                        logger.LogMessage(Localizable.StrStoringValues);

                        logger.IsIndeterminate = false;
                        logger.Percentage = 0;
                        logger.IsVisible = true;
                        double h = 0;
                        // Each address is worth an equal share of the progress bar; for example, 4
                        // addresses advance it by 25 percent each.
                        double fraction = (100.0 / addresses.Count);

                        // VRs are written one command per address; the first failure logs an error
                        // and stops the remaining writes.
                        if (this._myFactory.IsVR)
                        {
                            // set vrs  only single entries
                            foreach (var prm in addresses)
                            {
                                InfoWithParam_t installedPathParam = new("VR", prm)
                                {
                                    value = Command.ToStringForController(dValue)
                                };
                                if (!SystemVariable.ExecuteSet(pc.CommandQueue, installedPathParam, context))
                                {
                                    logger.LogMessage(Localizable.ErrValueUpdate);
                                    Logger.LogMessage(LogMessageType.Error, Localizable.ErrValueUpdate + ": " + context.ErrorStringOrCancelReason());
                                    return;
                                }
                                logger.Percentage = (++h) * fraction;
                            }
                        }
                        else
                        {
                            // set table
                            var sorted = addresses.OrderBy(item => item).ToList();
                            // Sorted addresses that pass the protection check are grouped into
                            // runs keyed by start address. For example, 5, 6, 7 and 10 give {5: 3,
                            // 10: 1}: 5 opens a run, 6 and 7 extend it, and 10 stores (5, 3) and
                            // opens a new run. Protected addresses are logged and left out.
                            Dictionary<int, int> ranges = new();
                            int lastAddr = int.MinValue, startAddr = int.MinValue;
                            // count starts at -1 and lastAddr at int.MinValue, so the first
                            // available address always opens a new run instead of extending one.
                            int count = -1;
                            foreach (var prm in sorted)
                            {
                                if (TableRangeHeap.Instance.CheckIfAvailable(prm, 1) == true)
                                {
                                    if (lastAddr + 1 == prm)
                                    {
                                        count++;
                                    }
                                    else
                                    {
                                        // add range
                                        if (startAddr > int.MinValue)
                                        {
                                            ranges.Add(startAddr, count);
                                        }
                                        startAddr = prm;
                                        count = 1;
                                    }
                                    lastAddr = prm;
                                }
                                else
                                {
                                    Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrTableValueOnAddress_0_IsProtected_, prm));
                                }
                            }
                            // Stores the last open run, which the loop itself never adds.
                            if (startAddr > int.MinValue && count > 0)
                            {
                                ranges[startAddr] = count;
                            }
                            foreach (var prm in ranges)
                            {
                                // Each run is sent as one range command filled with the same
                                // value; progress advances by the run length.
                                double[] values = new double[prm.Value];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    values[i] = dValue;
                                }
                                RangeSet_t param = new RangeSet_t(prm.Key, values);
                                if (!TABLE.ExecuteSet(pc.CommandQueue, param, context))
                                {
                                    logger.LogMessage(Localizable.ErrValueUpdate);
                                    Logger.LogMessage(LogMessageType.Error, Localizable.ErrValueUpdate + ": " + context.ErrorStringOrCancelReason());
                                    return;
                                }
                                h += prm.Value;
                                logger.Percentage = h * fraction;
                            }
                        }
                        // Reads the changed values back so the grid shows what the controller now
                        // holds.
                        this._tool.GetValues(false, context);
                    }, context, 500);
            }, 2);
        }

        private void btnManualUpdate_Click(object sender, RoutedEventArgs e)
        {
            this._tool.UpdateFetchables(true);
        }

        private void btnPeriodicUpdate_Checked(object sender, RoutedEventArgs e)
        {
            this._tool.ActivatePeriodicUpdate();
        }

        private void btnPeriodicUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            this._tool.DeactivatePeriodicUpdate();
        }

        /// <summary>
        /// Opens another viewer for a newly chosen range. A 2D range opens or reuses a grid window,
        /// while any other range is added to the list viewer of the same kind; either way the new
        /// window takes over this one's read-only state.
        /// </summary>
        private void NewRange_Click(object sender, RoutedEventArgs e)
        {
            IMainWindow mainWin = MPSingletons.MainWindow;
            TableRangeEditDlg dlg = new(this._tool.MaxAddress, this._myFactory.IsVR, false, this._tool.StartAddress, this._tool.NumRows, this._tool.NumColumns, this._tool.Description);
            bool? result = mainWin.ShowChildDialog(sender as FrameworkElement, dlg, true, Themes.WindowLocation.CenterParent);
            if (result.GetValueOrDefault())
            {
                TableRangeEditDlg.IRange2D range = dlg.MyRange;

                if (range.Is2DGrid)
                {
                    // open the new one
                    var tool = OpenTool(this._myFactory, range.StartAddress, range.NumRows, range.NumColumns, range.Description) as TableViewer2DGridControl;
                    tool._tool.IsReadOnly = this._tool.IsReadOnly;
                }
                else
                {
                    var tool = mainWin.OpenToolWindow(this._myFactory.IsVR ? TableViewerControl.FactoryVR : TableViewerControl.FactoryTable, true) as TableViewerControl;
                    tool.AddRange(range);
                    tool.IsReadOnly = this.IsReadOnly;
                }
            }

        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            this._tool.EditRange(sender as FrameworkElement);
        }
        private void EditDescription_Click(object sender, RoutedEventArgs e)
        {
            this._tool.EditRange(sender as FrameworkElement, TableRangeEditDlg.DefaultSelectedValue.Description);
        }

        private void OnGridContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            if (this._menuItemsInserted == false)
            {
                this._menuItemsInserted = true;
                ContextMenu menu = sender as ContextMenu;
                ToolValueConverterResourceDictionary.InsertPresenterMenuItems(menu, this._tool, this.Resources);
            }
        }

        /// <summary>
        /// Ignores scroll events from any viewer but the grid's own and keeps the latest one. The
        /// restart of the debounce timer is posted at Background priority, and _noDefferredInit
        /// blocks further posts until that one has run.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // filter for only the one scroll viewer of the data grid
            if (e.OriginalSource is not FrameworkElement fe)
            {
                return;
            }
            if (_dataGridScrollViewerHash == null)
            {
                _dataGridScrollViewerHash = __dgTable.FindVisualChildByType<ScrollViewer>(mustBeDirectChild: false)?.GetHashCode();
            }
            if (fe.GetHashCode() != _dataGridScrollViewerHash)
            {
                return;
            }

            _lastScrollArgs = e;
            if (_noDefferredInit && _timer is DispatcherTimer)
            {
                _noDefferredInit = false;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    _noDefferredInit = true;
                    if (_timer.IsEnabled)
                    {
                        _timer.Stop();
                    }
                    _timer.Start();
                }));
            }
        }

        /// <summary>
        /// Stopping the timer makes it one-shot, so each burst of scrolling leads to a single
        /// visible-range update.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            UpdateOnlyVisible();
        }

        /// <summary>
        /// Converts scroll offsets into a rectangle of visible cells by scaling with rows per
        /// extent unit and columns per extent unit. For example, 50 rows in an extent of 1000 with
        /// offset 200 and viewport 300 gives rows 10..25, so Y 10 and height 16. Blocks are rebuilt
        /// only when the rectangle has changed.
        /// </summary>
        private void UpdateOnlyVisible()
        {
            double scrollViewerExtentHeight = _lastScrollArgs.ExtentHeight;
            double extentWidth = _lastScrollArgs.ExtentWidth;
            double scrollViewerVerticalOffset = _lastScrollArgs.VerticalOffset;
            double viewportHeight = _lastScrollArgs.ViewportHeight;
            double scrollViewerHorizontalOffset = _lastScrollArgs.HorizontalOffset;
            double viewportWidth = _lastScrollArgs.ViewportWidth;

            // take parent scrollviewer if any extent is 0
            if (_lastScrollArgs.ExtentHeight == 0.0 || _lastScrollArgs.ExtentWidth == 0.0)
            {
                var scrollViewer2 = _lastScrollArgs.Source as ScrollViewer;
                if (scrollViewer2 == null)
                {
                    return;
                }
                var parentScrollViewer = scrollViewer2.FindVisualParent<ScrollViewer>(int.MaxValue);
                if (parentScrollViewer == null || parentScrollViewer.ExtentHeight == 0.0 || parentScrollViewer.ExtentWidth == 0)
                {
                    return;
                }
                scrollViewerExtentHeight = parentScrollViewer.ExtentHeight;
                extentWidth = parentScrollViewer.ExtentWidth;
                scrollViewerVerticalOffset = parentScrollViewer.VerticalOffset;
                viewportHeight = parentScrollViewer.ViewportHeight;
                scrollViewerHorizontalOffset = parentScrollViewer.HorizontalOffset;
                viewportWidth = parentScrollViewer.ViewportWidth;
            }

            double dVisiblePercentRow = _tool.NumRows / scrollViewerExtentHeight;
            double dVisiblePercentCol = _tool.NumColumns / extentWidth;
            int rowStart = Math.Max((int)(scrollViewerVerticalOffset * dVisiblePercentRow), 0);
            int rowEnd = Math.Min((int)((scrollViewerVerticalOffset + viewportHeight) * dVisiblePercentRow), _tool.NumRows - 1);
            int rowCount = rowEnd - rowStart + 1;
            int colStart = Math.Max((int)(scrollViewerHorizontalOffset * dVisiblePercentCol), 0);
            int colEnd = Math.Min((int)((scrollViewerHorizontalOffset + viewportWidth) * dVisiblePercentCol), _tool.NumColumns - 1);
            int colCount = colEnd - colStart + 1;
            var vr2DRange = new Int32Rect(colStart, rowStart, colCount, rowCount);

            var old = _tool.Visible2DRange;
            if (vr2DRange != old)
            {
                _tool.Visible2DRange = vr2DRange;
                _tool.UpdateFetchables(false);
            }
        }
        //// replaces sperlate methodes from SelectedCells, currentCell
        private void __dgTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {

            // Keeps SelectedColumns and SelectedRows in step with the distinct columns and items
            // of the current cell selection. Each group join with DefaultIfEmpty and a null filter
            // yields the items present on one side only, and a notification is raised only when a
            // collection actually changed.
            bool mustRemove = (e.RemovedCells.Any());
            bool mustAdd = (e.AddedCells.Any());

            bool abortAndInternalRemove = false;
            bool abortAndInternalAdd = false;
            var distinctColumns = __dgTable.SelectedCells.Select(item => item.Column).Distinct();
            if (mustRemove)
            {
                var removedColumns = SelectedColumns
                    .GroupJoin(distinctColumns, oldSelectedColumn => oldSelectedColumn, newSelectedColumn => newSelectedColumn, (oldSelectedColumn, nsc) => new { oldSelectedColumn, nsc })
                    .SelectMany(c => c.nsc.DefaultIfEmpty(), (ci, c) => new { ci, c })
                    .Where(c => c.c == null)
                    .Select(c => c.ci.oldSelectedColumn)
                    .ToList();
                if (abortAndInternalRemove = removedColumns.Any())
                {
                    removedColumns.ForEach(item => this.SelectedColumns.Remove(item));
                }
            }
            if (mustAdd)
            {
                var addedColumns = distinctColumns
                    .GroupJoin(SelectedColumns, newSelectedColumn => newSelectedColumn, oldSelectedColumn => oldSelectedColumn, (newSelectedColumn, osc) => new { newSelectedColumn, osc })
                    .SelectMany(c => c.osc.DefaultIfEmpty(), (cn, c) => new { cn, c })
                    .Where(c => c.c == null)
                    .Select(c => c.cn.newSelectedColumn)
                    .ToList();
                addedColumns.ForEach(item => this.SelectedColumns.Add(item));
                abortAndInternalAdd |= addedColumns.Any();
            }
            if (abortAndInternalAdd || abortAndInternalRemove)
            {
                NotifyPropertyChanged(nameof(SelectedColumns));
            }
            abortAndInternalRemove = false;
            abortAndInternalAdd = false;
            var distinctRows = __dgTable.SelectedCells.Select(item => item.Item).Distinct();
            if (mustRemove)
            {
                var removedRows = SelectedRows
                    .GroupJoin(distinctRows, oldSelectedRow => oldSelectedRow, newSelectedRow => newSelectedRow, (oldSelectedRow, nsr) => new { oldSelectedRow, nsr })
                    .SelectMany(c => c.nsr.DefaultIfEmpty(), (de, c) => new { de, c })
                    .Where(c => c.c == null)
                    .Select(c => c.de.oldSelectedRow)
                    .ToList();
                if (abortAndInternalRemove = removedRows.Any())
                {
                    removedRows.ForEach(item => this.SelectedRows.Remove(item));
                }
            }
            if (mustAdd)
            {
                var addedRows = distinctRows
                    .GroupJoin(SelectedRows, newSelectedRow => newSelectedRow, oldSelectedRow => oldSelectedRow, (newSelectedRow, osr) => new { newSelectedRow, osr })
                    .SelectMany(c => c.osr.DefaultIfEmpty(), (de, c) => new { de, c })
                    .Where(c => c.c == null)
                    .Select(c => c.de.newSelectedRow)
                    .ToList();
                addedRows.ForEach(item => this.SelectedRows.Add(item));
                abortAndInternalAdd |= addedRows.Any();
            }
            if (abortAndInternalAdd || abortAndInternalRemove)
            {
                NotifyPropertyChanged(nameof(SelectedRows));
            }
        }

        #endregion
        #region Selection/Set Values to Cells
        /// <summary>
        /// get selected fields
        /// </summary>
        /// <returns></returns>
        private TableViewerControl.DataEntry<TableViewer2DGridControl.DataRow>[] GetSelectedDataEntries()
        {
            // Maps each selected cell of a data row to its entry by the column's display index;
            // other items are skipped.
            return __dgTable.SelectedCells.OfType<DataGridCellInfo>()
                         .Where(entry => entry.Item != null && entry.Item is TableViewer2DGridControl.DataRow)
                         .Select(entry => (entry.Item as TableViewer2DGridControl.DataRow)[entry.Column.DisplayIndex])
                         .ToArray();
        }
        #endregion
        #region Avalon Command Handling
        private void Cmd_TableProtect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var selectedDataEntries = GetSelectedDataEntries();
            if (selectedDataEntries != null && selectedDataEntries.Any())
            {
                // The command parameter chooses protect or unprotect; a missing or non-bool
                // parameter means false.
                this._tool.SetRangeProtectedLevel(selectedDataEntries, e.Parameter as bool? ?? false);
            }
        }
        private void Cmd_CopyAsBasic_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying is enabled whenever at least one cell is selected.
            e.CanExecute = __dgTable.SelectedCells.OfType<DataGridCellInfo>().Count() > 0;
        }
        private void Cmd_CopyAsBasic_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var selectedDataEntries = GetSelectedDataEntries();
            if (selectedDataEntries != null && selectedDataEntries.Any())
            {
                this._tool.CopyAsBasic(_myFactory.IsVR, selectedDataEntries);
            }
        }
        #endregion
        ObservableCollection<DataGridColumn> _selectedColumns = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<DataGridColumn> SelectedColumns 
        { 
            get { return _selectedColumns; } 
            set { _selectedColumns = value; } 
        }

        ObservableCollection<Object> _selectedRows = new ObservableCollection<object>();
        public ObservableCollection<Object> SelectedRows
        {
            get { return _selectedRows; }
            set { _selectedRows = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One shared converter instance for the XAML multi-bindings that test whether a row or
        /// column is selected.
        /// </summary>
        public static readonly IMultiValueConverter DataGridSelectedRowColumnConverter = new SelectedItemConverter();

        /// <summary>
        /// True while no deferred timer restart is pending; OnScrollChanged clears it when posting
        /// and the posted action sets it again.
        /// </summary>
        private bool _noDefferredInit = true;
    }
}
