/*
 * Dialog around a lock-code control that either locks or unlocks the controller. It closes with
 * DialogResult true only when the control's StoreCode succeeds; after that, LockCode returns the
 * code that was entered.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.Themes;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for ControllerLockWindow.xaml
  /// </summary>
  public partial class ControllerLockWindow : TWindow, IHelp
  {
    public ControllerLockWindow(bool lockController, string lockHint)
    {
      InitializeComponent();
      __lockCode.LockMode = lockController;
      __lockCode.LockHint = lockHint;
      this.DataContext = this;
    }

    public int LockCode
    {
      get { return __lockCode.LockCode; }
    }

    public string HelpKeyword
    {
      get { return @"MotionPerfect/Lock_Unlock_Controller"; }
    }

    private void ButtonOk_Click(object sender, RoutedEventArgs e)
    {
      // On failure the window stays open so the code can be corrected.
      if (__lockCode.StoreCode())
      {
        DialogResult = true;
        Close();
      }
    }
  }
}
