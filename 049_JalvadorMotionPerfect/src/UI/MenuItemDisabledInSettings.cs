/*
 * Adds to MenuItem a bindable boolean dependency property, IsEnabledInSettings, that reads true
 * until a value is set or bound; the wrapper property only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.UI
{
  public class MenuItemDisabledInSettings : MenuItem
  {

    public static readonly DependencyProperty IsEnabledInSettingsProperty = DependencyProperty.Register("IsEnabledInSettings", typeof(bool), typeof(MenuItemDisabledInSettings), new PropertyMetadata(true));

    public bool IsEnabledInSettings
    {
      get { return (bool)GetValue(IsEnabledInSettingsProperty); }
      set { SetValue(IsEnabledInSettingsProperty, value); }
    }
  }

}
