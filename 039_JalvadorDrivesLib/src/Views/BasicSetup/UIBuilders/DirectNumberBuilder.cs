/*
 * Builds a labelled text box for one directly entered drive parameter and writes edits back to the
 * module. Build looks up the module's parameter and puts a name text block and a bound text box
 * into a two-column grid inside a border. Whenever the binding pushes a valid value to its source,
 * the parameter is written to the module. Dependences and a tooltip are then applied to both
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class DirectNumberBuilder : UIBuilderForParameter
    {
        public DirectNumberBuilder(UIBuilderContext context, BasicSetupParameter parameter) : base(context, parameter)
        {
        }

        public override void Build(IAddChild panel, Module module)
        {
            var motorParameter = UIBuilderParametersHelper.GetParameter(Parameter.Id, Parameter.Index, module);
            // When the module has no matching parameter, nothing is added to the panel.
            if (motorParameter == null)
            {
                return;
            }

            var container = CreateBorderContainer(motorParameter);

            var parameterGrid = CreateLabelValueGrid();
            container.Child = parameterGrid;

            var parameterNameControl = UIBuilderParametersHelper.AddParameterNameTextBlock(parameterGrid, Parameter,
                motorParameter);
            Grid.SetColumn(parameterNameControl, 0);

            var boundTextBox = AddTextBox(parameterGrid, Parameter, motorParameter);

            Grid.SetColumn(boundTextBox, 1);

            // The tag carries the parameter and module, so the handler can recover them from the
            // sender alone.
            boundTextBox.Tag = new Tuple<Parameter, Module>(motorParameter, module);
            Binding.AddSourceUpdatedHandler(
                boundTextBox,
                (sender, rgs) =>
                {
                    // An invalid value stays in the parameter but is not written to the module.
                    if (sender is FrameworkElement senderElement
                        && senderElement.Tag is Tuple<Parameter, Module> tuple && tuple.Item1.Value.IsValid)
                    {
                        UIBuilderParametersHelper.WriteParameters(tuple.Item2, tuple.Item1);
                    }
                });

            panel.AddChild(container);

            var dependsOn = ApplyDependences(Parameter,
                new[] {parameterNameControl},
                new[] {boundTextBox},
                module).ToList();
            // The tooltip covers the controls returned by the dependences plus the name and the
            // text box themselves.
            dependsOn.Add(parameterNameControl);
            dependsOn.Add(boundTextBox);

            AddToolTip(Parameter, dependsOn, module);
        }

        public override IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            return new[] {Parameter};
        }
    }
}
