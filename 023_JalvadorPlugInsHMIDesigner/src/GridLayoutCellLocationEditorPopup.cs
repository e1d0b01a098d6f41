/*
 * A popup for editing where a control sits in its parent's grid layout: its row, its column, and
 * optionally its row and column spans. The constructor reads the property's current value into
 * four unsigned numbers through ValueAdapter and loads them into the editor. When the parent's
 * layout text can be found, it also loads that text so the editor can show the grid. Every row,
 * column or span change re-evaluates IsModified against the original numbers. Enter or
 * ApplyAndClose writes the value back, rebuilt through the value type's own static FromString
 * method, but only if it differs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner;

public partial class GridLayoutCellLocationEditorPopup : EditorPopup
{
    public override string HelpKeyword
    {
        get { return "HMI/HMI_Content_Layout"; }
    }

    public override IInputElement FocusTarget
    {
        get { return FocusManager.GetFocusedElement(this); }
    }

    #region Construction, Initialization

    private IHmiPropertyItemDescriptor _pd;
    private uint _originalRow;
    private uint _originalColumn;
    private uint _originalRowSpan;
    private uint _originalColumnSpan;

    public GridLayoutCellLocationEditorPopup(IHmiPropertyItemDescriptor pd)
    {
        _pd         = pd;
        DataContext = pd;

        // Called before InitializeComponent, so the locked state is in place before the XAML
        // content is built.
        SetDefaultLockedState(false, true);
        InitializeComponent();

        _originalRow        = 0;
        _originalColumn     = 0;
        _originalRowSpan    = 0;
        _originalColumnSpan = 0;
        _valueAdapter.Initialize(pd.Type);
        // If the value is null or empty, all four originals are 0. A two-number value sets both
        // spans to 1. Malformed text throws out of the constructor.
        _valueAdapter.ReadFields(pd.Value, out _originalRow, out _originalColumn, out _originalRowSpan, out _originalColumnSpan);

        // Fallback grid parameters for the editor, used whenever the parent's layout text can't be
        // obtained.
        var s = ",,,,,,,,,;,,,,,,,,,";
        // Only do this if only a single instance is currently being edited
        if (_pd.HasSingleInstance) 
        {
            // The parent's layout is read only when exactly one instance is edited, because with
            // several selected controls there is no single parent to show.
            var ch = ((IMemberHost)_pd.PropertyHost).Host as ControlHost;
            if (ch != null)
            {
                object parent = ch.Parent;
                if (parent != null)
                {
                    if (parent is ControlHost)
                        parent = ((ContentHost)parent).Content;

                    // The layout is read by reflection, so any parent type that exposes a public
                    // instance property with this name works. Parents without it keep the
                    // fallback.
                    var pi = parent.GetType().GetProperty(HMIPropertyItemDescriptor.GridLayoutPropertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    if (pi != null)
                    {
                        var val = pi.GetValue(parent);
                        var layout = val == null ? null : val as string;
                        // A blank or whitespace layout string is ignored so the editor never gets
                        // an empty grid.
                        if (!string.IsNullOrWhiteSpace(layout))
                            s = layout;
                    }
                }
            }
        }

        __Editor.GridParameters = s;
        __Editor.Row            = (int)_originalRow;
        __Editor.Column         = (int)_originalColumn;
        // A stored span of 0, which comes from an empty value, is shown as 1 so the editor always
        // covers at least one cell.
        __Editor.RowSpan        = (int)(_originalRowSpan < 1 ? 1 : _originalRowSpan);
        __Editor.ColumnSpan     = (int)(_originalColumnSpan < 1 ? 1 : _originalColumnSpan);
        // Subscribed last, so the initial assignments above don't raise modification checks.
        __Editor.PropertyChanged += OnDataChanged;
    }

    #endregion

    #region Event Dispatchers

    private void OnDataChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(GridDefinitionControl.Row)        :
            case nameof(GridDefinitionControl.Column)     :
            case nameof(GridDefinitionControl.RowSpan)    :
            case nameof(GridDefinitionControl.ColumnSpan) :
                {
                    IsModified = IsDataModified;
                }
                break;

        }
    }

    #endregion
    #region Overrides

    /// <summary>
    /// Returns early while SuspendEnterEscapeOrCancel is set. Otherwise it applies, closes and
    /// marks the key handled so it doesn't route further.
    /// </summary>
    protected override void OnEnterPressed(KeyEventArgs e)
    {
        if (SuspendEnterEscapeOrCancel)
        {
            return;
        }

        _isClosedByKey = true;
        ApplyAndClose();
        e.Handled = true;
    }

    /// <summary>
    /// While there are unapplied changes, the base escape handling is skipped entirely, so Escape
    /// does nothing.
    /// </summary>
    protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
    {
        if (IsModified)
        {
            return;
        }

        base.OnEscapeOrCancelPressed(e);
    }

    /// <summary>
    /// The modified state covers all four numbers. For example, an original "2,3" compared with an
    /// editor at row 2, column 4 is modified.
    /// </summary>
    private bool IsDataModified => _originalRow != __Editor.Row || _originalColumn != __Editor.Column
                                                                || _originalRowSpan != __Editor.RowSpan
                                                                || _originalColumnSpan != __Editor.ColumnSpan;

    public override void ApplyAndClose()
    {
        if (IsDataModified)
        {
            // The editor's ints are cast back to uint for the adapter.
            _pd.Value = _valueAdapter.ConstructValue((uint)__Editor.Row, (uint)__Editor.Column, (uint)__Editor.RowSpan, (uint)__Editor.ColumnSpan);
        }

        // Closes whether or not anything was written.
        ForceClose(false);
    }

    #endregion

    #region Value Adapter

    /// <summary>
    /// Shared by every adapter instance. Values are split on commas only.
    /// </summary>
    private static char[] _sep = new[] { ',' };

    private class ValueAdapter
    {
        /// <summary>
        /// Looks up a public static FromString on the property's type. Only the first successful
        /// lookup is kept, and a type without that method throws.
        /// </summary>
        public void Initialize(Type t)
        {
            if (_miFromString == null)
            {
                _miFromString = t.GetMethod("FromString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                if (_miFromString == null)
                    throw new Exception("Wrong type data: " + t.FullName);
            }
        }

        public void ReadFields(object gridCellValue, out uint row, out uint column, out uint rowSpan, out uint columnSpan)
        {
            if (gridCellValue != null)
            {
                // Once a method is cached, this call leaves it unchanged.
                Initialize(gridCellValue.GetType());

                var s = gridCellValue.ToString();
                if (!string.IsNullOrEmpty(s))
                {
                    var parts = s.Split(_sep);
                    // Accepts "row,column" or "row,column,rowSpan,columnSpan". For example, "3,1"
                    // gives row 3, column 1 and spans 1,1, and "3,1,2,2" gives spans 2,2. Any
                    // other count of parts throws.
                    if (parts.Length != 2 && parts.Length != 4)
                        throw new ApplicationException("Invalid value - expecting 2 or 4 integers separated by comma");
                    // Because the numbers are parsed as uint, negative text such as "-1,0" fails
                    // here and throws.
                    if (!uint.TryParse(parts[0], out row))
                        throw new ApplicationException("Invalid value - unable to parse 1st value as row");
                    if (!uint.TryParse(parts[1], out column))
                        throw new ApplicationException("Invalid value - unable to parse 2nd value as column");
                    if (parts.Length == 4)
                    {
                        if (!uint.TryParse(parts[2], out rowSpan))
                            throw new ApplicationException("Invalid value - unable to parse 3rd value as row span");
                        if (!uint.TryParse(parts[3], out columnSpan))
                            throw new ApplicationException("Invalid value - unable to parse 4th value as column span");
                    }
                    else
                        rowSpan = columnSpan = 1;
                    return;
                }
            }
            row = column = rowSpan = columnSpan = 0;
            return;
        }

        /// <summary>
        /// This will construct value of correct type, given a grid cell values and typical FromString method
        /// </summary>
        public object ConstructValue(uint row, uint column, uint rowSpan, uint columnSpan)
        {
            string s = null;

            // Both spans 0 produce a null string, which is passed on to FromString. Both spans 1
            // produce the short two-number form, matching what ReadFields turns back into spans of
            // 1.
            if (rowSpan == 0 && columnSpan == 0)
                s = null;
            else if (rowSpan == 1 && columnSpan == 1)
                s = string.Format("{0},{1}".Fmt(row, column));
            else
                s = string.Format("{0},{1},{2},{3}".Fmt(row, column, rowSpan, columnSpan));

            // The target is null because FromString is static.
            return _miFromString.Invoke(null, new[] { s });
        }

        private System.Reflection.MethodInfo _miFromString;
    }

    private ValueAdapter _valueAdapter = new ValueAdapter();

    #endregion
}
