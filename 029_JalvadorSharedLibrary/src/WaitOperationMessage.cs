/*
 * Shows a wait message whose text can be read or set. When loaded, its body is painted with the
 * background of the editor's debug-step line color.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
  #region class WaitOperationMessage

  public partial class WaitOperationMessage : UserControl
  {

    public WaitOperationMessage()
    {
      // Attached before InitializeComponent, but it runs only on Loaded, when __body already
      // exists.
      this.Loaded += (s, a) =>
      {
        __body.Background = LineBackgroundDecorator.s_colorLineDebugStep.Background.GetBrush(null);
      };
      InitializeComponent();
    }

    public string Text
    {
      // The getter returns null when __text is null, but the setter does not check for null.
      get { return __text?.Text; }
      set { __text.Text = value; }
    }

    public void SetText(string text)
    {
      Text = text;
    }

  }

  #endregion
}
