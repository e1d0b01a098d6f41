/*
 * Returns the "dtValue" template for every item, or null when the container is not a
 * FrameworkElement or no DataTemplate is found under that key.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog
{

using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.XSD;


	public class ParamValueTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(Object item, DependencyObject container)
		{
			FrameworkElement frameworkElement = container as FrameworkElement;
			if (frameworkElement == null)
				return null;

			return frameworkElement.TryFindResource("dtValue") as DataTemplate;
		}
	}

}
