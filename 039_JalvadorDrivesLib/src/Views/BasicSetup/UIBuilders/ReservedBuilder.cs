/*
 * Adds a read-only row to the setup panel for a parameter whose value is shown as the localized
 * StrReserved text instead of an editable control. The parameter is looked up in the module, and
 * the row is added only when a match exists. The row is a grid with the name in column 0 and a
 * disabled label in column 1. ApplyDependences runs on both before the grid joins the panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class ReservedBuilder : UIBuilderForParameter
    {
        public ReservedBuilder(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context, parameter)
        {
        }

        public override void Build(IAddChild panel, Module module)
        {
            var moduleParameter = UIBuilderParametersHelper.GetParameter(Parameter.Id, Parameter.Index, module);

            // A module without a parameter matching this Id and Index gets no row at all.
            if (moduleParameter != null)
            {
                var grid = CreateLabelValueGrid();

                var tb = UIBuilderParametersHelper.AddParameterNameTextBlock(grid, Parameter, moduleParameter);
                Grid.SetColumn(tb, 0);

                var valueLabel = new Label
                {
                    Visibility = Visibility.Visible,
                    IsEnabled = false,
                    Content = new TextBlock
                    {
                        Visibility = Visibility.Visible,
                        Text = Localizable.StrReserved
                    }
                };
                grid.Children.Add(valueLabel);
                Grid.SetColumn(valueLabel, 1);

                // The name block and value label are passed as separate arrays.
                ApplyDependences(Parameter, new FrameworkElement[] { tb }, new[] { valueLabel }, module);

                panel.AddChild(grid);
            }
        }

        /// <summary>
        /// Yields a single element, the one parameter this builder was created with.
        /// </summary>
        public override IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            return new[] { Parameter };
        }
    }
}
