/*
 * Edits one property data binding in a popup: DataContext holds the PropertyDataBinding being
 * edited and Tag holds the IBindingHolder that receives the result. Enter runs ApplyAndClose. It
 * can first convert direct-edit text, then validates against the validator found through
 * ValidatorHelper. It then either writes the binding to the holder and closes, or keeps the popup
 * open with an error tooltip on the header. The editor's IsModified is mirrored onto the popup,
 * and Escape does nothing while it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Interaction logic for BindingPopup.xaml
  /// </summary>
  public partial class BindingPopup : EditorPopup
  {
    private IncompleteItemError _errorTooltipContent;

    public override string HelpKeyword
      => "HMI/Parameter_Binding";

    public override IInputElement FocusTarget
    {
      get
      {
        IInputElement focusTarget;
        // Focus is looked up first in the popup, then inside the editor, then through the editor's
        // default target, then in the header. It is null if none of these gives one.
        focusTarget = FocusManager.GetFocusedElement(this);
        if (focusTarget != null)
          return focusTarget;
        if (__BindingEditor != null && __BindingEditor.HasContent) {
          focusTarget = FocusManager.GetFocusedElement(__BindingEditor);
          if (focusTarget != null)
            return focusTarget;
          if (__BindingEditor is IDefaultFocusProvider defaultFocusProvider)
            return defaultFocusProvider.FocusTarget;
        }
        if (__content != null && __content.Header != null)
          return __content.Header.FocusTarget;
        return null;
      }
    }

    public BindingPopup()
    {
      base.SetDefaultLockedState(false, true);
      Title = Jalvador.SharedLibrary.Properties.Localizable.StrBindingEditor;
      InitializeComponent();
      // The editor's own ActualWidth feeds its MinWidth through a GrowOnlyConverter whose
      // StartValue is 100.0.
      __BindingEditor.SetBinding(MinWidthProperty, new Binding("ActualWidth") {
        Source = __BindingEditor,
        Converter = new GrowOnlyConverter() { StartValue = 100.0d }
      });
      __BindingEditor.IsModifiedChanged += (o, e) => IsModified = __BindingEditor.IsModified;
    }

    protected override void OnEnterPressed(KeyEventArgs e)
    {
      if (SuspendEnterEscapeOrCancel)
        return;
      // The key is marked handled even when ApplyAndClose keeps the popup open because validation
      // failed.
      _isClosedByKey = true;
      ApplyAndClose();
      e.Handled = true;
    }

    protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
    {
      if (IsModified)
        return;
      base.OnEscapeOrCancelPressed(e);
    }

    private void ShowErrorTooltipFor(string itemDescription)
    {
      // The tooltip content is created once and reused; only its ItemString changes per call.
      if (_errorTooltipContent is null)
        _errorTooltipContent = new IncompleteItemError(Localizable.StrIncompleteOrFaultyBinding);
      _errorTooltipContent.ItemString = itemDescription;
      __content.Header.ShowErrorToolTip(_errorTooltipContent);
    }

    public override void ApplyAndClose()
    {
      var bindingHolder = Tag as IBindingHolder;
      // Without a PropertyDataBinding there is nothing to apply, so the popup closes without
      // touching the holder.
      if (!(DataContext is PropertyDataBinding bind)) {
        ForceClose(false);
        return;
      }

      // In direct-edit mode the typed text must convert into the binding first. A failed
      // conversion keeps the popup open and shows the binding's validation errors.
      if (Settings.Default.DirectEdit && !__BindingEditor.ConvertTextToBinding(false)) {
        var error = bind.ValidationErrors();
        ShowErrorTooltipFor(error.ToMultiline());
        return;
      }

      // A binding with no MCSource clears the holder's binding instead of storing it, and skips
      // validation.
      if (bind.MCSource is null) {
        bindingHolder.Binding = null;
        ForceClose(false);
        return;
      }

      var validatorContext = ValidatorHelper.GetValidator(this);
      var namedContext = ValidatorHelper.GetControlNameContext(this);
      // The control name comes from the surrounding name context when one is found; otherwise null
      // is passed.
      bind.ValidateAgainst(validatorContext, namedContext?.Name);

      if (bind.IsValid) {
        bindingHolder.Binding = bind;
        ForceClose(false);
        return;
      }
      var errors = bind.ValidationErrors();
      ShowErrorTooltipFor(errors.ToMultiline());
    }

    private void BindingDelete_Click(object sender, RoutedEventArgs e)
    {
      if (!(sender is FrameworkElement))
        return;
      var bindingHolder = Tag as IBindingHolder;
      // Delete removes the binding outright unless direct-edit text is present. In that case it
      // only clears the text, so a second click then removes the binding.
      if (!Settings.Default.DirectEdit || string.IsNullOrWhiteSpace(__BindingEditor._viewDirect.Text)) {
        bindingHolder.Binding = null;
        DataContext = null;
        ForceClose(false);
        return;
      }

      __BindingEditor._viewDirect.Text = string.Empty;
    }

    private void OnModeChangedByUser(object sender, EventArgs e)
    {
      // Outside direct-edit mode a mode change is revalidated at once, and this is skipped when
      // there is no binding or validator. In direct-edit mode it only marks the popup modified and
      // leaves validation to ApplyAndClose.
      if (!Settings.Default.DirectEdit) {
        var bind = DataContext as PropertyDataBinding;
        if (bind is null)
          return;
        var validatorContext = ValidatorHelper.GetValidator(this);
        if (validatorContext is null)
          return;
        bind.ValidateAgainst(validatorContext, null);
      } else
        IsModified = true;
    }

    private void DirectEdit_Checked(object sender, RoutedEventArgs e)
    {
      // Writes Settings.Default to storage; this handler itself changes no setting.
      Settings.Default.Save();
    }
  }
}
