/*
 * Popup that edits the view filter flags of a parameter editor view model. Enter closes it through
 * ApplyAndClose unless Enter handling is suspended, and the clear button turns off the three
 * filters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Jalvador.DrivesLib.Views.ParameterEditor;
using Jalvador.DrivesLib.Views.Parameters;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views
{
  /// <summary>
  /// Interaction logic for ViewFilterEditorPopup.xaml
  /// </summary>
  public partial class ViewFilterEditorPopup : EditorPopup
  {
    public ViewFilterEditorPopup(ParameterEditorViewModel parameterEditorViewModel)
    {
      // Set before InitializeComponent so that the XAML bindings find the view model as soon as
      // they are created.
      DataContext = parameterEditorViewModel;
      InitializeComponent();
    }


    public override IInputElement FocusTarget
    {
      get
      {
        // Returns the element that holds logical focus in this popup's focus scope.
        return FocusManager.GetFocusedElement(this);
      }
    }

    protected override void OnEnterPressed(KeyEventArgs e)
    {
      if (SuspendEnterEscapeOrCancel)
      {
        return;
      }

      // Marks the popup as closed by the keyboard before closing it.
      _isClosedByKey = true;
      ApplyAndClose();
      e.Handled = true;
    }

    public override void ApplyAndClose()
    {
      // Only closes the popup; no separate apply step is done here.
      ForceClose(false);
    }

    private void ClearAllButton_Click(object sender, RoutedEventArgs e)
    {
      if(DataContext is ParameterEditorViewModel parameterEditorViewModel)
      {
        // Clears the non-default, not-valid and modified filters; nothing happens if the
        // DataContext is not a ParameterEditorViewModel.
        parameterEditorViewModel.ShowNonDefaults = false;
        parameterEditorViewModel.ShowNotValid = false;
        parameterEditorViewModel.ShowModifiedParameters = false;
      }
    }
  }
}
