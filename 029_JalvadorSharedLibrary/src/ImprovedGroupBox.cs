using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	public class ImprovedGroupBox : GroupBox
	{
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Get the border we need to disable
			// Note that this could be a more permanent solution, using VisualTreeHelper a little bit longer, but we wouldn't
			// know if the Template of the header would be changed...or???

			Grid frameworkElement = this.GetVisualChild(0) as Grid;

			if (frameworkElement == null || frameworkElement.Children.Count <= 3)
				return;

			// Expects a root Grid whose fourth child is a Border. With fewer than four children,
			// or a Border named Header, the box is left unchanged.
			Border border = frameworkElement.Children[3] as Border;

			if (border != null && border.Name != "Header")
			{
				// Disable this border, preventing it from capturing our mouse click
				border.IsHitTestVisible = false;
			}
		}
	}

}
