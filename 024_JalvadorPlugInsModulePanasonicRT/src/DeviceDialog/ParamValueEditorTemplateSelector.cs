/*
 * Chooses the cell editing template for a parameter value from the type of its value info. A type
 * that implements the generic range interface gets the range editor, the enum-list type gets the
 * enum editor, and every other case gets the plain text editor. Returns null when the container is
 * not a FrameworkElement or the item is not a ParamValue.
 */
namespace Jalvador.PlugIns.ModulePanasonicRTEX.DeviceDialog
{
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.XSD;

	public class ParamValueEditorTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(Object item, DependencyObject container)
		{
			FrameworkElement frameworkElement = container as FrameworkElement;
			if (frameworkElement == null)
				return null;

			ParamValue param = item as ParamValue;
			if (param == null)
				return null;

			if (param.Info.Item is valueInfo_i valueInfo)
			{
				Type valueInfoType = valueInfo.GetType();

				// The generic interface is matched by its name with arity, so any valueRange_i<T>
				// qualifies.
				if (valueInfoType.GetInterface("valueRange_i`1") != null)
					return frameworkElement.TryFindResource("dtValueTextEditorWithRange") as DataTemplate;

				if (valueInfoType == typeof(enumList_t))
					return frameworkElement.TryFindResource("dtValueTextEditorEnum") as DataTemplate;
			}

			return frameworkElement.TryFindResource("dtValueTextEditor") as DataTemplate;
		}
	}

}
