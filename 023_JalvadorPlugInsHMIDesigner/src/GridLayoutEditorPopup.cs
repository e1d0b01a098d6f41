/*
 * A popup for editing a grid container's layout definition as a single text string. The property
 * value's text, or an empty string when the value is null, becomes both the original and the
 * editor's starting content. IsModified is re-evaluated when the editor reports a span or
 * parameter change. Applying stores the new text, with blank text stored as null.
 */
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

public partial class GridLayoutEditorPopup : EditorPopup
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
    private string _originalGridLayout;

    public GridLayoutEditorPopup(IHmiPropertyItemDescriptor pd)
    {
        _pd         = pd;
        DataContext = pd;

        SetDefaultLockedState(false, true);
        InitializeComponent();

        // Both sides start from the same string, so the popup begins unmodified.
        _originalGridLayout = __Editor.GridParameters = (pd.Value == null ? string.Empty : pd.Value.ToString());
        __Editor.PropertyChanged += OnDataChanged;
    }

    #endregion

    #region Event Dispatchers

    private void OnDataChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // Span changes also trigger a recheck, but only the parameter text decides whether the
            // data counts as modified.
            case nameof(GridDefinitionControl.RowSpan)     :
            case nameof(GridDefinitionControl.ColumnSpan)  :
            case nameof(GridDefinitionControl.GridParameters) :
                {
                    IsModified = IsDataModified;
                }
                break;

        }
    }

    #endregion
    #region Overrides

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
    /// Escape is ignored while edits are pending, the same as in the cell-location popup.
    /// </summary>
    protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
    {
        if (IsModified)
        {
            return;
        }

        base.OnEscapeOrCancelPressed(e);
    }

    private bool IsDataModified => _originalGridLayout != __Editor.GridParameters;

    public override void ApplyAndClose()
    {
        if (_originalGridLayout != __Editor.GridParameters)
        {
            var s = __Editor.GridParameters;
            // Blank or whitespace text clears the property to null instead of storing empty text.
            _pd.Value = string.IsNullOrWhiteSpace(s) ? null : s;
        }

        ForceClose(false);
    }

    #endregion
}
