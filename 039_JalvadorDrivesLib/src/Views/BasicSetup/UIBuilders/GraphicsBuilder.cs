/*
 * Builds the graphic form of a setup parameter: a group of switch graphics, a vertical divider
 * line and, beside it, the parameter name and an editable text box. Build turns each graphic entry
 * into step-switch or curve-switch data tied to the same module parameter. It registers that list
 * with the context for disposal and hands it to a SwitchGraphicsGroup as its data context. Valid
 * text box edits are written to the module, and dependences are applied to the whole horizontal
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class GraphicsBuilder : UIBuilderForParameter
    {
        public GraphicsBuilder(UIBuilderContext context, BasicSetupParameter parameter) : base(context, parameter)
        {
        }

        public override void Build(IAddChild panel, Module module)
        {
            var motorParameter = UIBuilderParametersHelper.GetParameter(Parameter.Id, Parameter.Index, module);

            var graphicsList = new List<SwitchGraphicDataBase>();

            foreach (var graphic in Parameter.Graphics)
            {
                // Graphic types other than step and curve switches are skipped, so the list can
                // end up empty.
                switch (graphic.TypeOfGraphic)
                {
                    case BasicSetupGraphic.GraphicType.StepSwitch:
                        var graphicData = new SwitchGraphicData(graphic, motorParameter);
                        graphicsList.Add(graphicData);
                        break;
                    case BasicSetupGraphic.GraphicType.CurveSwitch:
                        var curveGraphicData = new CurveSwitchGraphicData(graphic, motorParameter);
                        graphicsList.Add(curveGraphicData);
                        break;
                }
            }

            // Registering the list with the context ties the graphic data's disposal to the
            // context instead of to this builder.
            Context.RegisterForDispose(graphicsList);

            var outerStackPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Visibility = Visibility.Visible
            };

            panel.AddChild(outerStackPanel);

            var graphicsControl = new SwitchGraphicsGroup
            {
                DataContext = graphicsList,
                GraphicsHeader = Parameter.GraphicsHeader,
                Visibility = Visibility.Visible
            };
            outerStackPanel.Children.Add(graphicsControl);

            // The divider sits inside the outer horizontal panel, between the graphics group and
            // the text column added next.
            AddLine(outerStackPanel, graphicsControl);

            var innerStackPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Vertical,
                Visibility = Visibility.Visible
            };

            outerStackPanel.Children.Add(innerStackPanel);

            UIBuilderParametersHelper.AddParameterNameTextBlock(innerStackPanel, Parameter, motorParameter);

            // TryFindResource gives null when the style is missing, and the as cast gives null for
            // a resource that is not a Style; either way the separator keeps its default look.
            innerStackPanel.Children.Add(new Separator {Style = innerStackPanel.TryFindResource("SeparatorGraphic") as Style});

            var boundTextBox = AddTextBox(innerStackPanel, Parameter, motorParameter);
            // The tag lets the handler recover the parameter and module from the sender.
            boundTextBox.Tag = new Tuple<Parameter, Module>(motorParameter, module);
            Binding.AddSourceUpdatedHandler(
                boundTextBox,
                (sender, rgs) =>
                {
                    if (sender is FrameworkElement senderElement
                        && senderElement.Tag is Tuple<Parameter, Module> tuple && tuple.Item1.Value.IsValid)
                    {
                        UIBuilderParametersHelper.WriteParameters(tuple.Item2, tuple.Item1);
                    }
                });

            // Dependences target the outer panel as a whole, with no separate value controls
            // passed.
            ApplyDependences(Parameter, new[] {outerStackPanel}, null, module);
        }

        /// <summary>
        /// A line from (0,0) to (0,1) stretched with UniformToFill becomes a vertical rule one unit
        /// wide. Its height is bound to heightProvider's ActualHeight, so it follows the graphics
        /// group as that resizes. Its stroke is bound to the BorderBrush of the nearest GroupBox
        /// ancestor, which resolves only once the line sits in a tree below such a GroupBox.
        /// </summary>
        private static void AddLine(IAddChild panel, FrameworkElement heightProvider)
        {
            var rectangle = new Line
            {
                X1 = 0,
                X2 = 0,
                Y1 = 0,
                Y2 = 1,
                Visibility = Visibility.Visible,
                Width = 1,
                Stretch = Stretch.UniformToFill
            };

            var binding = new Binding("ActualHeight") {Source = heightProvider};
            rectangle.SetBinding(FrameworkElement.HeightProperty, binding);

            var borderBinding = new Binding("BorderBrush")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {AncestorType = typeof(GroupBox)}
            };
            rectangle.SetBinding(Shape.StrokeProperty, borderBinding);
            panel.AddChild(rectangle);
        }

        public override IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            return new[] {Parameter};
        }
    }
}
