/*
 * Builds read-only name/value rows for encoder information and monitor entries, and accepts plain
 * labels without further checks. Build dispatches on the parameter type. The encoder and monitor
 * paths look up their object from the parameter's Id and Index, wrap a two-column grid in a border
 * added to the panel, and fill the grid with a name label and a value element bound to the
 * object's value. Both elements are then passed to ApplyDependences together with the module.
 * Validate should run first, since Build silently skips objects it cannot find.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class LabelBuilder : LabelBuilderBase
    {
        public LabelBuilder(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context, parameter)
        {
        }

        #region IUIBuilder Implementation

        /// <summary>
        /// Validates that the definition of the parameter matches the requirements of the module.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <exception cref="UIBuilderValiadateionException"></exception>
        public override void Validate(Module module)
        {
            // Label needs nothing from the module, so it stops here; every other type goes to the
            // base class, which checks that the referenced object exists.
            switch (Parameter.Type)
            {
                // Label is generic, no validation required
                case BasicSetupParameter.ParameterType.Label:
                    break;

                default:
                    base.Validate(module);
                    break;
            }            
        }

        public override void Build(IAddChild panel, Module module)
        {
            // Label and any type not listed here add nothing to the panel.
            switch (Parameter.Type)
            {
                // Label is generic, no build required
                case BasicSetupParameter.ParameterType.Label:
                    break;

                case BasicSetupParameter.ParameterType.Parameter:
                    // BuildForParameter adds no elements, so a Parameter entry produces no row
                    // through this builder.
                    BuildForParameter(panel, module);
                    break;

                case BasicSetupParameter.ParameterType.InfoEncoder:
                    BuildForEncoderInfo(panel, module);
                    break;

                case BasicSetupParameter.ParameterType.Monitor:
                    BuildForMonitor(panel, module);
                    break;
            }
        }

        #endregion

        #region UIBuilder Implementation

        private void BuildForParameter(IAddChild panel, Module module)
        {
            // no UI is required, the label is build around the value builder which will calculte this
        }

        private void BuildForEncoderInfo(IAddChild panel, Module module)
        {
            // Id must be decimal text of an unsigned 32-bit number; otherwise UInt32.Parse throws,
            // and Validate would already have thrown for the same text.
            var encoderIndex = UInt32.Parse(this.Parameter.Id);
            var encoderInfoIndex = (uint)this.Parameter.Index;
            var encoderInfo = UIBuilderEncoderHelper.GetEncoderInfo(encoderIndex, encoderInfoIndex, module);

            // Just return if we can't find the object, incase someone is fumbling with the xml
            if (encoderInfo == null) return;

            // At this point we should be sure about the parameter type.
            var border = CreateBorderContainer(encoderInfo);
            // The border goes into the panel before the grid is filled, so AddChild on the grid
            // and the TryFindResource lookups in the value helpers run against elements already
            // attached to the panel's tree.
            panel.AddChild(border);

            // Add container grid with 2 columns, one for name and the other for value
            var grid = CreateLabelValueGrid();
            border.Child = grid;

            // The name goes in column 0 and the value in column 1, matching the two columns of the
            // grid from CreateLabelValueGrid.
            var nameElement = AddEncoderInfooNameTextBlock(grid, this.Parameter, encoderInfo);
            Grid.SetColumn(nameElement, 0);

            var valueElement = AddEncoderInfoVaue(grid, this.Parameter, encoderInfo);
            Grid.SetColumn(valueElement, 1);

            // The name is passed as a Label array and the value as a FrameworkElement array, so
            // ApplyDependences receives the elements it is to act on together with the module.
            var presenters = ApplyDependences(this.Parameter, new Label[] { nameElement }, new FrameworkElement[] { valueElement }, module).ToList();
            presenters.Add(nameElement);
            presenters.Add(valueElement);
        }

        private void BuildForMonitor(IAddChild panel, Module module)
        {
            // Same lookup as the encoder path: Id is parsed as an unsigned number and Index is
            // cast, so a non-numeric Id throws here.
            var monitorIndex = UInt32.Parse(this.Parameter.Id);
            var monitorInfoIndex = (uint)this.Parameter.Index;

            var monitor = UIBuilderMonitorHelper.GetMonitor(monitorIndex, monitorInfoIndex, module);

            // Just return if we can't find the object, incase someone is fumbling with the xml
            if (monitor == null) return;

            // At this point we should be sure about the parameter type.
            var border = CreateBorderContainer(monitor);
            panel.AddChild(border);

            // Add container grid with 2 columns, one for name and the other for value
            var grid = CreateLabelValueGrid();
            border.Child = grid;

            var nameElement = AddMonitorNameTextBlock(grid, this.Parameter, monitor);
            Grid.SetColumn(nameElement, 0);

            var valueElement = AddMonitorVaue(grid, this.Parameter, monitor);
            Grid.SetColumn(valueElement, 1);

            var presenters = ApplyDependences(this.Parameter, new Label[] { nameElement }, new FrameworkElement[] { valueElement }, module).ToList();
            presenters.Add(nameElement);
            presenters.Add(valueElement);
        }

        private static Label AddEncoderInfooNameTextBlock(IAddChild panel, BasicSetupParameter bsParameter, Encoder info)
        {
            // Only a null Text falls back to the encoder's Name; an empty Text is kept and shows a
            // blank name.
            var name = bsParameter.Text != null ? bsParameter.Text : info.Name;
            
            var textBox = new TextBlock() { Text = name, Visibility = Visibility.Visible };
            // The TextBlock is wrapped in a Label so the caller gets a Label, which is the element
            // type BuildForEncoderInfo passes on to ApplyDependences.
            var wrapper = new Label() { Content = textBox };

            panel.AddChild(wrapper);
            return wrapper;
        }

        private static Label AddMonitorNameTextBlock(IAddChild panel, BasicSetupParameter bsParameter, Monitor info)
        {
            // Monitors fall back to DisplayName rather than Name when the parameter has no Text.
            var name = bsParameter.Text != null ? bsParameter.Text : info.DisplayName;

            var textBox = new TextBlock() { Text = name, Visibility = Visibility.Visible };
            var wrapper = new Label() { Content = textBox };

            panel.AddChild(wrapper);
            return wrapper;
        }

        private static FrameworkElement AddEncoderInfoVaue(IAddChild panel, BasicSetupParameter bsParameter, Encoder info)
        {
            var textBlock = new TextBlock() { Visibility = Visibility.Visible };

            // The text follows DisplayValue on the encoder's value object, so the row updates
            // whenever that object raises change notifications for it.
            var binding = new Binding("DisplayValue")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                NotifyOnSourceUpdated = true,
                Source = info.Value,
            };

            textBlock.SetBinding(TextBlock.TextProperty, binding);

            // The style is looked up by key from the panel's resources and their ancestors; if the
            // panel is not a FrameworkElement or the key is missing, no style is set.
            if (panel is FrameworkElement frameworkElement)
                textBlock.Style = frameworkElement.TryFindResource("ValueTextBlock") as Style;

            // Do we have units for this value
            if (!string.IsNullOrWhiteSpace(info.Value.Units))
            {
                // With units, the value and a units label sit side by side, and the stack rather
                // than the bare TextBlock becomes the grid cell that gets the column.
                var stack = new StackPanel() { Visibility = Visibility.Visible, Orientation = Orientation.Horizontal };
                stack.Children.Add(textBlock);

                var units = info.Value.Units;

                // UnitsFormat is a composite format with the units as argument 0; for example
                // "[{0}]" with units "rpm" gives "[rpm]", formatted with the invariant culture.
                if (!string.IsNullOrWhiteSpace(bsParameter.Presentation.UnitsFormat))
                    units = String.Format(System.Globalization.CultureInfo.InvariantCulture, bsParameter.Presentation.UnitsFormat, units);

                var textBoxUnits = new TextBlock() { Text = units };
                var labelUnits = new Label { Content = textBoxUnits };
                stack.Children.Add(labelUnits);

                panel.AddChild(stack);
                return stack;
            }

            // No units, or units that are only whitespace: the value TextBlock alone is added and
            // returned.
            panel.AddChild(textBlock);
            return textBlock;
        }

        /// <summary>
        /// Mirrors AddEncoderInfoVaue for a monitor's value: the same binding, style lookup and
        /// optional units label.
        /// </summary>
        private static FrameworkElement AddMonitorVaue(IAddChild panel, BasicSetupParameter bsParameter, Monitor info)
        {
            var textBlock = new TextBlock() { Visibility = Visibility.Visible };

            var binding = new Binding("DisplayValue")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                NotifyOnSourceUpdated = true,
                Source = info.Value,
            };

            textBlock.SetBinding(TextBlock.TextProperty, binding);

            if (panel is FrameworkElement frameworkElement)
                textBlock.Style = frameworkElement.TryFindResource("ValueTextBlock") as Style;

            // Do we have units for this value
            if (!string.IsNullOrWhiteSpace(info.Value.Units))
            {
                var stack = new StackPanel() { Visibility = Visibility.Visible, Orientation = Orientation.Horizontal };
                stack.Children.Add(textBlock);

                var units = info.Value.Units;

                if (!string.IsNullOrWhiteSpace(bsParameter.Presentation.UnitsFormat))
                    units = String.Format(System.Globalization.CultureInfo.InvariantCulture, bsParameter.Presentation.UnitsFormat, units);

                var textBoxUnits = new TextBlock() { Text = units };
                var labelUnits = new Label { Content = textBoxUnits };
                stack.Children.Add(labelUnits);

                panel.AddChild(stack);
                return stack;
            }

            panel.AddChild(textBlock);
            return textBlock;
        }

        #endregion
    }
}
