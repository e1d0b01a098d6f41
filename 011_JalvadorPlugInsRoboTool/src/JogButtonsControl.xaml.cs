/*
 * A WPF user control that exposes a flags mask, EnableMask, defaulting to every jog direction. Its
 * handler passes each left-button press on to JogMouseLeftButtonDown subscribers, with the
 * original sender and event arguments unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Jalvador.PlugIns.RoboTool {
  public partial class JogButtonsControl : UserControl {
    [System.Flags]
    public enum Arrow {
      NONE = 0,
      XTM  = 1 << 0,
      XTP  = 1 << 1,
      YTM  = 1 << 2,
      YTP  = 1 << 3,
      ZTM  = 1 << 4,
      ZTP  = 1 << 5,
      XRM  = 1 << 6,
      XRP  = 1 << 7,
      YRM  = 1 << 8,
      YRP  = 1 << 9,
      ZRM  = 1 << 10,
      ZRP  = 1 << 11,
      /// <summary>
      /// Each member above holds one bit from 0 to 11, and ALL (0x0FFF = 4095) is their combined
      /// value.
      /// </summary>
      ALL  = 0x0FFF
    }
    private static readonly System.Type _myType = typeof(JogButtonsControl);
    public static readonly DependencyProperty EnableMaskProperty = DependencyProperty.Register("EnableMask", typeof(Arrow), _myType, new PropertyMetadata(Arrow.ALL));
    public Arrow EnableMask {
      get { return (Arrow)GetValue(EnableMaskProperty); }
      set { SetValue(EnableMaskProperty, value); }
    }
    public JogButtonsControl() {
      InitializeComponent();
    }
    public event MouseButtonEventHandler JogMouseLeftButtonDown;
    private void OnJogButtonMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      // The delegate is copied to a local first, so a subscriber leaving between the null check
      // and the call cannot cause a null invocation.
      var handler = JogMouseLeftButtonDown;
      if (handler != null) {
        handler(sender, e);
      }
    }
  }
}
