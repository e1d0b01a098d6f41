/*
 * Base for builders of one setup parameter: it keeps the parameter, places an input element
 * together with its units, and validates by passing the parameter to the data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal abstract class UIBuilderForParameterBase<T> : UIBuilderBase<T> where T : class
    {
        protected UISetupParameter Parameter { get; }
        public UIBuilderForParameterBase(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, conditionsContainer, itemManager)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// With units, the input and a label showing them sit side by side in a horizontal
        /// StackPanel, which is added to the panel and returned; otherwise the input itself is
        /// added and returned. Example: UnitsFormat "[{0}]" with units mm shows [mm], formatted
        /// with the invariant culture.
        /// </summary>
        protected static FrameworkElement AddUnits(IAddChild panel, FrameworkElement valueInputElement, UISetupParameter bsParameter, T info, IUIBuilderItemManager<T> itemManager)
        {
            string units = itemManager.GetUnits(info);
            if (!string.IsNullOrWhiteSpace(units))
            {
                StackPanel container = new StackPanel()
                {
                    Visibility = Visibility.Visible,
                    Orientation = Orientation.Horizontal
                };
                container.Children.Add(valueInputElement);
                if (!string.IsNullOrWhiteSpace(bsParameter.Presentation.UnitsFormat))
                    units = string.Format(System.Globalization.CultureInfo.InvariantCulture, bsParameter.Presentation.UnitsFormat, units);
                container.Children.Add(new Label()
                {
                    Content = new TextBlock()
                    {
                        Text = units
                    }
                });
                panel.AddChild(container);
                return container;
            }
            else
            {
                panel.AddChild(valueInputElement);
                return valueInputElement;
            }
        }

        public override void Validate(IUIBuilderDataContext<T> dataContext)
        {
            dataContext.Validate(Parameter);
        }
    }
}
