/*
 * Builds a read-only row for a reserved parameter: the parameter's name in the first column and a
 * disabled label with the localized reserved text in the second. Nothing is added to the panel
 * when the data context has no item for the parameter.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class ReservedBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        public ReservedBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            var parentItem = dataContext.GetItem(Parameter);
            if (parentItem != null)
            {
                var grid = CreateLabelValueGrid();
                var label = AddItemNameTextBlock(grid, dataContext, _itemManager, Parameter);
                Grid.SetColumn(label, 0);
                var txb = new TextBlock
                {
                    Visibility = Visibility.Visible,
                    Text = Localizable.StrReserved
                };

                var txbContent = new Label()
                {
                    Visibility = Visibility.Visible,
                    IsEnabled = false,
                    Content = txb
                };

                grid.Children.Add(txbContent);
                Grid.SetColumn(txbContent, 1);

                // Both the name label and the value label are passed to ApplyDependencies. The
                // grid is added to the panel only after the dependencies are applied.
                ApplyDependencies(Context, Parameter, ConditionsContainer, new[] { label }, new Label[] { txbContent }, dataContext, _itemManager);
                panel.AddChild(grid);
            }
        }

        public override IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            return new[] { Parameter };
        }
    }
}
