using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	// The view's events inside its cell styles and templates (the enable check box, the cells' mouse handlers),
	// which WPF hands to an IStyleConnector; the connection ids are those of FeatureConfigurationWindow.xaml.
	public partial class FeatureConfigurationWindow : IStyleConnector
	{
		void IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((Style)target).Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.DataGridCell_PreviewMouseLeftButtonDown)));
				break;
			case 9:
				((Style)target).Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(EnableFeatureCell_PreviewMouseLeftButtonDown)));
				break;
			case 10:
				((CheckBox)target).Click += Enable_CheckBox_Click;
				break;
			case 12:
				((TextBlock)target).MouseRightButtonDown += EnableCodeCell_MouseRightButtonDown;
				break;
			case 13:
				((TextBox)target).MouseRightButtonDown += EnableCodeCell_MouseRightButtonDown;
				break;
			}
		}
	}
}
