using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for ColorPalette.xaml
	/// </summary>
	public partial class ColorPalette : UserControl
	{
		public ColorPalette()
		{
			this.InitializeComponent();
		}

		public Color? SelectedColor
		{
			get { return (Color?)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}
		// Using a DependencyProperty as the backing store for SelectedColor.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPalette));

		/// <summary>
		/// Fill is bound to an item of StaticColors.Colors, so it is a SolidColorBrush. A brush of
		/// any other kind leaves SelectedColor unchanged.
		/// </summary>
		private void OnColorMouseUp(object sender, MouseButtonEventArgs e)
		{
			SolidColorBrush scb = (sender as Rectangle).Fill as SolidColorBrush;
			if (scb != null)
				SelectedColor = scb.Color;
		}

	}
}
