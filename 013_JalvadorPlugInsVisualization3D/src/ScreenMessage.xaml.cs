/*
 * Displays a text message. The message constructor makes the control its own data context so the
 * XAML can bind to Message; the parameterless one leaves DataContext unset.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.Visualization3D {
	/// <summary>
	/// Interaction logic for ScreenMessage.xaml
	/// </summary>
	public partial class ScreenMessage : UserControl
	{
		public ScreenMessage(string message) {
			this.DataContext = this;
			this.Message = message;
			InitializeComponent();
		}

		public ScreenMessage() {
			InitializeComponent();
		}

		public string Message {
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ScreenMessage));
	}
}
