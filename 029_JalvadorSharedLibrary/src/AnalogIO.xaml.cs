/*
 * Code-behind for an analog I/O panel that drives inline editing of analogue output values through
 * a slider thumb and a text editor, and runs bank-level commands on line descriptions. Edits go
 * through the AnalogueOutputLine bound to each control: IsEdited marks an edit in progress,
 * EditValue holds the pending value, SetFromEditValue commits it, and Escape restores EditValue
 * from RawValue. Description commands take the AnalogueIOBankInfo from the sender's DataContext
 * and exchange names with the clipboard as a string array plus plain text. Renaming runs inside
 * the controller's remote-project-data-modified event lock reached through Context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for AnalogIO.xaml
  /// </summary>
  public partial class AnalogIO : UserControl
  {
    public AnalogIO()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Null when the DataContext is not an AnalogIOContext; the cut, paste, import and export
    /// handlers rely on it.
    /// </summary>
    public AnalogIOContext Context => this.DataContext as AnalogIOContext;

    private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
    {
      // Marks the line as being edited while the thumb is dragged; the completed handler clears
      // the flag and then commits EditValue.
      if (!(sender is Thumb thumb) || !(thumb.DataContext is AnalogueOutputLine dataContext))
        return;
      dataContext.IsEdited = true;
    }

    private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      if (!(sender is Thumb thumb) || !(thumb.DataContext is AnalogueOutputLine dataContext))
        return;
      dataContext.IsEdited = false;
      dataContext.SetFromEditValue();
    }

    private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
      // Needs the nearest Grid ancestor, its named popup and an output line as data context; if
      // any is missing, the popup is not repositioned.
      if (!(sender is Thumb thumb) || !(thumb.FindVisualParent<Grid>(int.MaxValue) is Grid visualParent1) || !(visualParent1.FindName("popup") is Popup popup) || !(thumb?.DataContext is AnalogueOutputLine))
        return;
      // Assigning two different placements in a row makes the popup recompute its position as the
      // thumb moves; it ends up centred.
      popup.Placement = PlacementMode.Absolute;
      popup.Placement = PlacementMode.Center;
    }

    private void Editor_KeyDown(object sender, KeyEventArgs e)
    {
      // Only Escape and Return are handled here; other keys reach the TextBox normally.
      if (!(sender is TextBox visualParent) || !(visualParent.DataContext is AnalogueOutputLine dataContext) || e.Key != Key.Escape && e.Key != Key.Return && e.Key != Key.Return)
        return;
      // Escape discards the typed value by resetting EditValue to the current RawValue, while
      // Return commits it.
      if (e.Key == Key.Escape)
        dataContext.EditValue = dataContext.RawValue;
      if (e.Key == Key.Return || e.Key == Key.Return)
        dataContext.SetFromEditValue();
      // Moving focus to the enclosing Slider ends editing; losing keyboard focus also fires
      // Editor_IsKeyboardFocusedChanged, which clears IsEdited and calls SetFromEditValue.
      e.Handled = true;
      visualParent.FindVisualParent<Slider>(int.MaxValue).Focus();
    }

    private void Editor_IsKeyboardFocusedChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      if (!(sender is TextBox tb) || !(tb.DataContext is AnalogueOutputLine dataContext))
        return;
      // IsEdited follows keyboard focus, so the line counts as edited exactly while the text box
      // has focus, and losing focus commits whatever is in EditValue.
      dataContext.IsEdited = tb.IsKeyboardFocused;
      if (tb.IsKeyboardFocused)
        return;
      dataContext.SetFromEditValue();
    }

    private void Slider_IsKeyboardFocusedChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      // Commits only when the slider loses focus, so keyboard changes made on the slider are
      // applied once focus moves away.
      if (!(sender is Slider slider) || !(slider.DataContext is AnalogueOutputLine dataContext) || slider.IsKeyboardFocused)
        return;
      dataContext.SetFromEditValue();
    }

    private void Slider_KeyDown(object sender, KeyEventArgs e)
    {
      if (!(sender is Slider slider) || !(slider.DataContext is AnalogueOutputLine dataContext))
        return;
      // Return moves focus into the template's editor TextBox with its text selected, so a value
      // can be typed straight away.
      if (e.Key == Key.Return)
      {
        if (!(slider.Template.FindName("editor", (FrameworkElement) slider) is TextBox textBox))
          return;
        textBox.SelectAll();
        textBox.Focus();
      }
      // Escape only matters mid-drag: it restores EditValue from RawValue and cancels the thumb
      // drag.
      if (e.Key != Key.Escape || !(slider.Template.FindName("PART_Track", (FrameworkElement) slider) is Track track) || !track.Thumb.IsDragging)
        return;
      dataContext.EditValue = dataContext.RawValue;
      track.Thumb.CancelDrag();
    }

    private void Cmd_CutDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      AnalogueIOBankInfo dataContext = (sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo;
      // Offered only for a bank with at least one line whose name is not blank; a bank whose names
      // are all empty or whitespace leaves it disabled.
      e.CanExecute = dataContext != null && dataContext.Lines.Any<AnalogueIOLine>((Func<AnalogueIOLine, bool>) (l => !string.IsNullOrWhiteSpace(l.IOLine.FriendlyName)));
      e.Handled = true;
    }

    private void Cmd_CutDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) => this.CopyDescriptionsToClipboard((sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo, true);

    private void Cmd_CopyDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      AnalogueIOBankInfo dataContext = (sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo;
      e.CanExecute = dataContext != null && dataContext.Lines.Any<AnalogueIOLine>((Func<AnalogueIOLine, bool>) (l => !string.IsNullOrWhiteSpace(l.IOLine.FriendlyName)));
      e.Handled = true;
    }

    private void Cmd_CopyDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) => this.CopyDescriptionsToClipboard((sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo, false);

    private void Cmd_PasteDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Paste needs a bank as context and a description set reported by
      // Commands.HasDescriptionSetInClipboard.
      e.CanExecute = (sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo != null && Commands.HasDescriptionSetInClipboard();
      e.Handled = true;
    }

    private void Cmd_PasteDescriptions_Execute(object sender, ExecutedRoutedEventArgs e) => this.PasteDescriptionsFromClipboard((sender as FrameworkElement)?.DataContext as AnalogueIOBankInfo);

    private void CopyDescriptionsToClipboard(AnalogueIOBankInfo bank, bool cut)
    {
      // Puts the names on the clipboard twice: as a string array under the DescriptionSet format,
      // and as plain text with one name per line, which PasteDescriptionsFromClipboard can also
      // parse.
      DataObject dataObj = new DataObject();
      dataObj.SetData("DescriptionSet", (object) bank.Lines.Select<AnalogueIOLine, string>((Func<AnalogueIOLine, string>) (line => line.IOLine.FriendlyName)).ToArray<string>());
      StringBuilder stringBuilder = new StringBuilder();
      foreach (AnalogueIOLine line in bank.Lines)
        stringBuilder.AppendLine(line.IOLine.FriendlyName);
      dataObj.SetText(stringBuilder.ToString());
      ClipboardHelper.SafeSetDataObject(dataObj);
      if (!cut)
        return;
      // For a cut, every name is cleared only after the clipboard is set, all within one
      // modified-event lock scope.
      using (this.Context.Controller.CreateRemoteProjectDataModifiedEventLock())
      {
        foreach (AnalogueIOLine line in bank.Lines)
          line.IOLine.FriendlyName = string.Empty;
      }
    }

    private void PasteDescriptions(AnalogueIOBankInfo bank, string[] lineNames)
    {
      using (this.Context.Controller.CreateRemoteProjectDataModifiedEventLock())
      {
        for (int index = 0; index < Math.Min(lineNames.Length, bank.Lines.Length); ++index)
          bank.Lines[index].IOLine.FriendlyName = lineNames[index];
      }
    }

    private void PasteDescriptionsFromClipboard(AnalogueIOBankInfo bank)
    {
      string[] lineNames;
      // Prefers the DescriptionSet array, falls back to text, and returns without changes when the
      // clipboard holds neither.
      if (Clipboard.ContainsData("DescriptionSet"))
      {
        lineNames = Clipboard.GetData("DescriptionSet") as string[];
      }
      else
      {
        if (!Clipboard.ContainsText())
          return;
        // Splits on LF and trims a trailing CR, so CRLF and LF text both parse. Text from the copy
        // above ends with a newline, so 8 names give 9 entries, the last one empty, which an
        // 8-line bank ignores.
        lineNames = ((IEnumerable<string>) Clipboard.GetText().Split(new char[1]
        {
          '\n'
        })).Select<string, string>((Func<string, string>) (ln => ln.TrimEnd(new char[1]
        {
          '\r'
        }))).ToArray<string>();
      }
      this.PasteDescriptions(bank, lineNames);
    }

    private void OnContextMenu_Click(object sender, MouseButtonEventArgs e)
    {
      // Opens the shared LinesContextMenu resource below the clicked element and gives it that
      // element's DataContext, so the menu's commands see the same bank.
      if (sender is FrameworkElement frameworkElement && this.TryFindResource((object) "LinesContextMenu") is ContextMenu resource)
      {
        resource.Placement = PlacementMode.Bottom;
        resource.PlacementTarget = (UIElement) frameworkElement;
        resource.DataContext = frameworkElement.DataContext;
        resource.IsOpen = true;
      }
      // The click is marked handled even when the resource is missing, so it does not keep
      // routing.
      e.Handled = true;
    }

    private void Cmd_ImportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Import and export are always available.
      e.CanExecute = true;
      e.Handled = true;
    }

    private void Cmd_ImportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // The lock scope spans the whole dialog, and the wizard receives the context's own bank
      // array rather than clones.
      using (this.Context.Controller.CreateRemoteProjectDataModifiedEventLock())
      {
        WizardDialog wizard = ImportNamesWizard.CreateWizard(this.Context.GetBanksArray());
        MPSingletons.MainWindow.ShowChildDialog(e.OriginalSource as FrameworkElement, wizard, true, WindowLocation.CenterParent);
      }
    }

    private void Cmd_ExportDescriptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      e.Handled = true;
    }

    private void Cmd_ExportDescriptions_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      // Export uses banks from CloneBanksArray rather than the live array, and runs outside any
      // modified-event lock.
      WizardDialog wizard = ExportNamesWizard.CreateWizard(this.Context.CloneBanksArray(), this.Context.Controller);
      MPSingletons.MainWindow.ShowChildDialog(e.OriginalSource as FrameworkElement, wizard, true, WindowLocation.CenterParent);
    }
  }
}
